/*
 * Stores one Usuario's Rating of one Imagen, with required keys for both.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    public class RatingPorUsuario
    {
        #region Propiedades

        [Key]
        [Required]
        public int RatingPorUsuarioId { get; set; }

        [Required]
        public int ImagenId { get; set; }

        public virtual Imagen Imagen { get; set; }

        [Required]
        public int Rating { get; set; }

        [Required]
        public int UsuarioId { get; set; }

        public virtual Usuario Usuario { get; set; }

        #endregion
    }
}

/*
 * Each row marks one Imagen as a favourite of one Usuario, through required int keys and
 * navigation properties for both.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    public class FavoritoPorUsuario
    {

        #region Propiedades

        [Key]
        [Required]
        public int FavoritoPorUsuarioId { get; set; }

        [Required]
        public int ImagenId { get; set; }

        public virtual Imagen Imagen { get; set; }

        [Required]
        public int UsuarioId { get; set; }

        public virtual Usuario Usuario { get; set; }

        #endregion
    }
}

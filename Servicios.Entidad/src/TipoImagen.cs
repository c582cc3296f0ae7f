/*
 * Catalogue row for an image type with its required name, status, Alto and Ancho.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    /// <summary>
    /// Catalogo de tipos de imagenes
    /// </summary>
    public class TipoImagen
    {
        [Key]
        [Required]
        public int TipoImagenId { get; set; }

        [Required]
        public string Nombre { get; set; }

        [Required]
        public bool Estatus { get; set; }

        /// <summary>
        /// Required on a non-nullable int never fails, because the int always holds a value, zero
        /// when unset.
        /// </summary>
        [Required]
        public int Alto { get; set; }
        [Required]
        public int Ancho { get; set; }

    }
}

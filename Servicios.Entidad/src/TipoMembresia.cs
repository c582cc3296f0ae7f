/*
 * Catalogue row for a membership type with its name, description, status, price and download and
 * user counts.
 */
using System.ComponentModel.DataAnnotations;

namespace Servicios.Entidad
{
    /// <summary>
    /// Creación de tabla TipoMembresia del catalogo de las membresias
    /// </summary>
    public class TipoMembresia
    {
        [Key]
        [Required]
        public int TipoMembresiaId { get; set; }

        [Required]
        public string Nombre { get; set; }

        [Required]
        public string Descripcion { get; set; }

        [Required]
        public bool Estatus { get; set; }

        /// <summary>
        /// These carry no Required, yet as non-nullable values an unset one is zero rather than
        /// null.
        /// </summary>
        public double Precio { get; set; }
        public int Descargas { get; set; }
        public int Usuarios { get; set; }
    }
}

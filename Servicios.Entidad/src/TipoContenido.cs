/*
 * Catalogue row for a content type; ImagenStored and ImagenExcel refer to it through an int
 * TipoContenidoId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    /// <summary>
    /// Catalogo de los tipos de contenidos
    /// </summary>
    public class TipoContenido
    {
        [Key]
        [Required]
        public int TipoContenidoId { get; set; }

        [Required]
        public string Nombre { get; set; }

        [Required]
        public bool Estatus { get; set; }

    }
}

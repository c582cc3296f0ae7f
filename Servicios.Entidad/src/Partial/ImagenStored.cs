/*
 * Receives one row of the filtered image list returned by a stored procedure, with [Key] marking
 * ImagenId as the row identity and related categories, subcategories, events and suggestions
 * already flattened into strings.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad.Partial
{
    /// <summary>
    /// Store procedure de las imagenes listadas filtradas
    /// </summary>
    public class ImagenStored
    {
        [Key]
        public int ImagenId { get; set; }

        public string Nombre { get; set; }

        public string UrlLow { get; set; }

        public string UrlMid { get; set; }

        public string UrlHigh { get; set; }

        public string Descripcion { get; set; }

        public string PalabrasClave { get; set; }
        
        public int TipoContenidoId { get; set; }

        public bool Estatus { get; set; }

        public string Sugerencias { get; set; }

        public string Subcategorias { get; set; }

        public string Categorias { get; set; }

        public string Eventos { get; set; }

        public string RedSocial { get; set; }

        /// <summary>
        /// Nullable so that a row with no rating maps to null instead of defaulting to zero.
        /// </summary>
        public int? Rating { get; set; }

        public string UrlVideo { get; set; }

    }
}

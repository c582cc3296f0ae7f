/*
 * Image entity with three required URL sizes, a description, keywords, a required content type, a
 * status flag and an optional video URL.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    public class Imagen
    {
        
        #region Propiedades
        
        [Key]
        [Required]
        public int ImagenId { get; set; }
        
        [Required]
        public string Nombre { get; set; }

        [Required]
        public string UrlLow { get; set; }

        [Required]
        public string UrlMid { get; set; }

        [Required]
        public string UrlHigh { get; set; }

        [Required]
        public string Descripcion { get; set; }
        
        [Required]
        public string PalabrasClave { get; set; }
        
        /// <summary>
        /// Stored key paired with the TipoContenido navigation property below it.
        /// </summary>
        [Required]
        public int TipoContenidoId { get; set; }

        public virtual TipoContenido TipoContenido { get; set; }

        [Required]
        public bool Estatus { get; set; }

        /// <summary>
        /// The only string here without [Required], so it may be null.
        /// </summary>
        public string UrlVideo { get; set; }
        #endregion
    }
}

/*
 * Rendition of an Imagen for one RedSocial. It has a required UrlHigh, optional mid, low and video
 * URLs, required Alto and Ancho ints, and a required TipoImagen.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    public class RedSocialPorImagen
    {
        
        #region Propiedades
        
        [Key]
        [Required]
        public int RedSocialPorImagenId { get; set; }
        
        [Required]
        public int RedSocialId { get; set; }
        
        public virtual RedSocial RedSocial { get; set; }
        
        [Required]
        public int ImagenId { get; set; }
        
        public virtual Imagen Imagen { get; set; }
        
        [Required]
        public string UrlHigh { get; set; }

        /// <summary>
        /// Unlike Imagen, where all three URL sizes are required, only UrlHigh is required here.
        /// </summary>
        public string UrlMid { get; set; }

        public string UrlLow { get; set; }

        public string UrlVideo { get; set; }

        /// <summary>
        /// Alto and Ancho are plain required ints with no range limit.
        /// </summary>
        [Required]
        public int Alto { get; set; }

        [Required]
        public int Ancho { get; set; }

        [Required]
        public int TipoImagenId { get; set; }

        public virtual TipoImagen TipoImagen { get; set; }

        #endregion
    }
}

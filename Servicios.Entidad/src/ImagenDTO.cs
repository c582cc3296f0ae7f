/*
 * Transfer form of Imagen. It leaves out the URL fields and the TipoContenido navigation, and adds
 * lists of the image's RedSocial and Evento items.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Servicios.Entidad
{
    public class ImagenDTO
    {
        [Key]
        [Required]
        public int ImagenId { get; set; }

        [Required]
        public string Nombre { get; set; }

        [Required]
        public string Descripcion { get; set; }

        [Required]
        public string PalabrasClave { get; set; }

        [Required]
        public int TipoContenidoId { get; set; }

        [Required]
        public bool Estatus { get; set; }

        /// <summary>
        /// Neither list is initialised here, so both are null until a caller assigns them.
        /// </summary>
        public List<RedSocial> RedSocial { get; set; }

        public List<Evento> Evento { get; set; }
    }
}

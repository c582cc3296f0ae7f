/*
 * Records a user's personalised download of an Imagen. It holds required keys for the image and
 * the user, plus a required URL. The social-network rendition, format and time are optional.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    public class DescargaPersonalizadaPorUsuario
    {
        [Key]
        [Required]
        public int DescargaPersonalizadaPorUsuarioId { get; set; }

        [Required]
        public int ImagenId { get; set; }

        public virtual Imagen Imagen { get; set; }

        [Required]
        public string URL { get; set; }

        [Required]
        public int UsuarioId { get; set; }

        public virtual Usuario Usuario { get; set; }

        /// <summary>
        /// Nullable, so a personalised download need not point at any RedSocialPorImagen row.
        /// </summary>
        public int? RedSocialPorImagenId { get; set; }

        public virtual RedSocialPorImagen RedSocialPorImagen { get; set; }

        public string Formato { get; set; }

        /// <summary>
        /// Nullable, so a row can exist without a recorded personalisation time.
        /// </summary>
        public DateTime? FechaPersonalizacion { get; set; }
    }
}

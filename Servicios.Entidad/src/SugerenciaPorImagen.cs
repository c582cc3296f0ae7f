using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    /// <summary>
    /// Creación de tabla SugerenciaPorImagen para las relaciones de las sugerencias por imagen
    /// </summary>
    public class SugerenciaPorImagen
    {
        /// <summary>
        /// Each suggestion row belongs to exactly one image and carries both a title and a text.
        /// </summary>
        [Key]
        [Required]
        public int SugerenciaPorImagenId { get; set; }

        [Required]
        public string Titulo { get; set; }

        [Required]
        public string Sugerencia { get; set; }

        /// <summary>
        /// Required foreign key; a suggestion cannot exist without its image.
        /// </summary>
        [Required]
        public int ImagenId { get; set; }
        public virtual Imagen Imagen { get; set; }

    }
}

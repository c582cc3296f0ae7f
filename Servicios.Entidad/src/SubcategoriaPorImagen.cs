using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    /// <summary>
    /// Creación de tabla SubcategoriaPorImagen para las relaciones de las categorias por cada imagen
    /// </summary>
    public class SubcategoriaPorImagen
    {
        /// <summary>
        /// Join row between a subcategory and an image; nothing here prevents the same pair from
        /// being stored twice.
        /// </summary>
        [Key]
        [Required]
        public int SubcategoriaPorImagenId { get; set; }

        [Required]
        public int SubcategoriaId { get; set; }
        public virtual Subcategoria Subcategoria { get; set; }

        /// <summary>
        /// Required foreign key to the image that receives the subcategory.
        /// </summary>
        [Required]
        public int ImagenId { get; set; }
        public virtual Imagen Imagen { get; set; }

    }
}

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Servicios.Entidad.Partial;

namespace Servicios.Entidad
{
    /// <summary>
    /// Creación de tabla Subcategias para asignarlo como sugerencia a otra imagen
    /// </summary>
    public class Subcategoria
    {
        /// <summary>
        /// Primary key; suggested subcategories for an image reference this id.
        /// </summary>
        [Key]
        [Required]
        public int SubcategoriaId { get; set; }

        [Required]
        public string Nombre { get; set; }

        /// <summary>
        /// Every subcategory must belong to one category, set through this key.
        /// </summary>
        [Required]
        public int CategoriaId { get; set; }
        public virtual Categoria Categoria { get; set; }

        [Required]
        public bool Estatus { get; set; }

    }
}

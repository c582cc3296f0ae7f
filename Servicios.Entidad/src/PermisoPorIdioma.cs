using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    /// <summary>
    /// Localized name of a permission for one language.
    /// </summary>
    public class PermisoPorIdioma
    {
        [Key]
        public int PermisoPorIdiomaId { get; set; }
        /// <summary>
        /// Each key has the type of the key it points to: int for Permiso, Int16 for Idioma.
        /// </summary>
        public int PermisoId { get; set; }
        public virtual Permiso Permiso { get; set; }
        public short IdiomaId { get; set; }
        public virtual Idioma Idioma { get; set; }
        public string Nombre { get; set; }
    }
}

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
        /// Ids are int here, while other tables carry permission and language ids as Int16.
        /// </summary>
        public int PermisoId { get; set; }
        public virtual Permiso Permiso { get; set; }
        public int IdiomaId { get; set; }
        public virtual Idioma Idioma { get; set; }
        public string Nombre { get; set; }
    }
}

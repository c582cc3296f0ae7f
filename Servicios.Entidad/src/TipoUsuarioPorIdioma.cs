/*
 * Gives a user type its name and expression comment in one language, linking TipoUsuario and
 * Idioma through short foreign keys.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    /// <summary>
    /// Tipos de usuario por idioma (Publica, Cybeno, Admin)
    /// </summary>
    public class TipoUsuarioPorIdioma
    {
        [Key]
        public int TipoUsuarioPorIdiomaId { get; set; }

        public short TipoUsuarioId { get; set; }
        public virtual TipoUsuario TipoUsuario { get; set; }

        public short IdiomaId { get; set; }
        public virtual Idioma Idioma { get; set; }

        public string Nombre { get; set; }

        /// <summary>
        /// TipoUsuarioView exposes this same field beside ExpresionPassword.
        /// </summary>
        public string ComentarioExpresion { get; set; }
    }
}

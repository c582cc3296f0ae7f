using System.ComponentModel.DataAnnotations;

namespace Servicios.Entidad
{
    /// <summary>
    /// Catálogo de Tokens o variables a remplazar
    /// </summary>
    public class Token
    {
        /// <summary>
        /// Clave is the variable text that gets replaced inside e-mail templates.
        /// </summary>
        [Key]
        public int TokenId { get; set; }

        public string Clave { get; set; }
    }
}

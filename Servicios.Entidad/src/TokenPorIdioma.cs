using System.ComponentModel.DataAnnotations;

namespace Servicios.Entidad
{
    /// <summary>
    /// Descripción de Tokens por idioma
    /// </summary>
    public class TokenPorIdioma
    {
        [Key]
        public int TokenPorIdiomaId { get; set; }

        /// <summary>
        /// Each key has the type of the key it points to: int for Token, Int16 for Idioma.
        /// </summary>
        public int TokenId { get; set; }
        public virtual Token Token { get; set; }

        public short IdiomaId { get; set; }
        public virtual Idioma Idioma { get; set; }

        public string Descripcion { get; set; }
    }
}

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
        /// Int keys here, while other per-language tables use a short IdiomaId.
        /// </summary>
        public int TokenId { get; set; }
        public virtual Token Token { get; set; }

        public int IdiomaId { get; set; }
        public virtual Idioma Idioma { get; set; }

        public string Descripcion { get; set; }
    }
}

/*
 * Links a submodule to a language and gives the submodule's name in that language, with both
 * foreign keys typed short and the related rows reached through virtual navigation properties.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    /// <summary>
    /// Catalogo de submodulos por idioma
    /// </summary>
    public class SubmoduloPorIdioma
    {
        [Key]
        [Required]
        public int SubmoduloPorIdiomaId { get; set; }

        [Required]
        public short SubmoduloId { get; set; }
        public virtual Submodulo Submodulo { get; set; }

        [Required]
        public short IdiomaId { get; set; }
        public virtual Idioma Idioma { get; set; }

        /// <summary>
        /// By default, Required rejects both null and empty strings.
        /// </summary>
        [Required]
        public string Nombre { get; set; }
        
    }
}

/*
 * Join table linking email templates to the tokens they use, where each row pairs one
 * PlantillaCorreoId with one TokenId, both int keys.
 */
using System.ComponentModel.DataAnnotations;

namespace Servicios.Entidad
{
    /// <summary>
    /// Relación de Tokens por plantilla de correo
    /// </summary>
    public class TokenPorPlantillaCorreo
    {
        [Key]
        public int TokenPorPlantillaCorreoId { get; set; }
        
        public int PlantillaCorreoId { get; set; }
        public virtual PlantillaCorreo PlantillaCorreo { get; set; }
        
        public int TokenId { get; set; }
        public virtual Token Token { get; set; }
    }
}

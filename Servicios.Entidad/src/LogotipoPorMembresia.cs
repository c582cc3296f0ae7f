/*
 * Stores one logo URL for a Membresia. UsuarioDTO.Logotipos carries a list of these rows.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    public class LogotipoPorMembresia
    {
        
        #region Propiedades
        
        [Key]
        [Required]
        public int LogotipoPorMembresiaId { get; set; }
        
        [Required]
        public int MembresiaId { get; set; }
        
        public virtual Membresia Membresia { get; set; }
        
        [Required]
        public string URL { get; set; }

        #endregion
    }
}

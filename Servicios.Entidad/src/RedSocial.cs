/*
 * Social network entity with an int key, a required Nombre and a required Estatus flag.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    public class RedSocial
    {
        
        #region Propiedades
        
        [Key]
        [Required]
        public int RedSocialId { get; set; }
        
        [Required]
        public string Nombre { get; set; }

        [Required]
        public bool Estatus { get; set; }

        #endregion
    }
}

/*
 * Business-line entity with an int key, a required Nombre and an Activo flag rather than Estatus.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    public class GiroEmpresa
    {
        
        #region Propiedades
        
        [Key]
        [Required]
        public int GiroEmpresaId { get; set; }

        [Required]
        public string Nombre { get; set; }


        [Required]
        public bool Activo { get; set; }

        #endregion
    }
}

/*
 * Records that a Usuario downloaded an Imagen, through required int keys and their navigation
 * properties.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    public class DescargaPorUsuario
    {
        
        #region Propiedades
        
        [Key]
        [Required]
        public int DescargaPorUsuarioId { get; set; }
        
        [Required]
        public int ImagenId { get; set; }
        
        public virtual Imagen Imagen { get; set; }
        
        [Required]
        public int UsuarioId { get; set; }
        
        public virtual Usuario Usuario { get; set; }
        
        /// <summary>
        /// Nullable, so a download row can exist without a recorded time.
        /// </summary>
        public DateTime? FechaDescarga { get; set; }

        #endregion
    }
}

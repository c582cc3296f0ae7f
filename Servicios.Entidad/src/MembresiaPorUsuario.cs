/*
 * Links a Usuario to a Membresia by required int keys and also stores a TipoUsuarioId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    public class MembresiaPorUsuario
    {
        [Key]
        [Required]
        public int MembresiaPorUsuarioId { get; set; }

        [Required]
        public int MembresiaId { get; set; }

        public virtual Membresia Membresia { get; set; }

        [Required]
        public int UsuarioId { get; set; }
        public virtual Usuario Usuario { get; set; }
        /// <summary>
        /// Stored without a navigation property or [Required].
        /// </summary>
        public int TipoUsuarioId { get; set; }

    }
}

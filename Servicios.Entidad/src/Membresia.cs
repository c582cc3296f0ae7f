/*
 * Membership entity tied to a TipoMembresia, with a required Codigo. It also has optional fields
 * for a previous type, a change request and an activation time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    public class Membresia
    {
        
        #region Propiedades
        
        [Key]
        [Required]
        public int MembresiaId { get; set; }
        
        [Required]
        public int TipoMembresiaId { get; set; }
        
        public virtual TipoMembresia TipoMembresia { get; set; }
        
        /// <summary>
        /// Nullable int with no navigation property, unlike TipoMembresiaId above.
        /// </summary>
        public int? TipoMembresiaIdAnterior { get; set; }

        [Required]
        public string Codigo { get; set; }

        /// <summary>
        /// Nullable bool, so it has three states: true, false or unset.
        /// </summary>
        public bool? SolicitudCambio { get; set; }

        public DateTime? FechaSolicitudCambio { get; set; }

        public DateTime? FechaActivo { get; set; }
        #endregion
    }
}

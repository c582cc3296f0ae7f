/*
 * Event entity with a key, a required name and status flag, and optional start and end dates.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    public class Evento
    {
        #region Propiedades

        [Key]
        [Required]
        public int EventoId { get; set; }
        [Required]
        public string Nombre { get; set; }
        [Required]
        public bool Estatus { get; set; }
        /// <summary>
        /// Both dates may be null, and this class does not check that FechaInicio comes before
        /// FechaFin.
        /// </summary>
        public DateTime? FechaInicio { get; set; }
        public DateTime? FechaFin { get; set; }

        #endregion
    }
}

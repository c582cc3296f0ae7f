using System;
using System.ComponentModel.DataAnnotations;

namespace Servicios.Entidad
{
    /// <summary>
    /// Creacion de tabla de sesiones para guardar todas las sesiones que inicia el usuario.
    /// </summary>
    public class Sesion
    {
        /// <summary>
        /// Primary key is long, so session ids can grow past the int range used by the other
        /// tables.
        /// </summary>
        [Key]
        public long SesionId { get; set; }
        /// <summary>
        /// Foreign key to the user who opened the session; Usuario is the matching navigation
        /// property.
        /// </summary>
        public int UsuarioId { get; set; }
        public virtual Usuario Usuario { get; set; }
        public string Token { get; set; }
        public DateTime Inicia { get; set; }
        public DateTime Finaliza { get; set; }
        public bool Caducada { get; set; }
    }
}

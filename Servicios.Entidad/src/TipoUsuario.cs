/*
 * User type entity holding session rules: a password expression string, permanent and simultaneous
 * session flags, and two int time values. Its names per language sit in the [NotMapped] Nombre and
 * Idioma list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Servicios.Entidad;

namespace Servicios.Entidad
{
    public class TipoUsuario
    {
        #region Propiedades

        /// <summary>
        /// Both Nombre and Idioma are [NotMapped] and live only in memory.
        /// </summary>
        [NotMapped]
        public string Nombre { get; set; }
        [NotMapped]
        public List<TipoUsuarioPorIdioma> Idioma { get; set; }
        [Key]
        public Int16 TipoUsuarioId { get; set; }
        public string ExpresionPassword { get; set; }
        public bool Activo { get; set; }
        public bool SesionPermanente { get; set; }
        public bool SesionesSimultaneas { get; set; }
        /// <summary>
        /// TiempoSesion and TiempoInactividad are plain ints with no range attribute.
        /// </summary>
        public int TiempoSesion { get; set; }
        public int TiempoInactividad { get; set; }

        #endregion
    }
}

/*
 * User account entity. It links to TipoUsuario, Persona and Idioma, stores Cuenta, Password and
 * flags, and can point to another Usuario through UsuarioEnmascaradoId. PasswordAsignado and
 * Asignado are [NotMapped], so they exist only in memory.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Servicios.Entidad;

namespace Servicios.Entidad
{
    public class Usuario
    {
        #region Propiedades

        [NotMapped]
        public string PasswordAsignado { get; set; }
        [NotMapped]
        public bool Asignado { get; set; }
        [Key]
        public int UsuarioId { get; set; }
        public Int16 TipoUsuarioId { get; set; }
        public virtual TipoUsuario TipoUsuario { get; set; }
        public int PersonaId { get; set; }
        public virtual Persona Persona { get; set; }
        public string Cuenta { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// UsuarioLogin carries a field with the same name.
        /// </summary>
        public bool ReiniciarPassword { get; set; }
        public bool Activo { get; set; }
        /// <summary>
        /// Nullable self-reference to another Usuario; null when unset.
        /// </summary>
        public int? UsuarioEnmascaradoId { get; set; }
        public virtual Usuario UsuarioEnmascarado { get; set; }
        /// <summary>
        /// Int16, matching Idioma's key.
        /// </summary>
        public Int16 IdiomaId { get; set; }        
        public virtual Idioma Idioma { get; set; }
        

        #endregion
    }
}

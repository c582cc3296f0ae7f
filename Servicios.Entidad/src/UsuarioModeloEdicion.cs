using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
/// <summary>
/// Se referencia a la tabla Usuarios con todos los campos excepto el Token
/// </summary>
namespace Servicios.Entidad
{
    /// <summary>
    /// Modelo con data de usuarios para la edicion
    /// </summary>
    public class UsuarioModeloEdicion
    {
        /// <summary>
        /// Same key as the user table, so edits apply to the matching Usuario row.
        /// </summary>
        [Key]
        public int UsuarioId { get; set; }

        public short TipoUsuarioId { get; set; }
        public virtual TipoUsuario TipoUsuario { get; set; }

        public int PersonaId { get; set; }

        public virtual Persona Persona { get; set; }

        public string Cuenta { get; set; }
        public string Password { get; set; }
        public bool ReiniciarPassword { get; set; }
        public bool Activo { get; set; }
        /// <summary>
        /// Nullable, so a user may or may not have a masked user; UsuarioEnmascarado is set only
        /// when this id has a value.
        /// </summary>
        public int? UsuarioEnmascaradoId { get; set; }
        public virtual Usuario UsuarioEnmascarado { get; set; }
        public short IdiomaId { get; set; }
        public virtual Idioma Idioma { get; set; }
        

        /// <summary>
        /// Se utiliza para mostrar estatus de cada usuario, NOT MAPPED
        /// </summary>
        [NotMapped]
        public string PasswordAsignado { get; set; }

        /// <summary>
        /// Se utiliza para mostrar estatus de asignacion de cada usuario, NOT MAPPED
        /// </summary>
        [NotMapped]
        public bool Asignado { get; set; }

        /// <summary>
        /// Membership of the user, held in a non-virtual property unlike the other navigation
        /// properties.
        /// </summary>
        public MembresiaPorUsuario MembresiaPorUsuario { get; set; }
    }
}

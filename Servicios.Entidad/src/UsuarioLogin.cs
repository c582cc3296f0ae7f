/*
 * Login result holding the user id, names, account, token, language string, the OpcionMenu tree,
 * the Perfil, a TipoUsuarioView and an Enmascarado flag.
 */
using System.Collections.Generic;

namespace Servicios.Entidad
{
    public class UsuarioLogin
    {
        #region Propiedades

        public int UsuarioId { get; set; }
        public bool ReiniciarPassword { get; set; }
        public string Nombre { get; set; }
        public string Cuenta { get; set; }
        public string Token { get; set; }
        public string Idioma { get; set; }
        /// <summary>
        /// Root menu items; each may nest more items through SubMenu.
        /// </summary>
        public List<OpcionMenu> OpcionesMenu { get; set; }
        public Perfil Perfil { get; set; }
        public TipoUsuarioView TipoUsuario { get; set; }    
        public bool Enmascarado { get; set; } 
        public string NombreUsuario { get; set; }
        #endregion

    }
}

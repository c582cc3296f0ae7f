/*
 * Login request with Cuenta and Password, where Idioma is a string rather than an Int16 IdiomaId.
 */
using System.ComponentModel.DataAnnotations;

namespace Servicios.Entidad
{
    public class UsuarioAutentificar
    {
        #region Propiedades
        
        public string Cuenta { get; set; }
        public string Password { get; set; }
        public string Idioma { get; set; }
        #endregion
    }
}

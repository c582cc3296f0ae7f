/*
 * Token record for a user: UsuarioId, Cuenta, the token string and a non-nullable Registro time.
 */
using System;

namespace Servicios.Entidad
{
    public class UsuarioToken
    {
        public int UsuarioId { get; set; }
        public string Cuenta { get; set; }
        public string Token { get; set; }
        public DateTime Registro { get; set; }
    }
}

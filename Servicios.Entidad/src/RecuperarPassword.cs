/*
 * Carries one string, Cuenta, the field name Usuario uses for its account.
 */
namespace Servicios.Entidad
{
    public class RecuperarPassword
    {
        public string Cuenta { get; set; }
    }
}

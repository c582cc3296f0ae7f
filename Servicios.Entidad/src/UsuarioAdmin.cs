/*
 * Pairs a UsuarioId with a Password string.
 */
namespace Servicios.Entidad
{
    public class UsuarioAdmin
    {
        public int UsuarioId { get; set; }
        public string Password { get; set; }
    }
}

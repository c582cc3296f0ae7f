/*
 * Holds an incoming token and decodes it into a typed object through a Firewall created for each
 * instance.
 */
using Servicios.Entidad;

namespace Security
{
    public class RequestInterface
    {
        private Firewall firewall;
        public string Token { get; set; }
        public RequestInterface()
        {
            firewall = new Firewall();
        }

        /// <summary>
        /// Token must be set before this call.
        /// </summary>
        public T GetData<T>(EncriptacionMetodoEnum encriptacionMetodo)
        {
            return firewall.Decode<T>(Token, encriptacionMetodo);
        }
    }
}

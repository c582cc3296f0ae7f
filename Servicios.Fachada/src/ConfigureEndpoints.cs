using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Security;

namespace Servicios.Fachada
{
    public static class KestrelServerOptionsExtensions
    {
        /// <summary>
        /// Los endpoints HTTPS de Kestrel usan el certificado del proyecto (RCA.p12).
        /// </summary>
        public static void ConfigureEndpoints(this KestrelServerOptions options)
        {
            options.ConfigureHttpsDefaults(https => https.ServerCertificate = X509CertificateLoader.LoadPkcs12(new Firewall().Bytes, ""));
        }
    }
}

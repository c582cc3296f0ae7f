/*
 * Sends one HTML mail over SMTP. The server, port, SSL flag, sender and optional credentials are
 * read from the static Configuracion on every call, so a change to it applies from the next send
 * on, and Configuracion must be assigned before the first call. Any exception, such as a refused
 * connection, is caught and returned as false rather than thrown.
 */
using System;
using System.Net;
using System.Net.Mail;
using Microsoft.Extensions.Configuration;

namespace Servicios.Dominio
{
    public static class HelperCorreo
    {
        /// <summary>
        /// Sección Correo de appsettings.json: Servidor, Puerto, Remitente, Usuario, Password y SSL.
        /// </summary>
        public static IConfiguration Configuracion;

        public static bool EnviarCorreoElectronico(string destinatarios, string asunto, string html)
        {
            try
            {
                using var cliente = new SmtpClient(Configuracion["Servidor"], Configuracion.GetValue<int>("Puerto"));
                cliente.EnableSsl = Configuracion.GetValue<bool>("SSL");
                if (!string.IsNullOrEmpty(Configuracion["Usuario"]))
                    cliente.Credentials = new NetworkCredential(Configuracion["Usuario"], Configuracion["Password"]);
                using var correo = new MailMessage { From = new MailAddress(Configuracion["Remitente"]), Subject = asunto, Body = html, IsBodyHtml = true };
                // MailAddressCollection.Add accepts a comma-separated list, so several recipients
                // can share one string.
                correo.To.Add(destinatarios);
                cliente.Send(correo);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

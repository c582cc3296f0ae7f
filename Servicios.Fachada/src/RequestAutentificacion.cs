/*
 * Static helpers that read request headers. ValidarAutorizacion takes the first Authorization
 * value as a session token, looks it up in the database and deletes sessions that have expired.
 * ProcesarPeticion picks the response encoding and language from the headers. GetUsuarioPeticion
 * turns the same header into a UsuarioToken. Startup's middleware calls ValidarAutorizacion for
 * every request except /front.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Servicios.Datos;
using Servicios.Entidad;
using Security;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Servicios.Fachada
{
    public class RequestAutentificacion
    {
        public static string urlServicioBase = "/api/";
        public static string headerAutentificacion = "Authorization";
        public static string headerJWE = "SAP-ENC";
        public static string headerDesarrollo = "Developing";
        public static string headerContentType = "Content-Type";
        public static string headerLenguaje = "Lenguaje";
        /// <summary>
        /// Paths on this list still accept a session whose Finaliza time has passed. Entries must
        /// be lower case, because they are compared against the lowercased request path.
        /// </summary>
        public static readonly List<string> ServiciosSinCaducidad = new List<string>
        {
            urlServicioBase + "usuario/reanudarsesion",
        };

        public static EstatusRespuestaEnum ValidarAutorizacion(HttpRequest request)
        {
            var header = request.Headers[headerAutentificacion];
            if (header.Count == 0)
                return EstatusRespuestaEnum.UNAUTHORIZED;

            // Lowercasing makes a request for /API/Usuario/ReanudarSesion match the exempt entry.
            var ruta = request.Path.Value.ToLower();
            // The method builds and disposes its own context, using the provider that
            // Startup.UsarProveedor selects for the current Conexion.
            var optionsBuilder = new DbContextOptionsBuilder<AccesoDatos>();
            Startup.UsarProveedor(optionsBuilder);
            using var contexto = new AccesoDatos(optionsBuilder.Options);

            // Only the first header value is matched, and the session's user must be active.
            var sesion = contexto.Sesion.Include(p => p.Usuario).Where(p => p.Token == header.First() && p.Usuario.Activo).FirstOrDefault();
            if (sesion == null)
                return EstatusRespuestaEnum.UNAUTHORIZED;

            // A session marked Caducada is rejected on every route. A session past Finaliza is
            // rejected except on exempt paths. Rejected sessions are deleted, so the same token
            // fails at the lookup above next time.
            if (sesion.Caducada || (DateTime.Now > sesion.Finaliza && !ServiciosSinCaducidad.Contains(ruta)))
            {
                contexto.Sesion.Remove(sesion);
                contexto.SaveChanges();
                return EstatusRespuestaEnum.UNAUTHORIZED;
            }

            return EstatusRespuestaEnum.OK;
        }

        public static void ProcesarPeticion(HttpRequest request, Response response)
        {
            // Each later check overrides the earlier one. A request carrying both SAP-ENC and
            // Developing therefore gets TextoPlano.
            response.Encriptacion = EncriptacionMetodoEnum.JWT;
            if (request.Headers.ContainsKey(headerJWE))
                response.Encriptacion = EncriptacionMetodoEnum.JWE;

            if (request.Headers.ContainsKey(headerDesarrollo))
                response.Encriptacion = EncriptacionMetodoEnum.TextoPlano;

            // With no Lenguaje header the value is "es". TryParse is case-sensitive, so "en" gives
            // en, while "EN" or "fr" fall back to es.
            var lenguaje = request.Headers.ContainsKey(headerLenguaje) ? request.Headers[headerLenguaje].First() : IdiomaEnum.es.ToString("g");
            response.Idioma = Enum.TryParse(lenguaje, out IdiomaEnum idioma) ? idioma : IdiomaEnum.es;
        }

        public static UsuarioToken GetUsuarioPeticion(IHeaderDictionary headers)
        {
            var lineasHeader = headers["Authorization"];
            var firewall = new Firewall();
            var usuario = firewall.DecodeJWT<UsuarioToken>(lineasHeader);
            // Token is set only after decoding and holds the raw first header value.
            usuario.Token = lineasHeader.First();
            return usuario;
        }
    }
}

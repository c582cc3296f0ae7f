/*
 * Runs end-to-end xUnit checks against the HTTP API through the shared Entorno fixture, covering
 * session tokens and how payloads are encoded. The session tests open a token with NuevaSesion and
 * then age it by writing Finaliza straight into the database through Caducar before calling the
 * API, so expiry is tested without waiting. The encoding tests fetch one endpoint in plain form
 * and under other encabezado values, then compare the decoded results. They also send an encoded
 * body to show it is read like the plain one.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Security;
using Servicios.Entidad;
using Xunit;

namespace Servicios.Pruebas
{
    /// <summary>
    /// Joining the Entorno collection makes xUnit inject one shared fixture instance and keeps
    /// these classes from running in parallel with other members of the collection, which all write
    /// to the same database.
    /// </summary>
    [Collection("Entorno")]
    public class SesionPruebas
    {
        private readonly Entorno e;
        public SesionPruebas(Entorno e) => this.e = e;

        /// <summary>
        /// Moves the session's end one minute into the past through a separate context; Single
        /// throws if the token has no row, so call it only on a token that still exists.
        /// </summary>
        private void Caducar(string token)
        {
            using var c = e.Contexto();
            var sesion = c.Sesion.Single(p => p.Token == token);
            sesion.Finaliza = DateTime.Now.AddMinutes(-1);
            c.SaveChanges();
        }

        [Fact]
        public void SinEncabezadoOConTokenDesconocidoResponde401()
        {
            // An empty token and an unknown one must both produce the same 401 envelope.
            foreach (var token in new[] { "", "desconocido" })
            {
                var r = e.Llamar(HttpMethod.Get, "/api/idioma", token: token);
                Assert.Equal(401, (int)r["estatus"]);
                Assert.Equal("No tienes autorización para acceder al recurso", (string)r["mensaje"]);
                Assert.Equal(JTokenType.Null, r["data"].Type);
                // The envelope must have exactly these three properties in this order, not merely
                // contain them.
                Assert.Equal(new[] { "estatus", "mensaje", "data" }, r.Properties().Select(p => p.Name));
            }
        }

        [Fact]
        public void SesionCaducadaSeEliminaPeroReanudarLaExtiende()
        {
            var token = e.NuevaSesion(Entorno.Admin);
            // After the first expiry, reanudarsesion still accepts the token and pushes Finaliza
            // to at least 59 minutes past now.
            Caducar(token);
            Assert.Equal("La sesión se reanudó.", (string)e.Llamar(HttpMethod.Put, "/api/usuario/reanudarsesion", token: token)["mensaje"]);
            using (var c = e.Contexto())
                Assert.True(c.Sesion.Single(p => p.Token == token).Finaliza > DateTime.Now.AddMinutes(59));

            // A second expiry followed by an ordinary request gets 401 and the session row is
            // removed, so only the resume endpoint accepts an expired token.
            Caducar(token);
            Assert.Equal(401, (int)e.Llamar(HttpMethod.Get, "/api/idioma", token: token)["estatus"]);
            using (var c = e.Contexto())
                Assert.False(c.Sesion.Any(p => p.Token == token));
        }

        [Fact]
        public void CerrarSesionInvalidaElToken()
        {
            var token = e.NuevaSesion(Entorno.Admin);
            Assert.Equal("La sesión se cerró.", (string)e.Llamar(HttpMethod.Put, "/api/usuario/cerrarsesion", token: token)["mensaje"]);
            Assert.Equal(401, (int)e.Llamar(HttpMethod.Get, "/api/idioma", token: token)["estatus"]);
        }
    }

    [Collection("Entorno")]
    public class EncriptacionPruebas
    {
        private readonly Entorno e;
        public EncriptacionPruebas(Entorno e) => this.e = e;

        [Fact]
        public void LosDatosSeCodificanSegunElEncabezado()
        {
            var plano = e.Datos(HttpMethod.Get, "/api/idioma");
            Assert.Equal(new[] { "en", "es" }, plano["Lista"].Select(p => (string)p["Clave"]));

            // With encabezado null, the data field is a string that DecodeJWT must turn back into
            // JSON deep-equal to the plain result.
            var aes = (string)e.Llamar(HttpMethod.Get, "/api/idioma", encabezado: null)["data"];
            Assert.True(JToken.DeepEquals(plano, new Firewall().DecodeJWT<JObject>(aes)));

            var jwe = (string)e.Llamar(HttpMethod.Get, "/api/idioma", encabezado: "SAP-ENC")["data"];
            // A JWE in compact serialization has five dot-separated segments.
            Assert.Equal(5, jwe.Split('.').Length);
            // jose-jwt escribe los nombres en camelCase.
            Assert.Equal(plano.ToString().ToLowerInvariant(), new Firewall().Decode<JObject>(jwe, EncriptacionMetodoEnum.JWE).ToString().ToLowerInvariant());
        }

        [Fact]
        public void UnCuerpoCifradoSeLeeComoElPlano()
        {
            var usuario = e.NuevoUsuario("idioma@prueba.com");
            var token = e.NuevaSesion(usuario.Cuenta);
            // The body is already encoded by EncodeJWT. IdiomaId moves to 2 for "en" and then back
            // to 1 for the plain "es" request, showing that both forms are parsed alike.
            e.Llamar(HttpMethod.Post, "/api/usuario/idioma", new Firewall().EncodeJWT(new CambiarIdioma { Clave = "en" }), token, encabezado: null);
            using (var c = e.Contexto())
                Assert.Equal(2, c.Usuario.Find(usuario.UsuarioId).IdiomaId);
            e.Llamar(HttpMethod.Post, "/api/usuario/idioma", new CambiarIdioma { Clave = "es" }, token);
            using (var c = e.Contexto())
                Assert.Equal(1, c.Usuario.Find(usuario.UsuarioId).IdiomaId);
        }

        [Fact]
        public void ElEncabezadoLenguajeEligeElIdiomaDelMensaje()
        {
            var datos = new CambiarPassword { Actual = "otra", Nuevo = "x", Repetir = "x" };
            // Both calls send the same wrong current password, and only the lenguaje argument
            // differs, so it alone picks the message's language.
            Assert.Equal("La contraseña actual no es correcta.", (string)e.Llamar(HttpMethod.Put, "/api/usuario/cambiarpassword", datos, lenguaje: "es")["mensaje"]);
            Assert.Equal("The current password is not correct.", (string)e.Llamar(HttpMethod.Put, "/api/usuario/cambiarpassword", datos, lenguaje: "en")["mensaje"]);
        }
    }
}

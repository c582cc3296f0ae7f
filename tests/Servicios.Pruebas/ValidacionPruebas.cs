/*
 * Checks that the entity validators reject bad input, both through each HTTP endpoint and when
 * called directly. The first test posts one invalid body per endpoint and compares the returned
 * mensaje. It then reopens the database to confirm that none of the rejected writes landed. The
 * second test drives ValidarParametro.ValidarEntidad over a table of data types, each with an
 * accepted value and in most cases a rejected one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Servicios.Dominio;
using Servicios.Entidad;
using Xunit;

namespace Servicios.Pruebas
{
    [Collection("Entorno")]
    public class ValidacionPruebas
    {
        private readonly Entorno e;
        public ValidacionPruebas(Entorno e) => this.e = e;

        /// <summary>
        /// Posts the body without an explicit token and returns only the mensaje field.
        /// </summary>
        private string Mensaje(string ruta, object cuerpo) => (string)e.Llamar(HttpMethod.Post, ruta, cuerpo)["mensaje"];

        [Fact]
        public void CadaValidadorRechazaEnSuEndpointSinGuardar()
        {
            var modulo = e.Agregar(new Modulo { Activo = true });
            // Seeds the name so the module post collides with it; the count of one below shows the
            // duplicate was not stored.
            e.Agregar(new ModuloPorIdioma { ModuloId = modulo.ModuloId, IdiomaId = 1, Nombre = "Repetido" });
            Assert.Equal("Ya existe otro registro con ese nombre.", Mensaje("/api/modulo", new SaveModulo { Modulo = new Modulo { Idioma = new List<ModuloPorIdioma> { new ModuloPorIdioma { IdiomaId = 1, Nombre = "Repetido" } } }, Pantallas = new List<OpcionMenu>() }));
            Assert.Equal("El módulo es obligatorio.", Mensaje("/api/submodulo", new SaveSubmodulo { Submodulo = new Submodulo { Idioma = new List<SubmoduloPorIdioma> { new SubmoduloPorIdioma { IdiomaId = 1, Nombre = "Sin módulo" } } }, Pantallas = new List<OpcionMenu>() }));
            var pantalla = e.Agregar(new Pantalla { Activo = true, Ruta = "/valida" });
            Assert.Equal("La ruta es obligatoria.", Mensaje("/api/pantalla", new Pantalla { PantallaId = pantalla.PantallaId, Ruta = "", Idioma = new List<PantallaPorIdioma>() }));
            Assert.Equal("ValorInvalido", Mensaje("/api/parametro", new Parametro { ParametroId = 1, PlataformaId = 1, TipoDatoId = 2, Clave = "PasswordUsuarioAutomatico", Valor = "uno" }));
            Assert.Equal("Los destinatarios deben ser correos electrónicos separados por comas.", Mensaje("/api/plantillacorreo", new PlantillaCorreo { PlantillaCorreoId = 1, DestinatariosFijos = true, Destinatarios = "a@b.com,no es correo", Idioma = new List<PlantillaCorreoPorIdioma>() }));
            Assert.Equal("El tiempo de sesión debe ser de al menos un minuto.", Mensaje("/api/tipousuario", new TipoUsuario { TipoUsuarioId = 1, TiempoSesion = 0, Idioma = new List<TipoUsuarioPorIdioma>() }));
            // A new account that reuses Entorno.Admin is refused with status 400, and no persona
            // named Repetido is created.
            Assert.Equal(400, (int)e.Llamar(HttpMethod.Post, "/api/usuarioadmin", new UsuarioModeloEdicion { Cuenta = Entorno.Admin, Persona = new Persona { Nombres = "Repetido" }, MembresiaPorUsuario = new MembresiaPorUsuario { MembresiaId = 1, TipoUsuarioId = 2 } })["estatus"]);

            // Each assertion below pairs with a rejected request above and expects the value held
            // before that request.
            using var c = e.Contexto();
            Assert.Equal(1, c.ModuloPorIdioma.Count(p => p.Nombre == "Repetido"));
            Assert.False(c.SubmoduloPorIdioma.Any(p => p.Nombre == "Sin módulo"));
            Assert.Equal("/valida", c.Pantalla.Find(pantalla.PantallaId).Ruta);
            Assert.Equal("1", c.Parametro.Find(1).Valor);
            Assert.False(c.PlantillaCorreo.Find(1).DestinatariosFijos);
            Assert.Equal(60, c.TipoUsuario.Find((short)1).TiempoSesion);
            Assert.False(c.Persona.Any(p => p.Nombres == "Repetido"));
        }

        [Fact]
        public void ElValorDeUnParametroDebeLeerseComoSuTipo()
        {
            using var c = e.Contexto();
            // Uses ParametroId 1 so the validator finds an existing row in c.Parametro. Failures
            // surface as a plain Exception whose Message is a key, and Assert.Throws<Exception>
            // requires that exact type, not a subclass.
            void Validar(TipoDatoEnum tipo, string valor) => new ValidarParametro().ValidarEntidad(new Parametro { ParametroId = 1, TipoDatoId = (short)tipo, Valor = valor }, c.Parametro);
            // Each tuple holds the type, an accepted value and a rejected value. Texto has no
            // rejected value, so null skips that check. For Numero, "12" passes while "1.5" throws
            // ValorInvalido.
            var casos = new[]
            {
                (TipoDatoEnum.Texto, "cualquiera", (string)null), (TipoDatoEnum.Numero, "12", "1.5"), (TipoDatoEnum.Decimal, "1.5", "uno"),
                (TipoDatoEnum.Booleano, "true", "si"), (TipoDatoEnum.Fecha, "2026-12-14", "ayer"), (TipoDatoEnum.Correo, "a@b.com", "a.b.com"),
                (TipoDatoEnum.URL, "https://b.com/x", "ftp://b.com")
            };
            foreach (var (tipo, valido, invalido) in casos)
            {
                Validar(tipo, valido);
                if (invalido != null)
                    Assert.Equal("ValorInvalido", Assert.Throws<Exception>(() => Validar(tipo, invalido)).Message);
            }
            // An id with no matching row fails with DatoNoEncontrado.
            Assert.Equal("DatoNoEncontrado", Assert.Throws<Exception>(() => new ValidarParametro().ValidarEntidad(new Parametro { ParametroId = 999 }, c.Parametro)).Message);
        }
    }
}

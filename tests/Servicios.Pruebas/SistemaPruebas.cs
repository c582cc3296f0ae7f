/*
 * Exercises the configuration, permission menu, membership listing, profile editing, password and
 * masking endpoints end to end. Each test seeds rows through Entorno.Agregar or NuevoUsuario and
 * calls the API with Datos or Llamar. It then reads the database in a fresh context to confirm
 * what was stored. Tests that need their own user open a session for it with NuevaSesion and pass
 * that token; the rest call without an explicit token. Every asserted id, title and message traces
 * back to rows seeded in the same test or to the expected reply text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Servicios.Entidad;
using Xunit;

namespace Servicios.Pruebas
{
    [Collection("Entorno")]
    public class SistemaPruebas
    {
        private readonly Entorno e;
        public SistemaPruebas(Entorno e) => this.e = e;

        [Fact]
        public void ConfiguracionTraeIdiomasYParametrosDeLasPlataformas1Y2()
        {
            // The parameter is tied to a new platform 3 and must be left out, while URLSistema
            // must be present, so the result is filtered by platform.
            e.Agregar(new Parametro { Plataforma = new Plataforma { PlataformaId = 3, Nombre = "Movil", Activo = true }, TipoDatoId = 2, Clave = "SoloMovil", Valor = "1" });
            var datos = e.Datos(HttpMethod.Get, "/api/configuracion");
            Assert.Equal(2, datos["Idiomas"].Count());
            Assert.Contains("URLSistema", datos["Parametro"].Select(p => (string)p["Clave"]));
            Assert.DoesNotContain("SoloMovil", datos["Parametro"].Select(p => (string)p["Clave"]));
        }

        [Fact]
        public void PermisoTraeMisPermisosYElMenuEnMiIdioma()
        {
            var usuario = e.NuevoUsuario("menu@prueba.com", idiomaId: 2);
            // Builds one module holding a submodule and three screens. Libre sits under the
            // submodule with no PermisoPorPantalla row. Permitida has a permission granted to the
            // user's profile. Negada has a permission the profile never receives.
            var modulo = e.Agregar(new Modulo { Activo = true, Orden = 1 });
            var submodulo = e.Agregar(new Submodulo { ModuloId = modulo.ModuloId, Activo = true });
            var libre = e.Agregar(new Pantalla { ModuloId = modulo.ModuloId, SubmoduloId = submodulo.SubmoduloId, Activo = true, Ruta = "/libre" });
            var permitida = e.Agregar(new Pantalla { ModuloId = modulo.ModuloId, Activo = true, Ruta = "/permitida" });
            var negada = e.Agregar(new Pantalla { ModuloId = modulo.ModuloId, Activo = true, Ruta = "/negada" });
            // Names exist only for IdiomaId 2, the language given to this user, so the titles
            // asserted below prove the menu is translated for the session's user.
            e.Agregar(new ModuloPorIdioma { ModuloId = modulo.ModuloId, IdiomaId = 2, Nombre = "Sales" });
            e.Agregar(new SubmoduloPorIdioma { SubmoduloId = submodulo.SubmoduloId, IdiomaId = 2, Nombre = "Orders" });
            e.Agregar(new PantallaPorIdioma { PantallaId = libre.PantallaId, IdiomaId = 2, Nombre = "Order list" });
            var permiso = e.Agregar(new Permiso { Clave = "VER", Activo = true });
            var permisoPantalla = e.Agregar(new PermisoPorPantalla { PermisoId = permiso.PermisoId, PantallaId = permitida.PantallaId });
            e.Agregar(new PermisoPorPantalla { PermisoId = permiso.PermisoId, PantallaId = negada.PantallaId });
            var perfil = e.Agregar(new Perfil { Activo = true });
            e.Agregar(new PermisoPorPerfil { PerfilId = perfil.PerfilId, PermisoPorPantallaId = permisoPantalla.PermisoPorPantallaId });
            e.Agregar(new PerfilPorUsuario { PerfilId = perfil.PerfilId, UsuarioId = usuario.UsuarioId });

            var datos = e.Datos(HttpMethod.Get, "/api/usuario/permiso", token: e.NuevaSesion(usuario.Cuenta));
            // Only the permission-screen pair linked through the profile is listed; the pair for
            // negada is absent.
            Assert.Equal(new[] { permisoPantalla.PermisoPorPantallaId }, datos["listapermisos"].Select(p => (int)p));
            // Module entries carry the module id in PantallaId with TipoModulo 1, submodules use 2
            // and screens 3, so the lookup compares PantallaId with the module's id.
            var menu = datos["usuario"]["OpcionesMenu"].Single(p => (short)p["PantallaId"] == modulo.ModuloId && (int)p["TipoModulo"] == 1);
            Assert.Equal("Sales", (string)menu["Titulo"]);
            var sub = menu["SubMenu"].Single(p => (int)p["TipoModulo"] == 2);
            Assert.Equal("Orders", (string)sub["Titulo"]);
            // Libre still appears under the submodule even though it has no permission row.
            Assert.Equal("Order list", (string)sub["SubMenu"].Single()["Titulo"]);
            // Among the module's direct screens only /permitida is kept; /negada is dropped
            // because its permission is not in the profile.
            Assert.Equal(new[] { "/permitida" }, menu["SubMenu"].Where(p => (int)p["TipoModulo"] == 3).Select(p => (string)p["Ruta"]));
        }

        [Fact]
        public void MembresiaListaALosDemasUsuariosConSuAvatar()
        {
            var otro = e.NuevoUsuario("socio@prueba.com");
            using (var c = e.Contexto())
            {
                // Sets a bare file name as the avatar so the listing has to turn it into a full
                // URL.
                c.Persona.Find(otro.PersonaId).Avatar = "socio.png";
                c.SaveChanges();
            }
            var usuarios = e.Datos(HttpMethod.Get, "/api/usuario/membresia");
            Assert.DoesNotContain(Entorno.Admin, usuarios.Select(p => (string)p["Cuenta"]));
            // The avatar comes back as an absolute URL under the logos path, followed by an st
            // query whose value is not fixed, hence StartsWith.
            Assert.StartsWith("http://127.0.0.1:8023/archivos/logos/socio.png?st=", (string)usuarios.Single(p => (int)p["UsuarioId"] == otro.UsuarioId)["Avatar"]);
        }

        [Fact]
        public void EdicionGuardaMisDatosLaEmpresaElCambioDeMembresiaYLosLogos()
        {
            var otro = e.NuevoUsuario("empresa@prueba.com");
            var tipo = e.Agregar(new TipoMembresia { Nombre = "Pro", Descripcion = "Pro", Estatus = true });
            // Two logos for membership 1: quitar is deleted and cambiar is replaced by the edit
            // below.
            var quitar = e.Agregar(new LogotipoPorMembresia { MembresiaId = 1, URL = "viejo.png" });
            var cambiar = e.Agregar(new LogotipoPorMembresia { MembresiaId = 1, URL = "antes.png" });
            // This logo is added through the logo endpoint before the edit and left out of the
            // edit's list, so its survival shows that logos absent from the submitted list are
            // kept.
            e.Llamar(HttpMethod.Post, "/api/usuario/logo", new LogotipoPorMembresia { URL = "agregado.png" });

            var edicion = e.Datos(HttpMethod.Get, "/api/usuario/edicion");
            Assert.Equal("M-0001", (string)edicion["NoContratoMelvetix"]);
            Assert.Contains("Pro", edicion["membresias"].Select(p => (string)p["Nombre"]));
            // The st value varies, so each URL is cut at '?' and given the suffix again before the
            // comparison.
            Assert.Contains("http://127.0.0.1:8023/archivos/logos/agregado.png?st=", edicion["Logotipos"].Select(p => ((string)p["URL"]).Split('?')[0] + "?st="));

            // In Logotipos, an entry with URL "remove" deletes that logo, an existing id with a
            // new URL replaces it, and an entry with no id adds one.
            var datos = new UsuarioDTO
            {
                UsuarioId = 1, PersonaId = 1, MembresiaId = 1, TipoUsuarioId = 1, TipoMembresiaId = tipo.TipoMembresiaId,
                Nombres = "Ana", Apellidos = "Admin", NombreEmpresa = "ACME", GiroEmpresa = "Retail", NoContratoMelvetix = "C-1",
                Logotipos = new List<LogotipoPorMembresia>
                {
                    new LogotipoPorMembresia { LogotipoPorMembresiaId = quitar.LogotipoPorMembresiaId, URL = "remove" },
                    new LogotipoPorMembresia { LogotipoPorMembresiaId = cambiar.LogotipoPorMembresiaId, URL = "despues.png" },
                    new LogotipoPorMembresia { URL = "nuevo.png" }
                }
            };
            Assert.Equal("Ok", (string)e.Llamar(HttpMethod.Post, "/api/usuario/edicion", datos)["mensaje"]);
            // A second user sends MembresiaId 1 with different company data under its own session;
            // the checks below show the first save's company name is left in place.
            var socio = e.NuevoUsuario("socio-edicion@prueba.com");
            e.Datos(HttpMethod.Post, "/api/usuario/edicion", new UsuarioDTO { UsuarioId = socio.UsuarioId, PersonaId = socio.PersonaId, MembresiaId = 1, TipoUsuarioId = 1, TipoMembresiaId = 1, Nombres = "Socio", Apellidos = "Miembro", NombreEmpresa = "Otra", GiroEmpresa = "Otro", NoContratoMelvetix = "C-2", Logotipos = new List<LogotipoPorMembresia>() }, e.NuevaSesion(socio.Cuenta));
            using var c = e.Contexto();
            Assert.Equal("Ana", c.Persona.Find(1).Nombres);
            // Otro's persona carries the company name from the first save, not "Otra".
            Assert.Equal("ACME", c.Persona.Find(otro.PersonaId).NombreEmpresa);
            var membresia = c.Membresia.Find(1);
            // Choosing another membership type records the old type 1 in TipoMembresiaIdAnterior
            // and sets SolicitudCambio to true.
            Assert.Equal((tipo.TipoMembresiaId, 1, true), (membresia.TipoMembresiaId, membresia.TipoMembresiaIdAnterior.Value, membresia.SolicitudCambio.Value));
            var logos = c.LogotipoPorMembresia.Where(p => p.MembresiaId == 1).Select(p => p.URL).ToList();
            Assert.Contains("agregado.png", logos);
            Assert.Contains("despues.png", logos);
            Assert.Contains("nuevo.png", logos);
            Assert.DoesNotContain("viejo.png", logos);
        }

        [Fact]
        public void CambiarPasswordYSusRechazos()
        {
            var usuario = e.NuevoUsuario("clave@prueba.com");
            var token = e.NuevaSesion(usuario.Cuenta);
            string Cambiar(string actual, string nuevo, string repetir) =>
                (string)e.Llamar(HttpMethod.Put, "/api/usuario/cambiarpassword", new CambiarPassword { Actual = actual, Nuevo = nuevo, Repetir = repetir }, token)["mensaje"];

            // Order matters: a wrong current password and a mismatched confirmation are refused
            // first, then the real change uses abc123, the password this test expects a new user
            // to have. The last call passes nueva1 as current to prove the change took effect.
            Assert.Equal("La contraseña actual no es correcta.", Cambiar("otra", "nueva1", "nueva1"));
            Assert.Equal("La confirmación no coincide con la contraseña nueva.", Cambiar("abc123", "nueva1", "nueva2"));
            Assert.Equal("La contraseña se cambió correctamente.", Cambiar("abc123", "nueva1", "nueva1"));
            Assert.Equal("La contraseña nueva debe ser distinta de la actual.", Cambiar("nueva1", "nueva1", "nueva1"));
            using var c = e.Contexto();
            // The stored value matches the accepted change, so the final rejected call left it
            // untouched.
            Assert.Equal("nueva1", c.Usuario.Find(usuario.UsuarioId).Password);
        }

        [Fact]
        public void EnmascararYCerrarSesionEnmascarado()
        {
            var enmascarado = e.NuevoUsuario("mascara@prueba.com");
            // The session belongs to a second new user, not the one being masked.
            var token = e.NuevaSesion(e.NuevoUsuario("soporte@prueba.com").Cuenta);
            // After enmascarar, the same token reports the masked user's id with Enmascarado true.
            e.Llamar(HttpMethod.Put, "/api/usuarioadmin/enmascarar", new UsuarioAdmin { UsuarioId = enmascarado.UsuarioId }, token);
            var usuario = e.Datos(HttpMethod.Get, "/api/usuario/permiso", token: token)["usuario"];
            Assert.Equal((enmascarado.UsuarioId, true), ((int)usuario["UsuarioId"], (bool)usuario["Enmascarado"]));

            // Sends no body, and afterwards the same token reports Enmascarado false.
            e.Llamar(HttpMethod.Put, "/api/usuario/cerrarsesionenmascarado", null, token);
            Assert.False((bool)e.Datos(HttpMethod.Get, "/api/usuario/permiso", token: token)["usuario"]["Enmascarado"]);
        }
    }
}

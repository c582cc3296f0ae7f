/*
 * Integration tests for the security administration endpoints: modules, screens, parameters,
 * profiles, mail templates, submodules, user types and admin users. Each test seeds rows, calls
 * the API and checks both the response and the stored rows. Several detail responses carry the
 * entity as JSON text inside data, which Interno parses again. Mail tests empty the captured inbox
 * before sending, so a single message can be inspected. One test changes the shared mail
 * configuration and restores it in a finally block.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using Servicios.Dominio;
using Servicios.Entidad;
using Xunit;

namespace Servicios.Pruebas
{
    [Collection("Entorno")]
    public class SeguridadPruebas
    {
        private readonly Entorno e;
        public SeguridadPruebas(Entorno e) => this.e = e;

        /// <summary>
        /// Adds an active module with a name in language 1 only. The missing second translation is
        /// what the detail later returns with a null name.
        /// </summary>
        private Modulo NuevoModulo(string nombre, bool barraLateral = false, bool pantallaInicio = false)
        {
            var modulo = e.Agregar(new Modulo { Activo = true, BarraLateral = barraLateral, PantallaInicio = pantallaInicio });
            e.Agregar(new ModuloPorIdioma { ModuloId = modulo.ModuloId, IdiomaId = 1, Nombre = nombre });
            return modulo;
        }

        /// <summary>
        /// Some detail fields hold JSON as a string, not as an object, so they must be parsed a
        /// second time before use.
        /// </summary>
        private static JObject Interno(JToken datos, string nombre) => JObject.Parse((string)datos[nombre]);

        [Fact]
        public void ModuloListaYDetalle()
        {
            var normalB = NuevoModulo("Orden B");
            var normalA = NuevoModulo("Orden A");
            var inicio = NuevoModulo("Orden inicio", pantallaInicio: true);
            var lateral = NuevoModulo("Orden lateral", barraLateral: true);
            // The response list holds every module. The later Where keeps only this test's four,
            // in the order the response gave them.
            var lista = e.Datos(HttpMethod.Get, "/api/modulo")["data"].Select(p => (short)p["ModuloId"]);
            // Sidebar modules come first, then the home-screen module, then the rest by name. That
            // puts "Orden A" before "Orden B" although B was added first.
            Assert.Equal(new[] { lateral.ModuloId, inicio.ModuloId, normalA.ModuloId, normalB.ModuloId }, lista.Where(new[] { normalA.ModuloId, normalB.ModuloId, inicio.ModuloId, lateral.ModuloId }.Contains));

            // Menu options are ordered by their order numbers: the submodule with Orden 1 comes
            // before the screen with OrdenModulo 2.
            var pantalla = e.Agregar(new Pantalla { ModuloId = normalA.ModuloId, Activo = true, Ruta = "/suelta", OrdenModulo = 2 });
            var submodulo = e.Agregar(new Submodulo { ModuloId = normalA.ModuloId, Activo = true, Orden = 1 });
            var detalle = e.Datos(HttpMethod.Get, "/api/modulo/detalle?moduloId=" + normalA.ModuloId);
            // A submodule option carries the submodule id in the PantallaId field.
            Assert.Equal(new[] { ("Submódulo", (int)submodulo.SubmoduloId), ("Pantalla", (int)pantalla.PantallaId) }, detalle["opcionesMenu"].Select(p => ((string)p["TipoModuloNombre"], (int)p["PantallaId"])));
            // The detail lists one translation per language and fills a missing one with a null
            // name.
            Assert.Equal(new[] { "Orden A", null }, Interno(detalle, "modulo")["Idioma"].Select(p => (string)p["Nombre"]));
            var nuevo = Interno(e.Datos(HttpMethod.Get, "/api/modulo/detalle?moduloId=0"), "modulo");
            // moduloId 0 returns a blank template: id 0, active, and a translation slot for each
            // of the two languages.
            Assert.Equal((0, true, 2), ((int)nuevo["ModuloId"], (bool)nuevo["Activo"], nuevo["Idioma"].Count()));
        }

        [Fact]
        public void ModuloGuardaOrdenYTraduccionesYSeEliminaSiNadaLoUsa()
        {
            var modulo = new Modulo { Activo = true, Idioma = new List<ModuloPorIdioma> { new ModuloPorIdioma { IdiomaId = 1, Nombre = "Guardado es" }, new ModuloPorIdioma { IdiomaId = 2, Nombre = "Saved en" } } };
            // Saves a new module with two translations and no menu options.
            e.Datos(HttpMethod.Post, "/api/modulo", new SaveModulo { Modulo = modulo, Pantallas = new List<OpcionMenu>() });
            using (var c = e.Contexto())
                modulo = c.Modulo.Find(c.ModuloPorIdioma.Single(p => p.Nombre == "Guardado es").ModuloId);
            var submodulo = e.Agregar(new Submodulo { ModuloId = modulo.ModuloId, Activo = true });
            var pantalla = e.Agregar(new Pantalla { ModuloId = modulo.ModuloId, Activo = true, Ruta = "/p" });

            // Ordering by IdiomaId makes Idioma[0] the Spanish translation, which is the one
            // renamed next.
            using (var c = e.Contexto())
                modulo.Idioma = c.ModuloPorIdioma.Where(p => p.ModuloId == modulo.ModuloId).OrderBy(p => p.IdiomaId).ToList();
            modulo.Idioma[0].Nombre = "Cambiado es";
            modulo.Orden = 7;
            // The list order sets the order numbers: the screen first gets OrdenModulo 1 and the
            // submodule second gets Orden 2.
            var opciones = new List<OpcionMenu> { new OpcionMenu { TipoModulo = TipoModuloEnum.Pantalla, PantallaId = pantalla.PantallaId }, new OpcionMenu { TipoModulo = TipoModuloEnum.Submodulo, PantallaId = submodulo.SubmoduloId } };
            // The returned message confirms the save.
            Assert.Equal("La información se guardó correctamente.", (string)e.Llamar(HttpMethod.Post, "/api/modulo", new SaveModulo { Modulo = modulo, Pantallas = opciones })["mensaje"]);
            using (var c = e.Contexto())
            {
                // The module keeps its explicit Orden of 7, while its children take 1 and 2 from
                // their position in the list.
                Assert.Equal((7, 1, 2), (c.Modulo.Find(modulo.ModuloId).Orden, c.Pantalla.Find(pantalla.PantallaId).OrdenModulo, c.Submodulo.Find(submodulo.SubmoduloId).Orden));
                Assert.Equal(new[] { "Cambiado es", "Saved en" }, c.ModuloPorIdioma.Where(p => p.ModuloId == modulo.ModuloId).OrderBy(p => p.IdiomaId).Select(p => p.Nombre));
            }

            // A module that still has a submodule and a screen is refused with the in-use message.
            Assert.Equal("No se puede eliminar el registro porque está en uso.", (string)e.Llamar(HttpMethod.Delete, "/api/modulo?moduloId=" + modulo.ModuloId)["mensaje"]);
            var libre = NuevoModulo("Sin uso");
            // A module that nothing uses is deleted, together with its translation row.
            Assert.Equal("El registro se eliminó.", (string)e.Llamar(HttpMethod.Delete, "/api/modulo?moduloId=" + libre.ModuloId)["mensaje"]);
            using (var c = e.Contexto())
                Assert.Null(c.Modulo.Find(libre.ModuloId));
        }

        [Fact]
        public void PantallaListaDetalleYGuarda()
        {
            var modulo = NuevoModulo("Módulo de pantalla");
            var pantalla = e.Agregar(new Pantalla { ModuloId = modulo.ModuloId, Activo = true, Ruta = "/antes" });
            e.Agregar(new PantallaPorIdioma { PantallaId = pantalla.PantallaId, IdiomaId = 1, Nombre = "Pantalla antes" });

            // Each list row carries the screen's Spanish name and its module's name.
            var lista = e.Datos(HttpMethod.Get, "/api/pantalla")["data"].Single(p => (short)p["PantallaId"] == pantalla.PantallaId);
            Assert.Equal(("Pantalla antes", "Módulo de pantalla"), ((string)lista["Nombre"], (string)lista["Modulo"]["Nombre"]));
            // Two translations come back although only one is stored; the missing language is
            // filled in.
            var detalle = Interno(e.Datos(HttpMethod.Get, "/api/pantalla/detalle?pantallaId=" + pantalla.PantallaId), "pantalla").ToObject<Pantalla>();
            Assert.Equal(2, detalle.Idioma.Count);

            detalle.Ruta = "/despues";
            // Each translation is renamed per language, and the nested language object is cleared,
            // so only IdiomaId travels.
            detalle.Idioma.ForEach(p => { p.Nombre = "Pantalla después " + p.IdiomaId; p.Idioma = null; });
            e.Datos(HttpMethod.Post, "/api/pantalla", detalle);
            using var c = e.Contexto();
            Assert.Equal("/despues", c.Pantalla.Find(pantalla.PantallaId).Ruta);
            // Saving updates the existing translation and also stores the one that was missing.
            Assert.Equal(new[] { "Pantalla después 1", "Pantalla después 2" }, c.PantallaPorIdioma.Where(p => p.PantallaId == pantalla.PantallaId).OrderBy(p => p.IdiomaId).Select(p => p.Nombre));

            // pantallaId 0 returns a blank template. Once Ruta and the names are filled in, the
            // same POST stores it as a new screen.
            var nueva = Interno(e.Datos(HttpMethod.Get, "/api/pantalla/detalle?pantallaId=0"), "pantalla").ToObject<Pantalla>();
            nueva.Ruta = "/nueva";
            nueva.Idioma.ForEach(p => { p.Nombre = "Pantalla nueva " + p.IdiomaId; p.Idioma = null; });
            e.Datos(HttpMethod.Post, "/api/pantalla", nueva);
            var nuevaId = c.Pantalla.Single(p => p.Ruta == "/nueva").PantallaId;
            Assert.Equal(new[] { "Pantalla nueva 1", "Pantalla nueva 2" }, c.PantallaPorIdioma.Where(p => p.PantallaId == nuevaId).OrderBy(p => p.IdiomaId).Select(p => p.Nombre));
        }

        [Fact]
        public void ParametroListaDetalleYGuarda()
        {
            // The list includes the seeded parameter key.
            Assert.Contains("PasswordUsuarioAutomatico", e.Datos(HttpMethod.Get, "/api/parametro")["data"].Select(p => (string)p["Clave"]));
            // Unlike most details here, "parametro" comes as an object, not as JSON text.
            // Parameter 2 is seeded with the key URLSistema.
            var parametro = e.Datos(HttpMethod.Get, "/api/parametro/detalle?parametroId=2")["parametro"].ToObject<Parametro>();
            Assert.Equal("URLSistema", parametro.Clave);
            // The new value is an absolute https address, which the URL type check accepts.
            parametro.Valor = "https://backend.local/";
            e.Datos(HttpMethod.Post, "/api/parametro", parametro);
            using var c = e.Contexto();
            Assert.Equal("https://backend.local/", c.Parametro.Find(2).Valor);
        }

        [Fact]
        public void PerfilListaDetalleGuardaYElimina()
        {
            var usuario = e.NuevoUsuario("perfil@prueba.com");
            // A permission with a Spanish name, linked to a new screen that has no module.
            var permiso = e.Agregar(new Permiso { Clave = "EDITAR", Activo = true });
            e.Agregar(new PermisoPorIdioma { PermisoId = permiso.PermisoId, IdiomaId = 1, Nombre = "Editar" });
            var permisoPantalla = e.Agregar(new PermisoPorPantalla { PermisoId = permiso.PermisoId, PantallaId = e.Agregar(new Pantalla { Activo = true, Ruta = "/perfil" }).PantallaId });
            using (var c = e.Contexto())
            {
                // Checks that navigation loads work for the new permission link and its
                // translation.
                Assert.Equal("EDITAR", c.PermisoPorPantalla.Include(p => p.Permiso).Single(p => p.PermisoPorPantallaId == permisoPantalla.PermisoPorPantallaId).Permiso.Clave);
                Assert.Equal("es", c.PermisoPorIdioma.Include(p => p.Idioma).Single(p => p.PermisoId == permiso.PermisoId).Idioma.Clave);
            }
            // Adds a user whose user type has no translations, so the profile detail must cope
            // with missing names.
            e.Agregar(new Usuario { TipoUsuario = new TipoUsuario { ExpresionPassword = ".{6,}", Activo = true }, Cuenta = "sintraduccion@prueba.com", Password = "X", Activo = true, IdiomaId = 1, Persona = new Persona { Nombres = "Sin traducción", FechaRegistro = System.DateTime.Now } });
            var perfil = new Perfil { Activo = true, Idioma = new List<PerfilPorIdioma> { new PerfilPorIdioma { IdiomaId = 1, Nombre = "Vendedor" }, new PerfilPorIdioma { IdiomaId = 2, Nombre = "Seller" } } };
            // Creates the profile with one assigned user and one assigned permission link.
            e.Datos(HttpMethod.Post, "/api/perfil", new SavePerfil { Perfil = perfil, UsuariosAsignados = new List<int> { usuario.UsuarioId }, PermisosAsignados = new List<int> { permisoPantalla.PermisoPorPantallaId } });
            // The new id is found through the Spanish name "Vendedor" in the list.
            var perfilId = (short)e.Datos(HttpMethod.Get, "/api/perfil")["perfil"].Single(p => (string)p["Nombre"] == "Vendedor")["PerfilId"];

            var detalle = e.Datos(HttpMethod.Get, "/api/perfil/detalle?perfilId=" + perfilId);
            // The detail lists every user and every permission link, with an Asignado flag. Only
            // this test's user is flagged among the users.
            Assert.True((bool)detalle["usuarios"].Single(p => (int)p["UsuarioId"] == usuario.UsuarioId)["Asignado"]);
            Assert.False((bool)detalle["usuarios"].Single(p => (int)p["UsuarioId"] == 1)["Asignado"]);
            // Passwords are blanked to an empty string in the detail.
            Assert.All(detalle["usuarios"], p => Assert.Equal("", (string)p["Password"]));
            Assert.True((bool)detalle["permisos"].Single(p => (int)p["PermisoPorPantallaId"] == permisoPantalla.PermisoPorPantallaId)["Asignado"]);

            // The detail's perfil field is JSON text, parsed and bound back into a Perfil before
            // it is saved again.
            perfil = Interno(detalle, "perfil").ToObject<Perfil>();
            perfil.Idioma[0].Nombre = "Vendedor senior";
            // The assignments sent replace the stored ones: afterwards only user 1 is linked and
            // no permission remains.
            e.Datos(HttpMethod.Post, "/api/perfil", new SavePerfil { Perfil = perfil, UsuariosAsignados = new List<int> { 1 }, PermisosAsignados = new List<int>() });
            using (var c = e.Contexto())
            {
                Assert.Equal(new[] { 1 }, c.PerfilPorUsuario.Where(p => p.PerfilId == perfilId).Select(p => p.UsuarioId));
                Assert.False(c.PermisoPorPerfil.Any(p => p.PerfilId == perfilId));
                Assert.Contains("Vendedor senior", c.PerfilPorIdioma.Where(p => p.PerfilId == perfilId).Select(p => p.Nombre));
            }

            // Deleting removes the profile and its translations, as the next check confirms.
            Assert.Equal("El registro se eliminó.", (string)e.Llamar(HttpMethod.Delete, "/api/perfil?perfilId=" + perfilId)["mensaje"]);
            using (var c = e.Contexto())
                Assert.False(c.PerfilPorIdioma.Any(p => p.PerfilId == perfilId) || c.Perfil.Any(p => p.PerfilId == perfilId));
        }

        [Fact]
        public void PlantillaCorreoListaDetalleGuardaYEnviaLaPrueba()
        {
            var plantilla = e.Agregar(new PlantillaCorreo { Clave = "Prueba" });
            e.Agregar(new PlantillaCorreoPorIdioma { PlantillaCorreoId = plantilla.PlantillaCorreoId, IdiomaId = 1, Asunto = "Asunto es", HTML = "<p>es</p>" });
            e.Agregar(new PlantillaCorreoPorIdioma { PlantillaCorreoId = plantilla.PlantillaCorreoId, IdiomaId = 2, Asunto = "Subject en", HTML = "<p>en</p>" });
            // A token with a Spanish description, linked to the template below.
            var token = e.Agregar(new Token { Clave = "{Nombre}" });
            e.Agregar(new TokenPorIdioma { TokenId = token.TokenId, IdiomaId = 1, Descripcion = "Nombre del usuario" });
            using (var c = e.Contexto())
                Assert.Equal("es", c.TokenPorIdioma.Include(p => p.Idioma).Single(p => p.TokenId == token.TokenId).Idioma.Clave);
            e.Agregar(new TokenPorPlantillaCorreo { TokenId = token.TokenId, PlantillaCorreoId = plantilla.PlantillaCorreoId });

            // The list shows the subject in language 1.
            Assert.Contains("Asunto es", e.Datos(HttpMethod.Get, "/api/plantillacorreo")["plantillas"].Select(p => (string)p["Asunto"]));
            var detalle = e.Datos(HttpMethod.Get, "/api/plantillacorreo/detalle?plantillaCorreoId=" + plantilla.PlantillaCorreoId);
            // The detail lists the tokens linked to the template, with their descriptions.
            Assert.Equal("Nombre del usuario", (string)detalle["tokens"].Single()["Descripcion"]);
            plantilla = Interno(detalle, "plantilla").ToObject<PlantillaCorreo>();
            // The nested language objects are cleared before saving. Idioma[1] is the English
            // translation, whose subject changes.
            plantilla.Idioma.ForEach(p => p.Idioma = null);
            plantilla.Idioma[1].Asunto = "New subject";
            e.Datos(HttpMethod.Post, "/api/plantillacorreo", plantilla);

            // Empties the captured inbox, so Single below sees only this send.
            e.Smtp.ClearReceivedEmail();
            // With lenguaje "en", both the reply message and the subject are in English. The
            // trailing comma in the recipient list yields no extra address.
            Assert.Equal("The e-mail was sent.", (string)e.Llamar(HttpMethod.Post, "/api/plantillacorreo/correoprueba", new CorreoPrueba { PlantillaCorreoId = plantilla.PlantillaCorreoId, Destinatarios = "uno@prueba.com,dos@prueba.com," }, lenguaje: "en")["mensaje"]);
            var correo = e.Smtp.ReceivedEmail.Single();
            Assert.Equal("New subject", correo.Subject);
            // Both recipients receive the one message.
            Assert.Equal(new[] { "uno@prueba.com", "dos@prueba.com" }, correo.ToAddresses.Select(p => p.Address));
        }

        [Fact]
        public void SubmoduloListaDetalleGuardaYElimina()
        {
            var modulo = NuevoModulo("Módulo con submódulos");
            var pantallaA = e.Agregar(new Pantalla { ModuloId = modulo.ModuloId, Activo = true, Ruta = "/a" });
            var pantallaB = e.Agregar(new Pantalla { ModuloId = modulo.ModuloId, Activo = true, Ruta = "/b" });
            var submodulo = new Submodulo { ModuloId = modulo.ModuloId, Activo = true, Idioma = new List<SubmoduloPorIdioma> { new SubmoduloPorIdioma { IdiomaId = 1, Nombre = "Sub nuevo" } } };
            // The option list puts B before A, so B gets OrdenModulo 1 and A gets 2, as checked
            // below.
            var opciones = new List<OpcionMenu> { new OpcionMenu { TipoModulo = TipoModuloEnum.Pantalla, PantallaId = pantallaB.PantallaId }, new OpcionMenu { TipoModulo = TipoModuloEnum.Pantalla, PantallaId = pantallaA.PantallaId } };
            // Saving the submodule also stores the order numbers of the listed screens.
            e.Datos(HttpMethod.Post, "/api/submodulo", new SaveSubmodulo { Submodulo = submodulo, Pantallas = opciones });

            // The new submodule is found by its Spanish name; the list row carries its module's
            // name.
            var lista = e.Datos(HttpMethod.Get, "/api/submodulo")["submodulo"].Single(p => (string)p["Nombre"] == "Sub nuevo");
            Assert.Equal("Módulo con submódulos", (string)lista["Modulo"]["Nombre"]);
            var id = (short)lista["SubmoduloId"];
            using (var c = e.Contexto())
            {
                Assert.Equal((2, 1), (c.Pantalla.Find(pantallaA.PantallaId).OrdenModulo, c.Pantalla.Find(pantallaB.PantallaId).OrdenModulo));
                // Screen A is attached to the submodule directly in the database, so the detail
                // lists it and the delete is blocked.
                c.Pantalla.Find(pantallaA.PantallaId).SubmoduloId = id;
                c.SaveChanges();
            }
            var detalle = e.Datos(HttpMethod.Get, "/api/submodulo/detalle?submoduloId=" + id);
            // The detail lists only the attached screen, A.
            Assert.Equal(("Pantalla", (int)pantallaA.PantallaId), ((string)detalle["opcionesMenu"].Single()["TipoModuloNombre"], (int)detalle["opcionesMenu"].Single()["PantallaId"]));
            // Both languages come back in the detail although only the Spanish translation was
            // saved.
            Assert.Equal(2, Interno(detalle, "submodulo")["Idioma"].Count());

            // The delete is refused while a screen points at the submodule, and succeeds once that
            // link is set back to null.
            Assert.Equal("No se puede eliminar el registro porque está en uso.", (string)e.Llamar(HttpMethod.Delete, "/api/submodulo?submoduloId=" + id)["mensaje"]);
            using (var c = e.Contexto())
            {
                c.Pantalla.Find(pantallaA.PantallaId).SubmoduloId = null;
                c.SaveChanges();
            }
            Assert.Equal("El registro se eliminó.", (string)e.Llamar(HttpMethod.Delete, "/api/submodulo?submoduloId=" + id)["mensaje"]);
        }

        [Fact]
        public void TipoUsuarioListaDetalleYGuarda()
        {
            // The two seeded types come back in id order.
            Assert.Equal(new[] { "Administrador", "Usuario" }, e.Datos(HttpMethod.Get, "/api/tipousuario")["tipousuario"].OrderBy(p => (short)p["TipoUsuarioId"]).Select(p => (string)p["Nombre"]));
            var tipo = Interno(e.Datos(HttpMethod.Get, "/api/tipousuario/detalle?tipoUsuarioId=2"), "tipousuario").ToObject<TipoUsuario>();
            Assert.Equal(2, tipo.Idioma.Count);
            // 90 passes the session time check, which requires at least 1 for types without a
            // permanent session.
            tipo.TiempoSesion = 90;
            tipo.Idioma.ForEach(p => p.Idioma = null);
            tipo.Idioma.Single(p => p.IdiomaId == 1).Nombre = "Usuario final";
            e.Datos(HttpMethod.Post, "/api/tipousuario", tipo);
            using var c = e.Contexto();
            Assert.Equal(90, c.TipoUsuario.Find((short)2).TiempoSesion);
            // The new Spanish name is read through TipoUsuarioView, which lists one row per type
            // and language.
            Assert.Equal("Usuario final", c.TipoUsuarioView.Single(p => p.TipoUsuarioId == 2 && p.IdiomaId == 1).Nombre);
        }

        [Fact]
        public void UsuarioAdminListaCodigosYDetalle()
        {
            // The key is "Lista", capitalized as the ULista wrapper's property.
            var lista = e.Datos(HttpMethod.Get, "/api/usuarioadmin")["Lista"];
            Assert.Equal("Administrador", (string)lista.Single(p => (int)p["UsuarioId"] == 1)["TipoUsuario"]["Nombre"]);
            // Every password in the list is blanked to an empty string.
            Assert.All(lista, p => Assert.Equal("", (string)p["Password"]));
            // The codigo route answers each of these codes with the same number in estatus.
            foreach (var codigo in new[] { 200, 204, 206, 400, 401, 404, 500 })
                Assert.Equal(codigo, (int)e.Llamar(HttpMethod.Get, "/api/usuarioadmin/codigo/" + codigo)["estatus"]);
            var detalle = e.Datos(HttpMethod.Get, "/api/usuarioadmin/detalle?usuarioId=1");
            // Modelo1 is the user, with the password blanked, and Modelo3 is the user's
            // membership. Modelo2 holds two entries.
            Assert.Equal((Entorno.Admin, "", 1), ((string)detalle["Modelo1"]["Cuenta"], (string)detalle["Modelo1"]["Password"], (int)detalle["Modelo3"]["MembresiaId"]));
            Assert.Equal(2, detalle["Modelo2"].Count());
            var nuevo = e.Datos(HttpMethod.Get, "/api/usuarioadmin/detalle?usuarioId=0")["Modelo1"];
            // usuarioId 0 returns a blank, active user.
            Assert.Equal((0, true), ((int)nuevo["UsuarioId"], (bool)nuevo["Activo"]));
        }

        [Fact]
        public void UsuarioAdminAltaConCorreoEdicionReinicioYBaja()
        {
            e.Smtp.ClearReceivedEmail();
            // A new user with membership 1 and user type 2, and no password: the service generates
            // one and mails it.
            var alta = new UsuarioModeloEdicion { Cuenta = "alta@prueba.com", Activo = true, Persona = new Persona { Nombres = "Alta" }, MembresiaPorUsuario = new MembresiaPorUsuario { MembresiaId = 1, TipoUsuarioId = 2 } };
            Assert.Equal("La información se guardó correctamente.", (string)e.Llamar(HttpMethod.Post, "/api/usuarioadmin", alta)["mensaje"]);
            // The generated password is read back from the mail: six word characters after
            // "contraseña ", followed by a period.
            var html = e.Smtp.ReceivedEmail.Single().MessageParts[0].BodyData;
            var password = System.Text.RegularExpressions.Regex.Match(html, "contraseña (\\w{6})\\.").Groups[1].Value;
            Assert.Contains("Hola Alta, tu cuenta es alta@prueba.com", html);
            // The mail also carries the system URL.
            Assert.Contains("Entra en http://127.0.0.1:8023/", html);
            Usuario usuario;
            using (var c = e.Contexto())
            {
                usuario = c.Usuario.Single(p => p.Cuenta == "alta@prueba.com");
                // The stored password is the uppercase hex MD5 of the mailed one,
                // ReiniciarPassword is set, and TipoUsuarioId comes from the membership.
                Assert.Equal((Helper.CalculateMD5Hash(password), true, (short)2), (usuario.Password, usuario.ReiniciarPassword, usuario.TipoUsuarioId));
                // A type 2 user gets exactly one profile, 9.
                Assert.Equal(new short[] { 9 }, c.PerfilPorUsuario.Where(p => p.UsuarioId == usuario.UsuarioId).Select(p => p.PerfilId));
            }

            // Editing changes the account, deactivates the user and switches the membership to
            // type 1.
            var edicion = new UsuarioModeloEdicion { UsuarioId = usuario.UsuarioId, Cuenta = "cambiada@prueba.com", Activo = false, Persona = new Persona { PersonaId = usuario.PersonaId, Nombres = "Editada" }, MembresiaPorUsuario = new MembresiaPorUsuario { TipoUsuarioId = 1 } };
            e.Datos(HttpMethod.Post, "/api/usuarioadmin", edicion);
            using (var c = e.Contexto())
            {
                Assert.Equal(("cambiada@prueba.com", false), (c.Usuario.Find(usuario.UsuarioId).Cuenta, c.Usuario.Find(usuario.UsuarioId).Activo));
                Assert.Equal(1, c.MembresiaPorUsuario.Single(p => p.UsuarioId == usuario.UsuarioId).TipoUsuarioId);
                // Moving to type 1 adds profile 10.
                Assert.Contains((short)10, c.PerfilPorUsuario.Where(p => p.UsuarioId == usuario.UsuarioId).Select(p => p.PerfilId));
            }
            edicion.Activo = true;
            edicion.MembresiaPorUsuario.TipoUsuarioId = 2;
            // Moving back to type 2 removes profile 10 again.
            e.Datos(HttpMethod.Post, "/api/usuarioadmin", edicion);
            using (var c = e.Contexto())
                Assert.DoesNotContain((short)10, c.PerfilPorUsuario.Where(p => p.UsuarioId == usuario.UsuarioId).Select(p => p.PerfilId));
            // A null membership is also accepted on edit.
            edicion.MembresiaPorUsuario = null;
            e.Datos(HttpMethod.Post, "/api/usuarioadmin", edicion);
            edicion.Cuenta = Entorno.Admin;
            // Taking another user's account is refused with the raw key CuentaRepetida from the
            // user check, not with a translated text.
            Assert.Equal("CuentaRepetida", (string)e.Llamar(HttpMethod.Post, "/api/usuarioadmin", edicion)["mensaje"]);

            // The reset stores the sent value as Password and sets ReiniciarPassword, as the next
            // check reads back.
            Assert.Equal("La contraseña se reinició.", (string)e.Llamar(HttpMethod.Put, "/api/usuarioadmin/reiniciarpassword", new UsuarioAdmin { UsuarioId = usuario.UsuarioId, Password = "NUEVA" })["mensaje"]);
            using (var c = e.Contexto())
                Assert.Equal(("NUEVA", true), (c.Usuario.Find(usuario.UsuarioId).Password, c.Usuario.Find(usuario.UsuarioId).ReiniciarPassword));

            // Deleting the user also removes its Persona row.
            Assert.Equal("El registro se eliminó.", (string)e.Llamar(HttpMethod.Delete, "/api/usuarioadmin?usuarioId=" + usuario.UsuarioId)["mensaje"]);
            using (var c = e.Contexto())
                Assert.False(c.Usuario.Any(p => p.UsuarioId == usuario.UsuarioId) || c.Persona.Any(p => p.PersonaId == usuario.PersonaId));
        }

        [Fact]
        public void SinServidorDeCorreoElAltaRespondeErrorCorreoYNoSeGuarda()
        {
            // Pointing the shared mail configuration at port 1 makes the send fail, so
            // EnviarCorreoElectronico returns false. Configuracion is read on every send, so the
            // change applies at once.
            var puerto = HelperCorreo.Configuracion["Puerto"];
            HelperCorreo.Configuracion["Puerto"] = "1";
            try
            {
                var alta = new UsuarioModeloEdicion { Cuenta = "sincorreo@prueba.com", Activo = true, Persona = new Persona { Nombres = "Sin correo" }, MembresiaPorUsuario = new MembresiaPorUsuario { MembresiaId = 1, TipoUsuarioId = 2 } };
                // The failed mail is reported with its own message.
                Assert.Equal("No se pudo enviar el correo electrónico.", (string)e.Llamar(HttpMethod.Post, "/api/usuarioadmin", alta)["mensaje"]);
            }
            finally
            {
                // Restoring the port in finally keeps mail working for the other tests in the
                // collection, even when the assertion fails.
                HelperCorreo.Configuracion["Puerto"] = puerto;
            }
            using var c = e.Contexto();
            // When the mail fails, the new user is not stored.
            Assert.False(c.Usuario.Any(p => p.Cuenta == "sincorreo@prueba.com"));
        }
    }
}

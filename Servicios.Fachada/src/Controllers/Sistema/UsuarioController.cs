/*
 * An ASP.NET Core API controller that serves the signed-in user's own data: permissions with a
 * localized navigation menu, the other users sharing their membership, editable profile and logo
 * data, plus updates to password, profile, logos, language and session state. Every action
 * identifies the caller from the request headers through
 * RequestAutentificacion.GetUsuarioPeticion. The write actions first pass the request and the
 * shared response object to ProcesarPeticion, then decode the body with the Encriptacion value
 * read from that response. Each action catches any exception and returns response.Error with its
 * message. Permiso drives GetDatosUsuario, which builds the menu tree from OpcionModulo,
 * OpcionSubmodulo and OpcionPantalla.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Security;
using Servicios.Datos;
using Servicios.Entidad;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Http;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Configuration;

namespace Servicios.Fachada.Controllers.Sistema
{
    /// <summary>
    /// Actions resolve under api/Usuario. The [action] routes take the method name and the rest use
    /// fixed segments, so "edicion" is shared by GET Edicion and POST PostUsuario and told apart by
    /// verb.
    /// </summary>
    [Route("api/[controller]")]
    public class UsuarioController : Controller
    {
        #region Constructor

        /// <summary>
        /// EF Core context used by every action. Each SaveChanges commits on its own, so in actions
        /// with several saves the earlier steps stay written if a later step throws.
        /// </summary>
        private readonly AccesoDatos DbContext;
        /// <summary>
        /// Resolves resource keys such as "DatoNoEncontrado" and "SesionCerrada" into response
        /// messages. PostUsuario's field validation messages are literal strings instead.
        /// </summary>
        private readonly IStringLocalizer localizacion;
        /// <summary>
        /// Built once per controller instance. ProcesarPeticion receives it before its Encriptacion
        /// value is read to decode request bodies, so that call must come first in each write
        /// action.
        /// </summary>
        private Security.Response response;
        private Security.Firewall firewall;
        /// <summary>
        /// Supplies "logoRestAPIUrl", the base for avatar and logo URLs, and "edicionLogoAPI",
        /// which is passed to the client in Edicion.
        /// </summary>
        private readonly IConfiguration _config;

        public UsuarioController(AccesoDatos DbContext, IStringLocalizer<UsuarioController> localizacion, IConfiguration config)
        {
            _config = config;
            this.DbContext = DbContext;
            this.localizacion = localizacion;
            response = new Security.Response();
            firewall = new Firewall();
        }

        #region Variables Globales
        /// <summary>
        /// Parámetro necesario para crear el token.
        /// </summary>
        private const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
        #endregion

        #region Consultas

        /// <summary>
        /// Obtiene los permisos y los datos del usuario
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("[action]")]
        public ActionResult<Security.Response> Permiso()
        {
            try
            {
                // The caller's UsuarioId and Token come only from the request headers; everything
                // below is scoped by them.
                UsuarioToken usuarioToken = RequestAutentificacion.GetUsuarioPeticion(Request.Headers);

                // A caller who is masquerading has UsuarioEnmascaradoId set, and permissions are
                // then taken from the masked user. Example: user 5 with UsuarioEnmascaradoId 12
                // gives 12, while user 5 with a null value gives 5. If no row matches,
                // FirstOrDefault yields 0 and no profiles are found.
                int usuarioId = DbContext.Usuario.Where(p => p.UsuarioId == usuarioToken.UsuarioId).Select(p => p.UsuarioEnmascaradoId == null ? p.UsuarioId : p.UsuarioEnmascaradoId ?? 0).FirstOrDefault();

                // Only profiles whose Perfil is active contribute permissions.
                var perfiles = DbContext.PerfilPorUsuario.Include(p => p.Perfil).Where(p => p.UsuarioId == usuarioId && p.Perfil.Activo).Select(p => p.PerfilId).ToList();
                // Distinct removes ids granted by more than one profile. The same list is both
                // returned and used to filter the menu.
                var permisos = DbContext.PermisoPorPerfil.Where(p => perfiles.Contains(p.PerfilId)).Select(p => p.PermisoPorPantallaId).Distinct().ToList();
                // Receives the caller's own id rather than the masked one. GetDatosUsuario
                // resolves masking itself so it can show both identities.
                var usuario = GetDatosUsuario(usuarioToken.UsuarioId, usuarioToken.Token, permisos);
                return response.Ok("", new { listapermisos = permisos, usuario = usuario });
            }
            catch (Exception ex)
            {
                return response.Error(ex.Message);
            }
        }

        /// <summary>
        /// Muestra los demás usuarios de la membresía del usuario
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("membresia")]
        public ActionResult<Security.Response> UsuarioMembresia()
        {
            try
            {
                UsuarioToken usuarioToken = RequestAutentificacion.GetUsuarioPeticion(Request.Headers);

                // Follows the chain from caller to membership link to membership to the other
                // links. Only the first membership link is used if the user has several.
                var usuario = DbContext.Usuario.Include(p => p.Persona).Where(p => p.UsuarioId == usuarioToken.UsuarioId).FirstOrDefault();

                var membresiaPorUsuario = DbContext.MembresiaPorUsuario.Where(p => p.UsuarioId == usuario.UsuarioId).FirstOrDefault();

                var membresia = DbContext.Membresia.Where(p => p.MembresiaId == membresiaPorUsuario.MembresiaId).FirstOrDefault();

                // Every other user linked to the same membership; the caller is excluded.
                var membresias = DbContext.MembresiaPorUsuario.Where(p => p.MembresiaId == membresia.MembresiaId).Where(p => p.UsuarioId != usuario.UsuarioId).ToList();

                List<UsuarioDTO> listaUsuarios = new List<UsuarioDTO>();
                var valorApi = _config.GetValue<string>("logoRestAPIUrl");
                string token = Request.Headers["Authorization"];
                // The "st" query parameter on image URLs is the Authorization header reversed
                // character by character. Example: "abc" becomes "cba".
                string tokenInvertido = new string(token.Reverse().ToArray());



                // Runs one Usuario query per member. The membership fields copied below are
                // identical for every entry because they come from the caller's membership.
                membresias.ForEach(membresiaPor =>
                {
                    var usuarioMiembro = DbContext.Usuario.Include(p => p.Persona).Where(p => p.UsuarioId == membresiaPor.UsuarioId).FirstOrDefault();

                    UsuarioDTO usuarioDTO = new UsuarioDTO();
                    usuarioDTO.UsuarioId = usuarioMiembro.UsuarioId;
                    usuarioDTO.PersonaId = usuarioMiembro.PersonaId;
                    usuarioDTO.Cuenta = usuarioMiembro.Cuenta;
                    usuarioDTO.Nombres = usuarioMiembro.Persona.Nombres;
                    usuarioDTO.Apellidos = usuarioMiembro.Persona.Apellidos;
                    // Avatar stays null when no image is stored, instead of producing a URL that
                    // lacks a path.
                    if (usuarioMiembro.Persona.Avatar != null)
                    {
                        usuarioDTO.Avatar = valorApi + usuarioMiembro.Persona.Avatar + "?st=" + tokenInvertido;
                    }

                    usuarioDTO.Telefono = usuarioMiembro.Persona.Telefono;
                    usuarioDTO.NombreEmpresa = usuarioMiembro.Persona.NombreEmpresa;
                    // Here the contract-number field is taken from Persona, whereas Edicion fills
                    // the same field from membresia.Codigo.
                    usuarioDTO.NoContratoMelvetix = usuarioMiembro.Persona.NoContratoMelvetix;
                    usuarioDTO.GiroEmpresa = usuarioMiembro.Persona.GiroEmpresa;
                    usuarioDTO.MembresiaPorUsuarioId = membresiaPor.MembresiaPorUsuarioId;
                    usuarioDTO.TipoUsuarioId = membresiaPor.TipoUsuarioId;
                    usuarioDTO.MembresiaId = membresia.MembresiaId;
                    usuarioDTO.TipoMembresiaId = membresia.TipoMembresiaId;
                    usuarioDTO.TipoMembresia = membresia.TipoMembresia;
                    usuarioDTO.Codigo = membresia.Codigo;
                    usuarioDTO.SolicitudCambio = membresia.SolicitudCambio;
                    usuarioDTO.FechaSolicitudCambio = membresia.FechaSolicitudCambio;
                    usuarioDTO.FechaActivo = membresia.FechaActivo;
                    usuarioDTO.Activo = usuarioMiembro.Activo;

                    listaUsuarios.Add(usuarioDTO);
                });


                return response.Ok("", listaUsuarios);
            }
            catch (Exception ex)
            {
                return response.Error(ex.Message);
            }
        }

        /// <summary>
        /// Obtiene los datos de edición del usuario
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("edicion")]
        public ActionResult<Security.Response> Edicion()
        {
            try
            {
                UsuarioToken usuarioToken = RequestAutentificacion.GetUsuarioPeticion(Request.Headers);

                var usuario = DbContext.Usuario.Include(p => p.Persona).Where(p => p.UsuarioId == usuarioToken.UsuarioId).FirstOrDefault();

                // Same lookup chain as UsuarioMembresia, based on the caller's first membership
                // link.
                var membresiaPorUsuario = DbContext.MembresiaPorUsuario.Where(p => p.UsuarioId == usuario.UsuarioId).FirstOrDefault();

                var membresia = DbContext.Membresia.Where(p => p.MembresiaId == membresiaPorUsuario.MembresiaId).FirstOrDefault();
                var logos = DbContext.LogotipoPorMembresia.Where(p => p.MembresiaId == membresia.MembresiaId).ToList();

                var logotipos = new List<LogotipoPorMembresia>();
                var valorApi = _config.GetValue<string>("logoRestAPIUrl");
                string token = Request.Headers["Authorization"];
                string tokenInvertido = new string(token.Reverse().ToArray());
                foreach (var logo in logos)
                {
                    // The URL is rewritten on the loaded entity instances, which are then returned
                    // to the client inside the DTO.
                    logo.URL = valorApi + logo.URL + "?st=" + tokenInvertido;
                    logotipos.Add(logo);
                }

                // For links with TipoUsuarioId 1, this makes sure the caller holds profile 10 and
                // inserts the PerfilPorUsuario row when it is missing. Repeated calls do not
                // duplicate the row because it is checked first.
                if (membresiaPorUsuario.TipoUsuarioId == 1)
                {
                    var datousuario = DbContext.PerfilPorUsuario.Where(p => p.UsuarioId == usuario.UsuarioId).Where(p => p.PerfilId == 10).FirstOrDefault();
                    if (datousuario == null)
                    {
                        PerfilPorUsuario newdatousuario = new PerfilPorUsuario();
                        newdatousuario.UsuarioId = usuario.UsuarioId;
                        newdatousuario.PerfilId = 10;
                        DbContext.Add(newdatousuario);
                        DbContext.SaveChanges();
                    }
                }


                // Sent to the client as EdicionPostRestAPIURL.
                var URL = _config.GetValue<string>("edicionLogoAPI");

                UsuarioDTO usuarioDTO = new UsuarioDTO();
                usuarioDTO.UsuarioId = usuario.UsuarioId;
                usuarioDTO.PersonaId = usuario.PersonaId;
                usuarioDTO.Cuenta = usuario.Cuenta;
                usuarioDTO.Nombres = usuario.Persona.Nombres;
                usuarioDTO.Apellidos = usuario.Persona.Apellidos;
                usuarioDTO.EdicionPostRestAPIURL = URL;
                if (usuario.Persona.Avatar != null)
                {
                    usuarioDTO.Avatar = valorApi + usuario.Persona.Avatar + "?st=" + tokenInvertido;
                }

                usuarioDTO.Telefono = usuario.Persona.Telefono;
                usuarioDTO.NombreEmpresa = usuario.Persona.NombreEmpresa;
                usuarioDTO.NoContratoMelvetix = membresia.Codigo;
                usuarioDTO.GiroEmpresa = usuario.Persona.GiroEmpresa;
                usuarioDTO.MembresiaPorUsuarioId = membresiaPorUsuario.MembresiaPorUsuarioId;
                usuarioDTO.TipoUsuarioId = membresiaPorUsuario.TipoUsuarioId;
                usuarioDTO.MembresiaId = membresia.MembresiaId;
                usuarioDTO.TipoMembresiaId = membresia.TipoMembresiaId;
                usuarioDTO.TipoMembresia = membresia.TipoMembresia;
                usuarioDTO.Codigo = membresia.Codigo;
                usuarioDTO.SolicitudCambio = membresia.SolicitudCambio;
                usuarioDTO.FechaSolicitudCambio = membresia.FechaSolicitudCambio;
                usuarioDTO.FechaActivo = membresia.FechaActivo;
                usuarioDTO.Logotipos = logotipos;
                // The full catalogue of membership types, sent alongside the user's current
                // TipoMembresiaId.
                usuarioDTO.membresias = DbContext.TipoMembresia.ToList();


                return response.Ok("", usuarioDTO);
            }
            catch (Exception ex)
            {
                return response.Error(ex.Message);
            }
        }

        /// <summary>
        /// Obtiene los datos del usuario con sus configuraciones
        /// </summary>
        /// <param name="usuarioId"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public UsuarioLogin GetDatosUsuario(int usuarioId, string token, List<int> permisosPorPantalla)
        {
            #region Datos de Usuario

            // Loads the user with their Persona, the masked user with that user's Persona, and the
            // language. If no row exists, usuario is null and the next line throws, which the
            // caller's catch turns into an error response.
            var usuario = DbContext.Usuario.Where(p => p.UsuarioId == usuarioId).Include(p => p.Persona).Include(p => p.UsuarioEnmascarado).ThenInclude(p => p.Persona).Include(p => p.Idioma).FirstOrDefault();

            bool enmascarado = usuario.UsuarioEnmascaradoId != null;

            List<string> nomAux = new List<string>();
            // Display name parts come from the masked person while masking. Empty parts are
            // dropped so the join adds no stray space. Example: Nombres "Ana" and a null Apellidos
            // give "Ana".
            nomAux.Add(enmascarado ? usuario.UsuarioEnmascarado.Persona.Nombres : usuario.Persona.Nombres);
            nomAux.Add(enmascarado ? usuario.UsuarioEnmascarado.Persona.Apellidos : usuario.Persona.Apellidos);
            nomAux = nomAux.Where(p => !string.IsNullOrEmpty(p)).ToList();

            List<string> nomAux2 = new List<string>();
            // NombreUsuario always comes from the caller's own person, even while masking.
            nomAux2.Add(usuario.Persona.Nombres);
            nomAux2.Add(usuario.Persona.Apellidos);
            nomAux2 = nomAux2.Where(p => !string.IsNullOrEmpty(p)).ToList();
            // User type row localized to the user's language; null when no row matches that
            // combination.
            var tipoUsuario = DbContext.TipoUsuarioView.Where(p => p.TipoUsuarioId == usuario.TipoUsuarioId && p.IdiomaId == usuario.IdiomaId).FirstOrDefault();

            // UsuarioId and Cuenta reflect the masked identity when masking. ReiniciarPassword,
            // Idioma and NombreUsuario always reflect the real caller.
            var usuarioLogin = new UsuarioLogin
            {
                UsuarioId = enmascarado ? usuario.UsuarioEnmascarado.UsuarioId : usuario.UsuarioId,
                Cuenta = enmascarado ? usuario.UsuarioEnmascarado.Cuenta : usuario.Cuenta,
                Nombre = string.Join(" ", nomAux),
                ReiniciarPassword = usuario.ReiniciarPassword,
                Enmascarado = enmascarado,
                Idioma = usuario.Idioma.Clave,
                Token = token,
                NombreUsuario = string.Join(" ", nomAux2),
                TipoUsuario = tipoUsuario
            };
            #endregion
            #region Procesar el Menú

            List<OpcionMenu> opcionesMenu = new List<OpcionMenu>();
            // Screens that have any permission defined at all. Screens absent from this list need
            // no permission and are shown to everyone.
            List<short> pantallasConPermisos = DbContext.PermisoPorPantalla.Select(p => p.PantallaId).Distinct().ToList();
            // Screens for which the caller holds at least one of the permission ids passed in.
            List<short> pantallasUsuario = DbContext.PermisoPorPantalla.Where(p => permisosPorPantalla.Contains(p.PermisoPorPantallaId)).Select(p => p.PantallaId).Distinct().ToList();
            // Id of the module flagged BarraLateral; its screens become top-level entries. This is
            // 0 when no module has the flag.
            short SideBar = DbContext.Modulo.Where(p => p.BarraLateral).Select(p => p.ModuloId).FirstOrDefault();
            // Top-level module entries exclude the sidebar module and any start-screen module.
            var modulos = DbContext.Modulo.Where(p => p.Activo && !p.BarraLateral && !p.PantallaInicio).ToList();
            // A screen is visible when it is active and either granted or unrestricted. Example:
            // screen 7 has permissions defined but the caller holds none, so it is excluded;
            // screen 9 has no permissions defined, so it is included.
            var pantallas = DbContext.Pantalla.Where(p => p.Activo && (pantallasUsuario.Contains(p.PantallaId) || !pantallasConPermisos.Contains(p.PantallaId))).ToList();
            var submodulos = new List<Submodulo>();

            // One entry per module, each with its own translation query.
            modulos.ForEach(modulo => opcionesMenu.Add(OpcionModulo(modulo, usuario.Idioma.IdiomaId)));

            //Se agregan las pantallas sueltas (fuera de modulos)
            pantallas
                .Where(p => p.ModuloId == SideBar).ToList()
                .ForEach(pantalla => opcionesMenu.Add(OpcionPantalla(pantalla, usuario.Idioma.IdiomaId)));

            // Modules and sidebar screens share a single ordering: modules sort by Orden and
            // screens by OrdenModulo, both copied into Orden.
            opcionesMenu = opcionesMenu.OrderBy(p => p.Orden).ToList();

            opcionesMenu.ForEach(opcion =>
            {
                // Every entry needs an initialized SubMenu, because the filters below read
                // SubMenu.Count.
                opcion.SubMenu = new List<OpcionMenu>();

                //Agregar los submodulos
                if (opcion.TipoModulo == TipoModuloEnum.Modulo)
                {
                    // Module entries carry the ModuloId in PantallaId (set by OpcionModulo), so it
                    // is compared with ModuloId here. The shared submodulos list is replaced on
                    // each iteration.
                    submodulos = DbContext.Submodulo.Where(p => p.ModuloId == opcion.PantallaId && p.Activo).ToList();
                    submodulos.ForEach(submodulo => opcion.SubMenu.Add(OpcionSubmodulo(submodulo, usuario.Idioma.IdiomaId)));

                    // Se agregan las pantallas sueltas (fuera de submódulos)
                    pantallas.Where(p => p.ModuloId == opcion.PantallaId && p.SubmoduloId == null)
                    .ToList().ForEach(pantalla => opcion.SubMenu.Add(OpcionPantalla(pantalla, usuario.Idioma.IdiomaId)));
                    // Submodules and the module's loose screens are interleaved by their own Orden
                    // values.
                    opcion.SubMenu = opcion.SubMenu.OrderBy(p => p.Orden).ToList();

                    // Se itera el submenú para colocar las Pantallas
                    opcion.SubMenu.ForEach(submenu =>
                    {
                        // Initialized for every child, screens included, so the emptiness filter
                        // below can read Count without a null check.
                        submenu.SubMenu = new List<OpcionMenu>();

                        pantallas.Where(p => p.SubmoduloId == submenu.PantallaId)
                        .ToList().ForEach(pantalla => submenu.SubMenu.Add(OpcionPantalla(pantalla, usuario.Idioma.IdiomaId)));
                        submenu.SubMenu = submenu.SubMenu.OrderBy(p => p.Orden).ToList();
                    });
                }

                // Keeps screen children and drops submodules left with no visible screen. Example:
                // a submodule whose only screen was filtered out at 268 disappears.
                opcion.SubMenu = opcion.SubMenu.Where(p => p.TipoModulo == TipoModuloEnum.Pantalla || p.SubMenu.Count > 0).ToList();
            });

            // Se eliminan los módulos vacíos
            opcionesMenu = opcionesMenu.Where(p => p.TipoModulo == TipoModuloEnum.Pantalla || p.SubMenu.Count > 0).ToList();

            // Modules that end up with no visible children were removed just above, so only
            // reachable entries are returned.
            usuarioLogin.OpcionesMenu = opcionesMenu;

            #endregion

            return usuarioLogin;
        }

        /// <summary>
        /// The title is empty when the screen has no translation for the language. The screen's
        /// OrdenModulo becomes its sort key among siblings.
        /// </summary>
        public OpcionMenu OpcionPantalla(Pantalla pantalla, int idiomaId)
        {
            var pantallaPorIdioma = DbContext.PantallaPorIdioma.Where(p => p.PantallaId == pantalla.PantallaId && p.IdiomaId == idiomaId).FirstOrDefault();

            return new OpcionMenu
            {
                PantallaId = pantalla.PantallaId,
                TipoModulo = TipoModuloEnum.Pantalla,
                Ruta = pantalla.Ruta,
                Titulo = pantallaPorIdioma == null ? string.Empty : pantallaPorIdioma.Nombre,
                Icono = pantalla.Icono,
                PantallaInicio = pantalla.PantallaInicio,
                TipoIconoId = pantalla.TipoIconoId,
                Orden = pantalla.OrdenModulo,
                OrdenInicio = pantalla.OrdenInicio
            };
        }

        /// <summary>
        /// PantallaId holds the SubmoduloId, and GetDatosUsuario matches it against
        /// Pantalla.SubmoduloId.
        /// </summary>
        public OpcionMenu OpcionSubmodulo(Submodulo submodulo, short idiomaId)
        {
            var submoduloPorIdioma = DbContext.SubmoduloPorIdioma.Where(p => p.SubmoduloId == submodulo.SubmoduloId && p.IdiomaId == idiomaId).FirstOrDefault();

            return new OpcionMenu
            {
                PantallaId = submodulo.SubmoduloId,
                TipoModulo = TipoModuloEnum.Submodulo,
                Titulo = submoduloPorIdioma == null ? string.Empty : submoduloPorIdioma.Nombre,
                Icono = submodulo.Icono,
                TipoIconoId = submodulo.TipoIconoId,
                Orden = submodulo.Orden
            };
        }

        /// <summary>
        /// PantallaId holds the ModuloId; the title is empty when no translation exists for the
        /// language.
        /// </summary>
        public OpcionMenu OpcionModulo(Modulo modulo, short idiomaId)
        {
            var moduloPorIdioma = DbContext.ModuloPorIdioma.Where(p => p.ModuloId == modulo.ModuloId && p.IdiomaId == idiomaId).FirstOrDefault();
            return new OpcionMenu
            {
                PantallaId = modulo.ModuloId,
                TipoModulo = TipoModuloEnum.Modulo,
                Titulo = moduloPorIdioma == null ? string.Empty : moduloPorIdioma.Nombre,
                Icono = modulo.Icono,
                TipoIconoId = modulo.TipoIconoId,
                Orden = modulo.Orden
            };
        }
        #endregion
        #region Operaciones

        /// <summary>
        /// Cambiar contraseña por la que el usuario elija
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPut, Route("[action]")]
        public ActionResult<Security.Response> CambiarPassword([FromBody] Security.RequestInterface request)
        {
            try
            {
                // Must precede GetData, which reads response.Encriptacion after this call.
                RequestAutentificacion.ProcesarPeticion(Request, response);
                UsuarioToken usuarioToken = RequestAutentificacion.GetUsuarioPeticion(Request.Headers);
                CambiarPassword datos = request.GetData<CambiarPassword>(response.Encriptacion);

                Usuario registro = DbContext.Usuario.Where(p => p.UsuarioId == usuarioToken.UsuarioId).FirstOrDefault();

                if (registro == null)
                    return response.Error(localizacion["DatoNoEncontradoCambioPassword"]);

                //Se verifica si la contraseña actual es correcta
                if (registro.Password.ToLower() != datos.Actual)
                    return response.Error(localizacion["PasswordIncorrecto"]);
                // This comparison is exact, unlike the check above, which lowercases the stored
                // value before comparing it with Actual.
                if (registro.Password == datos.Nuevo)
                    return response.Error(localizacion["PasswordRepetido"]);
                if (datos.Nuevo != datos.Repetir)
                    return response.Error(localizacion["PasswordRepetidoIncorrecto"]);

                registro.Password = datos.Nuevo;
                // Clearing the flag makes GetDatosUsuario report ReiniciarPassword as false from
                // now on.
                registro.ReiniciarPassword = false;
                DbContext.Update(registro);
                DbContext.SaveChanges();

                return response.Ok(localizacion["PasswordCambiado"], null);
            }
            catch (Exception e)
            {
                return response.Error(e.Message);
            }
        }



        /// <summary>
        /// Actualiza los datos del usuario
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost, Route("edicion")]
        public ActionResult<Security.Response> PostUsuario([FromBody] Security.RequestInterface request)
        {
            try
            {
                RequestAutentificacion.ProcesarPeticion(Request, response);
                UsuarioDTO datos = request.GetData<UsuarioDTO>(response.Encriptacion);
                UsuarioToken usuarioToken = RequestAutentificacion.GetUsuarioPeticion(Request.Headers);

                // The caller's first membership link defines which membership may be edited.
                var membresiaPorUsuario = DbContext.MembresiaPorUsuario.Where(p => p.UsuarioId == usuarioToken.UsuarioId).FirstOrDefault();

                if (membresiaPorUsuario == null)
                    return response.Error(this.localizacion["DatoNoEncontrado"]);

                // The person to edit comes from the body's PersonaId. The next check requires that
                // person to belong to some user in the caller's membership, so any member's
                // profile may be edited.
                Persona newpersona = DbContext.Persona.Where(p => p.PersonaId == datos.PersonaId).FirstOrDefault();

                if (newpersona == null)
                    return response.Error(this.localizacion["DatoNoEncontrado"]);

                bool personaEnMembresia = DbContext.MembresiaPorUsuario.Include(p => p.Usuario).Any(p => p.MembresiaId == membresiaPorUsuario.MembresiaId && p.Usuario.PersonaId == newpersona.PersonaId);

                if (!personaEnMembresia)
                    return response.Error(this.localizacion["DatoNoEncontrado"]);

                // Matches only when the body's MembresiaId equals the caller's own membership.
                Membresia membresia = DbContext.Membresia.Where(p => p.MembresiaId == datos.MembresiaId && p.MembresiaId == membresiaPorUsuario.MembresiaId).FirstOrDefault();

                if (membresia == null)
                    return response.Error(this.localizacion["DatoNoEncontrado"]);

                // The company, contract and membership-type fields are required only for callers
                // whose link has TipoUsuarioId 1. A TipoMembresiaId of 0 counts as missing.
                if (membresiaPorUsuario.TipoUsuarioId == 1)
                {
                    if (datos.NombreEmpresa == null)
                        return response.Error("Debes proporcionar un nombre de empresa");
                    if (datos.GiroEmpresa == null)
                        return response.Error("Debes proporcionar un giro de empresa");
                    if (datos.NoContratoMelvetix == null)
                        return response.Error("Debes proporcionar un número de contrato");
                    if (datos.TipoMembresiaId == 0)
                        return response.Error("Debes proporcionar un tipo de membresía");
                }

                // A null value is rejected, but an empty string passes.
                if (datos.Nombres == null)
                    return response.Error("Debes proporcionar los nombres");
                if (datos.Apellidos == null)
                    return response.Error("Debes proporcionar los apellidos");

                // Telefono, Avatar and the company fields are overwritten with whatever the body
                // holds, null included.
                newpersona.Nombres = datos.Nombres;
                newpersona.Apellidos = datos.Apellidos;
                newpersona.Telefono = datos.Telefono;
                newpersona.NoContratoMelvetix = datos.NoContratoMelvetix;
                newpersona.NombreEmpresa = datos.NombreEmpresa;
                newpersona.GiroEmpresa = datos.GiroEmpresa;
                newpersona.Avatar = datos.Avatar;

                DbContext.Update(newpersona);
                DbContext.SaveChanges();

                // The exclusion uses the body's UsuarioId, not the caller's.
                var membresiasPersonas = DbContext.MembresiaPorUsuario.Include(p => p.Usuario).Where(p => p.MembresiaId == membresia.MembresiaId).Where(p => p.UsuarioId != datos.UsuarioId).ToList();
                // For TipoUsuarioId 1 callers, the company name and line of business are copied to
                // every other member's Persona, with one save per member.
                if (membresiaPorUsuario.TipoUsuarioId == 1)
                    foreach (var membresiaPor in membresiasPersonas)
                    {
                        var persona = DbContext.Persona.Where(p => p.PersonaId == membresiaPor.Usuario.PersonaId).FirstOrDefault();
                        persona.NombreEmpresa = datos.NombreEmpresa;
                        persona.GiroEmpresa = datos.GiroEmpresa;
                        DbContext.Update(persona);
                        DbContext.SaveChanges();
                    }

                // A type change is recorded as a request: the old type goes to
                // TipoMembresiaIdAnterior, SolicitudCambio is set, and the local server time is
                // stored.
                if (membresiaPorUsuario.TipoUsuarioId == 1 && datos.TipoMembresiaId != membresia.TipoMembresiaId)
                {
                    membresia.TipoMembresiaIdAnterior = membresia.TipoMembresiaId;
                    membresia.TipoMembresiaId = datos.TipoMembresiaId;
                    membresia.SolicitudCambio = true;
                    membresia.FechaSolicitudCambio = System.DateTime.Now;
                    DbContext.Update(membresia);
                    DbContext.SaveChanges();
                }

                // A null Logotipos list throws here. The profile and membership changes above are
                // already saved, and the catch returns an error.
                foreach (var logo in datos.Logotipos)
                {
                    // A logo with a nonzero id is skipped unless that row belongs to this
                    // membership. An id of 0 means a new logo.
                    if (logo.LogotipoPorMembresiaId != 0 && !DbContext.LogotipoPorMembresia.Any(p => p.LogotipoPorMembresiaId == logo.LogotipoPorMembresiaId && p.MembresiaId == membresia.MembresiaId))
                        continue;

                    // Forces every processed logo onto the caller's membership, whatever the body
                    // says.
                    logo.MembresiaId = membresia.MembresiaId;

                    // The literal URL "remove" marks a logo for deletion instead of being stored.
                    if (logo.URL == "remove")
                    {
                        DbContext.Remove(logo);
                        DbContext.SaveChanges();
                    }
                    else if (logo.LogotipoPorMembresiaId == 0)
                    {
                        DbContext.Add(logo);
                        DbContext.SaveChanges();
                    }
                    else
                    {
                        DbContext.Update(logo);
                        DbContext.SaveChanges();
                    }
                }


                // Returns the decoded body as received, except that each processed logo now
                // carries the membership id.
                return response.Ok("Ok", datos);
            }
            catch (Exception ex)
            {
                return response.Error(ex.Message);
            }
        }

        /// <summary>
        /// Cerrar sesión normal
        /// </summary>
        /// <returns></returns>
        [HttpPut, Route("[action]")]
        public ActionResult<Security.Response> CerrarSesion()
        {
            try
            {
                RequestAutentificacion.ProcesarPeticion(Request, response);
                UsuarioToken usuario = RequestAutentificacion.GetUsuarioPeticion(Request.Headers);

                // Matching both user and token removes only this session, leaving the user's other
                // sessions open.
                Sesion sesion = DbContext.Sesion.Where(p => p.UsuarioId == usuario.UsuarioId && p.Token == usuario.Token).FirstOrDefault();

                //Se eliminan los registros del usuarios en la sesión
                if (sesion != null)
                    DbContext.Sesion.Remove(sesion);
                // Runs even when no row matched, so the response is Ok in both cases.
                DbContext.SaveChanges();
                return response.Ok(localizacion["SesionCerrada"], null);
            }
            catch (Exception ex)
            {
                return response.Error(ex.Message);
            }
        }

        /// <summary>
        /// Cerrar sesión enmascarado
        /// </summary>
        /// <returns></returns>
        [HttpPut, Route("[action]")]
        public ActionResult<Security.Response> CerrarSesionEnmascarado()
        {
            try
            {
                RequestAutentificacion.ProcesarPeticion(Request, response);
                UsuarioToken usuarioToken = RequestAutentificacion.GetUsuarioPeticion(Request.Headers);

                Usuario usuario = DbContext.Usuario.Where(p => p.UsuarioId == usuarioToken.UsuarioId).FirstOrDefault();

                if (usuario != null)
                {
                    // Clearing the mask returns Permiso and GetDatosUsuario to the caller's own
                    // identity and permissions.
                    usuario.UsuarioEnmascaradoId = null;
                    DbContext.Usuario.Update(usuario);
                }
                DbContext.SaveChanges();
                return response.Ok(localizacion["SesionCerrada"], null);
            }
            catch (Exception ex)
            {
                return response.Error(ex.Message);
            }
        }

        /// <summary>
        /// Guarda logo de usuario
        /// </summary>
        /// <returns></returns>
        [HttpPost, Route("logo")]
        public ActionResult<Security.Response> AgregarLogotipo([FromBody] Security.RequestInterface request)
        {
            try
            {
                RequestAutentificacion.ProcesarPeticion(Request, response);
                LogotipoPorMembresia datos = request.GetData<LogotipoPorMembresia>(response.Encriptacion);

                UsuarioToken usuarioToken = RequestAutentificacion.GetUsuarioPeticion(Request.Headers);

                // Find returns an already tracked entity when there is one, otherwise it queries
                // by key.
                Usuario usuario = DbContext.Usuario.Find(usuarioToken.UsuarioId);

                var membresiausuario = DbContext.MembresiaPorUsuario.Where(p => p.UsuarioId == usuarioToken.UsuarioId).FirstOrDefault();

                if (usuario != null)
                {
                    if (membresiausuario != null)
                    {
                        // The membership id from the body is overwritten with the caller's own
                        // before insert.
                        datos.MembresiaId = membresiausuario.MembresiaId;
                        DbContext.Add(datos);
                        DbContext.SaveChanges();
                    }

                    else
                        return response.Error(localizacion["DatoNoEncontrado"]);
                }

                else
                    return response.Error(localizacion["DatoNoEncontrado"]);

                return response.Ok("", null);
            }
            catch (Exception ex)
            {
                return response.Error(ex.Message);
            }
        }

        #region Idiomas
        /// <summary>
        /// Cambia el IdiomaId del usuario en la base de datos [usuarios]
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost, Route("[action]")]
        public ActionResult<Security.Response> Idioma([FromBody] Security.RequestInterface request)
        {
            try
            {
                RequestAutentificacion.ProcesarPeticion(Request, response);
                CambiarIdioma cambiarIdioma = request.GetData<CambiarIdioma>(response.Encriptacion);
                UsuarioToken usuarioToken = RequestAutentificacion.GetUsuarioPeticion(Request.Headers);
                Usuario usuario = DbContext.Usuario.Find(usuarioToken.UsuarioId);
                if (usuario != null)
                {
                    // An unknown Clave leaves the language unchanged, yet the action still returns
                    // Ok, as it does for a missing user.
                    Idioma idioma = DbContext.Idioma.Where(p => p.Clave == cambiarIdioma.Clave).FirstOrDefault();
                    if (idioma != null)
                    {
                        usuario.IdiomaId = idioma.IdiomaId;
                        DbContext.Usuario.Update(usuario);
                        DbContext.SaveChanges();
                    }
                }
                return response.Ok("", null);
            }
            catch (Exception ex)
            {
                return response.Error(ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Reanudar sesión
        /// </summary>
        /// <returns></returns>
        [HttpPut, Route("[action]")]
        public ActionResult<Security.Response> ReanudarSesion()
        {
            try
            {
                RequestAutentificacion.ProcesarPeticion(Request, response);
                UsuarioToken usuarioToken = RequestAutentificacion.GetUsuarioPeticion(Request.Headers);

                Usuario usuario = DbContext.Usuario.Where(p => p.UsuarioId == usuarioToken.UsuarioId).Include(p => p.TipoUsuario).FirstOrDefault();

                if (usuario == null)
                    return response.Error(localizacion["DatoNoEncontrado"]);
                else
                {
                    // User types with permanent sessions skip the expiry update and still get the
                    // resumed message.
                    if (!usuario.TipoUsuario.SesionPermanente)
                    {
                        // The session is found by token alone. Finaliza becomes now plus
                        // TiempoSesion minutes; example: TiempoSesion 30 at 10:00 gives 10:30. A
                        // missing session row throws, and the catch returns the error.
                        Sesion sesion = DbContext.Sesion.Where(p => p.Token == usuarioToken.Token).FirstOrDefault();
                        sesion.Finaliza = DateTime.Now.AddMinutes(usuario.TipoUsuario.TiempoSesion);
                        DbContext.Sesion.Update(sesion);
                        DbContext.SaveChanges();
                    }
                }
                return response.Ok(localizacion["SesionReanudada"], null);
            }
            catch (Exception ex)
            {
                return response.Error(ex.Message);
            }
        }
        #endregion
        #endregion
    }
}

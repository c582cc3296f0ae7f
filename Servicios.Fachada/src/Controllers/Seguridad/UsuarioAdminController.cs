/*
 * Exposes an admin HTTP API for listing, viewing, creating, editing, deleting and masking user
 * accounts, plus password resets, on top of the Servicios.Datos.AccesoDatos context. Each action
 * first passes the incoming request and the shared response object to
 * RequestAutentificacion.ProcesarPeticion, then reads response.Idioma to pick localized rows and
 * response.Encriptacion to decode request bodies. Saving and deleting run inside one database
 * transaction, so their several SaveChanges calls are committed together or rolled back on any
 * exception. Every result, success or failure, is wrapped in a Response through its helper
 * methods, and exception messages are returned to the caller instead of being rethrown.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Primitives;
using Security;
using Servicios.Dominio;
using Servicios.Entidad;
using Servicios.Fachada.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Servicios.Fachada.Controllers.Seguridad
{
    /// <summary>
    /// The route resolves to api/UsuarioAdmin, and actions marked [action] append their own method
    /// name, such as api/UsuarioAdmin/Detalle.
    /// </summary>
    [Route("api/[controller]")]
    public class UsuarioAdminController : Controller
    {
        private readonly Servicios.Datos.AccesoDatos DbContext;
        /// <summary>
        /// Created in the constructor and used by every action. ASP.NET Core builds a new
        /// controller for each request, so each request gets its own Response, carrying whatever
        /// language and encryption values ProcesarPeticion leaves on it.
        /// </summary>
        private Response response;
        private readonly IStringLocalizer localizacion;
        public UsuarioAdminController(Servicios.Datos.AccesoDatos DbContext, IStringLocalizer<UsuarioAdminController> localizacion)
        {
            this.DbContext = DbContext;
            this.response = new Response();
            this.localizacion = localizacion;
        }

        // GET: api/UsuarioAdmin
        [HttpGet]
        public ActionResult<Response> GetUsuarios()
        {
            try
            {
                // This call must come before the queries because the loop below reads
                // response.Idioma. Any exception it throws ends in the catch and is returned as an
                // error.
                RequestAutentificacion.ProcesarPeticion(Request, response);
                var listadoUsuarios = DbContext.Usuario
                    .Include(p => p.Persona)
                    .Include(p => p.TipoUsuario).ToList();
                // Runs one extra TipoUsuarioView query per user to swap the included type name for
                // its translation. If no row exists for the language, the name becomes null.
                // Passwords are blanked before serialization, and since nothing calls SaveChanges
                // these edits to tracked entities are not written back.
                listadoUsuarios.ForEach(usuario =>
                {
                    var tipoUsuario = DbContext.TipoUsuarioView.Where(p => p.TipoUsuarioId == usuario.TipoUsuarioId && p.IdiomaId == (short)response.Idioma).FirstOrDefault();
                    usuario.TipoUsuario.Nombre = tipoUsuario?.Nombre;
                    usuario.Password = String.Empty;
                });
                return response.Ok("", new ULista<List<Usuario>>(listadoUsuarios));
            }
            catch (Exception e)
            {
                return response.Error(e.Message);
            }
        }

        // GET: api/UsuarioAdmin/codigo/{codigo}
        [HttpGet]
        [Route("codigo/{codigo}")]
        public ActionResult<Response> DetalleCodigo(short codigo)
        {
            // Any short value can be cast to the enum. A value that matches none of the cases
            // falls to default and returns an empty Ok, so this action never fails on unknown
            // codes.
            switch ((EstatusRespuestaEnum)codigo)
            {
                case EstatusRespuestaEnum.OK:
                    return response.Ok("Información recibida con exito", null);
                case EstatusRespuestaEnum.NO_CONTENT:
                    return response.NO_CONTENT();
                case EstatusRespuestaEnum.PARTIAL_CONTENT:
                    return response.PARTIAL_CONTENT("");
                case EstatusRespuestaEnum.BAD_REQUEST:
                    var usuario = DbContext.Usuario.Include(p => p.Persona).Where(p => p.UsuarioId == 4).FirstOrDefault();
                    return response.BAD_REQUEST("");
                case EstatusRespuestaEnum.UNAUTHORIZED:
                    return response.UNAUTHORIZED();
                case EstatusRespuestaEnum.NOT_FOUND:
                    return response.NOT_FOUND();
                case EstatusRespuestaEnum.INTERNAL_SERVER_ERROR:
                    return response.INTERNAL_SERVER_ERROR();
                default:
                    return response.Ok("", null);
            }
        }

        // GET: api/UsuarioAdmin/Detalle
        [HttpGet]
        [Route("[action]")]
        public ActionResult<Response> Detalle(int usuarioId)
        {
            try
            {
                RequestAutentificacion.ProcesarPeticion(Request, response);
                // An id above zero loads the stored user with its Persona. If that id does not
                // exist, usuario is null and the Password assignment below throws, which the catch
                // returns as an error. Zero yields a blank active user with an empty Persona for a
                // create form, while a negative id yields a new Usuario with no Persona.
                var usuario = usuarioId > 0 ? DbContext.Usuario.Include(p => p.Persona).Where(p => p.UsuarioId == usuarioId).FirstOrDefault() : new Usuario { Activo = true };
                if (usuarioId == 0)
                {
                    usuario.Persona = new Entidad.Persona();
                    usuario.Activo = true;
                }
                // For a new user (id 0) this looks up membership rows with UsuarioId 0 and
                // normally finds none, so the third value of the model is null.
                var membresiaPorUsuario = DbContext.MembresiaPorUsuario.Where(p => p.UsuarioId == usuarioId).FirstOrDefault();
                // The form's type list holds only active types in the request language, sorted by
                // name.
                var tiposUsuario = DbContext.TipoUsuarioView.Where(p => p.Activo && p.IdiomaId == (short)response.Idioma).OrderBy(p => p.Nombre).ToList();
                usuario.Password = String.Empty;
                return response.Ok("", new VModel3<Usuario, List<TipoUsuarioView>, MembresiaPorUsuario>(usuario, tiposUsuario, membresiaPorUsuario));
            }
            catch (Exception e)
            {
                return response.Error(e.Message);
            }
        }

        // POST: api/UsuarioAdmin
        [HttpPost]
        public ActionResult<Response> GuardarUsuario([FromBody] RequestInterface request)
        {
            using (var transaccion = DbContext.Database.BeginTransaction())
            {
                try
                {
                    RequestAutentificacion.ProcesarPeticion(Request, response);
                    var nuevoUsuario = request.GetData<UsuarioModeloEdicion>(response.Encriptacion);
                    // FirstOrDefault().Valor throws if the PasswordUsuarioAutomatico parameter row
                    // is missing. The catch then rolls back and returns the exception message.
                    // Only the exact text "1" turns automatic passwords on.
                    var enviarEmail = DbContext.Parametro.Where(p => p.Clave == "PasswordUsuarioAutomatico").FirstOrDefault().Valor=="1";
                    // The local password keeps the plain text that the welcome email will show,
                    // while nuevoUsuario.Password may be replaced by the stored value.
                    var password = nuevoUsuario.Password;
                    if (nuevoUsuario.UsuarioId == 0)
                    {
                        if (enviarEmail)
                        {
                            // Enumerable.Repeat yields the alphabet six times, and one character
                            // is drawn from each copy with RandomNumberGenerator.GetInt32(62).
                            // This gives a six-character password from 62^6 = 56,800,235,584
                            // possibilities.
                            password = new string(Enumerable.Repeat(chars, 6)
                              .Select(s => s[RandomNumberGenerator.GetInt32(s.Length)]).ToArray());
                            nuevoUsuario.Password = Helper.CalculateMD5Hash(password);
                        }
                        else
                        {
                            // Without automatic passwords, the new user's Password comes from
                            // PasswordAsignado. The email still shows the value that arrived in
                            // Password, since the local password was taken before this assignment.
                            nuevoUsuario.Password = nuevoUsuario.PasswordAsignado;
                        }
                    }
                    if(nuevoUsuario.UsuarioId > 0)
                    {
                        // On edits the stored password is reloaded, so this action never changes
                        // an existing user's password. FirstOrDefault().Password throws if the id
                        // does not exist.
                        nuevoUsuario.Password = DbContext.Usuario.Where(p => p.UsuarioId == nuevoUsuario.UsuarioId).FirstOrDefault().Password;
                    }
                    // Validation runs after the password is settled but before any write, so a
                    // failure leaves the transaction empty.
                    new ValidarUsuario().ValidarEntidad(nuevoUsuario, DbContext.Usuario);
                    if (nuevoUsuario.UsuarioId > 0)
                    {
                        // The Persona is saved first. The Usuario update then copies only Cuenta
                        // and Activo, so other fields sent by the client are ignored.
                        DbContext.Persona.Update(nuevoUsuario.Persona);
                        DbContext.SaveChanges();
                        var usuario = DbContext.Usuario.Find(nuevoUsuario.UsuarioId);
                        usuario.Cuenta = nuevoUsuario.Cuenta;
                        usuario.Activo = nuevoUsuario.Activo;
                        DbContext.Usuario.Update(usuario);
                        DbContext.SaveChanges();
                        if (nuevoUsuario.MembresiaPorUsuario != null)
                        {
                            // An existing membership keeps its MembresiaId and only its
                            // TipoUsuarioId changes. A missing one is built from the request's
                            // MembresiaId.
                            var membresiaPorUsuario = DbContext.MembresiaPorUsuario.Where(p => p.UsuarioId == usuario.UsuarioId).FirstOrDefault() ?? new MembresiaPorUsuario { MembresiaId = nuevoUsuario.MembresiaPorUsuario.MembresiaId, UsuarioId = usuario.UsuarioId };
                            membresiaPorUsuario.TipoUsuarioId = nuevoUsuario.MembresiaPorUsuario.TipoUsuarioId;
                            DbContext.Update(membresiaPorUsuario);
                            DbContext.SaveChanges();
                        }
                        // Membership type 1 makes sure a profile 10 link exists without
                        // duplicating it. Any other type removes that link. When no membership is
                        // sent, profile links are left as they are.
                        if (nuevoUsuario.MembresiaPorUsuario?.TipoUsuarioId == 1)
                        {
                            var perfilPorUsuario = DbContext.PerfilPorUsuario.Where(p => p.PerfilId == 10).Where(p => p.UsuarioId == usuario.UsuarioId).FirstOrDefault();
                            if (perfilPorUsuario == null)
                            {
                                DbContext.Add(new PerfilPorUsuario { PerfilId = 10, UsuarioId = usuario.UsuarioId });
                                DbContext.SaveChanges();
                            }
                        }
                        else if (nuevoUsuario.MembresiaPorUsuario != null)
                        {
                            var perfilPorUsuario = DbContext.PerfilPorUsuario.Where(p => p.PerfilId == 10).Where(p => p.UsuarioId == usuario.UsuarioId).FirstOrDefault();
                            if (perfilPorUsuario != null)
                            {
                                DbContext.Remove(perfilPorUsuario);
                                DbContext.SaveChanges();
                            }
                        }
                    }
                    else
                    {
                        // Persona is inserted and saved first so its generated PersonaId exists
                        // before the Usuario row that points to it.
                        nuevoUsuario.Persona.FechaRegistro = DateTime.Now;
                        DbContext.Persona.Add(nuevoUsuario.Persona);
                        DbContext.SaveChanges();
                        nuevoUsuario.PersonaId = nuevoUsuario.Persona.PersonaId;
                        nuevoUsuario.ReiniciarPassword = true;
                        // New users get the first language flagged Defecto. This throws if none is
                        // flagged, which rolls the transaction back.
                        nuevoUsuario.IdiomaId = DbContext.Idioma.Where(p => p.Defecto).FirstOrDefault().IdiomaId;
                        // The Usuario row always gets TipoUsuarioId 2. The type requested by the
                        // client goes to the membership row instead.
                        var usuario = new Usuario
                        {
                            UsuarioId = nuevoUsuario.UsuarioId,
                            TipoUsuarioId = 2,
                            PersonaId = nuevoUsuario.PersonaId,
                            Cuenta = nuevoUsuario.Cuenta,
                            Password = nuevoUsuario.Password,
                            ReiniciarPassword = nuevoUsuario.ReiniciarPassword,
                            Activo = nuevoUsuario.Activo,
                            UsuarioEnmascaradoId = nuevoUsuario.UsuarioEnmascaradoId,
                            UsuarioEnmascarado = nuevoUsuario.UsuarioEnmascarado,
                            IdiomaId = nuevoUsuario.IdiomaId,
                            Idioma = nuevoUsuario.Idioma,
                            PasswordAsignado = nuevoUsuario.PasswordAsignado,
                            Asignado = nuevoUsuario.Asignado
                        };
                        DbContext.Usuario.Add(usuario);
                        DbContext.SaveChanges();
                        // New users must include MembresiaPorUsuario. If it is null, this line
                        // throws and everything inserted so far is rolled back.
                        var membresiaPorUsuario = new MembresiaPorUsuario
                        {
                            MembresiaId = nuevoUsuario.MembresiaPorUsuario.MembresiaId,
                            UsuarioId = usuario.UsuarioId,
                            TipoUsuarioId = nuevoUsuario.MembresiaPorUsuario.TipoUsuarioId
                        };
                        DbContext.Add(membresiaPorUsuario);
                        DbContext.SaveChanges();
                        // Every new user gets profile 9. Those with membership type 1 also get
                        // profile 10, so a type 1 user ends with two profile rows.
                        var perfilPorUsuario = new PerfilPorUsuario
                        {
                            PerfilId = 9,
                            UsuarioId = usuario.UsuarioId
                        };
                        DbContext.Add(perfilPorUsuario);
                        DbContext.SaveChanges();
                        if (nuevoUsuario.MembresiaPorUsuario.TipoUsuarioId == 1)
                        {
                            DbContext.Add(new PerfilPorUsuario { PerfilId = 10, UsuarioId = usuario.UsuarioId });
                            DbContext.SaveChanges();
                        }
                        // The welcome template is chosen by key and by the language just assigned
                        // to the user. A missing template makes plantilla.HTML throw, which rolls
                        // back.
                        var plantilla = DbContext.PlantillaCorreoView.Where(p => p.Clave == "UsuarioRegistrado" && p.IdiomaId == nuevoUsuario.IdiomaId).FirstOrDefault();
                        var contenidoHTML = plantilla.HTML;

                        var URL = DbContext.Parametro.Where(p => p.Clave == "URLSistema").FirstOrDefault().Valor;
                        // For example, "Hola {Nombre}" with Nombres "Ana" becomes "Hola Ana".
                        // {Password} gets the plain text from the local password, never the stored
                        // value.
                        contenidoHTML = contenidoHTML.Replace("{Nombre}", nuevoUsuario.Persona.Nombres).Replace("{Correo}", nuevoUsuario.Cuenta).Replace("{Password}", password).Replace("{URL}", URL);
                        var correoEnviado = HelperCorreo.EnviarCorreoElectronico(nuevoUsuario.Cuenta, plantilla.Asunto, contenidoHTML);
                        // Returning here skips Commit. The using block disposes the uncommitted EF
                        // Core transaction, which rolls it back, so the new Persona, Usuario,
                        // membership and profiles are not kept.
                        if (!correoEnviado)
                        {
                            return response.Error(localizacion["ErrorCorreo"]);
                        }
                    }
                    DbContext.SaveChanges();
                    // Commit makes every SaveChanges above permanent at once. On the edit path no
                    // email is sent, so it always reaches this point unless something throws.
                    transaccion.Commit();
                    return response.Ok(localizacion["Guardado"], null);
                }
                catch (Exception e)
                {
                    transaccion.Rollback();
                    return response.Error(e.Message);
                }
            }
        }

        // DELETE: api/UsuarioAdmin
        [HttpDelete]
        public ActionResult<Response> DeleteUsuario(int usuarioId)
        {
            using (var transaccion = DbContext.Database.BeginTransaction())
            {
                try
                {
                    RequestAutentificacion.ProcesarPeticion(Request, response);
                    // Find checks the tracker first and otherwise queries by key. The same entity
                    // is reused below for the second Find and for PersonaId.
                    var eliminarUsuario = DbContext.Usuario.Find(usuarioId);
                    if (eliminarUsuario == null)
                    {
                        return response.Error(localizacion["DatoNoEncontrado"]);
                    }
                    // Rows in every per-user table here are marked for removal before the Usuario
                    // and then its Persona, and all of them are deleted by a single SaveChanges.
                    // EF Core orders those deletes by the model's dependencies.
                    DbContext.PerfilPorUsuario.RemoveRange(DbContext.PerfilPorUsuario.Where(p => p.UsuarioId == usuarioId).ToList());
                    DbContext.MembresiaPorUsuario.RemoveRange(DbContext.MembresiaPorUsuario.Where(p => p.UsuarioId == usuarioId).ToList());
                    DbContext.FavoritoPorUsuario.RemoveRange(DbContext.FavoritoPorUsuario.Where(p => p.UsuarioId == usuarioId).ToList());
                    DbContext.DescargaPorUsuario.RemoveRange(DbContext.DescargaPorUsuario.Where(p => p.UsuarioId == usuarioId).ToList());
                    DbContext.DescargaPersonalizadaPorUsuario.RemoveRange(DbContext.DescargaPersonalizadaPorUsuario.Where(p => p.UsuarioId == usuarioId).ToList());
                    DbContext.Sesion.RemoveRange(DbContext.Sesion.Where(p => p.UsuarioId == usuarioId).ToList());
                    DbContext.Usuario.Remove(DbContext.Usuario.Find(usuarioId));
                    DbContext.Persona.Remove(DbContext.Persona.Find(eliminarUsuario.PersonaId));
                    DbContext.SaveChanges();
                    transaccion.Commit();
                    return response.Ok(localizacion["Eliminado"], null);
                }
                catch (Exception e)
                {
                    transaccion.Rollback();
                    return response.Error(e.Message);
                }
            }
        }

        // PUT: api/UsuarioAdmin/Enmascarar
        [HttpPut]
        [Route("[action]")]
        public ActionResult<Response> Enmascarar([FromBody] RequestInterface request)
        {
            try
            {
                RequestAutentificacion.ProcesarPeticion(Request, response);
                var enmascarar = request.GetData<UsuarioAdmin>(response.Encriptacion);
                // The acting admin comes from the request headers, while the target comes from the
                // body. Both must be active, or the call reports DatoNoEncontrado.
                var usuarioToken = RequestAutentificacion.GetUsuarioPeticion(Request.Headers);
                var usuarioEnmascarado = DbContext.Usuario.Where(p => p.Activo && p.UsuarioId == enmascarar.UsuarioId).FirstOrDefault();
                var usuario = DbContext.Usuario.Where(p => p.Activo && p.UsuarioId == usuarioToken.UsuarioId).FirstOrDefault();
                if (usuario == null || usuarioEnmascarado == null)
                {
                    return response.Error(localizacion["DatoNoEncontrado"]);
                }
                // Only the admin's own row changes: it now points at the masked user. The masked
                // account itself is left untouched.
                usuario.UsuarioEnmascaradoId = usuarioEnmascarado.UsuarioId;
                DbContext.Usuario.Update(usuario);
                DbContext.SaveChanges();
                return response.Ok("", null);
            }
            catch (Exception e)
            {
                return response.Error(e.Message);
            }
        }

        // PUT: api/UsuarioAdmin/ReiniciarPassword
        [HttpPut]
        [Route("[action]")]
        public ActionResult<Response> ReiniciarPassword([FromBody] RequestInterface request)
        {
            try
            {
                RequestAutentificacion.ProcesarPeticion(Request, response);
                var reiniciarPassword = request.GetData<UsuarioAdmin>(response.Encriptacion);
                // Only active users can be reset. The Password from the request body is stored as
                // received, and the ReiniciarPassword flag is set on the account.
                var usuarioExistente = DbContext.Usuario.Where(p => p.Activo && p.UsuarioId == reiniciarPassword.UsuarioId).FirstOrDefault();
                if (usuarioExistente == null)
                {
                    return response.Error(localizacion["DatoNoEncontrado"]);
                }
                usuarioExistente.Password = reiniciarPassword.Password;
                usuarioExistente.ReiniciarPassword = true;
                DbContext.Usuario.Update(usuarioExistente);
                DbContext.SaveChanges();
                return response.Ok(localizacion["PasswordReiniciado"], null);
            }
            catch (Exception e)
            {
                return response.Error(e.Message);
            }
        }

        /// <summary>
        /// The 62-character alphabet (digits, then upper and lower case letters) used to build
        /// automatic passwords when creating users in GuardarUsuario.
        /// </summary>
        private const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
    }
}

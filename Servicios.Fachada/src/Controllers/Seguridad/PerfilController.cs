/*
 * Serves profile administration: listing profiles, returning one profile with its permission, user
 * and language data for editing, saving it, and deleting it. Every action first runs
 * RequestAutentificacion.ProcesarPeticion on the shared Response object, and later reads the
 * language and encryption settings from that object, so that call must stay first. Reads filter
 * localized views by response.Idioma. Saving rewrites a profile's permission and user links from
 * the request inside one database transaction, and deletion removes the child rows and the profile
 * in one SaveChanges.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Security;
using Newtonsoft.Json;
using Servicios.Datos;
using Servicios.Entidad;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;

namespace Servicios.Fachada.Controllers.Seguridad
{
    [Route("api/[controller]")]
    public class PerfilController : Controller
    {
        private readonly AccesoDatos DbContext;
        private readonly IStringLocalizer localizacion;
        /// <summary>
        /// Built in the constructor and filled by ProcesarPeticion; each action reads its settings
        /// and returns through its Ok or Error methods.
        /// </summary>
        Response response;

        public PerfilController(AccesoDatos DbContext, IStringLocalizer<PerfilController> localizacion)
        {
            this.DbContext = DbContext;
            response = new Response();
            this.localizacion = localizacion;
        }


        [HttpGet]
        public ActionResult<Response> GetPerfiles()
        {
            try
            {
                RequestAutentificacion.ProcesarPeticion(Request, response);

                var perfil = DbContext.PerfilView.Where(p => p.IdiomaId == (short)response.Idioma).ToList();

                return response.Ok("",new
                {
                    perfil
                });
            }
            catch (Exception ex)
            {
                return response.Error(ex.Message);
            }
        }


        /// <summary>
        /// Builds the edit data for one profile; a perfilId of 0 or less yields a blank profile
        /// instead of a lookup. Active permissions, users and languages are loaded in both cases.
        /// </summary>
        [HttpGet]
        [Route("[action]")]
        public ActionResult<Response> Detalle(short perfilId)
        {
            try
            {
                RequestAutentificacion.ProcesarPeticion(Request, response);

                List<PermisoView> permisos = DbContext.PermisoView.Where(p => p.Activo && p.IdiomaId == (short)response.Idioma).ToList();
                List<Usuario> usuarios = DbContext.Usuario.Include(p => p.Persona).Include(p => p.TipoUsuario).Where(p => p.Activo).ToList();
                List<Idioma> idiomas = DbContext.Idioma.Where(p => p.Activo).ToList();

                usuarios.ForEach(usuario =>
                {
                    // One view query runs per user to replace the type name with its translation
                    // in the request language, leaving null when no row matches; passwords are
                    // blanked before the users are returned.
                    usuario.TipoUsuario.Nombre = DbContext.TipoUsuarioView.Where(p => p.IdiomaId == (short)response.Idioma && p.TipoUsuarioId == usuario.TipoUsuarioId).FirstOrDefault()?.Nombre;
                    usuario.Password = String.Empty;
                });

                // For example, perfilId 0 gives a new Perfil with Activo true, while perfilId 7
                // with no stored row reaches the not-found error below.
                Perfil perfil = perfilId > 0 ? DbContext.Perfil.Find(perfilId):new Perfil { Activo=true };
                if (perfil == null)
                    return response.Error(localizacion["DatoNoEncontrado"]);

                if (perfilId > 0)
                {
                    perfil.Idioma = DbContext.PerfilPorIdioma.Where(p => p.PerfilId == perfilId).ToList();

                    var permisoPorPerfil = DbContext.PermisoPorPerfil.Where(p => p.PerfilId == perfilId).Select(p => p.PermisoPorPantallaId).ToList();
                    var perfilPorUsuario = DbContext.PerfilPorUsuario.Where(p => p.PerfilId == perfilId).Select(p => p.UsuarioId).ToList();

                    // Asignado is set from the profile's link ids, checked in memory with
                    // Contains.
                    permisos.ForEach(permiso => {
                        permiso.Asignado = permisoPorPerfil.Contains(permiso.PermisoPorPantallaId);
                    });

                    usuarios.ForEach(usuario =>
                    {
                        usuario.Asignado = perfilPorUsuario.Contains(usuario.UsuarioId);
                    });
                }
                else {
                    // A new profile gets one empty name entry per active language; with two active
                    // languages it holds two entries with PerfilPorIdiomaId 0, which GuardarPerfil
                    // then inserts.
                    perfil.Idioma = new List<PerfilPorIdioma>();

                    idiomas.ForEach(idioma => {
                        perfil.Idioma.Add(new PerfilPorIdioma{ IdiomaId=idioma.IdiomaId, Idioma = idioma});
                    });
                }

              
                // The profile is sent as a JSON string built with response.opciones, while the
                // lists are returned as objects.
                return response.Ok("", new
                {
                    perfil = JsonConvert.SerializeObject(perfil, response.opciones),
                    usuarios,
                    permisos,
                    idiomas
                });
            }
            catch (Exception ex)
            {
                return response.Error(ex.Message);
            }
        }


        /// <summary>
        /// An existing profile keeps its id and has all its permission and user links deleted, then
        /// re-added from PermisosAsignados and UsuariosAsignados, so the request must carry the
        /// complete sets.
        /// </summary>
        [HttpPost]
        public ActionResult<Response> GuardarPerfil([FromBody] RequestInterface request)
        {

            using (var tran = DbContext.Database.BeginTransaction())
            {
                try
                {
                        RequestAutentificacion.ProcesarPeticion(Request, response);

                        SavePerfil nuevoPerfil = request.GetData<SavePerfil>(response.Encriptacion);

                    if (nuevoPerfil.Perfil.PerfilId > 0)
                    {
                        //eliminar permisos
                        DbContext.PermisoPorPerfil.RemoveRange(DbContext.PermisoPorPerfil.Where(p => p.PerfilId == nuevoPerfil.Perfil.PerfilId).ToList());
                        DbContext.PerfilPorUsuario.RemoveRange(DbContext.PerfilPorUsuario.Where(p => p.PerfilId == nuevoPerfil.Perfil.PerfilId).ToList());
                        DbContext.Perfil.Update(nuevoPerfil.Perfil);
                    }
                    else
                    {
                        DbContext.Perfil.Add(nuevoPerfil.Perfil);
                        // Saving here stores the new profile first, so PerfilId holds its key
                        // before the rows below use it.
                        DbContext.SaveChanges();
                    }

                nuevoPerfil.Perfil.Idioma.ForEach(idioma => {
                    // Clearing the navigation properties keeps Update and Add from attaching the
                    // related language and profile entities along with the row.
                    idioma.Idioma = null;
                    idioma.Perfil = null;

                    if (idioma.PerfilPorIdiomaId > 0)
                    {
                        DbContext.PerfilPorIdioma.Update(idioma);
                    }
                    else {
                        // A fresh row is built so it takes the current PerfilId, which for a new
                        // profile was set only by the save above.
                        DbContext.PerfilPorIdioma.Add(new PerfilPorIdioma { IdiomaId = idioma.IdiomaId, PerfilId = nuevoPerfil.Perfil.PerfilId, Nombre =  idioma.Nombre});
                    }
                });

                    nuevoPerfil.UsuariosAsignados.ForEach(usuario => {
                        DbContext.PerfilPorUsuario.Add(new PerfilPorUsuario {UsuarioId = usuario, PerfilId = nuevoPerfil.Perfil.PerfilId}) ;
                    });

                    nuevoPerfil.PermisosAsignados.ForEach(permiso => {
                        DbContext.PermisoPorPerfil.Add(new PermisoPorPerfil { PermisoPorPantallaId = permiso, PerfilId = nuevoPerfil.Perfil.PerfilId });
                    });

                    // Any exception before Commit rolls back everything, including the earlier
                    // insert of a new profile.
                    DbContext.SaveChanges();
                    tran.Commit();
                    return response.Ok(localizacion["Guardado"]);
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    return response.Error(ex.Message);
                }
            }
        }


        /// <summary>
        /// Child rows are removed along with the profile and written by one SaveChanges, which EF
        /// Core applies in a single transaction; an unknown id returns the not-found message
        /// without changes.
        /// </summary>
        [HttpDelete]
        public ActionResult<Response> DeletePerfil(short perfilId)
        {
            try
            {
                RequestAutentificacion.ProcesarPeticion(Request, response);

                Perfil data = DbContext.Perfil.Find(perfilId);
                if (data == null)
                {
                    return response.Error(localizacion["DatoNoEncontrado"]);
                }

                List<PermisoPorPerfil> permisos = DbContext.PermisoPorPerfil.Where(p => p.PerfilId == perfilId).ToList();
                List<PerfilPorUsuario> usuarios = DbContext.PerfilPorUsuario.Where(p => p.PerfilId ==perfilId).ToList();
                List<PerfilPorIdioma> idiomas = DbContext.PerfilPorIdioma.Where(p => p.PerfilId == perfilId).ToList();

                DbContext.PermisoPorPerfil.RemoveRange(permisos);
                DbContext.PerfilPorUsuario.RemoveRange(usuarios);
                DbContext.PerfilPorIdioma.RemoveRange(idiomas);
                DbContext.Perfil.Remove(data);

                DbContext.SaveChanges();

                return response.Ok(localizacion["Eliminado"]);
            }
            catch (Exception ex)
            {
                return response.Error(ex.Message);
            }
        }

    }
}

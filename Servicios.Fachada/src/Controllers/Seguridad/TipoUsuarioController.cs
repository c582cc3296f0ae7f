/*
 * Serves the endpoints for user types: a list in the caller's language, a detail view for editing,
 * and a save of an existing record together with its translations. Each action passes the request
 * and a shared response object to RequestAutentificacion.ProcesarPeticion before reading the
 * language or encryption setting from it, and wraps every result in response.Ok or response.Error.
 */
using Security;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Servicios.Datos;
using Servicios.Entidad;
using Servicios.Dominio;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Localization;

namespace Servicios.Fachada.Controllers.Seguridad
{
    [Route("api/[controller]")]
    public class TipoUsuarioController : Controller
    {
        private readonly AccesoDatos DbContext;
        private readonly IStringLocalizer localizacion;
        Response response;


        public TipoUsuarioController(AccesoDatos DbContext, IStringLocalizer<TipoUsuarioController> localizacion)
        {
            this.DbContext = DbContext;
            this.response = new Response();
            this.localizacion = localizacion;
        }

        [HttpGet]
        public ActionResult<Response> GetTipoUsuario()
        {
            try
            {
                RequestAutentificacion.ProcesarPeticion(Request, response);

                // The view is filtered by IdiomaId, so only rows in the caller's language are
                // returned and no separate name lookup is needed.
                var tiposUsuario = DbContext.TipoUsuarioView
                    .Where(p => p.IdiomaId == (short)response.Idioma)
                    .ToList();


                return response.Ok(string.Empty, new
                {
                    tipousuario = tiposUsuario
                });
            }
            catch (Exception e)
            {
                return response.Error(e.Message);
            }
        }

        [HttpGet]
        [Route("[action]")]
        public ActionResult<Response> Detalle(short tipoUsuarioId)
        {
            try
            {
                RequestAutentificacion.ProcesarPeticion(Request, response);

                // Obtener tipo de usuario.                                      
                var tipoUsuario = DbContext.TipoUsuario.Find(tipoUsuarioId);

                // Unlike the submodulo detail, there is no blank form for new ids: an unknown id,
                // including zero, returns DatoNoEncontrado.
                if (tipoUsuario == null)
                {
                    return response.Error(localizacion["DatoNoEncontrado"]);
                }

                // Recorremos los idiomas activos.
                tipoUsuario.Idioma = new List<TipoUsuarioPorIdioma>();

                // Idiomas activos
                var idiomas = DbContext.Idioma.Where(p => p.Activo).ToList();

                // One entry per active language in the order the query returns them; a missing
                // translation gets an unsaved placeholder tied to this user type so the save can
                // add it.
                idiomas.ForEach(idioma =>
                {
                    var tipoUsuarioPorIdioma = DbContext.TipoUsuarioPorIdioma
                    .Where(p => p.TipoUsuarioId == tipoUsuarioId && p.IdiomaId == idioma.IdiomaId)
                    .Include(p => p.Idioma)
                    .FirstOrDefault();
                    if (tipoUsuarioPorIdioma == null)
                    {
                        tipoUsuario.Idioma.Add(new TipoUsuarioPorIdioma
                        {
                            TipoUsuarioId = tipoUsuarioId,
                            IdiomaId = idioma.IdiomaId,
                            Idioma = idioma
                        });
                    }
                    else
                        tipoUsuario.Idioma.Add(tipoUsuarioPorIdioma);

                });

                // The user type goes out as a JSON string built with response.opciones, next to
                // the active languages.
                return response.Ok(string.Empty, new
                {
                    tipousuario = JsonConvert.SerializeObject(tipoUsuario, response.opciones),
                    idiomas = idiomas,
                });
            }
            catch (Exception e)
            {
                return response.Error(e.Message);
            }
        }

        [HttpPost]
        public ActionResult<Response> SaveTipoUsuario([FromBody] RequestInterface request)
        {
            using (var transaction = DbContext.Database.BeginTransaction())
            {
                try
                {
                    RequestAutentificacion.ProcesarPeticion(Request, response);

                    TipoUsuario tipoUsuario = request.GetData<TipoUsuario>(response.Encriptacion);
                    new ValidarTipoUsuario().ValidarEntidad(tipoUsuario);

                    // Only existing user types can be saved: an id of zero or less returns
                    // DatoNoEncontrado before anything is written, and the uncommitted transaction
                    // is discarded when the using block disposes it.
                    if (tipoUsuario.TipoUsuarioId > 0)
                    {
                        DbContext.TipoUsuario.Update(tipoUsuario);
                    }
                    else
                    {
                        return response.Error(localizacion["DatoNoEncontrado"]);
                    }
                    DbContext.SaveChanges();

                    // Translations are added or updated by their own id; TipoUsuarioId is kept as
                    // posted, not copied from the parent.
                    tipoUsuario.Idioma.ForEach(tipoUsuarioIdioma =>
                    {
                        if (tipoUsuarioIdioma.TipoUsuarioPorIdiomaId > 0)
                        {
                            DbContext.TipoUsuarioPorIdioma.Update(tipoUsuarioIdioma);
                        }
                        else
                        {
                            DbContext.TipoUsuarioPorIdioma.Add(tipoUsuarioIdioma);
                        }
                    });
                    DbContext.SaveChanges();


                    transaction.Commit();
                    return response.Ok(localizacion["Guardado"], null);
                }
                catch (Exception e)
                {

                    transaction.Rollback();
                    // The exception message doubles as a localization key, falling back to the raw
                    // text when no resource matches.
                    return response.Error(localizacion[e.Message]);
                }
            }
        }
    }
}

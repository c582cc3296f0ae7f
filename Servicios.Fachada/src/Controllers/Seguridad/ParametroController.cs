/*
 * Serves system parameters over HTTP: a list of all parameters with their platform ordered by
 * name, the detail of one parameter with the active platforms to choose from, and a save that
 * validates and writes a parameter. Each action first passes the request and the shared Response
 * object to RequestAutentificacion and reports any exception through Response.Error.
 */
using System.Linq;
using Security;
using Microsoft.AspNetCore.Mvc;
using Servicios.Datos;
using Servicios.Entidad;
using Servicios.Dominio;
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;

namespace Servicios.Fachada.Controllers.Seguridad
{
    [Route("api/[controller]")]
    public class ParametroController : Controller
    {
        private readonly Servicios.Datos.AccesoDatos DbContext;
        private readonly IStringLocalizer localizacion;
        private Response response;

        public ParametroController(AccesoDatos DbContext, IStringLocalizer<ParametroController> localizacion)
        {
            this.DbContext = DbContext;
            response = new Response();
            this.localizacion = localizacion;
        }
        [HttpGet]
        public ActionResult<Response> GetParametro()
        {
            try
            {
                RequestAutentificacion.ProcesarPeticion(Request, response);

                return response.Ok(string.Empty, new
                {
                    data = DbContext.Parametro
                    .Include(p => p.Plataforma)
                    .OrderBy(p => p.Nombre)
                    .ToList()
                });
            }
            catch (Exception ex)
            {
                return response.Error(ex.Message);
            }
        }
        [HttpGet]
        [Route("[action]")]
        public ActionResult<Response> Detalle(int parametroId)
        {
            try
            {
                RequestAutentificacion.ProcesarPeticion(Request, response);
                // There is no blank-entity path here: an id with no row, including zero, returns
                // the localized not-found message.
                Parametro parametro = DbContext.Parametro.Find(parametroId);
                if (parametro == null)
                {
                    return response.Error(localizacion["DatoNoEncontrado"]);
                }
                return response.Ok(string.Empty, new
                {
                    parametro = parametro,
                    plataformas = DbContext.Plataforma.Where(p => p.Activo).ToList()
                });
            }
            catch (Exception ex)
            {
                return response.Error(ex.Message);
            }
        }
        [HttpPost]
        public ActionResult<Response> SaveParametro([FromBody]RequestInterface request)
        {
            try
            {
                RequestAutentificacion.ProcesarPeticion(Request, response);
                // The payload is decoded with the response's encryption setting, read after the
                // request has been processed.
                Parametro saveParametro = request.GetData<Servicios.Entidad.Parametro>(response.Encriptacion);
                ValidarParametro validarParametro = new ValidarParametro();
                // Validation against the Parametro set runs before the write; a thrown error skips
                // the save and its message is returned as is, without going through the localizer.
                validarParametro.ValidarEntidad(saveParametro, DbContext.Parametro);
                // Every save goes through Update, with no separate insert branch and a single
                // SaveChanges.
                DbContext.Parametro.Update(saveParametro);
                DbContext.SaveChanges();
                return response.Ok(localizacion["Guardado"], null);
            }
            catch (Exception ex)
            {
                return response.Error(ex.Message);
            }
        }
    }
}

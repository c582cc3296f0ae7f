using System;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Servicios.Datos;
using Servicios.Entidad;
using Security;

namespace Servicios.Fachada.Controllers.Sistema
{
    [Route("api/[controller]")]
    public class ConfiguracionController : Controller
    {
        private readonly AccesoDatos DbContext;
        /// <summary>
        /// Built in the constructor, so each controller instance fills its own Response.
        /// </summary>
        private Response response;

        public ConfiguracionController(AccesoDatos DbContext)
        {
            this.DbContext = DbContext;
            response = new Response();
        }

        #region Obtiene Lista de Idiomas

        [HttpGet]
        public ActionResult<Response> GetConfiguracion()
        {
            try
            {
                RequestAutentificacion.ProcesarPeticion(Request, response);
                var Idiomas = DbContext.Idioma.Where(p => p.Activo).OrderBy(p => p.Nombre).ToList();
                // Only parameters of the Todo and Web platforms are returned.
                var Parametro = DbContext.Parametro.Where(p => p.PlataformaId == (short)PlataformaEnum.Todo || p.PlataformaId == (short)PlataformaEnum.Web).ToList();
                // The anonymous object puts the two lists in the payload as Idiomas and Parametro.
                return response.Ok("", new { Idiomas, Parametro});
            }
            catch (Exception ex)
            {
                return response.Error(ex.Message);
            }
        }
        #endregion
    }
}

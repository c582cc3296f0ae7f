/*
 * Answers a GET on its route with the active languages sorted by name, placed in a Response under
 * the member Lista. The request goes through RequestAutentificacion.ProcesarPeticion first, and
 * any exception from it or the query is returned as an error response with its message.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Servicios.Datos;
using Security;

namespace Servicios.Fachada.Controllers.Sistema
{
    [Route("api/[controller]")]
    public class IdiomaController : Controller
    {
        private readonly AccesoDatos DbContext;
        private Response response;

        public IdiomaController(AccesoDatos DbContext)
        {
            this.DbContext = DbContext;
            response = new Response();
        }

        #region Obtiene Lista de Idiomas

        [HttpGet]
        public ActionResult<Response> GetIdiomas()
        {
            try
            {
                RequestAutentificacion.ProcesarPeticion(Request, response);
                var Lista = DbContext.Idioma.Where(p => p.Activo).OrderBy(p => p.Nombre).ToList();
                return response.Ok("", new { Lista});
            }
            catch (Exception ex)
            {
                return response.Error(ex.Message);
            }
        }
        #endregion
    }
}

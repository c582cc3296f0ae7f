/*
 * Serves e-mail template administration: listing templates in the caller's language, returning one
 * template with its per-language texts and tokens, saving an existing template, and sending a test
 * message. Each action starts with RequestAutentificacion.ProcesarPeticion on the shared Response,
 * whose Idioma and Encriptacion values the rest of the action reads. Saving validates the template
 * through ValidarPlantillaCorreo and writes the template and its language rows inside one
 * transaction.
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
    public class PlantillaCorreoController : Controller
    {
        private readonly AccesoDatos DbContext;
        private readonly IStringLocalizer localizacion;
        Response response;

        public PlantillaCorreoController(AccesoDatos DbContext, IStringLocalizer<PlantillaCorreoController> localizacion)
        {
            this.DbContext = DbContext;
            response = new Response();
            this.localizacion = localizacion;
        }


        [HttpGet]
        public ActionResult<Response> GetPlantilla()
        {
            try
            {
                RequestAutentificacion.ProcesarPeticion(Request, response);

                // Only rows of the view whose IdiomaId matches the request language are listed.
                var plantillas = DbContext.PlantillaCorreoView.Where(p=>p.IdiomaId == (short)response.Idioma).ToList();

                return response.Ok("", new
                {
                    plantillas
                });
            }
            catch (Exception ex)
            {
                return response.Error(ex.Message);
            }
        }


        /// <summary>
        /// Returns the template with one PlantillaCorreoPorIdioma per active language, each found
        /// by its own query. Example: with three active languages and stored texts for two, the
        /// list holds those two rows plus one blank row with id 0 for the third.
        /// </summary>
        [HttpGet]
        [Route("[action]")]
        public ActionResult<Response> Detalle(int plantillaCorreoId)
        {
            try
            {
                RequestAutentificacion.ProcesarPeticion(Request, response);
                
                var plantilla = DbContext.PlantillaCorreo.Find(plantillaCorreoId);

                if (plantilla == null)
                {
                    return response.Error(localizacion["DatoNoEncontrado"]);
                }

                plantilla.Idioma = new List<PlantillaCorreoPorIdioma>();

                var idiomas = DbContext.Idioma.Where(p => p.Activo).ToList();

                idiomas.ForEach(idioma => {
                    var existe = DbContext.PlantillaCorreoPorIdioma.Where(p => p.PlantillaCorreoId == plantillaCorreoId && p.IdiomaId == idioma.IdiomaId).Include(p => p.Idioma).FirstOrDefault();

                    if (existe == null)
                    {
                        plantilla.Idioma.Add(new PlantillaCorreoPorIdioma { PlantillaCorreoId = plantillaCorreoId, IdiomaId = idioma.IdiomaId, Idioma= idioma });
                    }
                    else {
                        plantilla.Idioma.Add(existe);
                    }
                });

                // Tokens are limited to the request language and sorted by Clave.
                var tokens = DbContext.TokenView.Where(p => p.PlantillaCorreoId == plantillaCorreoId && p.IdiomaId == (short)response.Idioma).OrderBy(p => p.Clave).ToList();

                return response.Ok("", new
                {
                    plantilla = JsonConvert.SerializeObject(plantilla, response.opciones),
                    tokens,
                    idiomas
                });

            }
            catch (Exception ex)
            {
                return response.Error(ex.Message);
            }
        }


        /// <summary>
        /// Only updates an existing template; an id of 0 or less is rolled back and answered as not
        /// found, so templates are never created here.
        /// </summary>
        [HttpPost]
        public ActionResult<Response> SavePlantillaCorreo([FromBody] RequestInterface request)
        {

            using (var tran = DbContext.Database.BeginTransaction())
            {
                try
                {
                    RequestAutentificacion.ProcesarPeticion(Request, response);

                    PlantillaCorreo plantillaCorreo = request.GetData<PlantillaCorreo>(response.Encriptacion);

                    //Validaciones
                    Servicios.Dominio.ValidarPlantillaCorreo validacion = new Servicios.Dominio.ValidarPlantillaCorreo();
                    // ValidarEntidad gets the entity and the PlantillaCorreo set; any exception it
                    // throws goes to the catch, which rolls back.
                    validacion.ValidarEntidad(plantillaCorreo, DbContext.PlantillaCorreo);

                    if (plantillaCorreo.PlantillaCorreoId > 0)
                    {
                        DbContext.PlantillaCorreo.Update(plantillaCorreo);
                    }
                    else {
                        tran.Rollback();
                        return response.Error(localizacion["DatoNoEncontrado"]);
                    }

                    // The template row is saved before its language rows; each language row with
                    // an id above 0 is updated and any other is inserted, which covers the blank
                    // rows that Detalle produces.
                    DbContext.SaveChanges();

                    plantillaCorreo.Idioma.ForEach(plantillaIdioma => {
                        if (plantillaIdioma.PlantillaCorreoPorIdiomaId > 0)
                        {
                            DbContext.PlantillaCorreoPorIdioma.Update(plantillaIdioma);
                        }
                        else
                        {
                            DbContext.PlantillaCorreoPorIdioma.Add(plantillaIdioma);
                        }
                    });

                    DbContext.SaveChanges();
                    tran.Commit();
                    return response.Ok(localizacion["Guardado"]);
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    // The exception message is used as a localizer key; when no entry matches, the
                    // standard string localizer returns the key itself, so the plain message still
                    // comes through.
                    return response.Error(localizacion[ex.Message]);
                }
            }
        }


        [HttpPost]
        [Route("[action]")]
        public ActionResult<Response> CorreoPrueba([FromBody] RequestInterface request)
        {

            using (var tran = DbContext.Database.BeginTransaction())
            {
                try
                {
                    RequestAutentificacion.ProcesarPeticion(Request, response);

                    CorreoPrueba correoPrueba = request.GetData<CorreoPrueba>(response.Encriptacion);

                    // The test uses the template text in the request language; without one, the
                    // not-found message is returned.
                    var plantilla = DbContext.PlantillaCorreoPorIdioma.Where(p => p.PlantillaCorreoId == correoPrueba.PlantillaCorreoId && p.IdiomaId == (short)response.Idioma).FirstOrDefault();

                    if (plantilla == null) {
                        return response.Error(localizacion["DatoNoEncontrado"]);
                    }

                    // TrimEnd strips trailing commas from the recipient list, so "a,b," becomes
                    // "a,b"; a false result from the helper is reported as ErrorCorreo.
                    bool resultadoCorreo = Servicios.Dominio.HelperCorreo.EnviarCorreoElectronico(correoPrueba.Destinatarios.TrimEnd(','), plantilla.Asunto, plantilla.HTML);

                    if (resultadoCorreo == false){
                        return response.Error(localizacion["ErrorCorreo"]);
                    }

                    return response.Ok(localizacion["CorreoEnviado"]);
                }
                catch (Exception ex)
                {
                    return response.Error(ex.Message);
                }
            }
        }
    }
}

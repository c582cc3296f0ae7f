/*
 * Serves the screen catalogue over HTTP. It lists screens with names in the caller's language,
 * builds the edit form data for one screen, and saves a screen together with its per-language
 * names. Each action first passes the request and the shared Response object to
 * RequestAutentificacion, then reads language and encryption settings from that same object when
 * localizing or decoding. Display names for screens, modules and submodules are overwritten from
 * their PorIdioma tables, with an empty string when no row exists. The save action writes the
 * screen first so that its key exists, then its per-language rows, all inside one transaction.
 */
using System.Collections.Generic;
using System.Linq;
using Security;
using Microsoft.AspNetCore.Mvc;
using Servicios.Datos;
using Servicios.Entidad;
using Servicios.Dominio;
using System;
using Newtonsoft.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;

namespace Servicios.Fachada.Controllers.Seguridad
{
    [Route("api/[controller]")]
    public class PantallaController : Controller
    {
        private readonly Servicios.Datos.AccesoDatos DbContext;
        private readonly IStringLocalizer localizacion;
        /// <summary>
        /// Created once per controller instance and handed to every action's request processing;
        /// each action returns through its Ok or Error results.
        /// </summary>
        private Response response;

        public PantallaController(AccesoDatos DbContext, IStringLocalizer<PantallaController> localizacion)
        {
            this.DbContext = DbContext;
            response = new Response();
            this.localizacion = localizacion;
        }
        [HttpGet]
        public ActionResult<Response> GetPantalla()
        {
            try
            {
                // The language read below as response.Idioma comes from the same object passed
                // here, so this call comes before any lookup.
                RequestAutentificacion.ProcesarPeticion(Request, response);
                List<Pantalla> pantallas;

                // Loads every screen with its module and submodule so the name overrides below can
                // reach them.
                pantallas = DbContext.Pantalla
                    .Include(p => p.Modulo)
                    .Include(p => p.Submodulo)
                    .ToList();
                pantallas.ForEach(pantalla =>
                {
                    // One lookup per screen for its name in the caller's language; a screen with
                    // no such row gets an empty name rather than keeping its stored one.
                    PantallaPorIdioma pantallaPorIdioma = DbContext.PantallaPorIdioma
                        .Where(p => p.IdiomaId == (short)response.Idioma && p.PantallaId == pantalla.PantallaId)
                        .FirstOrDefault();
                    pantalla.Nombre = (pantallaPorIdioma == null) ? string.Empty : pantallaPorIdioma.Nombre;
                    // Module and submodule are optional navigations; only those present are
                    // renamed, using the same per-language fallback to an empty string.
                    if (pantalla.Modulo != null)
                    {
                        ModuloPorIdioma moduloPorIdioma = DbContext.ModuloPorIdioma
                            .Where(p => p.IdiomaId == (short)response.Idioma && p.ModuloId == pantalla.ModuloId)
                            .FirstOrDefault();
                        pantalla.Modulo.Nombre = (moduloPorIdioma == null) ? string.Empty : moduloPorIdioma.Nombre;
                    }
                    if (pantalla.Submodulo != null)
                    {
                        SubmoduloPorIdioma submoduloPorIdioma = DbContext.SubmoduloPorIdioma
                            .Where(p => p.IdiomaId == (short)response.Idioma && p.SubmoduloId == pantalla.SubmoduloId)
                            .FirstOrDefault();
                        pantalla.Submodulo.Nombre = (submoduloPorIdioma == null) ? string.Empty : submoduloPorIdioma.Nombre;
                    }
                });
                // Sorting happens after localization, so it follows the translated names; empty
                // names sort first under the default string comparison.
                pantallas = pantallas.OrderBy(p => p.Nombre).ToList();
                return response.Ok(string.Empty, new
                {
                    data = pantallas
                });
            }
            catch (Exception ex)
            {
                return response.Error(ex.Message);
            }
        }
        [HttpGet]
        [Route("[action]")]
        public ActionResult<Response> Detalle(short pantallaId)
        {
            try
            {
                RequestAutentificacion.ProcesarPeticion(Request, response);
                // Starts as a blank screen, which is used as-is when pantallaId is zero or
                // negative.
                Servicios.Entidad.Pantalla pantalla = new Pantalla();
                // Active languages with the default one first, then by name; this order fixes the
                // order of the per-language entries built below.
                List<Servicios.Entidad.Idioma> idiomas = DbContext.Idioma
                    .Where(p => p.Activo)
                    .OrderByDescending(p => p.Defecto)
                    .ThenBy(p => p.Nombre)
                    .ToList();

                if (pantallaId > 0)
                {
                    // Find looks up by primary key; a missing id ends the request with the
                    // localized not-found message.
                    pantalla = DbContext.Pantalla.Find(pantallaId);
                    if (pantalla == null)
                    {
                        return response.Error(localizacion["DatoNoEncontrado"]);
                    }
                    // The list is rebuilt to hold one entry per active language: the stored row if
                    // there is one, otherwise an unsaved placeholder with PantallaPorIdiomaId left
                    // unset, which SavePantalla then inserts. Stored rows for inactive languages
                    // are left out.
                    pantalla.Idioma = new List<PantallaPorIdioma>();
                    idiomas.ForEach(idioma =>
                    {
                        var pantallaPorIdioma =
                         DbContext.PantallaPorIdioma
                            .Include(p => p.Idioma)
                            .Where(p => p.PantallaId == pantalla.PantallaId && p.IdiomaId == idioma.IdiomaId)
                            .FirstOrDefault();

                        if (pantallaPorIdioma == null)
                        {
                            pantalla.Idioma.Add(
                                 new PantallaPorIdioma
                                 {
                                     PantallaId = pantalla.PantallaId,
                                     IdiomaId = idioma.IdiomaId,
                                     Idioma = idioma
                                 }
                             );
                        }
                        else
                        {
                            pantalla.Idioma.Add(pantallaPorIdioma);
                        }
                    });
                }
                else
                {
                    // A new screen defaults to active and gets a placeholder for every active
                    // language; these carry the unset PantallaId until the save copies in the real
                    // key.
                    pantalla.Activo = true;
                    pantalla.Idioma = new List<PantallaPorIdioma>();
                    idiomas.ForEach(idioma =>
                    {
                        pantalla.Idioma.Add(new PantallaPorIdioma { PantallaId = pantalla.PantallaId, IdiomaId = idioma.IdiomaId, Idioma = idioma });
                    });
                }

                // Modules flagged PantallaInicio are left out of the choices offered.
                List<Servicios.Entidad.Modulo> modulos = DbContext.Modulo
                    .Where(p => p.Activo && !p.PantallaInicio).
                    ToList();
                modulos.ForEach(modulo =>
                {
                    ModuloPorIdioma moduloPorIdioma = DbContext.ModuloPorIdioma
                        .Where(p => p.IdiomaId == (short)response.Idioma && p.ModuloId == modulo.ModuloId)
                        .FirstOrDefault();
                    modulo.Nombre = (moduloPorIdioma == null) ? string.Empty : moduloPorIdioma.Nombre;
                });
                modulos = modulos.OrderBy(p => p.Nombre).ToList();
                // Submodules get the same per-language naming and name sort as the modules.
                List<Servicios.Entidad.Submodulo> submodulos = DbContext.Submodulo
                        .Where(p => p.Activo).
                        ToList();
                submodulos.ForEach(submodulo =>
                {
                    SubmoduloPorIdioma submoduloPorIdioma = DbContext.SubmoduloPorIdioma
                        .Where(p => p.IdiomaId == (short)response.Idioma && p.SubmoduloId == submodulo.SubmoduloId)
                        .FirstOrDefault();
                    submodulo.Nombre = (submoduloPorIdioma == null) ? string.Empty : submoduloPorIdioma.Nombre;
                });
                submodulos = submodulos.OrderBy(p => p.Nombre).ToList();
                // The screen is sent as a JSON string serialized with the response's options,
                // while the other lists are passed as objects.
                return response.Ok(string.Empty, new
                {
                    idiomas = idiomas,
                    pantalla = JsonConvert.SerializeObject(pantalla, response.opciones),
                    tiposIcono = DbContext.TipoIcono.Where(p => p.Activo).ToList(),
                    modulos = modulos,
                    submodulos = submodulos
                });
            }
            catch (Exception ex)
            {
                return response.Error(ex.Message);
            }
        }
        [HttpPost]
        public ActionResult<Response> SavePantalla([FromBody]RequestInterface request)
        {
            // The transaction spans both SaveChanges calls, so a failure while writing the
            // language rows also undoes the screen write.
            using (var transaccion = DbContext.Database.BeginTransaction())
            {
                try
                {
                    RequestAutentificacion.ProcesarPeticion(Request, response);
                    // The payload is decoded with the response's encryption setting, read after
                    // the request has been processed.
                    Pantalla savePantalla = request.GetData<Servicios.Entidad.Pantalla>(response.Encriptacion);
                    ValidarPantalla validarPantalla = new ValidarPantalla();
                    // Validation runs before anything is tracked; if it throws, the catch rolls
                    // back and returns the exception message.
                    validarPantalla.ValidarEntidad(savePantalla, DbContext.Pantalla);

                    // An existing screen is updated; any other, such as a new screen from Detalle
                    // with id zero, is inserted.
                    if (savePantalla.PantallaId > 0)
                    {
                        DbContext.Pantalla.Update(savePantalla);
                    }
                    else
                    {
                        DbContext.Pantalla.Add(savePantalla);
                    }
                    // This first save gives a new screen its key, which is then copied into each
                    // language row before they are written.
                    DbContext.SaveChanges();
                    savePantalla.Idioma.ForEach(pantallaIdioma =>
                    {
                        pantallaIdioma.PantallaId = savePantalla.PantallaId;
                        // Rows with a positive id are updated and all others inserted, matching
                        // the placeholders Detalle builds.
                        if (pantallaIdioma.PantallaPorIdiomaId > 0)
                        {
                            DbContext.PantallaPorIdioma.Update(pantallaIdioma);
                        }
                        else
                        {
                            DbContext.PantallaPorIdioma.Add(pantallaIdioma);
                        }
                    });
                    DbContext.SaveChanges();
                    transaccion.Commit();
                    return response.Ok(localizacion["Guardado"], null);
                }
                catch (Exception ex)
                {
                    transaccion.Rollback();
                    // The exception message is used as a localizer key; when no resource matches,
                    // IStringLocalizer returns the key text itself.
                    return response.Error(localizacion[ex.Message]);
                }
            }
        }
    }
}

/*
 * Serves the admin endpoints for submodulos: a list, a detail view for editing, a save and a
 * delete. Each action first hands the HTTP request and the shared response object to
 * RequestAutentificacion.ProcesarPeticion, then reads the caller's language or encryption setting
 * from that response. Display names are not stored on the submodulo, modulo or pantalla rows but
 * in per-language tables, so each read fills Nombre or Titulo from the row for response.Idioma,
 * leaving an empty string when there is none. Save and delete run inside a database transaction
 * that is rolled back on any exception.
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
    public class SubmoduloController : Controller
    {
        private readonly AccesoDatos DbContext;
        private readonly IStringLocalizer localizacion;
        /// <summary>
        /// One Response per controller instance; each action passes it to ProcesarPeticion before
        /// reading Idioma, Encriptacion or opciones from it.
        /// </summary>
        Response response;


        public SubmoduloController(AccesoDatos DbContext, IStringLocalizer<SubmoduloController> localizacion)
        {
            this.DbContext = DbContext;
            this.response = new Response();
            this.localizacion = localizacion;
        }

        [HttpGet]
        public ActionResult<Response> GetSubmodulos()
        {
            try
            {
                RequestAutentificacion.ProcesarPeticion(Request, response);

                // Obtener los submodulos.
                var submodulos = DbContext.Submodulo
                    .Include(p => p.Modulo)
                    .ToList();

                // Two lookups per submodulo, its own name and its parent modulo's name in the
                // caller's language; the Include above loads submodulo.Modulo so its Nombre can be
                // overwritten here.
                submodulos.ForEach(submodulo =>
                {
                    var submoduloIdioma = DbContext.SubmoduloPorIdioma
                        .Where(p => p.IdiomaId == (short)response.Idioma && p.SubmoduloId == submodulo.SubmoduloId)
                        .FirstOrDefault();
                    submodulo.Nombre = submoduloIdioma == null ? string.Empty : submoduloIdioma.Nombre;

                    var moduloIdioma = DbContext.ModuloPorIdioma
                        .Where(p => p.IdiomaId == (short)response.Idioma && p.ModuloId == submodulo.ModuloId)
                        .FirstOrDefault();
                    submodulo.Modulo.Nombre = moduloIdioma == null ? string.Empty : moduloIdioma.Nombre;


                });
                // Sorting waits until the names are filled, since Nombre comes from the
                // translation tables; submodulos without a translation have an empty name and sort
                // first.
                submodulos = submodulos.OrderBy(p => p.Nombre).ToList();

                return response.Ok(string.Empty, new
                {
                    submodulo = submodulos
                });
            }
            catch (Exception e)
            {
                // Any failure, including one from ProcesarPeticion, becomes an error response with
                // the raw exception message.
                return response.Error(e.Message);
            }
        }

        /// <summary>
        /// Builds what an edit form needs: the submodulo with one language row per active language,
        /// its active pantallas as menu entries, the active icon types and the selectable modulos.
        /// An id above zero loads an existing record; zero or less yields a blank new one.
        /// </summary>
        [HttpGet]
        [Route("[action]")]
        public ActionResult<Response> Detalle(short submoduloId)
        {
            try
            {
                RequestAutentificacion.ProcesarPeticion(Request, response);

                // Lista de vista para mostrar en los menus.
                List<OpcionMenu> opcionesMenu = new List<OpcionMenu>();

                // Submodulo seleccionado por el usuario.
                Submodulo submodulo = new Submodulo();

                // Idiomas activos
                var idiomas = DbContext.Idioma.Where(p => p.Activo).OrderByDescending(p => p.Defecto).ThenBy(p => p.Nombre).ToList();

                // Lista de módulos a cargar.
                List<Modulo> modulos;
                if (submoduloId > 0)
                {
                    // Obtener el submodulo seleccionado.
                    submodulo = DbContext.Submodulo.Find(submoduloId);

                    if (submodulo == null)
                    {
                        return response.Error(localizacion["DatoNoEncontrado"]);
                    }

                    List<Pantalla> pantallas = new List<Pantalla>();

                    // Consultar las pantallas del submodulo seleccionado.
                    pantallas = DbContext.Pantalla
                        .Where(p => p.SubmoduloId == submodulo.SubmoduloId && p.Activo)
                        .ToList();

                    // Only active pantallas of this submodulo become menu entries, titled in the
                    // caller's language and positioned by OrdenModulo.
                    pantallas.ForEach(pantalla =>
                    {
                        var pantallaIdioma = DbContext.PantallaPorIdioma
                            .Where(p => p.PantallaId == pantalla.PantallaId && p.IdiomaId == (short)response.Idioma).FirstOrDefault();


                        opcionesMenu.Add(new OpcionMenu
                        {
                            TipoModulo = TipoModuloEnum.Pantalla,
                            TipoModuloNombre = localizacion[TipoModuloEnum.Pantalla.ToString("G")],
                            Ruta = pantalla.Ruta,
                            PantallaId = pantalla.PantallaId,
                            Titulo = pantallaIdioma == null ? string.Empty : pantallaIdioma.Nombre,
                            Icono = pantalla.Icono,
                            PantallaInicio = pantalla.PantallaInicio,
                            TipoIconoId = pantalla.TipoIconoId,
                            Orden = pantalla.OrdenModulo,
                        });
                    });



                    // One entry per active language, default first and then by name; a language
                    // with no stored translation gets an unsaved placeholder whose
                    // SubmoduloPorIdiomaId is left unset, so a later save adds it instead of
                    // updating.
                    submodulo.Idioma = new List<SubmoduloPorIdioma>();
                    idiomas.ForEach(idioma =>
                    {
                        var submoduloPorIdioma = DbContext.SubmoduloPorIdioma
                        .Where(p => p.SubmoduloId == submodulo.SubmoduloId && p.IdiomaId == idioma.IdiomaId)
                        .Include(p => p.Idioma)
                        .FirstOrDefault();
                        if (submoduloPorIdioma == null)
                        {
                            submodulo.Idioma.Add(new SubmoduloPorIdioma
                            {
                                SubmoduloId = submodulo.SubmoduloId,
                                IdiomaId = idioma.IdiomaId,
                                Idioma = idioma
                            });
                        }
                        else
                            submodulo.Idioma.Add(submoduloPorIdioma);

                    });
                }
                else
                {
                    // New submodulos start active; SubmoduloId keeps its default value until the
                    // save assigns the real one.
                    submodulo.Activo = true;
                    submodulo.Idioma = new List<SubmoduloPorIdioma>();
                    idiomas.ForEach(idioma =>
                    {
                        submodulo.Idioma.Add(new SubmoduloPorIdioma
                        {
                            SubmoduloId = submodulo.SubmoduloId,
                            IdiomaId = idioma.IdiomaId,
                            Idioma = idioma
                        });
                    });
                }

                // Obtener los módulos activos que no son de barra lateral ni de pantalla de inicio.
                modulos = DbContext.Modulo.Where(p => p.Activo && p.BarraLateral == false && p.PantallaInicio == false).ToList();

                // Candidate parent modulos are the active ones flagged neither as side bar nor as
                // start screen, named in the caller's language and sorted with blank names first.
                modulos.ForEach(modulo =>
                {
                    var moduloPorIdioma = DbContext.ModuloPorIdioma
                    .Where(p => p.IdiomaId == (short)response.Idioma && p.ModuloId == modulo.ModuloId)
                    .FirstOrDefault();
                    modulo.Nombre = moduloPorIdioma == null ? string.Empty : moduloPorIdioma.Nombre;
                });
                modulos = modulos.OrderBy(p => p.Nombre).ToList();

                // The submodulo goes out as a JSON string serialized with response.opciones; menu
                // entries are ordered by Orden, ties broken by Titulo.
                return response.Ok(string.Empty, new
                {
                    idiomas = idiomas,
                    submodulo = JsonConvert.SerializeObject(submodulo, response.opciones),
                    opcionesMenu = opcionesMenu.OrderBy(p => p.Orden).ThenBy(p => p.Titulo).ToList(),
                    tipoIcono = DbContext.TipoIcono.Where(p => p.Activo).ToList(),
                    modulos = modulos,
                });
            }
            catch (Exception e)
            {
                return response.Error(e.Message);
            }
        }

        [HttpPost]
        public ActionResult<Response> SaveSubmodulo([FromBody] RequestInterface request)
        {
            using (var transaction = DbContext.Database.BeginTransaction())
            {
                try
                {
                    RequestAutentificacion.ProcesarPeticion(Request, response);

                    SaveSubmodulo saveSubmodulo = request.GetData<SaveSubmodulo>(response.Encriptacion);
                    // The context answers queries untracked; the rows whose order is set below must be tracked to be saved.
                    DbContext.ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.TrackAll;
                    new ValidarSubmodulo().ValidarEntidad(saveSubmodulo.Submodulo, DbContext.Submodulo);

                    if (saveSubmodulo.Submodulo.SubmoduloId > 0)
                    {
                        DbContext.Submodulo.Update(saveSubmodulo.Submodulo);
                    }
                    else
                    {
                        DbContext.Submodulo.Add(saveSubmodulo.Submodulo);
                    }



                    // Actualizar el orden de las pantallas.
                    short orden = 1;
                    // Position is the entry's index in the posted list plus one, because orden
                    // advances for every entry, not just pantallas: [pantalla A, other entry,
                    // pantalla B] gives A order 1 and B order 3. Unknown pantalla ids are skipped
                    // but still use up a number.
                    saveSubmodulo.Pantallas.ForEach(opcionMenu =>
                        {
                            if (opcionMenu.TipoModulo == TipoModuloEnum.Pantalla)
                            {
                                // Actualizar la pantalla.
                                Pantalla pantalla = DbContext.Pantalla.Find(opcionMenu.PantallaId);
                                if (pantalla != null)
                                {
                                    pantalla.OrdenModulo = orden;
                                }
                            }
                            orden++;
                        });
                    // This save comes before the translations so that a newly added submodulo,
                    // when its key is generated by the database, already has its SubmoduloId when
                    // it is copied into each language row.
                    DbContext.SaveChanges();

                    saveSubmodulo.Submodulo.Idioma.ForEach(submoduloIdioma =>
                    {
                        submoduloIdioma.SubmoduloId = saveSubmodulo.Submodulo.SubmoduloId;
                        if (submoduloIdioma.SubmoduloPorIdiomaId > 0)
                        {
                            DbContext.SubmoduloPorIdioma.Update(submoduloIdioma);
                        }
                        else
                        {
                            DbContext.SubmoduloPorIdioma.Add(submoduloIdioma);
                        }
                    });
                    DbContext.SaveChanges();


                    // Both saves become permanent only here; a failure in either leaves nothing
                    // stored.
                    transaction.Commit();
                    return response.Ok(localizacion["Guardado"], null);
                }
                catch (Exception e)
                {

                    transaction.Rollback();
                    // The exception message is used as a localization key; when no resource
                    // matches, the localizer returns the key itself, so the raw message is shown.
                    return response.Error(localizacion[e.Message]);
                }
            }
        }

        /// <summary>
        /// Deletes one submodulo by id; an unknown id returns DatoNoEncontrado, while any exception
        /// during removal is reported only as the generic EliminacionNoPosible message.
        /// </summary>
        [HttpDelete]
        public ActionResult<Response> DeleteSubmodulo(short submoduloId)
        {
            using (var transaction = DbContext.Database.BeginTransaction())
            {
                try
                {
                    RequestAutentificacion.ProcesarPeticion(Request, response);

                    var submodulo = DbContext.Submodulo.Find(submoduloId);
                    if (submodulo == null)
                    {
                        return response.Error(localizacion["DatoNoEncontrado"]);
                    }

                    DbContext.Submodulo.Remove(submodulo);
                    DbContext.SaveChanges();

                    transaction.Commit();
                    return response.Ok(localizacion["Eliminado"], null);
                }
                catch (Exception)
                {

                    transaction.Rollback();
                    return response.Error(localizacion["EliminacionNoPosible"]);
                }
            }
        }
    }
}

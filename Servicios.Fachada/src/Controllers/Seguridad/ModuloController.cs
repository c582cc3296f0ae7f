/*
 * Serves HTTP endpoints under api/Modulo that list, load, save and delete module records through
 * the injected data context. Each action first calls RequestAutentificacion.ProcesarPeticion with
 * the shared response object, and later steps read that object's Idioma and Encriptacion values,
 * so that call stays first. User-facing names come from the per-language tables, read one row at a
 * time for the response's language, and become an empty string when no row exists. Detalle returns
 * a module with an ordered list of menu options, and SaveModulo takes that list back, renumbers
 * the options in the order received and saves the module's names in one transaction.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using Security;
using Servicios.Datos;
using Servicios.Entidad;
using Servicios.Fachada.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Servicios.Fachada.Controllers.Seguridad
{
    [Route("api/[controller]")]
    public class ModuloController : Controller
    {
        /// <summary>
        /// ABM de los Módulos del Sistema.
        /// </summary>

        private readonly AccesoDatos DbContext;
        private readonly IStringLocalizer localizacion;
        /// <summary>
        /// Created once in the constructor and used by every step of an action: it is passed to
        /// ProcesarPeticion, read for the language and encryption setting, and builds the Ok or
        /// Error result.
        /// </summary>
        private Response response;

        public ModuloController(AccesoDatos dbContext, IStringLocalizer<ModuloController> localizacion)
        {
            DbContext = dbContext;
            this.localizacion = localizacion;
            response = new Response();
        }

        
        /// <summary>
        /// EndPoint que devuelve Todos los Datos.
        /// </summary>
        /// <returns>EndPoint que devuelve Todos los Datos.</returns>

        [HttpGet]
        public ActionResult<Response> GetModulos()
        {
            try
            {
                RequestAutentificacion.ProcesarPeticion(Request, response);
                // Each module then gets its own query for the name in the request's language, and
                // modules with no row for that language get an empty name.
                List<Modulo> lista = DbContext.Modulo.ToList();
                List<Modulo> data;
                lista.ForEach(modulo =>
                {
                    ModuloPorIdioma moduloPorIdioma = DbContext.ModuloPorIdioma.Where(p => p.IdiomaId == ((short)response.Idioma) && p.ModuloId == modulo.ModuloId).FirstOrDefault();
                    modulo.Nombre = moduloPorIdioma == null ? string.Empty : moduloPorIdioma.Nombre;
                });
                // Descending on a bool puts true first. Sidebar modules come first, then
                // home-screen modules, then the rest by localized name. For example, A (sidebar),
                // B (home screen), "Ventas" and "Compras" sort as A, B, Compras, Ventas.
                data = lista.OrderByDescending(p => p.BarraLateral).ThenByDescending(p => p.PantallaInicio).ThenBy(p => p.Nombre).ToList();
                // The list is wrapped in an anonymous object, so the payload carries it under a
                // property named data.
                return response.Ok("", new {data});
            }
            catch (Exception ex)
            {
                return response.Error(ex.Message);
            }
        }


        /// <summary>
        /// EndPoint que devuelve Todos los Datos de un modulo.
        /// </summary>
        /// <returns>EndPoint que devuelve Todos los Datos de un modulo.</returns>

        [HttpGet]
        [Route("[action]")]
        public ActionResult<Response> Detalle(short moduloId)
        {
            try
            {
                RequestAutentificacion.ProcesarPeticion(Request, response);
                List<OpcionMenu> opcionesMenu = new List<OpcionMenu>();

                //Obtenemos los datos
                Modulo modulo = new Modulo();
                // Only active languages are used, with the default one first. Both branches below
                // build one name row per language from this list.
                List<Idioma> idiomas = DbContext.Idioma.Where(p => p.Activo).OrderByDescending(p => p.Defecto).ThenBy(p => p.Nombre).ToList();



                // A moduloId of zero or less asks for a blank new module. The else branch returns
                // it with Activo set and an empty name row for every active language.
                if (moduloId > 0)
                {
                    modulo = DbContext.Modulo.Find(moduloId);

                    if (modulo == null)
                        return response.Error(localizacion["DatoNoEncontrado"]);


                    //si el modulo es de pantalla de inicio o de modulo de la barra lateral se listan 
                    List<Modulo> modulos = new List<Modulo>();
                    List<Pantalla> pantallas = new List<Pantalla>();
                    List<Submodulo> submodulos = new List<Submodulo>();

                    // PantallaInicio is tested before BarraLateral, so a module with both flags is
                    // treated as the home screen. Home-screen modules list every active
                    // home-screen screen from any module. Sidebar modules list their own active
                    // screens plus every active module that is neither sidebar nor home screen.
                    // Other modules list their own active screens outside any submodule plus their
                    // active submodules.
                    if (modulo.PantallaInicio)
                    {
                        pantallas = DbContext.Pantalla.Where(p => p.PantallaInicio && p.Activo).ToList();
                    }
                    else if (modulo.BarraLateral)
                    {
                        modulos = DbContext.Modulo.Where(p => p.Activo && p.BarraLateral == false && p.PantallaInicio == false).ToList();
                        pantallas = DbContext.Pantalla.Where(p => p.ModuloId == modulo.ModuloId && p.Activo).ToList();
                    }
                    else
                    {
                        pantallas = DbContext.Pantalla.Where(p => p.ModuloId == modulo.ModuloId && p.SubmoduloId == null && p.Activo).ToList();
                        submodulos = DbContext.Submodulo.Where(p => p.ModuloId == modulo.ModuloId && p.Activo).ToList();
                    }

                    pantallas.ForEach(pantalla =>
                    {
                        PantallaPorIdioma pantallaPorIdioma = DbContext.PantallaPorIdioma.Where(p => p.PantallaId == pantalla.PantallaId && p.IdiomaId == ((short)response.Idioma)).FirstOrDefault();

                        // Orden uses OrdenInicio for the home screen and OrdenModulo otherwise.
                        // SaveModulo writes the new position back into the same field.
                        opcionesMenu.Add(new OpcionMenu()
                        {
                            TipoModulo = TipoModuloEnum.Pantalla,
                            TipoModuloNombre = localizacion[TipoModuloEnum.Pantalla.ToString("G")],
                            Ruta = pantalla.Ruta,
                            PantallaId = pantalla.PantallaId,
                            Titulo = pantallaPorIdioma == null ? string.Empty : pantallaPorIdioma.Nombre,
                            Icono = pantalla.Icono,
                            PantallaInicio = pantalla.PantallaInicio,
                            TipoIconoId = pantalla.TipoIconoId,
                            Orden = modulo.PantallaInicio ? pantalla.OrdenInicio : pantalla.OrdenModulo
                        });
                    });


                    submodulos.ForEach(submodulo =>
                    {
                        SubmoduloPorIdioma submoduloPorIdioma = DbContext.SubmoduloPorIdioma.Where(p => p.SubmoduloId == submodulo.SubmoduloId && p.IdiomaId == ((short)response.Idioma)).FirstOrDefault();

                        // PantallaId holds the submodule's id here. SaveModulo uses TipoModulo to
                        // decide which table that id is looked up in.
                        opcionesMenu.Add(new OpcionMenu()
                        {
                            TipoModulo = TipoModuloEnum.Submodulo,
                            TipoModuloNombre = localizacion[TipoModuloEnum.Submodulo.ToString("G")],
                            PantallaId = submodulo.SubmoduloId,
                            Titulo = submoduloPorIdioma == null ? string.Empty : submoduloPorIdioma.Nombre,
                            Icono = submodulo.Icono,
                            PantallaInicio = false,
                            TipoIconoId = submodulo.TipoIconoId,
                            Orden = submodulo.Orden
                        });
                    });

                    modulos.ForEach(moduloPantalla =>
                    {
                        ModuloPorIdioma moduloPorIdioma = DbContext.ModuloPorIdioma.Where(p => p.ModuloId == moduloPantalla.ModuloId && p.IdiomaId == ((short)response.Idioma)).FirstOrDefault();

                        // PantallaId holds the listed module's id, and its position is stored in
                        // Modulo.Orden.
                        opcionesMenu.Add(new OpcionMenu()
                        {
                            TipoModulo = TipoModuloEnum.Modulo,
                            TipoModuloNombre = localizacion[TipoModuloEnum.Modulo.ToString("G")],
                            PantallaId = moduloPantalla.ModuloId,
                            Titulo = moduloPorIdioma == null ? string.Empty : moduloPorIdioma.Nombre,
                            Icono = moduloPantalla.Icono,
                            TipoIconoId = moduloPantalla.TipoIconoId,
                            Orden = moduloPantalla.Orden
                        });
                    });



                    // Each active language yields either the stored name row, with its Idioma
                    // loaded, or an unsaved placeholder whose ModuloPorIdiomaId is left unset.
                    // SaveModulo adds rows whose id is not above zero and updates the others.
                    modulo.Idioma =  new List<ModuloPorIdioma>();
                    idiomas.ForEach(idioma =>
                    {
                        ModuloPorIdioma moduloPorIdioma = DbContext.ModuloPorIdioma.Where(p => p.ModuloId == modulo.ModuloId && p.IdiomaId == idioma.IdiomaId)
                                                                                         .Include(p => p.Idioma).FirstOrDefault();
                        if(moduloPorIdioma == null)
                        {
                            modulo.Idioma.Add(new ModuloPorIdioma() { 
                                ModuloId = modulo.ModuloId ,
                                IdiomaId = idioma.IdiomaId ,
                                Idioma = idioma            
                            });
                        }else
                        {
                            modulo.Idioma.Add(moduloPorIdioma);
                        }
                    });

                }
                else
                {
                    modulo.Activo = true;
                    modulo.Idioma = new List<ModuloPorIdioma>();
                    idiomas.ForEach(idioma =>
                    {
                        modulo.Idioma.Add(new ModuloPorIdioma()
                        {
                            ModuloId = modulo.ModuloId,
                            IdiomaId = idioma.IdiomaId,
                            Idioma = idioma
                        });
                    });
                }

                // Options are sorted by position, and ties are broken by title. For example, a
                // screen and a submodule both at Orden 2, titled "Zonas" and "Altas", come out as
                // Altas, Zonas.
                var opcionesMenuOrdenadas = opcionesMenu.OrderBy(p => p.Orden).ThenBy(p => p.Titulo).ToList();
                var tipoIconos = DbContext.TipoIcono.Where(p => p.Activo).ToList();

                // Only the module is serialized to a JSON string with response.opciones. The
                // languages, options and icon types are returned as objects.
                return response.Ok("", new { idiomas, modulo = JsonConvert.SerializeObject(modulo, response.opciones), opcionesMenu = opcionesMenuOrdenadas, tipoIconos });
            }
            catch (Exception ex)
            {
                return response.Error(ex.Message);
            }
        }




        /// <summary>
        /// Guarda los datos que recibe de la fachada.
        /// </summary>
        /// <returns>Guarda los datos que recibe de la fachada.</returns>
        [HttpPost]
        public ActionResult<Response> SaveModulo([FromBody] RequestInterface request)
        {
            // The transaction wraps both SaveChanges calls, so the module, the new positions and
            // the name rows are committed together or rolled back together.
            using (var transaccion = DbContext.Database.BeginTransaction())
            {
                try
                {
                    RequestAutentificacion.ProcesarPeticion(Request, response);
                    // The payload is read with the encryption setting taken from response, so this
                    // line must follow ProcesarPeticion.
                    SaveModulo saveModulo = request.GetData<SaveModulo>(response.Encriptacion);
                    // The context answers queries untracked; the rows whose order is set below must be tracked to be saved.
                    DbContext.ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.TrackAll;

                    //validamos antes de guardar
                    new Dominio.ValidarModulo().ValidarEntidad(saveModulo.Modulo, DbContext.Modulo, DbContext.ModuloPorIdioma);

                    // An existing module is updated only when it is neither sidebar nor home
                    // screen. For those two kinds, only the option positions and the name rows
                    // below are saved. New modules are always added.
                    if (saveModulo.Modulo.ModuloId > 0)
                    {
                        if (!saveModulo.Modulo.BarraLateral && !saveModulo.Modulo.PantallaInicio)
                        {
                            DbContext.Modulo.Update(saveModulo.Modulo);
                        }                            
                    }
                    else
                    {
                        DbContext.Modulo.Add(saveModulo.Modulo);
                    }

                    //actualizar los ordenes de las pantallas modulos y submodulos
                    short orden = 1;
                    // Positions start at 1 and rise by one for every entry, including entries of
                    // unknown type or with an id that is not found, so each option gets its index
                    // in the list received. For example, [Pantalla 5, Submodulo 2, Modulo 7] gives
                    // screen 5 position 1, submodule 2 position 2 and module 7 position 3.
                    saveModulo.Pantallas.ForEach(opcionMenu =>
                    {
                        if(opcionMenu.TipoModulo == TipoModuloEnum.Pantalla)
                        {
                            // Entities found here are tracked under TrackAll, so setting the order
                            // field is enough for the next SaveChanges to write it.
                            Pantalla pantalla = DbContext.Pantalla.Find(opcionMenu.PantallaId);
                            if(pantalla != null)
                            {
                                if (saveModulo.Modulo.PantallaInicio)
                                {
                                    pantalla.OrdenInicio = orden;
                                }
                                else
                                {
                                    pantalla.OrdenModulo = orden;
                                }
                            }
                        }else if (opcionMenu.TipoModulo == TipoModuloEnum.Submodulo)
                        {
                            Submodulo submodulo = DbContext.Submodulo.Find(opcionMenu.PantallaId);
                            if(submodulo != null)
                            {
                                submodulo.Orden = orden;
                            }
                            
                        }else if (opcionMenu.TipoModulo == TipoModuloEnum.Modulo)
                        {
                            Modulo modulo = DbContext.Modulo.Find(opcionMenu.PantallaId);
                            if(modulo != null)
                            {
                                modulo.Orden = orden;
                            }
                        }
                        orden++;
                    });

                    // This save comes before the name rows, so a ModuloId assigned when a new
                    // module is inserted is the one copied into every ModuloPorIdioma row below.
                    DbContext.SaveChanges();

                    saveModulo.Modulo.Idioma.ForEach(moduloIdioma =>
                    {
                        // The module id is copied into every row, because placeholders from
                        // Detalle for a new module carry the id the blank module had then.
                        moduloIdioma.ModuloId = saveModulo.Modulo.ModuloId;
                        if(moduloIdioma.ModuloPorIdiomaId > 0)
                        {
                            DbContext.ModuloPorIdioma.Update(moduloIdioma);
                        }
                        else
                        {
                            DbContext.ModuloPorIdioma.Add(moduloIdioma);
                        }
                    });

                    DbContext.SaveChanges();
                    transaccion.Commit();
                    return response.Ok(localizacion["Guardado"], null);

                }
                catch (Exception ex)
                {
                    transaccion.Rollback();
                    // The exception message is used as a localization key. With the standard
                    // localizer, a message with no resource entry comes back unchanged.
                    return response.Error(localizacion[ex.Message]);
                }
            }
        }





        /// <summary>
        /// Elimina un registro de la tabla segun el código de Id que se manda como parametro.
        /// </summary>
        /// <returns>Elimina un registro de la tabla.</returns>

        [HttpDelete]
        public ActionResult<Response> DeleteModulo(short moduloId)
        {
            try
            {
                RequestAutentificacion.ProcesarPeticion(Request, response);
                // A missing id returns DatoNoEncontrado instead of an exception.
                var modulo = DbContext.Modulo.Find(moduloId);

                if (modulo == null)
                    return response.Error(localizacion["DatoNoEncontrado"]);

                DbContext.Modulo.Remove(modulo);
                DbContext.SaveChanges();

                return response.Ok(localizacion["Eliminado"], null);

            }
            catch (Exception)
            {
                // Any failure, including one from ProcesarPeticion or from the database rejecting
                // the delete, returns the same EliminacionNoPosible message without the
                // exception's details.
                return response.Error(localizacion["EliminacionNoPosible"]);
            }
        }
    }
}

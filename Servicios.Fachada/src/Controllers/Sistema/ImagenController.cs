/*
 * Serves image records over HTTP: a bulk import that reads a spreadsheet from the application
 * folder and writes images with their suggestions, social network sizes and events; paginated
 * searches run through stored procedures; lookup lists for filters; per-user ratings, favorites,
 * downloads and personalized edits; and plain create, read, update and delete of Imagen rows.
 * Every handler works through the injected AccesoDatos context. Write handlers open a database
 * transaction, call RequestAutentificacion.ProcesarPeticion with the shared response object, read
 * the payload with GetData and then commit or roll back. Read handlers turn stored relative paths
 * into full URLs from configuration, and several of them append the Authorization header reversed
 * as an "st" parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Security;
using Servicios.Datos;
using Servicios.Entidad;
using Servicios.Entidad.Partial;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Extensions.Localization;
using System.Resources;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System.IO;

namespace Servicios.Fachada.Controllers.Sistema
{
    /// <summary>
    /// Prefix for the handlers whose own template is relative, such as "importar" or "buscar".
    /// ASP.NET Core does not combine templates that begin with "/" with this prefix. GetImagen,
    /// GetOneImagen, SaveImagen, UpdateImagen and DeleteImagen therefore answer at the site root
    /// and at "/{id}", not under "api/imagen".
    /// </summary>
    [Route("api/imagen")]
    public class ImagenController : Controller
    {
        /// <summary>
        /// Entity Framework context behind every query and write in this controller. Importar,
        /// SaveImagen and the other write handlers start their transactions on its Database
        /// property.
        /// </summary>
        private readonly AccesoDatos DbContext;
        /// <summary>
        /// Looks up user-facing messages. The write handlers also pass the text of a caught
        /// exception in as a key, and a localizer returns the key itself when no resource matches,
        /// so unknown messages come back unchanged.
        /// </summary>
        private readonly IStringLocalizer localizacion;
        /// <summary>
        /// Built in the constructor and handed to ProcesarPeticion before GetData reads its
        /// Encriptacion, so every write handler depends on this one instance. Its Ok and Error
        /// methods shape every reply. It differs only by case from the framework's this.Response,
        /// which SaveImagenPersonalizada uses to set status codes.
        /// </summary>
        private Response response;
        private Firewall firewall;
        /// <summary>
        /// Supplies base URLs under the keys imageRestAPIUrl, videoRestAPIUrl, logoRestAPIUrl,
        /// edicionRestAPIUrl and edicionPostRestAPIUrl. A missing key yields null, and null
        /// concatenates as an empty string, which leaves only the stored relative path.
        /// </summary>
        private readonly IConfiguration _config;

        /// <summary>
        /// ASP.NET Core creates a controller per request by default, so the Response and Firewall
        /// objects created here also exist per request.
        /// </summary>
        public ImagenController(AccesoDatos DbContext, IStringLocalizer<ImagenController> localizacion, IConfiguration config)
        {
            _config = config;
            this.DbContext = DbContext;
            this.localizacion = localizacion;
            this.response = new Response();
            this.firewall = new Firewall();
        }

        /// <summary>
        /// Bulk import. It reads every data row of the first worksheet of a fixed workbook on disk.
        /// For each row it inserts one Imagen, one SugerenciaPorImagen per suggestion, up to four
        /// RedSocialPorImagen rows per known network and one EventoPorImagen per known event. On
        /// success the reply carries the parsed spreadsheet rows, not the saved entities.
        /// </summary>
        [HttpPost]
        [Route("importar")]
        public ActionResult<Response> Importar([FromBody] RequestInterface request)
        {
            // One transaction covers the whole import, so the many SaveChanges calls below only
            // become permanent at Commit. Any exception from any row, such as an unknown id
            // format, rolls back every image written before it.
            using (var transaction = DbContext.Database.BeginTransaction())
            {
                try
                {
                    // Runs before the workbook is opened, with the same response object that the
                    // error branch later uses.
                    RequestAutentificacion.ProcesarPeticion(Request, this.response);
                    // The file name is fixed and resolved against the application's base
                    // directory, so the workbook has to be placed there before this endpoint is
                    // called. If the file is missing, Open throws and the catch returns an error.
                    var filepath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "archivo.xlsx");
                    // Image type rows are read once and kept in memory. The loop below looks them
                    // up by the fixed ids 1 to 4 to copy their height and width.
                    var tiposImagen = DbContext.TipoImagen.ToList();
                    var data = new List<Servicios.Entidad.Custom.ImagenExcel>();
                    using (SpreadsheetDocument spreadSheetDocument = SpreadsheetDocument.Open(filepath, false))
                    {
                        WorkbookPart workbookPart = spreadSheetDocument.WorkbookPart;
                        // Only the first worksheet part that the package enumerates is read; any
                        // other sheet is ignored.
                        WorksheetPart worksheetPart = workbookPart.WorksheetParts.First();
                        Worksheet workSheet = worksheetPart.Worksheet;
                        // Counts rows so that the first one, the header, is skipped.
                        var index = 0;
                        foreach (Row r in workSheet.Descendants<Row>())
                        {
                            if (index > 0)
                            {
                                Entidad.Custom.ImagenExcel item = new Entidad.Custom.ImagenExcel();
                                // Columns A to L map to the twelve fields in order. The numeric
                                // columns go through int.Parse, so an empty or non-integer cell
                                // throws FormatException and rolls back the whole import. For
                                // example, a row with nothing in column E stops the import at that
                                // row.
                                item.Nombre = GetValueFromCell(workbookPart, r, 1);
                                item.Descripcion = GetValueFromCell(workbookPart, r, 2);
                                item.PalabrasClave = GetValueFromCell(workbookPart, r, 3);
                                item.TipoContenidoId = int.Parse(GetValueFromCell(workbookPart, r, 4));
                                item.Estatus = int.Parse(GetValueFromCell(workbookPart, r, 5));
                                // Double quotation marks are removed from the pipe-separated
                                // suggestion list before it is split further down.
                                item.Sugerencias = GetValueFromCell(workbookPart, r, 6).Replace("\"", string.Empty);
                                item.RedSocial = GetValueFromCell(workbookPart, r, 7);
                                item.Eventos = GetValueFromCell(workbookPart, r, 8);
                                item.FotoPerfil = int.Parse(GetValueFromCell(workbookPart, r, 9));
                                item.Portada = int.Parse(GetValueFromCell(workbookPart, r, 10));
                                item.ImagenCuadrada = int.Parse(GetValueFromCell(workbookPart, r, 11));
                                item.ImagenHorizontal = int.Parse(GetValueFromCell(workbookPart, r, 12));
                                data.Add(item);
                            }
                            index++;
                        }
                    }
                    // Second pass. Rows are written only after the whole sheet has parsed, so a
                    // parse error in any row stops the import before the first insert.
                    foreach (var dataImagen in data)
                    {
                        Entidad.Imagen obj = new Imagen();
                        obj.Nombre = dataImagen.Nombre;
                        obj.Descripcion = dataImagen.Descripcion;
                        obj.PalabrasClave = dataImagen.PalabrasClave;
                        obj.TipoContenidoId = dataImagen.TipoContenidoId;
                        // All three URL fields hold the same search query string, built from the
                        // keywords with "|" replaced by ",". For example, keywords "playa|sol"
                        // give "?page=1&query=playa,sol&" followed by the fixed remaining
                        // parameters.
                        obj.UrlHigh = "?page=1&query=" + dataImagen.PalabrasClave.Replace("|", ",") + "&client_id=YOUR_UNSPLASH_ACCESS_KEY&per_page=1&lang=es";
                        obj.UrlLow = "?page=1&query=" + dataImagen.PalabrasClave.Replace("|", ",") + "&client_id=YOUR_UNSPLASH_ACCESS_KEY&per_page=1&lang=es";
                        obj.UrlMid = "?page=1&query=" + dataImagen.PalabrasClave.Replace("|", ",") + "&client_id=YOUR_UNSPLASH_ACCESS_KEY&per_page=1&lang=es";
                        // Only the value 1 marks the image active; 0, 2 or any other number stores
                        // false.
                        obj.Estatus = dataImagen.Estatus == 1;
                        DbContext.Add(obj);
                        // Saved at once so that any database-generated ImagenId is filled in
                        // before the child rows below reference it.
                        DbContext.SaveChanges();

                        // Splitting always yields at least one element. An empty Sugerencias cell
                        // becomes one suggestion with empty text, and "a|b" becomes two rows
                        // titled "Opción 1" and "Opción 2".
                        var sugeridas = dataImagen.Sugerencias.Split("|");
                        var index = 1;
                        foreach (var sugerida in sugeridas)
                        {
                            Servicios.Entidad.SugerenciaPorImagen sugerencia = new Servicios.Entidad.SugerenciaPorImagen();
                            sugerencia.ImagenId = obj.ImagenId;
                            sugerencia.Titulo = "Opción " + index;
                            sugerencia.Sugerencia = sugerida;
                            DbContext.Add(sugerencia);
                            DbContext.SaveChanges();
                            index = index + 1;
                        }

                        // Each piece must be an integer network id. int.Parse throws on an empty
                        // cell, so a row with no networks aborts the import. An id that Find
                        // cannot locate is skipped without an error.
                        var redSocial = dataImagen.RedSocial.Split("|");
                        foreach (var red in redSocial)
                        {
                            var socialred = DbContext.RedSocial.Find(int.Parse(red));
                            if (socialred != null)
                            {
                                // The four flags map to fixed image type ids: FotoPerfil to 1,
                                // Portada to 2, ImagenCuadrada to 3 and ImagenHorizontal to 4.
                                // Each flag equal to 1 adds one row per network, so two networks
                                // with all four flags set give eight rows. A flag adds nothing
                                // when its type id is absent from tiposImagen.
                                if (dataImagen.FotoPerfil == 1)
                                {
                                    var dato = tiposImagen.Where(p => p.TipoImagenId == 1).FirstOrDefault();
                                    if (dato != null)
                                    {
                                        Servicios.Entidad.RedSocialPorImagen redSocialPorImagen = new Servicios.Entidad.RedSocialPorImagen();
                                        redSocialPorImagen.ImagenId = obj.ImagenId;
                                        redSocialPorImagen.RedSocialId = int.Parse(red);
                                        redSocialPorImagen.TipoImagenId = 1;
                                        // Height and width come from the image type row, not from
                                        // the spreadsheet.
                                        redSocialPorImagen.Alto = dato.Alto;
                                        redSocialPorImagen.Ancho = dato.Ancho;
                                        // Only UrlHigh is filled on these rows. UrlLow and UrlMid
                                        // are not assigned here, and GetDimensiones later prefixes
                                        // them as they are.
                                        redSocialPorImagen.UrlHigh = "?page=1&query=" + dataImagen.PalabrasClave.Replace("|", ",") + "&client_id=YOUR_UNSPLASH_ACCESS_KEY&per_page=1&lang=es";
                                        DbContext.Add(redSocialPorImagen);
                                        DbContext.SaveChanges();
                                    }
                                }
                                if (dataImagen.Portada == 1)
                                {
                                    var dato = tiposImagen.Where(p => p.TipoImagenId == 2).FirstOrDefault();
                                    if (dato != null)
                                    {
                                        Servicios.Entidad.RedSocialPorImagen redSocialPorImagen = new Servicios.Entidad.RedSocialPorImagen();
                                        redSocialPorImagen.ImagenId = obj.ImagenId;
                                        redSocialPorImagen.RedSocialId = int.Parse(red);
                                        redSocialPorImagen.TipoImagenId = 2;
                                        redSocialPorImagen.Alto = dato.Alto;
                                        redSocialPorImagen.Ancho = dato.Ancho;
                                        redSocialPorImagen.UrlHigh = "?page=1&query=" + dataImagen.PalabrasClave.Replace("|", ",") + "&client_id=YOUR_UNSPLASH_ACCESS_KEY&per_page=1&lang=es";
                                        DbContext.Add(redSocialPorImagen);
                                        DbContext.SaveChanges();
                                    }
                                }
                                if (dataImagen.ImagenCuadrada == 1)
                                {
                                    var dato = tiposImagen.Where(p => p.TipoImagenId == 3).FirstOrDefault();
                                    if (dato != null)
                                    {
                                        Servicios.Entidad.RedSocialPorImagen redSocialPorImagen = new Servicios.Entidad.RedSocialPorImagen();
                                        redSocialPorImagen.ImagenId = obj.ImagenId;
                                        redSocialPorImagen.RedSocialId = int.Parse(red);
                                        redSocialPorImagen.TipoImagenId = 3;
                                        redSocialPorImagen.Alto = dato.Alto;
                                        redSocialPorImagen.Ancho = dato.Ancho;
                                        redSocialPorImagen.UrlHigh = "?page=1&query=" + dataImagen.PalabrasClave.Replace("|", ",") + "&client_id=YOUR_UNSPLASH_ACCESS_KEY&per_page=1&lang=es";
                                        DbContext.Add(redSocialPorImagen);
                                        DbContext.SaveChanges();
                                    }
                                }
                                if (dataImagen.ImagenHorizontal == 1)
                                {
                                    var dato = tiposImagen.Where(p => p.TipoImagenId == 4).FirstOrDefault();
                                    if (dato != null)
                                    {
                                        Servicios.Entidad.RedSocialPorImagen redSocialPorImagen = new Servicios.Entidad.RedSocialPorImagen();
                                        redSocialPorImagen.ImagenId = obj.ImagenId;
                                        redSocialPorImagen.RedSocialId = int.Parse(red);
                                        redSocialPorImagen.TipoImagenId = 4;
                                        redSocialPorImagen.Alto = dato.Alto;
                                        redSocialPorImagen.Ancho = dato.Ancho;
                                        redSocialPorImagen.UrlHigh = "?page=1&query=" + dataImagen.PalabrasClave.Replace("|", ",") + "&client_id=YOUR_UNSPLASH_ACCESS_KEY&per_page=1&lang=es";
                                        DbContext.Add(redSocialPorImagen);
                                        DbContext.SaveChanges();
                                    }
                                }
                            }
                        }

                        // Events follow the same rule as networks: an empty cell throws on
                        // int.Parse, and an id that Find does not locate adds no row.
                        var eventos = dataImagen.Eventos.Split("|");
                        foreach (var evento in eventos)
                        {
                            var eventoEncontrado = DbContext.Evento.Find(int.Parse(evento));
                            if (eventoEncontrado != null)
                            {
                                Servicios.Entidad.EventoPorImagen eventoImagen = new Servicios.Entidad.EventoPorImagen();
                                eventoImagen.ImagenId = obj.ImagenId;
                                eventoImagen.EventoId = int.Parse(evento);
                                DbContext.Add(eventoImagen);
                                DbContext.SaveChanges();
                            }
                        }
                    }
                    // Reached only after every image and child row has been saved, and commits all
                    // of them at once.
                    transaction.Commit();
                    return this.response.Ok(localizacion["Guardado"], data);
                }
                catch (System.Exception ex)
                {
                    // Every failure ends here, including parse errors raised before the first
                    // insert. The exception message is passed through the localizer as a key.
                    transaction.Rollback();
                    return this.response.Error(localizacion[ex.Message]);
                }
            }
        }

        /// <summary>
        /// Returns the text of the cell in a given 1-based column of a row. cellIndex becomes a
        /// single column letter, so only columns A to Z (1 to 26) can be addressed. If any cell in
        /// the row carries a CellReference, the cell is found by letter, and a missing cell yields
        /// an empty string. Otherwise cells are taken by position, and ElementAt throws if the row
        /// is shorter. Shared strings are resolved through the workbook's table; every other cell
        /// type returns its raw inner text.
        /// </summary>
        private static string GetValueFromCell(WorkbookPart workbookPart, Row row, int cellIndex)
        {
            var celdas = row.Elements<Cell>();
            // For cellIndex 3, 'A' + 2 gives 'C'.
            var columna = ((char)('A' + cellIndex - 1)).ToString();
            // Trailing digits are trimmed from the reference, so "C12" compares as "C". The
            // positional lookup is used only when no cell in the row has a reference at all.
            var cell = celdas.Any(c => c.CellReference != null) ? celdas.FirstOrDefault(c => c.CellReference?.Value.TrimEnd("0123456789".ToCharArray()) == columna) : celdas.ElementAt(cellIndex - 1);
            if (cell == null)
                return string.Empty;
            var value = cell.InnerText;

            // A shared-string cell stores an index, not text. Inner text "5" selects the sixth
            // entry of the shared string table, and that entry's inner text is returned.
            if (cell.DataType != null && cell.DataType.Value == CellValues.SharedString)
            {
                var stringTable = workbookPart.SharedStringTablePart.SharedStringTable;
                value = stringTable.ElementAt(int.Parse(value)).InnerText;
            }
            return value;
        }

        /// <summary>
        /// Paged image search. The rating and favoritos flags pick one of four stored procedures,
        /// and the page is fetched with pageSize and pageNumber. When showTotals is 1, the same
        /// procedure runs again without paging to count all matches. Every returned row gets full
        /// URLs, and when a rating is given the rows are also filtered in memory to that exact
        /// rating.
        /// </summary>
        [HttpGet]
        [Route("buscar")]
        public ActionResult<Response> GetImagenFilter(string query, int pageSize = 10, int pageNumber = 1, string redSocial = null, string eventos = null, int rating = 0, string categorias = null, string subcategorias = null, string tipoContenidoId = null, int showTotals = 0, int favoritos = 0)
        {
            try
            {
                // A missing query and the literal text "null" both mean no text filter. Otherwise
                // commas become pipes, so "playa,sol" is sent as "playa|sol".
                if (query == null)
                {
                    query = string.Empty;
                }
                else if (query == "null")
                {
                    query = string.Empty;
                }
                else
                {
                    query = query.Replace(",", "|");
                }

                // Default procedure when neither rating nor favoritos is set. The branches below
                // replace it, and the totals query further down reuses whichever name was chosen.
                var SP = "BuscarImagenPorTextoPaginacionRatingFilter";

                List<ImagenStored> imagenes = null;

                // The caller's user id is passed to every procedure. If no user is returned,
                // reading UsuarioId throws and the catch answers with the exception message.
                var ctxUsuario = RequestAutentificacion.GetUsuarioPeticion(this.Request.Headers);

                // The rating procedures take an extra @Rating argument at position {4}, which
                // shifts the remaining filters by one. The format arguments must stay in the same
                // order as the placeholders. FromSqlRaw turns each {n} into a database parameter,
                // and null filters are sent as empty strings.
                if (rating != 0)
                {
                    SP = "BuscarImagenPorTextoPaginacionPoRatingFilter";
                    if (favoritos != 0)
                    {
                        SP = "BuscarImagenPorTextoPaginacionPoRatingFavFilter";
                        imagenes = DbContext.ImagenStored.FromSqlRaw("EXECUTE " + SP + " @textoBusqueda = {0}, @pageSize = {1}, @pageNumber = {2}, @UsuarioId = {3}, @Rating = {4}, @tipoContenidoId = {5}, @Categorias = {6}, @Subcategorias = {7}, @RedSocial = {8}, @Eventos = {9}", query, pageSize, pageNumber, ctxUsuario.UsuarioId, rating, tipoContenidoId ?? string.Empty, categorias ?? string.Empty, subcategorias ?? string.Empty, redSocial ?? string.Empty, eventos ?? string.Empty).ToList();
                    }
                    else
                    {
                        imagenes = DbContext.ImagenStored.FromSqlRaw("EXECUTE " + SP + " @textoBusqueda = {0}, @pageSize = {1}, @pageNumber = {2}, @UsuarioId = {3}, @Rating = {4}, @tipoContenidoId = {5}, @Categorias = {6}, @Subcategorias = {7}, @RedSocial = {8}, @Eventos = {9}", query, pageSize, pageNumber, ctxUsuario.UsuarioId, rating, tipoContenidoId ?? string.Empty, categorias ?? string.Empty, subcategorias ?? string.Empty, redSocial ?? string.Empty, eventos ?? string.Empty).ToList();
                    }
                }
                else
                {
                    if (favoritos != 0)
                    {
                        // Favorites without a rating use their own procedure and the shorter
                        // parameter list without @Rating.
                        SP = "BuscarImagenPorTextoPaginacionPoFavFilter";
                        imagenes = DbContext.ImagenStored.FromSqlRaw("EXECUTE " + SP + " @textoBusqueda = {0}, @pageSize = {1}, @pageNumber = {2}, @UsuarioId = {3}, @tipoContenidoId = {4}, @Categorias = {5}, @Subcategorias = {6}, @RedSocial = {7}, @Eventos = {8}", query, pageSize, pageNumber, ctxUsuario.UsuarioId, tipoContenidoId ?? string.Empty, categorias ?? string.Empty, subcategorias ?? string.Empty, redSocial ?? string.Empty, eventos ?? string.Empty).ToList();
                    }
                    else
                    {
                        imagenes = DbContext.ImagenStored.FromSqlRaw("EXECUTE " + SP + " @textoBusqueda = {0}, @pageSize = {1}, @pageNumber = {2}, @UsuarioId = {3}, @tipoContenidoId = {4}, @Categorias = {5}, @Subcategorias = {6}, @RedSocial = {7}, @Eventos = {8}", query, pageSize, pageNumber, ctxUsuario.UsuarioId, tipoContenidoId ?? string.Empty, categorias ?? string.Empty, subcategorias ?? string.Empty, redSocial ?? string.Empty, eventos ?? string.Empty).ToList();
                    }
                }

                var data = new List<ImagenStored>();
                // Base URLs are read from configuration on every request.
                var imgURL = _config.GetValue<string>("imageRestAPIUrl");
                var videoURL = _config.GetValue<string>("videoRestAPIUrl");
                var imagenesTotal = new List<ImagenStored>();
                // Counting pass: pageSize int.MaxValue with page 1 asks the procedure for every
                // match. These rows are prefixed and rating-filtered like the page rows, but only
                // the count of imagenesTotal reaches the response, as totalResults.
                if (showTotals == 1)
                {
                    // The ternary must match the parameter list of the procedure held in SP: the
                    // rating procedures get @Rating and the others do not.
                    var imagenesTotales = rating != 0
                        ? DbContext.ImagenStored.FromSqlRaw("EXECUTE " + SP + " @textoBusqueda = {0}, @pageSize = {1}, @pageNumber = {2}, @UsuarioId = {3}, @Rating = {4}, @tipoContenidoId = {5}, @Categorias = {6}, @Subcategorias = {7}, @RedSocial = {8}, @Eventos = {9}", query, int.MaxValue, 1, ctxUsuario.UsuarioId, rating, tipoContenidoId ?? string.Empty, categorias ?? string.Empty, subcategorias ?? string.Empty, redSocial ?? string.Empty, eventos ?? string.Empty).ToList()
                        : DbContext.ImagenStored.FromSqlRaw("EXECUTE " + SP + " @textoBusqueda = {0}, @pageSize = {1}, @pageNumber = {2}, @UsuarioId = {3}, @tipoContenidoId = {4}, @Categorias = {5}, @Subcategorias = {6}, @RedSocial = {7}, @Eventos = {8}", query, int.MaxValue, 1, ctxUsuario.UsuarioId, tipoContenidoId ?? string.Empty, categorias ?? string.Empty, subcategorias ?? string.Empty, redSocial ?? string.Empty, eventos ?? string.Empty).ToList();
                    foreach (var i in imagenesTotales)
                    {
                        i.UrlLow = imgURL + i.UrlLow;
                        i.UrlHigh = imgURL + i.UrlHigh;
                        i.UrlMid = imgURL + i.UrlMid;
                        if (i.UrlVideo != null)
                        {
                            i.UrlVideo = videoURL + i.UrlVideo;
                        }
                        var add = true;
                        // Exact match only. With rating 4, rows rated 3 or 5 are dropped even when
                        // the procedure returned them.
                        if (rating != 0)
                        {
                            if (i.Rating != rating)
                            {
                                add = false;
                            }
                        }
                        if (add)
                        {
                            imagenesTotal.Add(i);
                        }
                    }
                }
                // Page rows get the full URL plus "_1?st=" and the token. The Authorization header
                // is read and reversed for each item, so "Bearer abc" becomes "cba reraeB". With
                // no header the cast yields null and Reverse throws, but only when the page has at
                // least one row.
                foreach (var item in imagenes)
                {
                    var bearerToken = (string)this.Request.Headers["Authorization"];
                    var token = new string(bearerToken.Reverse().ToArray());

                    item.UrlLow = imgURL + item.UrlLow + "_1?st=" + token;
                    item.UrlHigh = imgURL + item.UrlHigh + "_1?st=" + token;
                    item.UrlMid = imgURL + item.UrlMid + "_1?st=" + token;
                    // Video URLs get their base URL but neither the suffix nor the token.
                    if (item.UrlVideo != null)
                    {
                        item.UrlVideo = videoURL + item.UrlVideo;
                    }
                    var add = true;
                    // This filter runs after paging, so numberOfResults can be smaller than
                    // pageSize even when more pages exist.
                    if (rating != 0)
                    {
                        if (item.Rating != rating)
                        {
                            add = false;
                        }
                    }
                    if (add)
                    {
                        data.Add(item);
                    }
                }

                // With totals, next is set only when more rows remain, and totalPages is the
                // quotient rounded up. Example: 25 matches, pageSize 10 and page 2 give 25 > 20,
                // so next is 3 and totalPages is ceil(2.5) = 3. On page 3 the test 25 > 30 fails
                // and next stays null.
                int? next = null;
                int? totalPages = null;
                if (showTotals == 1)
                {
                    if (imagenesTotal.Count > (pageSize * pageNumber))
                    {
                        next = pageNumber + 1;
                    }
                    double calc = (double)imagenesTotal.Count / pageSize;
                    totalPages = (int)Math.Ceiling(calc);
                }
                else
                {
                    // Without totals the number of matches is unknown, so next is always
                    // pageNumber + 1, even past the last page, and totalPages stays null.
                    next = pageNumber + 1;
                }

                // totalResults is 0 whenever showTotals is not 1, because imagenesTotal is filled
                // only in the counting pass.
                return this.response.Ok("", new
                {
                    pageSize = pageSize,
                    pageNumber = pageNumber,
                    numberOfResults = data.Count,
                    totalResults = imagenesTotal.Count,
                    data = data,
                    next = next,
                    totalPages = totalPages
                });
            }
            catch (Exception ex)
            {
                // Read handlers return the raw exception message, without the localizer that the
                // write handlers use.
                return this.response.Error(ex.Message);
            }
        }

        /// <summary>
        /// Same flow as GetImagenFilter, parameter for parameter, except that all four procedure
        /// names end in "Descarga". A change to parameter order, URL building or pagination in one
        /// of the two methods has to be made in the other as well.
        /// </summary>
        [HttpGet]
        [Route("buscar/descargas")]
        public ActionResult<Response> GetImagenFilterDescargas(string query, int pageSize = 10, int pageNumber = 1, string redSocial = null, string eventos = null, int rating = 0, string categorias = null, string subcategorias = null, string tipoContenidoId = null, int showTotals = 0, int favoritos = 0)
        {
            try
            {
                // Same normalization as the search endpoint: null or "null" clears the text
                // filter, and commas become pipes.
                if (query == null)
                {
                    query = string.Empty;
                }
                else if (query == "null")
                {
                    query = string.Empty;
                }
                else
                {
                    query = query.Replace(",", "|");
                }

                // These names differ from the search endpoint's only by the suffix. The totals
                // call further down reuses the name picked by the branches.
                var SP = "BuscarImagenPorTextoPaginacionRatingFilterDescarga";

                List<ImagenStored> imagenes = null;

                var ctxUsuario = RequestAutentificacion.GetUsuarioPeticion(this.Request.Headers);

                // The branches by flag: rating and favorites select the PoRatingFav procedure,
                // rating alone the PoRating one, favorites alone the PoFav one, and neither flag
                // keeps the default set above.
                if (rating != 0)
                {
                    SP = "BuscarImagenPorTextoPaginacionPoRatingFilterDescarga";
                    if (favoritos != 0)
                    {
                        SP = "BuscarImagenPorTextoPaginacionPoRatingFavFilterDescarga";
                        imagenes = DbContext.ImagenStored.FromSqlRaw("EXECUTE " + SP + " @textoBusqueda = {0}, @pageSize = {1}, @pageNumber = {2}, @UsuarioId = {3}, @Rating = {4}, @tipoContenidoId = {5}, @Categorias = {6}, @Subcategorias = {7}, @RedSocial = {8}, @Eventos = {9}", query, pageSize, pageNumber, ctxUsuario.UsuarioId, rating, tipoContenidoId ?? string.Empty, categorias ?? string.Empty, subcategorias ?? string.Empty, redSocial ?? string.Empty, eventos ?? string.Empty).ToList();
                    }
                    else
                    {
                        imagenes = DbContext.ImagenStored.FromSqlRaw("EXECUTE " + SP + " @textoBusqueda = {0}, @pageSize = {1}, @pageNumber = {2}, @UsuarioId = {3}, @Rating = {4}, @tipoContenidoId = {5}, @Categorias = {6}, @Subcategorias = {7}, @RedSocial = {8}, @Eventos = {9}", query, pageSize, pageNumber, ctxUsuario.UsuarioId, rating, tipoContenidoId ?? string.Empty, categorias ?? string.Empty, subcategorias ?? string.Empty, redSocial ?? string.Empty, eventos ?? string.Empty).ToList();
                    }
                }
                else
                {
                    if (favoritos != 0)
                    {
                        SP = "BuscarImagenPorTextoPaginacionPoFavFilterDescarga";
                        imagenes = DbContext.ImagenStored.FromSqlRaw("EXECUTE " + SP + " @textoBusqueda = {0}, @pageSize = {1}, @pageNumber = {2}, @UsuarioId = {3}, @tipoContenidoId = {4}, @Categorias = {5}, @Subcategorias = {6}, @RedSocial = {7}, @Eventos = {8}", query, pageSize, pageNumber, ctxUsuario.UsuarioId, tipoContenidoId ?? string.Empty, categorias ?? string.Empty, subcategorias ?? string.Empty, redSocial ?? string.Empty, eventos ?? string.Empty).ToList();
                    }
                    else
                    {
                        imagenes = DbContext.ImagenStored.FromSqlRaw("EXECUTE " + SP + " @textoBusqueda = {0}, @pageSize = {1}, @pageNumber = {2}, @UsuarioId = {3}, @tipoContenidoId = {4}, @Categorias = {5}, @Subcategorias = {6}, @RedSocial = {7}, @Eventos = {8}", query, pageSize, pageNumber, ctxUsuario.UsuarioId, tipoContenidoId ?? string.Empty, categorias ?? string.Empty, subcategorias ?? string.Empty, redSocial ?? string.Empty, eventos ?? string.Empty).ToList();
                    }
                }

                var data = new List<ImagenStored>();
                var imgURL = _config.GetValue<string>("imageRestAPIUrl");
                var videoURL = _config.GetValue<string>("videoRestAPIUrl");
                var imagenesTotal = new List<ImagenStored>();
                if (showTotals == 1)
                {
                    // The totals pass reruns the chosen procedure with no practical page limit, so
                    // its count covers all matches and not just the current page.
                    var imagenesTotales = rating != 0
                        ? DbContext.ImagenStored.FromSqlRaw("EXECUTE " + SP + " @textoBusqueda = {0}, @pageSize = {1}, @pageNumber = {2}, @UsuarioId = {3}, @Rating = {4}, @tipoContenidoId = {5}, @Categorias = {6}, @Subcategorias = {7}, @RedSocial = {8}, @Eventos = {9}", query, int.MaxValue, 1, ctxUsuario.UsuarioId, rating, tipoContenidoId ?? string.Empty, categorias ?? string.Empty, subcategorias ?? string.Empty, redSocial ?? string.Empty, eventos ?? string.Empty).ToList()
                        : DbContext.ImagenStored.FromSqlRaw("EXECUTE " + SP + " @textoBusqueda = {0}, @pageSize = {1}, @pageNumber = {2}, @UsuarioId = {3}, @tipoContenidoId = {4}, @Categorias = {5}, @Subcategorias = {6}, @RedSocial = {7}, @Eventos = {8}", query, int.MaxValue, 1, ctxUsuario.UsuarioId, tipoContenidoId ?? string.Empty, categorias ?? string.Empty, subcategorias ?? string.Empty, redSocial ?? string.Empty, eventos ?? string.Empty).ToList();
                    foreach (var i in imagenesTotales)
                    {
                        i.UrlLow = imgURL + i.UrlLow;
                        i.UrlHigh = imgURL + i.UrlHigh;
                        i.UrlMid = imgURL + i.UrlMid;
                        if (i.UrlVideo != null)
                        {
                            i.UrlVideo = videoURL + i.UrlVideo;
                        }
                        var add = true;
                        if (rating != 0)
                        {
                            if (i.Rating != rating)
                            {
                                add = false;
                            }
                        }
                        if (add)
                        {
                            imagenesTotal.Add(i);
                        }
                    }
                }
                foreach (var item in imagenes)
                {
                    // The token is the Authorization header with its characters reversed; the same
                    // value is appended to all three image URLs.
                    var bearerToken = (string)this.Request.Headers["Authorization"];
                    var token = new string(bearerToken.Reverse().ToArray());

                    item.UrlLow = imgURL + item.UrlLow + "_1?st=" + token;
                    item.UrlHigh = imgURL + item.UrlHigh + "_1?st=" + token;
                    item.UrlMid = imgURL + item.UrlMid + "_1?st=" + token;
                    if (item.UrlVideo != null)
                    {
                        item.UrlVideo = videoURL + item.UrlVideo;
                    }
                    var add = true;
                    if (rating != 0)
                    {
                        if (item.Rating != rating)
                        {
                            add = false;
                        }
                    }
                    if (add)
                    {
                        data.Add(item);
                    }
                }

                int? next = null;
                int? totalPages = null;
                // Example with pageSize 12: 30 matches on page 2 give next 3 (30 > 24) and
                // totalPages 3 (30 / 12 = 2.5, rounded up).
                if (showTotals == 1)
                {
                    if (imagenesTotal.Count > (pageSize * pageNumber))
                    {
                        next = pageNumber + 1;
                    }
                    double calc = (double)imagenesTotal.Count / pageSize;
                    totalPages = (int)Math.Ceiling(calc);
                }
                else
                {
                    next = pageNumber + 1;
                }

                // Same payload shape as the search endpoint, with the same meaning for next and
                // totalPages.
                return this.response.Ok("", new
                {
                    pageSize = pageSize,
                    pageNumber = pageNumber,
                    numberOfResults = data.Count,
                    totalResults = imagenesTotal.Count,
                    data = data,
                    next = next,
                    totalPages = totalPages
                });
            }
            catch (Exception ex)
            {
                return this.response.Error(ex.Message);
            }
        }

        /// <summary>
        /// Returns the active rows (Estatus true) of five lookup tables: social networks, content
        /// types, events, categories and subcategories. These are the kinds of filters the search
        /// endpoints accept. Nothing here reads the request or the user.
        /// </summary>
        [HttpGet]
        [Route("filtros")]
        public ActionResult<Response> GetFiltros()
        {
            try
            {
                var redes = DbContext.RedSocial.Where(p => p.Estatus == true).ToList();
                var eventos = DbContext.Evento.Where(p => p.Estatus == true).ToList();
                var categorias = DbContext.Categoria.Where(p => p.Estatus == true).ToList();
                var subcategorias = DbContext.Subcategoria.Where(p => p.Estatus == true).ToList();
                var tipoContenido = DbContext.TipoContenido.Where(p => p.Estatus == true).ToList();

                return this.response.Ok("", new
                {
                    redes = redes,
                    tipoContenido = tipoContenido,
                    eventos = eventos,
                    categorias = categorias,
                    subcategorias = subcategorias
                });
            }
            catch (Exception ex)
            {
                return this.response.Error(ex.Message);
            }
        }

        /// <summary>
        /// Lists the per-network size rows of one image, with their network and image type loaded
        /// through Include, and turns each stored path into a full URL. The URL changes are made on
        /// tracked entities but are never saved, because this handler does not call SaveChanges.
        /// </summary>
        [HttpGet]
        [Route("dimensiones")]
        public ActionResult<Response> GetDimensiones(int ImagenId)
        {
            try
            {
                var datos = DbContext.RedSocialPorImagen.Include(p => p.RedSocial).Include(p => p.TipoImagen).Where(p => p.ImagenId == ImagenId).ToList();
                var data = new List<RedSocialPorImagen>();
                var imgURL = _config.GetValue<string>("imageRestAPIUrl");
                var videoURL = _config.GetValue<string>("videoRestAPIUrl");
                // The token is computed before the loop, so a request without an Authorization
                // header fails here even when the image has no rows.
                var bearerToken = (string)this.Request.Headers["Authorization"];
                var token = new string(bearerToken.Reverse().ToArray());
                foreach (var item in datos)
                {
                    // String concatenation treats null as empty. A row with no UrlLow, such as one
                    // written by Importar, still yields the base URL followed by "_1?st=" and the
                    // token.
                    item.UrlLow = imgURL + item.UrlLow + "_1?st=" + token;
                    item.UrlHigh = imgURL + item.UrlHigh + "_1?st=" + token;
                    item.UrlMid = imgURL + item.UrlMid + "_1?st=" + token;
                    if (item.UrlVideo != null)
                    {
                        item.UrlVideo = videoURL + item.UrlVideo;
                    }
                    data.Add(item);
                }

                return this.response.Ok("", new
                {
                    items = data
                });
            }
            catch (Exception ex)
            {
                return this.response.Error(ex.Message);
            }
        }

        /// <summary>
        /// Answers Ok with no data when the request resolves to a user, and a DatoNoEncontrado
        /// error when it resolves to null, so it works as a check of the caller's token.
        /// </summary>
        [HttpGet]
        [Route("token")]
        public ActionResult<Response> ObtenerTokenUsuario()
        {
            try
            {
                var usuario = RequestAutentificacion.GetUsuarioPeticion(this.Request.Headers);
                if (usuario == null)
                {
                    return this.response.Error(localizacion["DatoNoEncontrado"]);
                }
                return this.response.Ok("", null);
            }
            catch (Exception ex)
            {
                return this.response.Error(ex.Message);
            }
        }

        /// <summary>
        /// Gathers everything tied to the calling user: ratings, favorites, downloads, personalized
        /// edits and the logos of the user's membership. Logo and edit URLs get their base URL and
        /// the reversed Authorization header as "st". The edit-upload base URL is returned exactly
        /// as read from configuration.
        /// </summary>
        [HttpGet]
        [Route("usuario")]
        public ActionResult<Response> GetUsuario()
        {
            try
            {
                // If no user is resolved, the first UsuarioId access throws and the catch returns
                // the message.
                var usuario = RequestAutentificacion.GetUsuarioPeticion(this.Request.Headers);
                var ratings = DbContext.RatingPorUsuario.Where(p => p.UsuarioId == usuario.UsuarioId).ToList();
                var favoritos = DbContext.FavoritoPorUsuario.Where(p => p.UsuarioId == usuario.UsuarioId).ToList();
                var descargas = DbContext.DescargaPorUsuario.Where(p => p.UsuarioId == usuario.UsuarioId).ToList();
                var ediciones = DbContext.DescargaPersonalizadaPorUsuario.Where(p => p.UsuarioId == usuario.UsuarioId).ToList();

                // Only the first membership row is used. With no membership, logos is an empty
                // list and the logo query does not run.
                var membresia = DbContext.MembresiaPorUsuario.Where(p => p.UsuarioId == usuario.UsuarioId).FirstOrDefault();
                var logos = membresia == null ? new List<LogotipoPorMembresia>() : DbContext.LogotipoPorMembresia.Where(p => p.MembresiaId == membresia.MembresiaId).ToList();
                var logotipo = new List<LogotipoPorMembresia>();
                var logoURL = _config.GetValue<string>("logoRestAPIUrl");
                foreach (var item in logos)
                {
                    var bearerToken = (string)this.Request.Headers["Authorization"];
                    var token = new string(bearerToken.Reverse().ToArray());
                    // Logo URLs take "?st=" directly, without the "_1" suffix that image URLs get.
                    item.URL = logoURL + item.URL + "?st=" + token;
                    logotipo.Add(item);
                }

                var descargasPersonalizadas = new List<DescargaPersonalizadaPorUsuario>();
                var edicionURL = _config.GetValue<string>("edicionRestAPIUrl");
                var edicionpostURL = _config.GetValue<string>("edicionPostRestAPIUrl");
                foreach (var item in ediciones)
                {
                    var bearerToken = (string)this.Request.Headers["Authorization"];
                    var token = new string(bearerToken.Reverse().ToArray());
                    // Edit URLs follow the same pattern as logos, with their own base URL and the
                    // token recomputed for each item.
                    item.URL = edicionURL + item.URL + "?st=" + token;
                    descargasPersonalizadas.Add(item);
                }

                // userId echoes the resolved user's id so that the caller knows which account the
                // lists belong to.
                return this.response.Ok("", new
                {
                    ratings = ratings,
                    favoritos = favoritos,
                    descargas = descargas,
                    logotipos = logotipo,
                    edicionesPersonalizadas = descargasPersonalizadas,
                    userId = usuario.UsuarioId,
                    edicionPost = edicionpostURL
                });
            }
            catch (Exception ex)
            {
                return this.response.Error(ex.Message);
            }
        }

        /// <summary>
        /// Lists Imagen rows. Each non-empty text argument adds a Contains filter, and each
        /// supplied content type or status adds an equality filter; all filters combine with AND.
        /// With no arguments every row is returned. The "/" template is absolute, so this answers
        /// at the site root.
        /// </summary>
        [HttpGet]
        [Route("/")]
        public ActionResult<Response> GetImagen(int? ImagenId = null, string Nombre = null, string UrlLow = null, string UrlMid = null, string UrlHigh = null, string Descripcion = null, string PalabrasClave = null, int? TipoContenidoId = null, bool? Estatus = null)
        {
            try
            {
                // The query is composed lazily, and all filters run as one database query at
                // ToList.
                var query = DbContext.Imagen.AsQueryable();
                if (!string.IsNullOrEmpty(Nombre))
                {
                    query = query.Where(i => i.Nombre.Contains(Nombre));
                }
                if (!string.IsNullOrEmpty(UrlLow))
                {
                    query = query.Where(i => i.UrlLow.Contains(UrlLow));
                }
                if (!string.IsNullOrEmpty(UrlMid))
                {
                    query = query.Where(i => i.UrlMid.Contains(UrlMid));
                }
                if (!string.IsNullOrEmpty(UrlHigh))
                {
                    query = query.Where(i => i.UrlHigh.Contains(UrlHigh));
                }
                if (!string.IsNullOrEmpty(Descripcion))
                {
                    query = query.Where(i => i.Descripcion.Contains(Descripcion));
                }
                if (!string.IsNullOrEmpty(PalabrasClave))
                {
                    query = query.Where(i => i.PalabrasClave.Contains(PalabrasClave));
                }
                if (TipoContenidoId.HasValue)
                {
                    query = query.Where(i => i.TipoContenidoId == TipoContenidoId);
                }
                if (Estatus.HasValue)
                {
                    query = query.Where(i => i.Estatus == Estatus);
                }
                var data = query.ToList();
                return this.response.Ok("", new
                {
                    items = data
                });
            }
            catch (Exception ex)
            {
                return this.response.Error(ex.Message);
            }
        }

        /// <summary>
        /// Same filters as GetImagen, plus the id taken from the route "/{ImagenId:int}". The int
        /// constraint keeps non-numeric paths from reaching it. Returns the first match, or null in
        /// items when nothing matches.
        /// </summary>
        [HttpGet]
        [Route("/{ImagenId:int}")]
        public ActionResult<Response> GetOneImagen(int? ImagenId = null, string Nombre = null, string UrlLow = null, string UrlMid = null, string UrlHigh = null, string Descripcion = null, string PalabrasClave = null, int? TipoContenidoId = null, bool? Estatus = null)
        {
            try
            {
                var query = DbContext.Imagen.AsQueryable();
                if (ImagenId.HasValue)
                {
                    query = query.Where(i => i.ImagenId == ImagenId);
                }
                if (!string.IsNullOrEmpty(Nombre))
                {
                    query = query.Where(i => i.Nombre.Contains(Nombre));
                }
                if (!string.IsNullOrEmpty(UrlLow))
                {
                    query = query.Where(i => i.UrlLow.Contains(UrlLow));
                }
                if (!string.IsNullOrEmpty(UrlMid))
                {
                    query = query.Where(i => i.UrlMid.Contains(UrlMid));
                }
                if (!string.IsNullOrEmpty(UrlHigh))
                {
                    query = query.Where(i => i.UrlHigh.Contains(UrlHigh));
                }
                if (!string.IsNullOrEmpty(Descripcion))
                {
                    query = query.Where(i => i.Descripcion.Contains(Descripcion));
                }
                if (!string.IsNullOrEmpty(PalabrasClave))
                {
                    query = query.Where(i => i.PalabrasClave.Contains(PalabrasClave));
                }
                if (TipoContenidoId.HasValue)
                {
                    query = query.Where(i => i.TipoContenidoId == TipoContenidoId);
                }
                if (Estatus.HasValue)
                {
                    query = query.Where(i => i.Estatus == Estatus);
                }
                var data = query.FirstOrDefault();
                return this.response.Ok("", new
                {
                    items = data
                });
            }
            catch (Exception ex)
            {
                return this.response.Error(ex.Message);
            }
        }

        /// <summary>
        /// Inserts one Imagen from the request payload. Nombre, the three URLs, Descripcion and
        /// PalabrasClave must be non-null, and TipoContenidoId must be non-zero. The first failed
        /// check returns DatoNoEncontrado, and the transaction is disposed without a commit, so
        /// nothing is written. Empty strings pass these checks.
        /// </summary>
        [HttpPost]
        [Route("/")]
        public ActionResult<Response> SaveImagen([FromBody] RequestInterface request)
        {
            using (var transaction = DbContext.Database.BeginTransaction())
            {
                try
                {
                    RequestAutentificacion.ProcesarPeticion(Request, this.response);
                    // The payload is read with the Encriptacion of the response object that
                    // ProcesarPeticion received on the previous line.
                    Entidad.Imagen obj = request.GetData<Entidad.Imagen>(this.response.Encriptacion);
                    if (obj.Nombre == null)
                    {
                        return this.response.Error(localizacion["DatoNoEncontrado"]);
                    }
                    if (obj.UrlLow == null)
                    {
                        return this.response.Error(localizacion["DatoNoEncontrado"]);
                    }
                    if (obj.UrlMid == null)
                    {
                        return this.response.Error(localizacion["DatoNoEncontrado"]);
                    }
                    if (obj.UrlHigh == null)
                    {
                        return this.response.Error(localizacion["DatoNoEncontrado"]);
                    }
                    if (obj.Descripcion == null)
                    {
                        return this.response.Error(localizacion["DatoNoEncontrado"]);
                    }
                    if (obj.PalabrasClave == null)
                    {
                        return this.response.Error(localizacion["DatoNoEncontrado"]);
                    }
                    if (obj.TipoContenidoId == 0)
                    {
                        return this.response.Error(localizacion["DatoNoEncontrado"]);
                    }

                    DbContext.Add(obj);
                    DbContext.SaveChanges();
                    // The reply carries the saved entity, including any key values that
                    // SaveChanges filled in.
                    transaction.Commit();
                    return this.response.Ok(localizacion["Guardado"], obj);
                }
                catch (System.Exception ex)
                {
                    transaction.Rollback();
                    return this.response.Error(localizacion[ex.Message]);
                }
            }
        }


        /// <summary>
        /// Records a personalized download for the calling user. URL and Formato must be present
        /// and the user must resolve. Each failed check sets HTTP 400 on the framework's Response
        /// before returning the error, which the other validations in this controller do not do.
        /// </summary>
        [HttpPost]
        [Route("personalizada")]
        public ActionResult<Response> SaveImagenPersonalizada([FromBody] RequestInterface request)
        {
            using (var transaction = DbContext.Database.BeginTransaction())
            {
                try
                {
                    RequestAutentificacion.ProcesarPeticion(Request, this.response);
                    var descarga = request.GetData<Entidad.DescargaPersonalizadaPorUsuario>(this.response.Encriptacion);
                    var usuario = RequestAutentificacion.GetUsuarioPeticion(this.Request.Headers);
                    if (descarga.URL == null)
                    {
                        // Sets the status on the framework's HttpResponse; the body still comes
                        // from the controller's own response object.
                        this.Response.StatusCode = 400;
                        return this.response.Error(localizacion["DatoNoEncontrado"]);
                    }
                    if (descarga.Formato == null)
                    {
                        this.Response.StatusCode = 400;
                        return this.response.Error(localizacion["DatoNoEncontrado"]);
                    }
                    if (usuario == null)
                    {
                        this.Response.StatusCode = 400;
                        return this.response.Error(localizacion["DatoNoEncontrado"]);
                    }

                    // The user id from the request headers overrides any value sent in the
                    // payload, and the date is the server's local time.
                    descarga.UsuarioId = usuario.UsuarioId;
                    descarga.FechaPersonalizacion = DateTime.Now;
                    DbContext.Add(descarga);
                    DbContext.SaveChanges();
                    transaction.Commit();
                    return this.response.Ok(localizacion["Guardado"], descarga);
                }
                catch (System.Exception ex)
                {
                    transaction.Rollback();
                    return this.response.Error(localizacion[ex.Message]);
                }
            }
        }

        /// <summary>
        /// Logs a download by the calling user, with the user id from the request headers and the
        /// server's local time. There are no checks, so every call adds a new row, even for the
        /// same image. If no user is resolved, reading UsuarioId throws and the transaction is
        /// rolled back.
        /// </summary>
        [HttpPost]
        [Route("descarga")]
        public ActionResult<Response> DescargarImagen([FromBody] RequestInterface request)
        {
            using (var transaction = DbContext.Database.BeginTransaction())
            {
                try
                {
                    RequestAutentificacion.ProcesarPeticion(Request, this.response);
                    var descarga = request.GetData<Entidad.DescargaPorUsuario>(this.response.Encriptacion);
                    var usuario = RequestAutentificacion.GetUsuarioPeticion(this.Request.Headers);
                    descarga.UsuarioId = usuario.UsuarioId;
                    descarga.FechaDescarga = DateTime.Now;
                    DbContext.Add(descarga);
                    DbContext.SaveChanges();
                    transaction.Commit();
                    return this.response.Ok(localizacion["Guardado"], descarga);
                }
                catch (System.Exception ex)
                {
                    transaction.Rollback();
                    return this.response.Error(localizacion[ex.Message]);
                }
            }
        }

        /// <summary>
        /// Upserts the caller's rating for an image. The pair UsuarioId and ImagenId selects an
        /// existing row, whose Rating is replaced; otherwise the payload is inserted with the
        /// caller's id. Either way the reply carries the payload object.
        /// </summary>
        [HttpPost]
        [Route("rating")]
        public ActionResult<Response> SaveRating([FromBody] RequestInterface request)
        {
            using (var transaction = DbContext.Database.BeginTransaction())
            {
                try
                {
                    RequestAutentificacion.ProcesarPeticion(Request, this.response);
                    var data = request.GetData<Entidad.RatingPorUsuario>(this.response.Encriptacion);
                    var usuario = RequestAutentificacion.GetUsuarioPeticion(this.Request.Headers);
                    // With several rows for the same pair, only the first one returned is updated.
                    var query = DbContext.RatingPorUsuario.Where(p => p.UsuarioId == usuario.UsuarioId && p.ImagenId == data.ImagenId).FirstOrDefault();
                    if (query != null)
                    {
                        query.Rating = data.Rating;
                        DbContext.Update(query);
                        DbContext.SaveChanges();
                    }
                    else
                    {
                        data.UsuarioId = usuario.UsuarioId;
                        DbContext.Add(data);
                        DbContext.SaveChanges();
                    }
                    transaction.Commit();
                    return this.response.Ok(localizacion["Guardado"], data);
                }
                catch (System.Exception ex)
                {
                    transaction.Rollback();
                    return this.response.Error(localizacion[ex.Message]);
                }
            }
        }

        /// <summary>
        /// Toggles a favorite. An existing row for the caller and image is deleted, otherwise one
        /// is added, so two identical calls leave the state as it was. The reply uses the Guardado
        /// message in both cases.
        /// </summary>
        [HttpPost]
        [Route("favorito")]
        public ActionResult<Response> SaveFavorito([FromBody] RequestInterface request)
        {
            using (var transaction = DbContext.Database.BeginTransaction())
            {
                try
                {
                    RequestAutentificacion.ProcesarPeticion(Request, this.response);
                    var data = request.GetData<Entidad.FavoritoPorUsuario>(this.response.Encriptacion);
                    var usuario = RequestAutentificacion.GetUsuarioPeticion(this.Request.Headers);
                    var query = DbContext.FavoritoPorUsuario.Where(p => p.UsuarioId == usuario.UsuarioId && p.ImagenId == data.ImagenId).FirstOrDefault();
                    if (query != null)
                    {
                        DbContext.Remove(query);
                        DbContext.SaveChanges();
                    }
                    else
                    {
                        data.UsuarioId = usuario.UsuarioId;
                        DbContext.Add(data);
                        DbContext.SaveChanges();
                    }
                    transaction.Commit();
                    return this.response.Ok(localizacion["Guardado"], data);
                }
                catch (System.Exception ex)
                {
                    transaction.Rollback();
                    return this.response.Error(localizacion[ex.Message]);
                }
            }
        }


        /// <summary>
        /// Applies the same checks as SaveImagen. Update then attaches the payload and marks the
        /// whole entity modified, so every column, including Estatus, is overwritten with the
        /// payload's values. The row is identified by the payload's ImagenId.
        /// </summary>
        [HttpPut]
        [Route("/")]
        public ActionResult<Response> UpdateImagen([FromBody] RequestInterface request)
        {
            using (var transaction = DbContext.Database.BeginTransaction())
            {
                try
                {
                    RequestAutentificacion.ProcesarPeticion(Request, this.response);
                    Entidad.Imagen obj = request.GetData<Entidad.Imagen>(this.response.Encriptacion);
                    if (obj.Nombre == null)
                    {
                        return this.response.Error(localizacion["DatoNoEncontrado"]);
                    }
                    if (obj.UrlLow == null)
                    {
                        return this.response.Error(localizacion["DatoNoEncontrado"]);
                    }
                    if (obj.UrlMid == null)
                    {
                        return this.response.Error(localizacion["DatoNoEncontrado"]);
                    }
                    if (obj.UrlHigh == null)
                    {
                        return this.response.Error(localizacion["DatoNoEncontrado"]);
                    }
                    if (obj.Descripcion == null)
                    {
                        return this.response.Error(localizacion["DatoNoEncontrado"]);
                    }
                    if (obj.PalabrasClave == null)
                    {
                        return this.response.Error(localizacion["DatoNoEncontrado"]);
                    }
                    if (obj.TipoContenidoId == 0)
                    {
                        return this.response.Error(localizacion["DatoNoEncontrado"]);
                    }
                    DbContext.Update(obj);
                    DbContext.SaveChanges();
                    transaction.Commit();
                    return this.response.Ok(localizacion["Guardado"], obj);
                }
                catch (System.Exception ex)
                {
                    transaction.Rollback();
                    return this.response.Error(localizacion[ex.Message]);
                }
            }
        }

        /// <summary>
        /// Deletes the Imagen whose key is in the payload; the other fields are not checked. Remove
        /// on the detached object issues a delete by key. If no row matches, SaveChanges throws a
        /// concurrency exception and the transaction rolls back. Success returns the same Guardado
        /// text that the save handlers use.
        /// </summary>
        [HttpDelete]
        [Route("/")]
        public ActionResult<Response> DeleteImagen([FromBody] RequestInterface request)
        {
            using (var transaction = DbContext.Database.BeginTransaction())
            {
                try
                {
                    RequestAutentificacion.ProcesarPeticion(Request, this.response);
                    Entidad.Imagen obj = request.GetData<Entidad.Imagen>(this.response.Encriptacion);
                    DbContext.Remove(obj);
                    DbContext.SaveChanges();
                    transaction.Commit();
                    return this.response.Ok(localizacion["Guardado"], null);
                }
                catch (System.Exception ex)
                {
                    transaction.Rollback();
                    return this.response.Error(localizacion[ex.Message]);
                }
            }
        }
    }
}

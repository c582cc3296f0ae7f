/*
 * Integration tests for the image endpoints. Each test seeds rows through Agregar and the local
 * helpers, calls the HTTP API, then checks the decoded response and the stored rows. Names,
 * keywords and content types are unique per test (such as "Zqa" or a fresh TipoContenido), so rows
 * left by other tests in the same collection do not match the searches.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Newtonsoft.Json.Linq;
using Servicios.Entidad;
using Xunit;

namespace Servicios.Pruebas
{
    /// <summary>
    /// xUnit runs the classes of one collection one after another and hands all of them the same
    /// fixture instance.
    /// </summary>
    [Collection("Entorno")]
    public class ImagenPruebas
    {
        private readonly Entorno e;
        public ImagenPruebas(Entorno e) => this.e = e;

        /// <summary>
        /// Fills every required column with fixed placeholders. The estatus flag lets a test create
        /// an inactive image that searches must skip.
        /// </summary>
        private Imagen NuevaImagen(string nombre, int tipoContenidoId, bool estatus = true) =>
            e.Agregar(new Imagen { Nombre = nombre, Descripcion = "Descripción", PalabrasClave = "clave", UrlLow = "l", UrlMid = "m", UrlHigh = "h", TipoContenidoId = tipoContenidoId, Estatus = estatus });

        /// <summary>
        /// Adds a new content type on each call, so a test can filter by a type that no other row
        /// uses.
        /// </summary>
        private int TipoContenido() => e.Agregar(new TipoContenido { Nombre = "Foto", Estatus = true }).TipoContenidoId;

        /// <summary>
        /// Writes a one-sheet workbook. Row i goes to spreadsheet row i+1, and column j to letter
        /// 'A'+j, which covers 26 columns at most. Empty strings are dropped, so the cell is absent
        /// rather than holding "".
        /// </summary>
        private static void EscribirHoja(string ruta, params string[][] filas)
        {
            using var documento = SpreadsheetDocument.Create(ruta, SpreadsheetDocumentType.Workbook);
            var libro = documento.AddWorkbookPart();
            libro.Workbook = new Workbook();
            var hoja = libro.AddNewPart<WorksheetPart>();
            hoja.Worksheet = new Worksheet(new SheetData(filas.Select((fila, i) => new Row(fila.Select((valor, j) => new Cell { CellReference = $"{(char)('A' + j)}{i + 1}", DataType = CellValues.String, CellValue = new CellValue(valor) }).Where(celda => celda.CellValue.Text != "")))));
            // The sheet must point at the worksheet part by its relationship id, or the workbook
            // has no readable sheet.
            libro.Workbook.AppendChild(new Sheets(new Sheet { Id = libro.GetIdOfPart(hoja), SheetId = 1, Name = "Hoja1" }));
        }

        [Fact]
        public void ImportarGuardaLasFilasDeArchivoXlsx()
        {
            // The content type id goes into the sheet as text, as every cell is written as a
            // string.
            var contenido = TipoContenido().ToString();
            var red1 = e.Agregar(new RedSocial { Nombre = "Facebook", Estatus = true }).RedSocialId;
            var red2 = e.Agregar(new RedSocial { Nombre = "Instagram", Estatus = true }).RedSocialId;
            var evento1 = e.Agregar(new Evento { Nombre = "Verano", Estatus = true }).EventoId;
            var evento2 = e.Agregar(new Evento { Nombre = "Navidad", Estatus = true }).EventoId;
            // The file is written beside the test binaries before the import call, which sends an
            // empty body. List cells use "|" between items, and flag cells use 1 or 0.
            EscribirHoja(Path.Combine(AppContext.BaseDirectory, "archivo.xlsx"),
                new[] { "Nombre", "Descripcion", "PalabrasClave", "TipoContenidoId", "Estatus", "Sugerencias", "RedSocial", "Eventos", "FotoPerfil", "Portada", "ImagenCuadrada", "ImagenHorizontal" },
                new[] { "Importada playa", "Atardecer", "playa|sol", contenido, "1", "\"Disfruta\"|Relájate", $"{red1}|{red2}", $"{evento1}|{evento2}", "1", "0", "1", "0" },
                new[] { "Importada monte", "", "monte", contenido, "0", "Aventura", $"{red1}", $"{evento1}", "0", "1", "0", "1" });

            var filas = e.Datos(HttpMethod.Post, "/api/imagen/importar", new { });
            // One result per data row; the header row adds none.
            Assert.Equal(2, filas.Count());
            using var c = e.Contexto();
            var playa = c.Imagen.Single(p => p.Nombre == "Importada playa");
            var monte = c.Imagen.Single(p => p.Nombre == "Importada monte");
            // Estatus "0" becomes false, and the dropped Descripcion cell comes back as an empty
            // string.
            Assert.Equal((false, ""), (monte.Estatus, monte.Descripcion));
            // The quotes around "Disfruta" are gone after import.
            Assert.Equal(new[] { "Disfruta", "Relájate" }, c.SugerenciaPorImagen.Where(p => p.ImagenId == playa.ImagenId).OrderBy(p => p.Titulo).Select(p => p.Sugerencia));
            // The four flag columns map in order to TipoImagenId 1 to 4, with one row per network
            // for each set flag. The playa row sets FotoPerfil and ImagenCuadrada, giving types 1
            // and 3 with Alto 400 and 1080 for both networks. The monte row sets Portada and
            // ImagenHorizontal, giving 2 and 4.
            Assert.Equal(new[] { (red1, 1, 400), (red1, 3, 1080), (red2, 1, 400), (red2, 3, 1080) },
                c.RedSocialPorImagen.Where(p => p.ImagenId == playa.ImagenId).OrderBy(p => p.RedSocialId).ThenBy(p => p.TipoImagenId).AsEnumerable().Select(p => (p.RedSocialId, p.TipoImagenId, p.Alto)));
            Assert.Equal(new[] { 2, 4 }, c.RedSocialPorImagen.Where(p => p.ImagenId == monte.ImagenId).OrderBy(p => p.TipoImagenId).Select(p => p.TipoImagenId));
            // Both pipe-separated event ids are linked to the image.
            Assert.Equal(new[] { evento1, evento2 }, c.EventoPorImagen.Where(p => p.ImagenId == playa.ImagenId).OrderBy(p => p.EventoId).Select(p => p.EventoId));
        }

        [Fact]
        public void BuscarFiltraPorTextoFiltrosRatingFavoritosYDescargasPaginando()
        {
            // Two calls give two distinct ids, used as the photo and video types in the filter
            // checks.
            var foto = TipoContenido();
            var video = TipoContenido();
            var a = NuevaImagen("Zqa uno", foto);
            var b = NuevaImagen("Otra", video);
            using (var c = e.Contexto())
            {
                // b matches only through its keywords, in upper case, while the query below asks
                // for "zqb" in lower case.
                c.Imagen.Find(b.ImagenId).PalabrasClave = "ZQB|dos";
                c.SaveChanges();
            }
            // Matches the text but is inactive, so it must never appear in the results.
            NuevaImagen("Zqa inactiva", foto, estatus: false);
            var subcategoria = e.Agregar(new Subcategoria { Nombre = "Paisajes", Estatus = true, Categoria = new Categoria { Nombre = "Naturaleza", Estatus = true } });
            e.Agregar(new SubcategoriaPorImagen { ImagenId = a.ImagenId, SubcategoriaId = subcategoria.SubcategoriaId });
            var red = e.Agregar(new RedSocialPorImagen { ImagenId = b.ImagenId, TipoImagenId = 1, UrlHigh = "h", RedSocial = new RedSocial { Nombre = "Red", Estatus = true } });
            var evento = e.Agregar(new EventoPorImagen { ImagenId = a.ImagenId, Evento = new Evento { Nombre = "Feria", Estatus = true } });
            var otro = e.NuevoUsuario("califica@prueba.com");
            // User 1 rates a with 5 and b with 3; a second user gives a 4.
            e.Agregar(new RatingPorUsuario { ImagenId = a.ImagenId, UsuarioId = 1, Rating = 5 });
            e.Agregar(new RatingPorUsuario { ImagenId = a.ImagenId, UsuarioId = otro.UsuarioId, Rating = 4 });
            e.Agregar(new RatingPorUsuario { ImagenId = b.ImagenId, UsuarioId = 1, Rating = 3 });
            // User 1 marks a as favorite and has downloaded b, which feeds the favoritos filter
            // and the descargas route.
            e.Agregar(new FavoritoPorUsuario { ImagenId = a.ImagenId, UsuarioId = 1 });
            e.Agregar(new DescargaPorUsuario { ImagenId = b.ImagenId, UsuarioId = 1 });

            // Always searches the comma-separated terms "ZQA,zqb", so matching ignores case and
            // accepts any term. Returns the ImagenIds of data in response order.
            int[] Buscar(string ruta, string filtros = "") =>
                e.Datos(HttpMethod.Get, ruta + "?query=ZQA,zqb" + filtros)["data"].Select(p => (int)p["ImagenId"]).ToArray();
            // With no filter, both active matches come back, a before b.
            Assert.Equal(new[] { a.ImagenId, b.ImagenId }, Buscar("/api/imagen/buscar"));
            Assert.Equal(new[] { b.ImagenId }, Buscar("/api/imagen/buscar", "&tipoContenidoId=" + video));
            Assert.Equal(new[] { a.ImagenId }, Buscar("/api/imagen/buscar", "&categorias=" + subcategoria.CategoriaId));
            Assert.Equal(new[] { a.ImagenId }, Buscar("/api/imagen/buscar", "&subcategorias=" + subcategoria.SubcategoriaId));
            Assert.Equal(new[] { b.ImagenId }, Buscar("/api/imagen/buscar", "&redSocial=" + red.RedSocialId));
            Assert.Equal(new[] { a.ImagenId }, Buscar("/api/imagen/buscar", "&eventos=" + evento.EventoId));
            Assert.Equal(new[] { a.ImagenId }, Buscar("/api/imagen/buscar", "&rating=5"));
            Assert.Equal(new[] { a.ImagenId }, Buscar("/api/imagen/buscar", "&favoritos=1"));
            // Filters combine with AND. a is a favorite but nobody rated it 3, and b is rated 3
            // but is not a favorite, so nothing matches.
            Assert.Empty(Buscar("/api/imagen/buscar", "&favoritos=1&rating=3"));
            // The descargas route lists only what user 1 downloaded.
            Assert.Equal(new[] { b.ImagenId }, Buscar("/api/imagen/buscar/descargas"));

            var encontrada = e.Datos(HttpMethod.Get, "/api/imagen/buscar?query=zqa").SelectToken("data[0]");
            // Categories, subcategories and events come back as names on the result row, and
            // Rating is 5 for a.
            Assert.Equal(("Naturaleza", "Paisajes", "Feria", 5), ((string)encontrada["Categorias"], (string)encontrada["Subcategorias"], (string)encontrada["Eventos"], (int)encontrada["Rating"]));
            // UrlLow is returned as a full address built from the stored "l" with a "_1" suffix
            // and an st query value, so only its prefix is compared.
            Assert.StartsWith("http://127.0.0.1:8023/archivos/imagenes/l_1?st=", (string)encontrada["UrlLow"]);

            // With pageSize 1, page 2 holds the second match, b. showTotals adds the totals: 2
            // results give 2 pages, and next is null on the last page.
            var pagina = e.Datos(HttpMethod.Get, "/api/imagen/buscar?query=zqa,zqb&pageSize=1&pageNumber=2&showTotals=1");
            Assert.Equal(new[] { b.ImagenId }, pagina["data"].Select(p => (int)p["ImagenId"]));
            Assert.Equal((2, 2, JTokenType.Null), ((int)pagina["totalResults"], (int)pagina["totalPages"], pagina["next"].Type));
            var favoritas = e.Datos(HttpMethod.Get, "/api/imagen/buscar?query=zqa,zqb&favoritos=1&showTotals=1&pageSize=3");
            // Totals count only the filtered rows: one favorite with pageSize 3 gives 1 result on
            // 1 page.
            Assert.Equal((1, 1), ((int)favoritas["totalResults"], (int)favoritas["totalPages"]));
        }

        [Fact]
        public void ImagenSeGuardaConsultaActualizaYElimina()
        {
            var imagen = new Imagen { Nombre = "Nueva zqc", UrlLow = "l", UrlMid = "m", UrlHigh = "h", Descripcion = "d", PalabrasClave = "k", TipoContenidoId = TipoContenido(), Estatus = true };
            // An image with only a name is answered with the not-found message.
            Assert.Equal("No se encontró la información solicitada.", (string)e.Llamar(HttpMethod.Post, "/", new Imagen { Nombre = "Sin datos" })["mensaje"]);
            // The new ImagenId comes back in the data of the POST.
            var id = (int)e.Datos(HttpMethod.Post, "/", imagen)["ImagenId"];

            // The Nombre query filter returns just the new image, since "zqc" is unique to this
            // test.
            Assert.Equal(new[] { id }, e.Datos(HttpMethod.Get, "/?Nombre=zqc")["items"].Select(p => (int)p["ImagenId"]));
            Assert.Equal("Nueva zqc", (string)e.Datos(HttpMethod.Get, "/" + id)["items"]["Nombre"]);

            // PUT needs the id from the POST; the other fields are sent again unchanged.
            imagen.ImagenId = id;
            imagen.Nombre = "Cambiada zqc";
            e.Datos(HttpMethod.Put, "/", imagen);
            Assert.Equal("Cambiada zqc", (string)e.Datos(HttpMethod.Get, "/" + id)["items"]["Nombre"]);

            e.Datos(HttpMethod.Delete, "/", new Imagen { ImagenId = id });
            // After the delete, the detail answers with null items instead of an error.
            Assert.Equal(JTokenType.Null, e.Datos(HttpMethod.Get, "/" + id)["items"].Type);
        }

        [Fact]
        public void AccionesDelUsuarioSobreUnaImagen()
        {
            var usuario = e.NuevoUsuario("acciones@prueba.com");
            // A session token for the new user, so every action below is recorded against that
            // user and not user 1.
            var token = e.NuevaSesion(usuario.Cuenta);
            var imagen = NuevaImagen("Para acciones", TipoContenido()).ImagenId;

            // A custom download without URL is answered with the not-found message and stores
            // nothing.
            Assert.Equal("No se encontró la información solicitada.", (string)e.Llamar(HttpMethod.Post, "/api/imagen/personalizada", new DescargaPersonalizadaPorUsuario { ImagenId = imagen, Formato = "png" }, token)["mensaje"]);
            e.Datos(HttpMethod.Post, "/api/imagen/personalizada", new DescargaPersonalizadaPorUsuario { ImagenId = imagen, Formato = "png", URL = "editada.png" }, token);
            e.Datos(HttpMethod.Post, "/api/imagen/descarga", new DescargaPorUsuario { ImagenId = imagen }, token);
            e.Datos(HttpMethod.Post, "/api/imagen/rating", new RatingPorUsuario { ImagenId = imagen, Rating = 2 }, token);
            // The second rating replaces the first: the user ends with one rating row, valued 4.
            e.Datos(HttpMethod.Post, "/api/imagen/rating", new RatingPorUsuario { ImagenId = imagen, Rating = 4 }, token);
            e.Datos(HttpMethod.Post, "/api/imagen/favorito", new FavoritoPorUsuario { ImagenId = imagen }, token);

            var mio = e.Datos(HttpMethod.Get, "/api/imagen/usuario", token: token);
            // The user summary groups ratings, favorites, downloads and custom editions.
            Assert.Equal(4, (int)mio["ratings"].Single()["Rating"]);
            Assert.Equal(imagen, (int)mio["favoritos"].Single()["ImagenId"]);
            Assert.Equal(imagen, (int)mio["descargas"].Single()["ImagenId"]);
            // Edition URLs get the same full-address form with an st query value appended.
            Assert.StartsWith("http://127.0.0.1:8023/archivos/ediciones/editada.png?st=", (string)mio["edicionesPersonalizadas"].Single()["URL"]);
            // A type 2 user with no membership gets an empty logotipos list.
            var sinMembresia = e.Agregar(new Usuario { TipoUsuarioId = 2, Cuenta = "sinmembresia@prueba.com", Password = "X", Activo = true, IdiomaId = 1, Persona = new Persona { Nombres = "Sin membresía", FechaRegistro = DateTime.Now } });
            Assert.Empty(e.Datos(HttpMethod.Get, "/api/imagen/usuario", token: e.NuevaSesion(sinMembresia.Cuenta))["logotipos"]);

            // A second favorite post for the same image removes the favorite, as checked next.
            e.Datos(HttpMethod.Post, "/api/imagen/favorito", new FavoritoPorUsuario { ImagenId = imagen }, token);
            using var c = e.Contexto();
            Assert.False(c.FavoritoPorUsuario.Any(p => p.UsuarioId == usuario.UsuarioId));
            Assert.Single(c.RatingPorUsuario.Where(p => p.UsuarioId == usuario.UsuarioId));
        }

        [Fact]
        public void FiltrosDimensionesYToken()
        {
            // One social network link with stored height and width, used by the dimensions check.
            var red = e.Agregar(new RedSocialPorImagen { ImagenId = NuevaImagen("Con medidas", TipoContenido()).ImagenId, TipoImagenId = 2, UrlHigh = "alta", Alto = 315, Ancho = 851, RedSocial = new RedSocial { Nombre = "Activa", Estatus = true } });
            e.Agregar(new RedSocial { Nombre = "Inactiva", Estatus = false });

            var filtros = e.Datos(HttpMethod.Get, "/api/imagen/filtros");
            Assert.Contains("Activa", filtros["redes"].Select(p => (string)p["Nombre"]));
            // Inactive networks are left out of the filter lists.
            Assert.DoesNotContain("Inactiva", filtros["redes"].Select(p => (string)p["Nombre"]));
            Assert.All(new[] { "tipoContenido", "eventos", "categorias", "subcategorias" }, lista => Assert.NotNull(filtros[lista]));

            // Dimensions lists each network link of the image, with its network and measures.
            var medida = e.Datos(HttpMethod.Get, "/api/imagen/dimensiones?ImagenId=" + red.ImagenId)["items"].Single();
            Assert.Equal(("Activa", 851), ((string)medida["RedSocial"]["Nombre"], (int)medida["Ancho"]));
            // UrlHigh is expanded like the other image URLs: stored value, "_1" suffix and st
            // query value.
            Assert.StartsWith("http://127.0.0.1:8023/archivos/imagenes/alta_1?st=", (string)medida["UrlHigh"]);

            // The token route answers with estatus 200.
            Assert.Equal(200, (int)e.Llamar(HttpMethod.Get, "/api/imagen/token")["estatus"]);
        }
    }
}

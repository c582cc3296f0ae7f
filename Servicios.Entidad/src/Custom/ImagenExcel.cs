/*
 * Carries one image row read from an Excel import as plain values, with related data such as
 * suggestions, social network and events kept as single strings.
 */
using System.ComponentModel.DataAnnotations;

namespace Servicios.Entidad.Custom
{
    /// <summary>
    /// Estructura de modelo de los datos de la imagen importada desde Excel
    /// </summary>
    public class ImagenExcel
    {
        public string Nombre { get; set; }

        public string Descripcion { get; set; }

        public string PalabrasClave { get; set; }

        public int TipoContenidoId { get; set; }

        /// <summary>
        /// Held as an int here, unlike the bool Estatus of ImagenStored.
        /// </summary>
        public int Estatus { get; set; }

        public string Sugerencias { get; set; }

        public string RedSocial { get; set; }

        public string Eventos { get; set; }
        public int FotoPerfil { get; set; }
        public int Portada { get; set; }
        public int ImagenCuadrada { get; set; }
        public int ImagenHorizontal { get; set; }
    }
}

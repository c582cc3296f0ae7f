/*
 * Email template with a Clave and recipient settings. Its per-language name, subject and HTML live
 * in PlantillaCorreoPorIdioma rows, held in the [NotMapped] Idioma list.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    public class PlantillaCorreo
    {
        #region Propiedades

        [NotMapped]
        public List<PlantillaCorreoPorIdioma> Idioma { get; set; }
        [Key]
        public int PlantillaCorreoId { get; set; }
        public string Clave { get; set; }
        /// <summary>
        /// Flag stored next to the Destinatarios string; this class does not tie the two together.
        /// </summary>
        public bool DestinatariosFijos { get; set; }
        public string Destinatarios { get; set; }
        #endregion
    }
}

/*
 * Per-language content of a PlantillaCorreo, with Nombre, Asunto, HTML body and Descripcion, keyed
 * by template and Int16 IdiomaId.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    public class PlantillaCorreoPorIdioma
    {
        [Key]
        public int PlantillaCorreoPorIdiomaId { get; set; }
        public int PlantillaCorreoId { get; set; }
        public virtual PlantillaCorreo PlantillaCorreo { get; set; }
        public Int16 IdiomaId { get; set; }

        /// <summary>
        /// [ForeignKey] names IdiomaId as the key behind this navigation.
        /// </summary>
        [ForeignKey("IdiomaId")]
        public virtual Idioma Idioma { get; set; }
        public string Nombre { get; set; }
        public string Asunto { get; set; }
        public string HTML { get; set; }
        public string Descripcion { get; set; }
    }
}

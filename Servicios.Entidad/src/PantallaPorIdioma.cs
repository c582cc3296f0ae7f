/*
 * Gives a Nombre for one Pantalla in one Idioma.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    public class PantallaPorIdioma
    {
        [Key]
        public int PantallaPorIdiomaId { get; set; }
        public Int16 PantallaId { get; set; }
        /// <summary>
        /// [NotMapped], unlike the Idioma navigation below, so only PantallaId ties this row to its
        /// screen in the mapping.
        /// </summary>
        [NotMapped]
        public virtual Pantalla Pantalla { get; set; }
        public Int16 IdiomaId { get; set; }
        public virtual Idioma Idioma { get; set; }
        public string Nombre { get; set; }
    }
}

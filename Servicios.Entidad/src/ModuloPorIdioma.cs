/*
 * Each row gives a Nombre for one Modulo in one Idioma. Both foreign keys are Int16, matching
 * those entities' keys.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    public class ModuloPorIdioma
    {
        [Key]
        public int ModuloPorIdiomaId { get; set; }
        public Int16 ModuloId { get; set; }
        public virtual Modulo Modulo { get; set; }
        public Int16 IdiomaId { get; set; }
        public virtual Idioma Idioma { get; set; }
        public string Nombre { get; set; }
    }
}

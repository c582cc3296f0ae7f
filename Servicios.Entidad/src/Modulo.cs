/*
 * Menu module entity. Its per-language names live in ModuloPorIdioma rows, and the [NotMapped]
 * Idioma list and Nombre hold them in memory only. Icon, order, the PantallaInicio and
 * BarraLateral flags, and ArchivoNombre are stored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Servicios.Entidad;

namespace Servicios.Entidad
{
    #region Entidades

    public class Modulo
    {
        #region Propiedades

        /// <summary>
        /// Not persisted; has to be filled from ModuloPorIdioma rows when needed.
        /// </summary>
        [NotMapped]
        public List<ModuloPorIdioma> Idioma { get; set; }
        [NotMapped]
        public string Nombre { get; set; }
        [Key]
        public Int16 ModuloId { get; set; }
        public bool Activo { get; set; }
        /// <summary>
        /// The icon type id is stored, but TipoIcono is [NotMapped], so the mapping does not load
        /// it.
        /// </summary>
        public Int16 TipoIconoId { get; set; }
        [NotMapped]
        public virtual TipoIcono TipoIcono { get; set; }
        public string Icono { get; set; }
        public bool PantallaInicio { get; set; }
        public bool BarraLateral { get; set; }
        public Int16 Orden { get; set; }
        public string ArchivoNombre { get; set; }

        #endregion
    }
    #endregion
}

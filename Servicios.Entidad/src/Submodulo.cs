/*
 * Submodule entity that sits under a Modulo. Its per-language names live in SubmoduloPorIdioma and
 * are held in the [NotMapped] Idioma list and Nombre, next to its icon, order and ArchivoNombre.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Servicios.Entidad;

namespace Servicios.Entidad
{
    #region Entidades

    public class Submodulo
    {
        #region Propiedades

        [NotMapped]
        public List<SubmoduloPorIdioma> Idioma { get; set; }
        [NotMapped]
        public string Nombre { get; set; }
        [Key]
        public Int16 SubmoduloId { get; set; }
        /// <summary>
        /// Non-nullable, so a Submodulo always carries a ModuloId, unlike Pantalla's nullable
        /// ModuloId.
        /// </summary>
        public Int16 ModuloId { get; set; }
        public virtual Modulo Modulo { get; set; }
        public Int16 TipoIconoId { get; set; }
        /// <summary>
        /// The icon type id is stored, but TipoIcono is [NotMapped], so the mapping does not load
        /// it.
        /// </summary>
        [NotMapped]
        public virtual TipoIcono TipoIcono { get; set; }
        public string Icono { get; set; }
        public bool Activo { get; set; }
        public Int16 Orden { get; set; }
        public string ArchivoNombre { get; set; }

        #endregion
    }
    #endregion
}

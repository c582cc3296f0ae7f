/*
 * Screen entity that can hang from a Modulo, a Submodulo or neither through two nullable Int16
 * keys. It carries a route, icon, flags and separate orders for module and start-screen listings.
 * Names per language come from PantallaPorIdioma rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Servicios.Entidad;

namespace Servicios.Entidad
{
    #region Entidades
    public class Pantalla
    {

        #region Propiedades

        /// <summary>
        /// Not persisted; has to be filled from PantallaPorIdioma rows when needed.
        /// </summary>
        [NotMapped]
        public List<PantallaPorIdioma> Idioma { get; set; }
        [NotMapped]
        public string Nombre { get; set; }
        [Key]
        public Int16 PantallaId { get; set; }
        /// <summary>
        /// Nullable, so a screen may have no Modulo; SubmoduloId below is nullable too.
        /// </summary>
        public Int16? ModuloId { get; set; }
        public virtual Modulo Modulo { get; set; }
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
        /// <summary>
        /// Two separate Int16 orders, one for the module listing and one for the start screen.
        /// </summary>
        public Int16 OrdenModulo { get; set; }
        public Int16 OrdenInicio { get; set; }
        public Int16? SubmoduloId { get; set; }
        public virtual Submodulo Submodulo { get; set; }
        public string Ruta { get; set; }
        public string ArchivoNombre { get; set; }
        public string Clave { get; set; }


        #endregion
    }

    #endregion
}

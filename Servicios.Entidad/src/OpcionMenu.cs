/*
 * Recursive menu node in which SubMenu holds child OpcionMenu items, so the menu forms a tree.
 * Each node carries a route, title, icon, open, active and start-screen flags, permission ids and
 * two order values.
 */
using System;
using System.Collections.Generic;

namespace Servicios.Entidad
{
    public class OpcionMenu
    {
        #region Propiedades
        public TipoModuloEnum TipoModulo { get; set;  }
        public string TipoModuloNombre { get; set; }
        public string Ruta { get; set; }
        /// <summary>
        /// Int16, matching the type of Pantalla's key.
        /// </summary>
        public Int16 PantallaId { get; set; }
        public string Titulo { get; set; }
        public Int16 TipoIconoId { get; set; }
        public string Icono { get; set; }
        public bool Abierto { get; set; }
        public bool Activo { get; set; }
        public bool PantallaInicio { get; set; }
        public List<OpcionMenu> SubMenu { get; set; }
        /// <summary>
        /// Plain int ids with no link to any entity.
        /// </summary>
        public List<int> Permisos { get; set; }
        /// <summary>
        /// Orden is an int, while OrdenInicio is an Int16 like Pantalla.OrdenInicio.
        /// </summary>
        public int Orden { get; set; }
        public Int16 OrdenInicio { get; set; }
        #endregion
    }
}

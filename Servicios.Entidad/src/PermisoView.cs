/*
 * Flat read model for one screen permission. It includes its Nombre and the screen, module and
 * submodule names in one language, plus Activo and Asignado flags.
 */
using Servicios.Entidad;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    #region Entidades

    public class PermisoView
    {
        /// <summary>
        /// Key of the PermisoPorPantalla row this view describes.
        /// </summary>
        public int PermisoPorPantallaId { get; set; }   
        public short PermisoId { get; set; }
        public short PantallaId { get; set; }
        public short IdiomaId { get; set; }
        public string Nombre { get; set; }
        public string PantallaNombre { get; set; }
        public string ModuloNombre { get; set; }
        public string SubmoduloNombre { get; set; }
        public bool Activo { get; set; }
        public bool Asignado { get; set; }

    }
    #endregion
}

/*
 * Language entity keyed by an Int16. The ModuloPorIdioma, PantallaPorIdioma, PerfilPorIdioma,
 * PlantillaCorreoPorIdioma and Usuario entities all point to it with an Int16 IdiomaId.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    public class Idioma
    {
        #region Propiedades

        [Key]
        public Int16 IdiomaId { get; set; }
        public string Clave { get; set; }
        public string Nombre { get; set; }
        public bool Defecto { get; set; }
        public string Icono { get; set; }
        public bool Activo { get; set; }

        #endregion
    }
}

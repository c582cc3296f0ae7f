using System.ComponentModel.DataAnnotations;

namespace Servicios.Entidad
{
    /// <summary>
    /// Catálogo de tipos de iconos posibles
    /// </summary>
    public class TipoIcono
    {
        /// <summary>
        /// Short key for the icon type catalog.
        /// </summary>
        [Key]
        public short TipoIconoId { get; set; }

        public string Nombre { get; set; }

        public bool Activo { get; set; }

    }
}

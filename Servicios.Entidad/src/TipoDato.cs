using System.ComponentModel.DataAnnotations;

namespace Servicios.Entidad
{
    /// <summary>
    /// Catálogo de tipos de datos posibles
    /// </summary>
    public class TipoDato
    {
        /// <summary>
        /// Short key, matching the byte-backed TipoDatoEnum values.
        /// </summary>
        [Key]
        public short TipoDatoId { get; set; }

        public string Nombre { get; set; }

        public bool Activo { get; set; }

    }
}

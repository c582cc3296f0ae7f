/*
 * Flattened view of a user type in one language, joining its localized name and expression comment
 * with its password expression, session permanence, simultaneous sessions, session time,
 * inactivity time and active flag.
 */
namespace Servicios.Entidad
{
    /// <summary>
    /// Vista de tipo de usuario
    /// </summary>
    public class TipoUsuarioView
    {
        public short TipoUsuarioId { get; set; }
        public short IdiomaId { get; set; }
        public string Nombre { get; set; }
        public string ExpresionPassword { get; set; }
        public string ComentarioExpresion { get; set; }
        public bool SesionPermanente { get; set; }
        public bool SesionesSimultaneas { get; set; }
        public int TiempoSesion { get; set; }
        public int TiempoInactividad { get; set; }
        public bool Activo { get; set; }
    }
}

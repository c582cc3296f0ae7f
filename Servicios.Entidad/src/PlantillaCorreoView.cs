/*
 * One email template as read from a view in the language of IdiomaId, with its key, recipients,
 * subject, HTML body and description.
 */
namespace Servicios.Entidad
{
    /// <summary>
    /// Vista de plantillas de correo
    /// </summary>
    public class PlantillaCorreoView
    {
        public int PlantillaCorreoId { get; set; }
        public short IdiomaId { get; set; }
        public string Clave { get; set; }
        public string Destinatarios { get; set; }
        public bool DestinatariosFijos { get; set; }
        public string Nombre { get; set; }
        public string Asunto { get; set; }
        public string HTML { get; set; }
        public string Descripcion { get; set; }
    }
}

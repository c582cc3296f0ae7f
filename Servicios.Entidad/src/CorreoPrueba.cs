/*
 * Pairs a PlantillaCorreoId with a Destinatarios string.
 */
namespace Servicios.Entidad
{
    public class CorreoPrueba
    {
        public int PlantillaCorreoId { get; set; }
        public string Destinatarios { get; set; }
    }
}

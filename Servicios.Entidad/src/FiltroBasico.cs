/*
 * Holds a nullable Estatus, so a filter can leave status unset.
 */
namespace Servicios.Entidad
{
    public class FiltroBasico
    {
        public bool? Estatus { get; set; }
    }
}

/*
 * Immutable generic holder that places three values, each set once in the constructor, in one
 * response under Modelo1, Modelo2 and Modelo3.
 */
namespace Servicios.Fachada.Models
{
    /// <summary>
    /// Agrupa tres modelos en una respuesta.
    /// </summary>
    public class VModel3<T1, T2, T3>
    {
        public T1 Modelo1 { get; }
        public T2 Modelo2 { get; }
        public T3 Modelo3 { get; }

        public VModel3(T1 modelo1, T2 modelo2, T3 modelo3)
        {
            Modelo1 = modelo1;
            Modelo2 = modelo2;
            Modelo3 = modelo3;
        }
    }
}

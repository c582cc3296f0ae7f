namespace Servicios.Fachada.Models
{
    /// <summary>
    /// Envuelve una lista para la respuesta.
    /// </summary>
    public class ULista<T>
    {
        public T Lista { get; }

        public ULista(T lista)
        {
            Lista = lista;
        }
    }
}

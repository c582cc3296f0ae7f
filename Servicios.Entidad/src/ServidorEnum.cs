namespace Servicios.Entidad
{
    /// <summary>
    /// Servidores homologados por el proyecto
    /// </summary>
    public enum ServidorEnum : byte
    {
        /// <summary>
        /// Byte-backed; zero is not defined.
        /// </summary>
        Azure = 1,
        Interno = 2
    }
}

namespace Servicios.Entidad
{
    /// <summary>
    /// Estructuras de código para encriptaciòn de datos
    /// </summary>
    public enum EncriptacionMetodoEnum : byte
    {
        /// <summary>
        /// Byte-backed values; numbers that are already stored must not change.
        /// </summary>
        TextoPlano = 1,
        JWT = 2,
        JWE = 3,
        JWA = 4
    }
}

namespace Servicios.Entidad
{
    /// <summary>
    /// Idioma administrativo del sistema
    /// </summary>
    public enum IdiomaEnum : byte
    {
        /// <summary>
        /// Values 1 and 2 are meant to line up with the IdiomaId keys.
        /// </summary>
        es = 1,
        en = 2
    }
}

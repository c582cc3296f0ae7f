namespace Servicios.Entidad
{
    /// <summary>
    /// Ambiente en el que se ejecuta el Framework
    /// </summary>
    public enum AmbienteEnum : byte
    {
        /// <summary>
        /// Explicit values start at 1, so zero means no environment was set.
        /// </summary>
        Desarollo = 1,
        QA = 2,
        Produccion = 3,
        /// <summary>
        /// Equipo local: base de datos PostgreSQL de appsettings.json.
        /// </summary>
        Local = 4
    }
}

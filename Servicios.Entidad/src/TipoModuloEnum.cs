namespace Servicios.Entidad
{
    /// <summary>
    /// Tipos de módulos posibles en la aplicación
    /// </summary>
    public enum TipoModuloEnum : byte
    {
        /// <summary>
        /// Order reflects the module hierarchy from Modulo down to Pantalla.
        /// </summary>
        Modulo = 1,
        Submodulo = 2,
        Pantalla = 3
    }
}

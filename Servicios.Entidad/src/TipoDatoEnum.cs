using System;

namespace Servicios.Entidad
{
    /// <summary>
    /// Tipos de datos posibles en campos de la base de datos y de código
    /// </summary>
    public enum TipoDatoEnum : byte
    {
        /// <summary>
        /// Values are meant to line up with the TipoDato catalog keys.
        /// </summary>
        Texto = 1,
        Numero = 2,
        Decimal = 3,
        Booleano = 4,
        Fecha = 5,
        Correo = 6,
        URL = 7
    }
}

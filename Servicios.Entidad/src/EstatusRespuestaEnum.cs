/*
 * Lists response statuses whose numbers match the HTTP status codes of the same name, each with a
 * Spanish message in a Description attribute that can be read through reflection.
 */
using System.ComponentModel;

namespace Servicios.Entidad
{
    /// <summary>
    /// Estatus de respuesta posible de las peticiones con la descripción adecuada
    /// </summary>
    public enum EstatusRespuestaEnum
    {

        /// <summary>
        /// Values are not contiguous, so casting any other int, such as 201, gives a value with no
        /// named member.
        /// </summary>
        [Description("Se ha procesado la petición correctamente")]
        OK = 200,

        [Description("La respuesta no devolvió contenido")]
        NO_CONTENT = 204,

        [Description("Falta de información en la petición")]
        PARTIAL_CONTENT = 206,

        [Description("Ocurrió un error interno al realizar la petición")]
        BAD_REQUEST = 400,

        [Description("No tienes autorización para acceder al recurso")]
        UNAUTHORIZED = 401,

        [Description("Información del servicio no encontrada")]
        NOT_FOUND = 404,

        [Description("Error interno del servidor")]
        INTERNAL_SERVER_ERROR = 500

    }
}

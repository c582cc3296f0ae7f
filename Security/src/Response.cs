/*
 * Builds the service replies in fluent style. Every status helper funnels into Asignar, which sets
 * Estatus, takes Mensaje from the enum member's Description attribute when no text is given, and
 * encodes any data through one Firewall shared by all instances, using this instance's
 * Encriptacion. Encriptacion must therefore be set before a helper that carries data is called.
 * The JsonIgnore fields keep Encriptacion, Idioma and opciones out of the serialized body, which
 * carries only Estatus, Mensaje and Data.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using Servicios.Entidad;

namespace Security
{
    /// <summary>
    /// Respuesta de los servicios: estatus, mensaje y los datos codificados con la encriptación de la petición.
    /// </summary>
    public class Response
    {
        private static readonly Firewall firewall = new Firewall();

        [JsonIgnore]
        public EncriptacionMetodoEnum Encriptacion;
        [JsonIgnore]
        public IdiomaEnum Idioma;
        [JsonIgnore]
        public JsonSerializerSettings opciones = new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };

        public EstatusRespuestaEnum Estatus { get; set; }
        public string Mensaje { get; set; }
        public string Data { get; set; }

        public Response Ok(string mensaje, object data = null) => Asignar(EstatusRespuestaEnum.OK, mensaje, data);
        public Response Error(string mensaje) => Asignar(EstatusRespuestaEnum.BAD_REQUEST, mensaje);
        public Response NO_CONTENT() => Asignar(EstatusRespuestaEnum.NO_CONTENT);
        public Response PARTIAL_CONTENT(string mensaje) => Asignar(EstatusRespuestaEnum.PARTIAL_CONTENT, mensaje);
        public Response BAD_REQUEST(string mensaje) => Asignar(EstatusRespuestaEnum.BAD_REQUEST, mensaje);
        public Response UNAUTHORIZED() => Asignar(EstatusRespuestaEnum.UNAUTHORIZED);
        public Response NOT_FOUND() => Asignar(EstatusRespuestaEnum.NOT_FOUND);
        public Response INTERNAL_SERVER_ERROR() => Asignar(EstatusRespuestaEnum.INTERNAL_SERVER_ERROR);

        private Response Asignar(EstatusRespuestaEnum estatus, string mensaje = null, object data = null)
        {
            Estatus = estatus;
            // Indexing [0] requires the chosen EstatusRespuestaEnum member to carry a Description
            // attribute. An empty message counts as missing, so Error("") also gets the default
            // text.
            Mensaje = string.IsNullOrEmpty(mensaje)
                ? ((DescriptionAttribute)typeof(EstatusRespuestaEnum).GetField(estatus.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false)[0]).Description
                : mensaje;
            Data = data == null ? null : firewall.Encode(data, Encriptacion);
            return this;
        }
    }
}

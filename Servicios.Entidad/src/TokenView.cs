/*
 * A template's token with its key and its description in the language of IdiomaId.
 */
namespace Servicios.Entidad
{
    /// <summary>
    /// Vista de tokens
    /// </summary>
    public class TokenView
    {
        public int PlantillaCorreoId { get; set; }
        public int TokenId { get; set; }
        public short IdiomaId { get; set; }
        public string Clave { get; set; }
        public string Descripcion { get; set; }
    }
}

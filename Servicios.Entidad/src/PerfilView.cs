/*
 * One profile's name in the language given by IdiomaId, with its active flag.
 */
namespace Servicios.Entidad
{
    /// <summary>
    /// Vista de perfiles
    /// </summary>
    public class PerfilView
    {
        public short PerfilId { get; set; }
        public short IdiomaId { get; set; }
        public string Nombre { get; set; }
        public bool Activo { get; set; }
    }
}

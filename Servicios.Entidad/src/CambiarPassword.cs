/*
 * Carries the current, new and repeated password strings, with no validation attributes.
 */
namespace Servicios.Entidad
{
    public class CambiarPassword
    {


        #region Propiedaes

        public string Actual { get;set;}
        public string Nuevo { get; set; }
        public string Repetir { get; set; }

        #endregion
    }
}

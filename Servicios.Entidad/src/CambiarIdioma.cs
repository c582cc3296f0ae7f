/*
 * Holds a single string, Clave, for a language change request.
 */
namespace Servicios.Entidad
{
    public class CambiarIdioma
    {


        #region Propiedaes

        public string Clave { get; set; }

        #endregion
    }
}

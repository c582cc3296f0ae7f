/*
 * Checks a user type: ExpresionPassword must compile as a regular expression, and TiempoSesion
 * must be at least 1 unless SesionPermanente is set. Every translation needs a name.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Servicios.Entidad;

namespace Servicios.Dominio
{
    public class ValidarTipoUsuario
    {
        public void ValidarEntidad(TipoUsuario tipoUsuario)
        {
            try
            {
                // The Regex constructor throws ArgumentException on a malformed pattern. A null
                // expression becomes the empty pattern, which compiles.
                new Regex(tipoUsuario.ExpresionPassword ?? string.Empty);
            }
            catch (ArgumentException)
            {
                throw new Exception("ExpresionInvalida");
            }
            if (!tipoUsuario.SesionPermanente && tipoUsuario.TiempoSesion < 1)
                throw new Exception("TiempoSesionInvalido");
            if (tipoUsuario.Idioma.Any(p => string.IsNullOrEmpty(p.Nombre)))
                throw new Exception("NombreRequerido");
        }
    }
}

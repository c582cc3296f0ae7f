/*
 * Requires the parameter to exist already, with no exception for id zero, so only stored
 * parameters pass. Its Valor, with null taken as empty, must then parse as the type named by
 * TipoDatoId, or ValorInvalido is thrown.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
using Microsoft.EntityFrameworkCore;
using Servicios.Entidad;

namespace Servicios.Dominio
{
    public class ValidarParametro
    {
        public void ValidarEntidad(Parametro parametro, DbSet<Parametro> parametros)
        {
            if (!parametros.Any(p => p.ParametroId == parametro.ParametroId))
                throw new Exception("DatoNoEncontrado");
            var valor = parametro.Valor ?? string.Empty;
            // Parsing uses the invariant culture. For Numero, "12.5" fails the long parse. For
            // Decimal, "1,234.5" passes because NumberStyles.Number allows group separators. For
            // URL, only absolute http or https addresses pass, and unlisted types accept any
            // value.
            var valido = (TipoDatoEnum)parametro.TipoDatoId switch
            {
                TipoDatoEnum.Numero => long.TryParse(valor, NumberStyles.Integer, CultureInfo.InvariantCulture, out _),
                TipoDatoEnum.Decimal => decimal.TryParse(valor, NumberStyles.Number, CultureInfo.InvariantCulture, out _),
                TipoDatoEnum.Booleano => bool.TryParse(valor, out _),
                TipoDatoEnum.Fecha => DateTime.TryParse(valor, CultureInfo.InvariantCulture, DateTimeStyles.None, out _),
                TipoDatoEnum.Correo => MailAddress.TryCreate(valor, out _),
                TipoDatoEnum.URL => Uri.TryCreate(valor, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps),
                _ => true
            };
            if (!valido)
                throw new Exception("ValorInvalido");
        }
    }
}

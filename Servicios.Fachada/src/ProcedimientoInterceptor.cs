/*
 * Rewrites reader commands that start with EXECUTE just before they run. Commands of any other
 * shape are left untouched, and so are scalar and non-query executions, since only ReaderExecuting
 * is overridden.
 */
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace Servicios.Fachada
{
    /// <summary>
    /// En PostgreSQL, convierte "EXECUTE Nombre @a = @p0, ..." en "SELECT * FROM "Nombre"("a" => @p0, ...)".
    /// </summary>
    public class ProcedimientoInterceptor : DbCommandInterceptor
    {
        public override InterceptionResult<DbDataReader> ReaderExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result)
        {
            var llamada = Regex.Match(command.CommandText, @"^\s*EXECUTE\s+(\w+)\s*(.*)$", RegexOptions.Singleline);
            if (llamada.Success)
                command.CommandText = "SELECT * FROM \"" + llamada.Groups[1].Value + "\"(" + Regex.Replace(llamada.Groups[2].Value, @"@(\w+)\s*=\s*(@\w+)", "\"$1\" => $2") + ")";
            return result;
        }
    }
}

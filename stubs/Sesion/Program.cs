// Stand-in for the sign-in service of the larger system, which opens the sessions: given an account, it opens a
// session for that active user as the service's middleware expects and prints the token for the Authorization header.
// Run it from Servicios.Fachada (it reads RCA.p12 and appsettings.json there): dotnet run --project ../stubs/Sesion -- <cuenta>
using System;
using System.IO;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using Security;
using Servicios.Datos;
using Servicios.Entidad;

namespace Stubs.Sesion
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
            var conexion = Environment.GetEnvironmentVariable("ConnectionStrings__DefaultConnection")
                ?? (string)JObject.Parse(File.ReadAllText("appsettings.json"))["ConnectionStrings"]["DefaultConnection"];
            using var contexto = new AccesoDatos(new DbContextOptionsBuilder<AccesoDatos>().UseNpgsql(conexion).Options);
            var token = args.Length == 1 ? AbrirSesion(contexto, args[0]) : null;
            if (token == null)
            {
                Console.Error.WriteLine("Uso: Sesion <cuenta> (una cuenta de un usuario activo)");
                return 1;
            }
            Console.WriteLine(token);
            return 0;
        }

        /// <summary>
        /// Abre la sesión de la cuenta activa y devuelve su token, o null si la cuenta no existe o está inactiva.
        /// </summary>
        public static string AbrirSesion(AccesoDatos contexto, string cuenta)
        {
            var usuario = contexto.Usuario.Include(p => p.TipoUsuario).FirstOrDefault(p => p.Cuenta == cuenta && p.Activo);
            if (usuario == null)
                return null;
            var ahora = DateTime.Now;
            var token = new Firewall().EncodeJWT(new UsuarioToken { UsuarioId = usuario.UsuarioId, Cuenta = usuario.Cuenta, Registro = ahora });
            contexto.Sesion.Add(new Servicios.Entidad.Sesion { UsuarioId = usuario.UsuarioId, Token = token, Inicia = ahora, Finaliza = ahora.AddMinutes(usuario.TipoUsuario.TiempoSesion), Caducada = false });
            contexto.SaveChanges();
            return token;
        }
    }
}

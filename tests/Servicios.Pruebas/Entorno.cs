/*
 * Builds a fresh PostgreSQL database for the tests, runs the whole service in memory against it
 * with a test SMTP server, and opens an administrator session. The constructor recreates the
 * database, points the service at it through environment variables, and only then creates the
 * client, so the host reads the test settings. Helpers add rows through short-lived contexts, open
 * sessions, and send requests whose body is wrapped as {"token": ...}. Through the "Entorno"
 * collection fixture, the tests in that collection share one instance.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using netDumbster.smtp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;
using Servicios.Datos;
using Servicios.Entidad;
using Servicios.Fachada;
using Xunit;

namespace Servicios.Pruebas
{
    /// <summary>
    /// Una base de datos nueva hecha con los archivos de stubs/postgres, el programa entero (Program y Startup)
    /// en memoria, un servidor SMTP de pruebas y la sesión del administrador.
    /// </summary>
    public class Entorno : IDisposable
    {
        public const string Admin = "admin@backend.local";
        public readonly HttpClient Cliente;
        public readonly SimpleSmtpServer Smtp = SimpleSmtpServer.Start();
        public readonly string Token;
        private readonly WebApplicationFactory<Program> fabrica = new WebApplicationFactory<Program>();

        public Entorno()
        {
            var raiz = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the output folder until the folder holding Backend.slnx is found,
            // because the SQL scripts are read relative to that root.
            while (!File.Exists(Path.Combine(raiz.FullName, "Backend.slnx")))
                raiz = raiz.Parent;
            var conexion = new NpgsqlConnectionStringBuilder((string)JObject.Parse(File.ReadAllText("appsettings.json"))["ConnectionStrings"]["DefaultConnection"]);
            // For example, a configured database "elearning" becomes "elearning_pruebas", so the
            // configured database itself is left untouched.
            var baseDatos = conexion.Database + "_pruebas";
            // The drop and create run from the "postgres" database, since PostgreSQL cannot drop
            // the database a session is connected to; WITH (FORCE) also ends other open
            // connections to it.
            conexion.Database = "postgres";
            Ejecutar(conexion.ConnectionString, $"DROP DATABASE IF EXISTS {baseDatos} WITH (FORCE)", $"CREATE DATABASE {baseDatos}");
            conexion.Database = baseDatos;
            // The schema script runs before the data script because the inserts need the tables to
            // exist.
            Ejecutar(conexion.ConnectionString, File.ReadAllText(Path.Combine(raiz.FullName, "stubs/postgres/esquema.sql")), File.ReadAllText(Path.Combine(raiz.FullName, "stubs/postgres/datos.sql")));
            Environment.SetEnvironmentVariable("ConnectionStrings__DefaultConnection", conexion.ConnectionString);
            // These must be set before CreateClient, because the in-memory host is built there and
            // reads its configuration at that point.
            Environment.SetEnvironmentVariable("Correo__Puerto", Smtp.Configuration.Port.ToString());
            Cliente = fabrica.CreateClient();
            Token = NuevaSesion(Admin);
        }

        private static void Ejecutar(string conexion, params string[] sentencias)
        {
            using var c = new NpgsqlConnection(conexion);
            c.Open();
            // Each statement runs as a single command, so a script holding many statements runs in
            // one call.
            foreach (var sql in sentencias)
                new NpgsqlCommand(sql, c).ExecuteNonQuery();
        }

        public AccesoDatos Contexto()
        {
            var opciones = new DbContextOptionsBuilder<AccesoDatos>();
            Startup.UsarProveedor(opciones);
            return new AccesoDatos(opciones.Options);
        }

        public string NuevaSesion(string cuenta)
        {
            using var contexto = Contexto();
            return Stubs.Sesion.Program.AbrirSesion(contexto, cuenta);
        }

        /// <summary>
        /// Agrega una fila con el contexto de pruebas y la devuelve con su id.
        /// </summary>
        public T Agregar<T>(T entidad) where T : class
        {
            using var contexto = Contexto();
            // After SaveChanges, EF Core fills in the generated key on the same object, which is
            // why the entity is returned.
            contexto.Add(entidad);
            contexto.SaveChanges();
            return entidad;
        }

        /// <summary>
        /// Un usuario activo de la membresía 1, con su persona.
        /// </summary>
        public Usuario NuevoUsuario(string cuenta, short idiomaId = 1, string password = "ABC123")
        {
            // Persona is inserted in the same save through the navigation property, and the
            // membership row needs usuario.UsuarioId, so it is added afterwards.
            var usuario = Agregar(new Usuario { TipoUsuarioId = 2, Cuenta = cuenta, Password = password, Activo = true, IdiomaId = idiomaId, Persona = new Persona { Nombres = "Nombre " + cuenta, FechaRegistro = DateTime.Now } });
            Agregar(new MembresiaPorUsuario { MembresiaId = 1, UsuarioId = usuario.UsuarioId, TipoUsuarioId = 2 });
            return usuario;
        }

        /// <summary>
        /// Llama al servicio con la sesión dada (por defecto la del administrador; "" sin encabezado Authorization)
        /// y el encabezado de encriptación dado (por defecto Developing); el cuerpo va en {"token": ...}.
        /// </summary>
        public JObject Llamar(HttpMethod metodo, string ruta, object cuerpo = null, string token = null, string encabezado = "Developing", string lenguaje = "es")
        {
            var peticion = new HttpRequestMessage(metodo, ruta);
            // A null token sends the administrator's token and "" sends no Authorization header;
            // adding without validation lets any raw value through.
            if (token != "")
                peticion.Headers.TryAddWithoutValidation("Authorization", token ?? Token);
            if (encabezado != null)
                peticion.Headers.Add(encabezado, "1");
            peticion.Headers.Add("Lenguaje", lenguaje);
            if (cuerpo != null)
                peticion.Content = new StringContent(JsonConvert.SerializeObject(new { token = cuerpo as string ?? JsonConvert.SerializeObject(cuerpo) }), Encoding.UTF8, "application/json");
            return JObject.Parse(Cliente.SendAsync(peticion).Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Los datos en JSON plano de una respuesta correcta.
        /// </summary>
        public JToken Datos(HttpMethod metodo, string ruta, object cuerpo = null, string token = null)
        {
            var respuesta = Llamar(metodo, ruta, cuerpo, token);
            Assert.True(200 == (int)respuesta["estatus"], respuesta.ToString());
            // The "data" field holds JSON as a string, so it is parsed a second time; a JSON null
            // gives null.
            return respuesta["data"].Type == JTokenType.Null ? null : JToken.Parse((string)respuesta["data"]);
        }

        public void Dispose()
        {
            fabrica.Dispose();
            Smtp.Stop();
        }
    }

    [CollectionDefinition("Entorno")]
    public class ColeccionEntorno : ICollectionFixture<Entorno> { }
}

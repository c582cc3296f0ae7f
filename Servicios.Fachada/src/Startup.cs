/*
 * Registers services and builds the request pipeline. The static Configuration is set in the
 * constructor and read later by GetCadenaConexion. The static Conexion picks both the database
 * provider and the connection string. That choice applies to the DI-registered AccesoDatos and to
 * the contexts RequestAutentificacion creates itself. The pipeline checks the session token before
 * routing, so controllers only ever see authorized requests, apart from /front.
 */
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Servicios.Datos;
using Servicios.Entidad;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Servicios.Fachada
{
    public class Startup
    {
        /// <summary>
        /// Fixed at Local, so UsarProveedor uses Npgsql and the connection string comes from
        /// DefaultConnection.
        /// </summary>
        private static AmbienteEnum Conexion = AmbienteEnum.Local;
        private static IdiomaEnum IdiomaDefault = IdiomaEnum.es;

        /// <summary>
        /// Static so that static helpers can read it. It is null until the host constructs Startup.
        /// </summary>
        public static IConfiguration Configuration;
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;

        }

        public void ConfigureServices(IServiceCollection services)
        {
            services.AddCors();
            services.AddControllers();

            // Contexts injected into controllers do not track queried entities, so updates need an
            // explicit attach or Update.
            services.AddDbContext<AccesoDatos>(options => UsarProveedor(options).UseQueryTrackingBehavior(Microsoft.EntityFrameworkCore.QueryTrackingBehavior.NoTracking), ServiceLifetime.Scoped, ServiceLifetime.Scoped);
            services.AddLocalization(options => options.ResourcesPath = "Recursos");
            services.Configure<RequestLocalizationOptions>(options =>
            {
                options.DefaultRequestCulture = new RequestCulture(IdiomaDefault.ToString("g"));
                var lenguajes = new[] { new CultureInfo(IdiomaEnum.es.ToString("g")), new CultureInfo(IdiomaEnum.en.ToString("g")) };
                options.SupportedCultures = lenguajes;
                options.SupportedUICultures = lenguajes;

                // Inserting at position 0 makes the Lenguaje header win over the built-in
                // query-string, cookie and Accept-Language providers. An empty header yields es. A
                // value other than es or en is unsupported, so the middleware moves on to the next
                // provider.
                options.RequestCultureProviders.Insert(0, new CustomRequestCultureProvider(async context =>
                {
                    var lenguajeEntrada = context.Request.Headers[RequestAutentificacion.headerLenguaje].ToString();
                    var lenguaje = string.IsNullOrEmpty(lenguajeEntrada) ? IdiomaDefault.ToString("g") : lenguajeEntrada;
                    return await Task.FromResult(new ProviderCultureResult(lenguaje, lenguaje));
                }));
            });
            Servicios.Dominio.HelperCorreo.Configuracion = Configuration.GetSection("Correo");
        }

        /// <summary>
        /// Proveedor de la base de datos según el ambiente: PostgreSQL en Local, SQL Server en los demás.
        /// </summary>
        public static DbContextOptionsBuilder UsarProveedor(DbContextOptionsBuilder options)
        {
            if (Conexion != AmbienteEnum.Local)
                return options.UseSqlServer(GetCadenaConexion());
            // The switch is process-wide and is set before Npgsql is first used by this options
            // builder.
            System.AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
            return options.UseNpgsql(GetCadenaConexion()).AddInterceptors(new ProcedimientoInterceptor());
        }

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            // Requests are allowed from any origin, with any header and any method.
            app.UseCors(builder => builder.WithOrigins("*").AllowAnyHeader().AllowAnyMethod());
            // Localization runs before the token gate, so the culture is already set when an
            // unauthorized reply is written.
            app.UseRequestLocalization(app.ApplicationServices.GetService<IOptions<RequestLocalizationOptions>>().Value);
            app.UseDefaultFiles();
            app.Use(async (context, next) =>
            {
                // Only the exact path /front skips the gate. Every other path, including the root
                // rewritten by UseDefaultFiles, needs a valid session token.
                if (context.Request.Path == "/front")
                {
                    await next();
                    return;
                }

                var autorizacion = RequestAutentificacion.ValidarAutorizacion(context.Request);
                if (autorizacion != EstatusRespuestaEnum.OK)
                {
                    // Rejection is signalled in the body rather than the status code. The reply is
                    // HTTP 200 with the camelCase JSON of Response().UNAUTHORIZED(), and next is
                    // not called, so routing never runs.
                    context.Response.StatusCode = 200;
                    context.Response.ContentType = "application/json; charset=utf-8";
                    var config = new JsonSerializerSettings() { ContractResolver = new CamelCasePropertyNamesContractResolver() };
                    await context.Response.WriteAsync(JsonConvert.SerializeObject(new Response().UNAUTHORIZED(), config), Encoding.UTF8);
                    return;
                }

                await next();
            });
            // Registered after the gate, this page does not cover exceptions thrown inside the
            // gate.
            if (env.IsDevelopment())
                app.UseDeveloperExceptionPage();

            // Because the gate comes first, a plain-HTTP request without a valid token gets the
            // JSON rejection instead of a redirect.
            app.UseHttpsRedirection();
            app.UseRouting();
            app.UseAuthorization();
            app.UseEndpoints(endpoints => endpoints.MapControllers());
        }

        /// <summary>
        /// Maps Conexion to a connection string. Produccion, and any value not listed, yields an
        /// empty string.
        /// </summary>
        public static string GetCadenaConexion()
        {
            var cadenaConexion = string.Empty;
            switch (Conexion)
            {
                case AmbienteEnum.Local:
                    cadenaConexion = Configuration.GetConnectionString("DefaultConnection");
                    break;
                case AmbienteEnum.Desarollo:
                    cadenaConexion = @"Server=tcp:db.example,1433;Database=DEV_APP;User ID=<usuario>;Password=<contraseña>; Connection Timeout=0";
                    break;
                case AmbienteEnum.Produccion:
                    cadenaConexion = string.Empty;
                    break;
            }

            return cadenaConexion;
        }
    }
}

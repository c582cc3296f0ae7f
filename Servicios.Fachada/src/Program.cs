/*
 * Starts the web service by building a generic host with web defaults and running it. The host
 * listens on port 8023 on every interface and takes its services and request pipeline from
 * Startup.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

namespace Servicios.Fachada
{
    public class Program
    {
        public static void Main(string[] args)
        {
            // Run blocks until the host shuts down, so nothing placed after this line executes
            // while the service is serving.
            CreateHostBuilder(args).Build().Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    webBuilder.UseUrls("http://0.0.0.0:8023");
                    webBuilder.UseStartup<Startup>();
                    webBuilder.UseKestrel(options => options.ConfigureEndpoints());
                });
    }
}

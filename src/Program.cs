using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Violet.Communication.Services;

namespace Violet.Communication
{
    /// <summary>
    /// Starts one service instance. Settings come from appsettings.json beside the program,
    /// environment variables and --Key=value arguments; Ctrl+C and SIGTERM stop it.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            HostApplicationBuilder builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings() { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Services.AddHostedService<ServiceWorker>();
            builder.Build().Run();
        }
    }
}

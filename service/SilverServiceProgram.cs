// The Silver web service: serves the XML protocol that SilverWebServiceClientBase speaks (sign-in,
// entity Create/Retrieve/Update/Delete/Search, special functions, look-ups) on this machine's
// loopback, by handing each request to the library's own classes (SilverRequestHandler). It is
// the central store's host: its central store is local, whatever the application document says.
//
//   dotnet run --project service -- --urls http://127.0.0.1:5080 [--AppFolder path/to/app]
using Silver.BusinessControllers;

namespace Silver.Service
{
    public static class SilverServiceProgram
    {
        public const string DefaultUrls = "http://127.0.0.1:5080";

        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>
        /// The service, not started. Settings (arguments or environment): urls (default
        /// DefaultUrls), AppFolder (default: the app folder of the repository, found upwards from
        /// the current directory and then from the program's own).
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls(DefaultUrls);

            SilverServiceHost host = new SilverServiceHost(builder.Configuration["AppFolder"] ?? SilverServiceHost.FindAppFolder());
            SilverRequestHandler handler = new SilverRequestHandler(host);

            WebApplication app = builder.Build();
            app.MapPost(AccessControllerWebServiceFacade.SILVERCENTRAL_WEBSERVICE_ENDPOINT, handler.Handle);
            return app;
        }
    }
}

// Stands in for OWIN (package Owin) and SignalR's OWIN start (Microsoft.AspNet.SignalR.SystemWeb):
// the app builder that a startup class's Configuration(IAppBuilder) gets, and MapSignalR.
namespace Owin
{
    public interface IAppBuilder
    {
    }

    public static class OwinExtensions
    {
        /// <summary>Serves every hub of the loaded assemblies under /signalr.</summary>
        public static IAppBuilder MapSignalR(this IAppBuilder app)
        {
            Microsoft.AspNet.SignalR.HubTypes.Map("/signalr");
            return app;
        }
    }
}

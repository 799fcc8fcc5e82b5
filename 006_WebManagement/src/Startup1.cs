/*
 * Registers the SignalR hub endpoints on the OWIN pipeline and requires an authenticated user for
 * hub calls.
 */
using System.Runtime.Remoting.Contexts;
using Microsoft.AspNet.SignalR;
using Owin;

namespace WebManagement
{
    public class Startup1
    {
        public void Configuration(IAppBuilder app)
        {
            app.MapSignalR();
            GlobalHost.HubPipeline.RequireAuthentication();

        }
    }
}

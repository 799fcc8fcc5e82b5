/*
 * Boots the controller. It sets the flash root path and loads the cached device and program
 * tables. Glide touch input is initialized on its own thread, and the hub connection is started
 * with the URL and token from environment variables or their fallbacks. The main thread then
 * sleeps forever.
 */
using System.Threading;

using static DeviceDriver.Devices;

using EmbeddedDevice;


using Microsoft.SPOT;
using GHI.Glide;
using GHI.Glide.Display;

namespace EmbeddedDevice
{
    public class Program
    {

        static Window mainWindow;
        static ThreadStart e;

        static string authToken = "AUTH_TOKEN_PLACEHOLDER";

        public static void Main()
        {


            // Must run before the tables are loaded, since Connection builds its file paths from
            // rootFileSystemPath.
            InitializeFileSystem();


            Connection.InitializeConfigurationFromLocalStorage();

            Thread tInitializeGHIDisplay = new Thread(() =>
            {
                GHI.Glide.GlideTouch.Initialize();
                Debug.Print("Display initialization: OK");
            });
            tInitializeGHIDisplay.Start();

            Connection.Inicializace(System.Environment.GetEnvironmentVariable("HUB_URL") ?? "https://device-hub.example/signalr", System.Environment.GetEnvironmentVariable("AUTH_TOKEN") ?? authToken);

            // Keeps Main alive while the connection thread, the timer and the message handler do
            // the work.
            Thread.Sleep(Timeout.Infinite);
        }

        private static void InitializeFileSystem()
        {
            //nemame kartu - file system je v flash (GHI A chipset 5.6)
            Connection.rootFileSystemPath = @"\WINFS\";




        }

    }
}

using System;
using System.Threading;
using Microsoft.SPOT;
using Microsoft.SPOT.Hardware;
using Microsoft.SPOT.Net.NetworkInformation;

using GHI.Networking;
using GHI.Glide.Display;

using Gadgeteer.Modules.GHIElectronics;

using Json.NETMF;
using static MessageTypes.IPSmartBoard;


using GT = Gadgeteer;
using GTM = Gadgeteer.Modules;


namespace EmbeddedDevice
{
    public partial class Program
    {
        private string authToken = "YOUR_AUTH_TOKEN";
        EthernetBuiltIn eth0 = new EthernetBuiltIn();
        bool started = false;
        
        // This method is run when the mainboard is powered up or reset. 

        void ProgramStarted()
        {
            Debug.Print("Program Started");
            ethernet_Init();
        }

        //INIT ETHERNET
        void ethernet_Init()
        {
            // Subscribe before opening the interface so the first DHCP address assignment is not
            // missed.
            NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);
            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkChange_NetworkAddressChanged);
            // You must initialize the interface before using it

            //use DHCP
            eth0.Open();
            eth0.EnableDhcp();
            eth0.EnableDynamicDns();
        }

        void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            // hopefully, everything is started when the IP address is set. So using the 2nd handler does everything
        }

        /// <summary>
        /// All start-up work runs here because the service connection needs an IP address. This
        /// handler fires again on each address change; the initialisation, clock timer included,
        /// runs only the first time.
        /// </summary>
        void NetworkChange_NetworkAddressChanged(object sender, Microsoft.SPOT.EventArgs e)
        {
            Debug.Print("NetworkAddressChanged");
            // this could be the result of a DHCP update

            PrintNetworkInfo();
            if (started) return;
            started = true;
            InitializeFileSystem();
            
            // Local configuration is loaded before the connection starts, so the panel has device
            // settings to show before the service answers.
            Connection.InitializeConfigurationFromLocalStorage();
            
            GHI.Glide.GlideTouch.Initialize();
            Connection.Inicializace(System.Environment.GetEnvironmentVariable("HUB_URL") ?? "https://service.example/signalr", System.Environment.GetEnvironmentVariable("AUTH_TOKEN") ?? authToken);
            RunDisplayClockUpdateTimer();
            
        }

        private void RunDisplayClockUpdateTimer()
        {
            var timer = new GT.Timer(1000, GT.Timer.BehaviorType.RunContinuously);
            timer.Tick += RunDisplayClockUpdateTimer_Tick;
            timer.Start();
        }

        private void RunDisplayClockUpdateTimer_Tick(GT.Timer timer)
        {
            //Display panel clock update every second
            Display.DashBoardUpdate(true);
        }

        private static void InitializeFileSystem()
        {
            Connection.rootFileSystemPath = "\\SDCARD\\";
        }

        void PrintNetworkInfo()
        {
            Debug.Print("------------------------------------------------");
            Debug.Print("IP Address: " + eth0.IPAddress);
            // Empty if DHCP supplied no DNS server.
            Debug.Print("DNS:        " + (eth0.DnsAddresses.Length > 0 ? eth0.DnsAddresses[0] : ""));
            Debug.Print("Gateway:    " + eth0.GatewayAddress);
            Debug.Print("------------------------------------------------");
        }
    }
}

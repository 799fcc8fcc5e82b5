// Stand-in for Microsoft.SPOT.Time (the Micro Framework's network time service): the host keeps
// the clock and its zone, so the settings are only taken and reported.
using System;

namespace Microsoft.SPOT.Time
{
    public class TimeServiceSettings
    {
        public bool ForceSyncAtWakeUp;
        public byte[] PrimaryServer;
        public byte[] AlternateServer;
        public uint RefreshTime;
        public bool AutoDayLightSavings;
    }

    public static class TimeService
    {
        public static TimeServiceSettings Settings { get; set; }

        public static void SetTimeZoneOffset(int offset)
        {
            Debug.Print("TimeService: time zone offset " + offset + " min (the host's clock and zone are kept)");
        }

        public static void Start()
        {
            Debug.Print("TimeService: started, servers " + Address(Settings == null ? null : Settings.PrimaryServer)
                + " / " + Address(Settings == null ? null : Settings.AlternateServer) + " (the host keeps the clock)");
        }

        static string Address(byte[] ip)
        {
            return ip == null ? "-" : new System.Net.IPAddress(ip).ToString();
        }
    }
}

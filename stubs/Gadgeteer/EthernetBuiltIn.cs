// Stand-in for GHI.Networking.EthernetBuiltIn: the interface takes this machine's address,
// gateway and DNS servers, and enabling DHCP reports the address as a DHCP lease would.
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using NetworkChange = Microsoft.SPOT.Net.NetworkInformation.NetworkChange;

namespace GHI.Networking
{
    public class EthernetBuiltIn
    {
        IPInterfaceProperties properties;

        public string IPAddress { get; private set; }
        public string GatewayAddress { get; private set; }
        public string[] DnsAddresses { get; private set; }

        public void Open()
        {
            // The first interface that is up with an IPv4 address, loopback only when there is no other.
            var nic = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up || n.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                .OrderBy(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                .First(n => n.GetIPProperties().UnicastAddresses.Any(a => a.Address.AddressFamily == AddressFamily.InterNetwork));
            properties = nic.GetIPProperties();
        }

        public void EnableDhcp()
        {
            IPAddress = properties.UnicastAddresses.First(a => a.Address.AddressFamily == AddressFamily.InterNetwork).Address.ToString();
            GatewayAddress = properties.GatewayAddresses.Select(g => g.Address.ToString()).FirstOrDefault() ?? "0.0.0.0";
            DnsAddresses = properties.DnsAddresses.Select(d => d.ToString()).ToArray();
            new Thread(() => NetworkChange.OnNetworkAddressChanged(this)).Start();
        }

        public void EnableDynamicDns()
        {
        }
    }
}

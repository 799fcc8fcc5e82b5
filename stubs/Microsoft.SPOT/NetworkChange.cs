// Stand-in for Microsoft.SPOT.Net.NetworkInformation.NetworkChange (Micro Framework networking):
// the network events, raised by the interface stand-in (GHI.Networking in stubs/Gadgeteer).
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Gadgeteer")]

namespace Microsoft.SPOT.Net.NetworkInformation
{
    public delegate void NetworkAddressChangedEventHandler(object sender, EventArgs e);
    public delegate void NetworkAvailabilityChangedEventHandler(object sender, NetworkAvailabilityEventArgs e);

    public class NetworkAvailabilityEventArgs : EventArgs
    {
    }

    public static class NetworkChange
    {
        public static event NetworkAddressChangedEventHandler NetworkAddressChanged;
        /// <summary>
        /// Never raised here, unlike the Micro Framework, where a link going up or down raises it.
        /// </summary>
        public static event NetworkAvailabilityChangedEventHandler NetworkAvailabilityChanged;

        internal static void OnNetworkAddressChanged(object sender)
        {
            var handler = NetworkAddressChanged;
            if (handler != null) handler(sender, new EventArgs());
        }
    }
}

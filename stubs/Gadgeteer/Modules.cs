// Stand-in for the GHI Electronics Gadgeteer modules (Gadgeteer.Modules.GHIElectronics) and the
// FEZ Spider mainboard (GHIElectronics.Gadgeteer): plugged into their sockets, they need no more here.
namespace Gadgeteer.Modules.GHIElectronics
{
    public class DisplayTE35
    {
        public DisplayTE35(int rgbSocketNumber, int i2cSocketNumber, int spiSocketNumber, int touchSocketNumber) { }
    }

    public class EthernetJ11D
    {
        public EthernetJ11D(int socketNumber) { }
    }

    public class USBClientDP
    {
        public USBClientDP(int socketNumber) { }
    }

    public class SDCard
    {
        public SDCard(int socketNumber) { }
    }
}

namespace GHIElectronics.Gadgeteer
{
    public class FEZSpider : global::Gadgeteer.Mainboard
    {
    }
}

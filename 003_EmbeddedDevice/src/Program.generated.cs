/*
 * Program entry point for the FEZ Spider mainboard. Main sets the mainboard, creates the Program,
 * and constructs the display, Ethernet, USB client and SD card modules. It then calls
 * ProgramStarted, which starts networking, and finally Run, which enters the Gadgeteer event loop
 * that drives the timers and touch events used by the screens.
 */
using GT = Gadgeteer;
using GTM = Gadgeteer.Modules;

namespace EmbeddedDevice
{
    public partial class Program : GT.Program
    {
        private GTM.GHIElectronics.DisplayTE35 displayTE35;
        private GTM.GHIElectronics.EthernetJ11D ethernetJ11D;
        private GTM.GHIElectronics.USBClientDP usbClientDP;
        private GTM.GHIElectronics.SDCard sdCard;

        protected new static GHIElectronics.Gadgeteer.FEZSpider Mainboard
        {
            get { return (GHIElectronics.Gadgeteer.FEZSpider)GT.Program.Mainboard; }
            set { GT.Program.Mainboard = value; }
        }

        public static void Main()
        {
            Mainboard = new GHIElectronics.Gadgeteer.FEZSpider();
            Program program = new Program();
            program.InitializeModules();
            program.ProgramStarted();
            program.Run();
        }

        private void InitializeModules()
        {
            displayTE35 = new GTM.GHIElectronics.DisplayTE35(14, 13, 12, 10);
            ethernetJ11D = new GTM.GHIElectronics.EthernetJ11D(7);
            usbClientDP = new GTM.GHIElectronics.USBClientDP(1);
            sdCard = new GTM.GHIElectronics.SDCard(5);
        }
    }
}

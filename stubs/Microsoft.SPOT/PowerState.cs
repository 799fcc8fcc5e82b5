// Stand-in for Microsoft.SPOT.Hardware.PowerState: a reboot ends the process with exit code 3,
// which stubs/start-controller.sh answers by starting the controller again.
using System;

namespace Microsoft.SPOT.Hardware
{
    public static class PowerState
    {
        public const int RebootExitCode = 3;

        public static void RebootDevice(bool soft)
        {
            Debug.Print("REBOOT (" + (soft ? "soft" : "hard") + ")");
            Console.Out.Flush();
            Environment.Exit(RebootExitCode);
        }
    }
}

// Stand-in for Microsoft.SPOT (the .NET Micro Framework runtime): the debug output goes to the console.
using System;

namespace Microsoft.SPOT
{
    public static class Debug
    {
        public static void Print(string text)
        {
            Console.WriteLine(text);
        }
    }

    public class EventArgs : System.EventArgs
    {
    }
}

/*
 * Runs every unit test found in the executing assembly through the test manager.
 */
using Microsoft.SPOT;
using MFUnitTest;
using System.Reflection;

namespace MFUnitTestProject
{
    class Program
    {
        public static void Main()
        {
            TestManager.RunTests(Assembly.GetExecutingAssembly());
        }

    }
}

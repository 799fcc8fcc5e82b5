// Stand-in for MFUnitTest, the Micro Framework on-device test runner: runs every [TestMethod] of every
// [TestClass] in an assembly (attributes and Assert from MSTest.TestFramework), prints each result and
// ends with the line "N passed, N failed"; the process exit code is 1 when a test failed.
using System;
using System.Reflection;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace MFUnitTest
{
    public static class TestManager
    {
        public static void RunTests(Assembly assembly)
        {
            int passed = 0, failed = 0;
            foreach (Type type in assembly.GetTypes())
            {
                if (!type.IsDefined(typeof(TestClassAttribute), false)) continue;
                foreach (MethodInfo method in type.GetMethods())
                {
                    if (!method.IsDefined(typeof(TestMethodAttribute), false)) continue;
                    string name = type.Name + "." + method.Name;
                    try
                    {
                        method.Invoke(Activator.CreateInstance(type), null);
                        passed++;
                        Console.WriteLine("PASS " + name);
                    }
                    catch (Exception e)
                    {
                        failed++;
                        Exception cause = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                        Console.WriteLine("FAIL " + name + ": " + cause.Message);
                    }
                }
            }
            Console.WriteLine(passed + " passed, " + failed + " failed");
            if (failed > 0) Environment.ExitCode = 1;
        }
    }
}

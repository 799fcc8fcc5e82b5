using System;
using ErrorReporting;

namespace ErrorReportingExample
{
    /// <summary>
    /// Calls each level of ErrorReporting.Log once. Trace output goes to the console and
    /// Critical's mail to the pickup folder that App.config names (under Mono through the
    /// SMTP pickup stand-in, see README).
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            Log.Information("Controller started");
            Log.Warning(new TimeoutException("Board 127.0.0.1:8081 did not answer"));
            Log.Error("Reading failed", "Board 127.0.0.1:8082", new InvalidOperationException("status.xml is empty"));
            Log.Critical("Hub unreachable", "The controller cannot reach the hub: ", new System.Net.WebException("Connection refused"));
        }
    }
}

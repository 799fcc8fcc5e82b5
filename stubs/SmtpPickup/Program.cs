// Stand-in for a mail server: SmtpPickup.exe PORT FOLDER writes each mail it takes into FOLDER.
using System;
using System.Threading;

namespace SmtpPickup
{
    class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 2525;
            string folder = args.Length > 1 ? args[1] : "/tmp/error-mail";
            Server.Start(port, folder);
            Console.WriteLine("SMTP pickup on 127.0.0.1:" + port + ", mail to " + folder);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

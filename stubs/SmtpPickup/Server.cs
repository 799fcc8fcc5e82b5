// Stand-in for a mail server. Mono's SmtpClient ignores the deliveryMethod and pickup folder
// of the configuration and always speaks SMTP to the configured host, so this small server
// takes each mail on 127.0.0.1 and writes it, as received, into the pickup folder as an .eml file.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SmtpPickup
{
    public static class Server
    {
        /// <summary>Listens on 127.0.0.1:port and serves each connection on its own thread.</summary>
        public static TcpListener Start(int port, string folder)
        {
            Directory.CreateDirectory(folder);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); } catch (SocketException) { return; }
                    new Thread(() => Serve(client, folder)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        static void Serve(TcpClient client, string folder)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            using (var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
            {
                writer.WriteLine("220 localhost ready");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string verb = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
                    if (verb == "DATA")
                    {
                        writer.WriteLine("354 end with <CRLF>.<CRLF>");
                        var mail = new StringBuilder();
                        while ((line = reader.ReadLine()) != null && line != ".")
                            mail.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                        string file = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".eml");
                        File.WriteAllText(file, mail.ToString());
                        Console.WriteLine("mail written to " + file);
                        writer.WriteLine("250 queued");
                    }
                    else if (verb == "QUIT")
                    {
                        writer.WriteLine("221 bye");
                        return;
                    }
                    else
                    {
                        writer.WriteLine("250 OK");
                    }
                }
            }
        }
    }
}

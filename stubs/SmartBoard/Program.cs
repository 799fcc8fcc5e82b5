// Stand-in for the IP Smartboard thermostat board that DeviceDriver.Devices.IpSmartboard drives over HTTP.
// GET /status.xml gives temp1, temp2 and output; POST /C3 sets the band (Q43 lower, Q51 upper limit);
// the relay follows temp1 against that band: on below the lower limit, off above the upper one, unchanged between.
// Usage: SmartBoard.exe PORT [TEMP1] [TEMP2]; standard input takes lines "temp1 18.5" or "temp2 N/A".
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace SmartBoard
{
    class Program
    {
        static readonly object sync = new object();
        static string temp1 = "N/A", temp2 = "N/A";
        static double bandMin = double.NaN, bandMax = double.NaN;
        static bool relay;

        static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            if (args.Length > 1) temp1 = args[1];
            if (args.Length > 2) temp2 = args[2];

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("SmartBoard on 127.0.0.1:" + port + ", temp1 " + temp1 + ", temp2 " + temp2);

            new Thread(ReadInput) { IsBackground = true }.Start();

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try { Answer(context); }
                catch (Exception e) { Console.WriteLine("error: " + e.Message); }
            }
        }

        // One line a change: "temp1 VALUE" or "temp2 VALUE" (a number, "N/A" or nothing).
        static void ReadInput()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] parts = line.Trim().Split(new[] { ' ' }, 2);
                string value = parts.Length > 1 ? parts[1].Trim() : "";
                lock (sync)
                {
                    if (parts[0] == "temp1") temp1 = value;
                    else if (parts[0] == "temp2") temp2 = value;
                    else { Console.WriteLine("unknown: " + line); continue; }
                    FollowBand();
                    Console.WriteLine("temp1 " + temp1 + ", temp2 " + temp2 + ", output " + Output());
                }
            }
        }

        static void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            string body = "";
            int status = 200;

            lock (sync)
            {
                if (request.HttpMethod == "GET" && path == "/status.xml")
                {
                    FollowBand();
                    body = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<status>\n<temp1>" + temp1 + "</temp1>\n<temp2>" + temp2
                        + "</temp2>\n<output>" + Output() + "</output>\n</status>\n";
                    Console.WriteLine("GET /status.xml: temp1 " + temp1 + ", temp2 " + temp2 + ", output " + Output());
                }
                else if (request.HttpMethod == "POST" && path == "/C3")
                {
                    string form;
                    using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8)) form = reader.ReadToEnd();
                    NameValueCollection fields = HttpUtility.ParseQueryString(form);
                    bandMin = double.Parse(fields["Q43"], CultureInfo.InvariantCulture);
                    bandMax = double.Parse(fields["Q51"], CultureInfo.InvariantCulture);
                    FollowBand();
                    Console.WriteLine("POST /C3: band " + fields["Q43"] + " " + fields["Q51"] + ", output " + Output());
                    body = "OK";
                }
                else
                {
                    status = 404;
                    Console.WriteLine(request.HttpMethod + " " + path + ": not found");
                }
            }

            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = path.EndsWith(".xml") ? "text/xml" : "text/plain";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        // The relay heats below the band and stops above it; between the limits it keeps its state.
        static void FollowBand()
        {
            double t;
            if (!double.TryParse(temp1, NumberStyles.Float, CultureInfo.InvariantCulture, out t)) return;
            if (t < bandMin) relay = true;
            else if (t > bandMax) relay = false;
        }

        static string Output()
        {
            return relay ? "Turned ON" : "Turned OFF";
        }
    }
}

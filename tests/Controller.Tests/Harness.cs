// The controller as a process (stubs/start-controller.sh), its screen and touch panel, the board stand-ins'
// FIFOs and logs, and a second hub client made of the controller's own SignalrClient.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

public static class Env
{
    public const string Site = "http://127.0.0.1:8080";
    /// <summary>
    /// The deadline used by every Until, and so by each wait built on it.
    /// </summary>
    public static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    public static string Root
    {
        get
        {
            // Climbs from the test binaries until a folder holds HeatingControl.slnx. TrimEnd('/')
            // makes GetDirectoryName drop a whole segment rather than just a trailing slash.
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "HeatingControl.slnx"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }
    }

    /// <summary>The .ASPXAUTH ticket of a forms login as admin.</summary>
    public static string Login()
    {
        // One cookie jar serves both requests, so cookies from the GET go out with the POST, and
        // the ticket set by the POST is kept.
        var jar = new CookieContainer();
        var get = (HttpWebRequest)WebRequest.Create(Site + "/Login.aspx");
        get.CookieContainer = jar;
        string page;
        using (var r = new StreamReader(get.GetResponse().GetResponseStream())) page = r.ReadToEnd();
        // Pulls a hidden field's value from the page, undoes its HTML escaping and URL-encodes it
        // for the form body.
        Func<string, string> field = n => WebUtility.UrlEncode(WebUtility.HtmlDecode(Regex.Match(page, "id=\"" + n + "\" value=\"([^\"]*)\"").Groups[1].Value));
        byte[] form = Encoding.UTF8.GetBytes("__VIEWSTATE=" + field("__VIEWSTATE") + "&__EVENTVALIDATION=" + field("__EVENTVALIDATION")
            + "&tbUserName=admin&tbPassword=admin&btnLogin=1");
        var post = (HttpWebRequest)WebRequest.Create(Site + "/Login.aspx");
        post.CookieContainer = jar;
        // The POST's own response is read without following its redirect, and the ticket is then
        // taken from the jar.
        post.AllowAutoRedirect = false;
        post.Method = "POST";
        post.ContentType = "application/x-www-form-urlencoded";
        using (var s = post.GetRequestStream()) s.Write(form, 0, form.Length);
        post.GetResponse().Close();
        return jar.GetCookies(new Uri(Site))[".ASPXAUTH"].Value;
    }

    /// <summary>Polls until the condition holds, or fails after the wait.</summary>
    public static void Until(Func<bool> condition, string what)
    {
        // The condition is tested before each sleep, so a condition that already holds returns
        // with no delay.
        var end = DateTime.UtcNow + Wait;
        while (!condition())
        {
            if (DateTime.UtcNow > end) throw new TimeoutException("waited in vain for " + what);
            Thread.Sleep(100);
        }
    }
}

/// <summary>One printed screen: its window and each named control's text (the open list's options under "[list]").</summary>
public class Screen
{
    public string Window;
    public Dictionary<string, string> Controls = new Dictionary<string, string>();
    public List<string> List = new List<string>();
    /// <summary>
    /// Gives null for a control the screen did not print, so comparisons against it in the tests
    /// simply fail.
    /// </summary>
    public string this[string name] { get { string v; return Controls.TryGetValue(name, out v) ? v : null; } }
}

public class Controller : IDisposable
{
    readonly Process process;
    readonly List<string> lines = new List<string>();
    readonly List<Screen> screens = new List<Screen>();
    /// <summary>
    /// The screen being assembled between its opening line and "[/screen]". Only finished screens
    /// enter screens, so a wait never sees half a screen.
    /// </summary>
    Screen reading;

    public Controller(string token, string hubUrl = null)
    {
        // setsid starts the script in a new session, so the whole process group can be signalled
        // in Dispose.
        var info = new ProcessStartInfo("setsid", "bash stubs/start-controller.sh")
        {
            WorkingDirectory = Env.Root, UseShellExecute = false, RedirectStandardInput = true,
            RedirectStandardOutput = true, RedirectStandardError = true, StandardOutputEncoding = Encoding.UTF8
        };
        info.EnvironmentVariables["AUTH_TOKEN"] = token;
        if (hubUrl != null) info.EnvironmentVariables["HUB_URL"] = hubUrl;
        process = Process.Start(info);
        // Both output streams feed the same list, and the events arrive on other threads, which is
        // why Take locks.
        process.OutputDataReceived += (s, e) => { if (e.Data != null) Take(e.Data); };
        process.ErrorDataReceived += (s, e) => { if (e.Data != null) Take(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    void Take(string line)
    {
        lock (lines)
        {
            lines.Add(line);
            // "[screen Dashboard]" yields Window "Dashboard". "  lblNazev: Obývák" yields the key
            // from index 2 up to ": " and the text after it. List lines are tested before control
            // lines because an option may itself contain ": ".
            if (line.StartsWith("[screen ")) reading = new Screen { Window = line.Substring(8).TrimEnd(']') };
            else if (line == "[/screen]" && reading != null) { screens.Add(reading); reading = null; }
            else if (reading != null && line.StartsWith("  [list] ")) reading.List.Add(line.Substring(9));
            else if (reading != null && line.IndexOf(": ") > 0) reading.Controls[line.Substring(2, line.IndexOf(": ") - 2)] = line.Substring(line.IndexOf(": ") + 2);
        }
    }

    public string Output { get { lock (lines) return string.Join("\n", lines); } }
    /// <summary>
    /// Counts only finished screens; WaitScreen skips this many, so a mark picks up screens printed
    /// later.
    /// </summary>
    public int Mark { get { lock (lines) return screens.Count; } }

    public Screen Last { get { lock (lines) return screens.LastOrDefault(); } }

    /// <summary>The first screen printed after the mark that fits.</summary>
    public Screen WaitScreen(int mark, Func<Screen, bool> fits, string what)
    {
        Screen found = null;
        // The timeout message carries the last 40 output lines from Tail.
        Env.Until(() => { lock (lines) found = screens.Skip(mark).FirstOrDefault(fits); return found != null; }, what + "\n" + Tail());
        return found;
    }

    public void WaitLine(string text)
    {
        // Searches every line printed since the start, not only lines after a mark.
        Env.Until(() => { lock (lines) return lines.Any(l => l.Contains(text)); }, "'" + text + "'\n" + Tail());
    }

    string Tail() { lock (lines) return string.Join("\n", lines.Skip(Math.Max(0, lines.Count - 40))); }

    /// <summary>A touch; gives the screen mark before it.</summary>
    public int Touch(string touch)
    {
        // The mark is taken before the touch is written, so any screen the touch causes lies after
        // it.
        int mark = Mark;
        process.StandardInput.WriteLine(touch);
        process.StandardInput.Flush();
        return mark;
    }

    public void Dispose()
    {
        // "kill -TERM -- -id" signals the process group rather than one process. The full output
        // is then appended to a log for later reading.
        if (!process.HasExited) Process.Start("kill", "-TERM -- -" + process.Id).WaitForExit();
        process.WaitForExit(10000);
        File.AppendAllText("/tmp/controller-tests.log", Output + "\n----\n");
    }
}

/// <summary>A board stand-in started by start-controller.sh: temperatures through its FIFO, the bands it took from its log.</summary>
public class Board
{
    readonly int port;
    public Board(int port) { this.port = port; }
    string Log { get { return "/tmp/heating-boards/" + port + ".log"; } }

    public void Set(string line)
    {
        var write = Task.Run(() =>
        {
            // Opening a FIFO for writing blocks until a reader opens it, so the write runs in a
            // task and is given 5 seconds.
            using (var fifo = new StreamWriter(new FileStream("/tmp/heating-boards/" + port + ".in", FileMode.Open, FileAccess.Write, FileShare.ReadWrite)))
                fifo.Write(line + "\n");
        });
        Assert.True(write.Wait(5000), "board " + port + " reads no FIFO");
    }

    /// <summary>Where the log goes on; 0 while no board runs (start-controller.sh starts it with a new log).</summary>
    public long Mark
    {
        // Probes the board's port first; 0 when nothing listens, since a board that starts later
        // writes a new log that must be read from its start.
        get
        {
            try { new System.Net.Sockets.TcpClient("127.0.0.1", port).Close(); }
            catch (System.Net.Sockets.SocketException) { return 0; }
            return new FileInfo(Log).Length;
        }
    }

    public List<string> Bands(long mark)
    {
        using (var f = new FileStream(Log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            f.Seek(mark, SeekOrigin.Begin);
            var text = new StreamReader(f).ReadToEnd();
            // Captures the two tokens between "band " and the comma, in the format Band produces.
            return Regex.Matches(text, "POST /C3: band (\\S+ \\S+),").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
        }
    }

    public void WaitBand(long mark, string band)
    {
        // On timeout, the message lists the bands seen after the mark.
        Env.Until(() => Bands(mark).Contains(band), "band " + band + " on board " + port + " (got " + string.Join("; ", Bands(mark)) + ")");
    }
}

/// <summary>A second hub client, the controller's own SignalrClient; it keeps the readings pushed to it.</summary>
public class HubClient : IDisposable
{
    readonly SignalrClient client;
    readonly List<Hashtable[]> readings = new List<Hashtable[]>();

    public HubClient(string token)
    {
        Console.SetOut(TextWriter.Null);   // its debug output (the runner reports from its own domain)
        client = new SignalrClient(Env.Site + "/signalr", "connectionhub", token);
        client.IncomingMessage += (s, e) =>
        {
            // Keeps only deviceUpdateData pushes that carry a table; the lock is needed because
            // the handler runs on the client's threads.
            if (e.Message.MessageName == "deviceUpdateData" && e.Message.Table != null)
                lock (readings) readings.Add(e.Message.Table);
        };
        Assert.True(client.ClientInit(), "hub client");
    }

    public object Call(string method, params object[] args)
    {
        // Blocks on the call's task, so failures surface wrapped in an AggregateException.
        return client.CallGenericRemoteMethod(method, args).Result;
    }

    public int Mark { get { lock (readings) return readings.Count; } }

    /// <summary>The first readings after the mark that fit.</summary>
    public Hashtable[] WaitReadings(int mark, Func<Hashtable[], bool> fits)
    {
        Hashtable[] found = null;
        // Same mark-and-scan pattern as WaitScreen, over pushes instead of screens.
        Env.Until(() => { lock (readings) found = readings.Skip(mark).FirstOrDefault(fits); return found != null; }, "deviceUpdateData on the hub client");
        return found;
    }

    /// <summary>
    /// Tests read ProgramId and ManualOverLoad from this table as longs.
    /// </summary>
    public Hashtable Device(long id) { return (Hashtable)Call("deviceGetConfig", id); }

    public void Dispose() { client.CancelConnectionAsync(); }
}

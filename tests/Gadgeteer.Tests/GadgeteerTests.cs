// 003's Gadgeteer start, run as `stubs/start-controller.sh gadgeteer` against the site's hub and
// the board stand-ins; one run is shared by the tests of this class.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

/// <summary>
/// A class fixture that starts one controller process for all tests of GadgeteerTests and collects
/// its stdout and stderr lines, interleaved, in arrival order.
/// </summary>
public class GadgeteerRun : IDisposable
{
    readonly Process process;
    /// <summary>
    /// Locked on every access because the output and error callbacks run on other threads while the
    /// test thread reads.
    /// </summary>
    readonly List<string> lines = new List<string>();

    public GadgeteerRun()
    {
        // Clears the SD card folder so the start must write tblDevices.txt and tblPrograms.txt
        // afresh, which the start test checks.
        if (Directory.Exists("/SDCARD")) foreach (var f in Directory.GetFiles("/SDCARD")) File.Delete(f);
        var dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "HeatingControl.slnx"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
        // setsid gives the script its own process group, so Dispose can signal the script together
        // with its children.
        var info = new ProcessStartInfo("setsid", "bash stubs/start-controller.sh gadgeteer")
        {
            WorkingDirectory = dir, UseShellExecute = false, RedirectStandardInput = true,
            RedirectStandardOutput = true, RedirectStandardError = true, StandardOutputEncoding = Encoding.UTF8
        };
        process = Process.Start(info);
        // A null Data marks the end of the stream and is skipped.
        process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
        process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    /// <summary>
    /// Returns a copy, so callers can enumerate it while new lines keep arriving.
    /// </summary>
    public List<string> Lines { get { lock (lines) return lines.ToList(); } }

    /// <summary>Waits up to 30 s until the output fits; gives the output then.</summary>
    public List<string> Until(Func<List<string>, bool> fits, string what)
    {
        var end = DateTime.UtcNow.AddSeconds(30);
        for (var now = Lines; !fits(now); now = Lines)
        {
            // The exception carries the last 40 lines (all of them when there are fewer) to show
            // where the run stopped.
            if (DateTime.UtcNow > end) throw new TimeoutException("waited in vain for " + what + "\n" + string.Join("\n", now.Skip(now.Count - 40)));
            Thread.Sleep(100);
        }
        // Takes a fresh copy, which may already hold lines after the ones that satisfied fits.
        return Lines;
    }

    /// <summary>The windows printed from the line index on, each with its lblCurrentTime (null when none).</summary>
    public static List<KeyValuePair<string, string>> Screens(List<string> output, int from)
    {
        var screens = new List<KeyValuePair<string, string>>();
        for (int i = from; i < output.Count; i++)
        {
            // The name lies between "[screen " (8 characters) and the closing bracket: "[screen
            // Dashboard]" gives "Dashboard". A later lblCurrentTime line fills in the most recent
            // window.
            if (output[i].StartsWith("[screen ")) screens.Add(new KeyValuePair<string, string>(output[i].Substring(8).TrimEnd(']'), null));
            else if (output[i].StartsWith("  lblCurrentTime: ") && screens.Count > 0)
                screens[screens.Count - 1] = new KeyValuePair<string, string>(screens.Last().Key, output[i].Substring(18));
        }
        return screens;
    }

    public int Touch(string touch)
    {
        // The line count before writing marks where the reaction to this touch can begin, for
        // Screens or Until.
        int mark = Lines.Count;
        process.StandardInput.WriteLine(touch);
        process.StandardInput.Flush();
        return mark;
    }

    public void Dispose()
    {
        // kill with a negative id signals the whole process group that setsid created, stopping
        // the script's children too.
        if (!process.HasExited) Process.Start("kill", "-TERM -- -" + process.Id).WaitForExit();
        // The wait is bounded so a process that does not exit cannot stall the test run.
        process.WaitForExit(10000);
    }
}

/// <summary>
/// Both tests share one GadgeteerRun, so they read the same growing output and whichever runs
/// second finds the start already done.
/// </summary>
public class GadgeteerTests : IClassFixture<GadgeteerRun>
{
    readonly GadgeteerRun run;

    public GadgeteerTests(GadgeteerRun run) { this.run = run; }

    /// <summary>
    /// True once the first Dashboard window printed shows lblNazev with that name, looking only up
    /// to that window's closing line.
    /// </summary>
    static bool DashboardOf(List<string> output, string name)
    {
        int i = output.IndexOf("[screen Dashboard]");
        return i >= 0 && output.Skip(i).TakeWhile(l => l != "[/screen]").Contains("  lblNazev: " + name);
    }

    [Fact]
    public void StartWaitsForTheAddressThenPrintsTheNetworkAndStartsAs005()
    {
        // Index of the first hub send of deviceUpdateData whose payload names both devices 1 and
        // 2, or -1.
        Func<List<string>, int> sent = o => o.FindIndex(l => l.StartsWith("SEND-> ") && l.Contains("\"M\":\"deviceUpdateData\"")
            && l.Contains("\"DeviceID\":\"1\"") && l.Contains("\"DeviceID\":\"2\""));
        // Waits for device 1's dashboard, that send, and any hub reply after it.
        var output = run.Until(o => DashboardOf(o, "Obývák") && sent(o) >= 0 && o.Skip(sent(o)).Any(l => l.StartsWith("RECEIVED-> ")),
            "device 1's dashboard and both devices' readings sent to the hub");
        int started = output.IndexOf("Program Started"), address = output.IndexOf("NetworkAddressChanged");
        Assert.True(started >= 0 && address > started, "the address event after ProgramStarted");
        // nothing of the start before the event: first the network info, then the tables, the hub and the screen
        Assert.StartsWith("IP Address: ", output[address + 2]);
        System.Net.IPAddress ip;
        // Substring(12) drops the "IP Address: " prefix; what is left must parse as an IP address.
        Assert.True(System.Net.IPAddress.TryParse(output[address + 2].Substring(12).Trim(), out ip), output[address + 2]);
        Assert.StartsWith("DNS: ", output[address + 3]);
        Assert.StartsWith("Gateway: ", output[address + 4]);
        // FindIndex gives the first connection, screen or SD card line, so this requires at least
        // one such line and puts the first of them after the address event.
        Assert.True(output.FindIndex(l => l.StartsWith("CONNECTION") || l.StartsWith("[screen") || l.Contains("SDCARD")) > address);
        // the same start as 005: tables cached on the SD card, the readings taken by the hub
        Assert.True(File.Exists("/SDCARD/tblDevices.txt") && File.Exists("/SDCARD/tblPrograms.txt"), "tables cached in /SDCARD");
        Assert.Contains(output.Skip(sent(output)), l => l.StartsWith("RECEIVED-> ") && l.Contains("\"R\":true"));
    }

    [Fact]
    public void ClockTicksEverySecondOnTheDashboardOnly()
    {
        // after the start's readings and the periodic timer's first ones, only the clock redraws the dashboard
        run.Until(o => DashboardOf(o, "Obývák") && o.SkipWhile(l => !l.StartsWith("DeviceUpdateData - PERIODIC")).Any(l => l.StartsWith("RECEIVED-> ")),
            "the start's and the periodic readings");
        // Only lines after this mark count, so the dashboard redraws of the start are ignored.
        int from = run.Lines.Count;
        Thread.Sleep(3500);
        var times = GadgeteerRun.Screens(run.Lines, from).Where(s => s.Key == "Dashboard").Select(s => s.Value).Distinct().ToList();
        // Three distinct times within 3.5 s show the clock label is redrawn about every second.
        Assert.True(times.Count >= 3, "clock in 3.5 s: " + string.Join(", ", times));

        int config = run.Touch("tap btnConfig");
        run.Until(o => GadgeteerRun.Screens(o, config).Any(s => s.Key == "Settings"), "the settings screen");
        // 2.5 s on the settings screen leaves room for two clock ticks had the clock kept
        // redrawing.
        Thread.Sleep(2500);
        var screens = GadgeteerRun.Screens(run.Lines, config);
        Assert.Equal("Settings", screens.Last().Key);
        // No window printed from the Settings window on carries lblCurrentTime, so the clock
        // neither redraws settings nor brings the dashboard back.
        Assert.DoesNotContain(screens.SkipWhile(s => s.Key != "Settings"), s => s.Value != null);

        int back = run.Touch("tap btnBack");
        // Two distinct times on dashboard windows after the back tap show the clock has resumed.
        run.Until(o => GadgeteerRun.Screens(o, back).Where(s => s.Key == "Dashboard").Select(s => s.Value).Distinct().Count() >= 2, "the clock again");
    }
}

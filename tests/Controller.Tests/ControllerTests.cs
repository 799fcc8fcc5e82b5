// The controller (005_EmbeddedDevice) run from stubs/start-controller.sh against the site's hub
// and the board stand-ins; one controller run is shared by the tests of this class.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using MessageTypes;
using Xunit;
using static MessageTypes.IPSmartBoard;
using static MessageTypes.IPSmartBoard.ModeProgram;

/// <summary>
/// Shared by the tests of ControllerTests through xUnit's class fixture, so one controller process
/// and one hub session serve them all. The constructor puts device 1 in a known state, creates the
/// extra program, takes the board marks and then starts the controller. It returns only once the
/// dashboard, a reading and at least two bands per board have appeared.
/// </summary>
public class ControllerRun : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor body, so the ticket exists when Hub and
    /// Controller are built; tests that start their own controller reuse it.
    /// </summary>
    public readonly string Token = Env.Login();
    public readonly HubClient Hub;
    /// <summary>
    /// A Board only holds its port, from which its log and FIFO paths are built, so creating one
    /// starts nothing.
    /// </summary>
    public readonly Board Board1 = new Board(8081), Board2 = new Board(8082);
    public readonly Controller Controller;
    /// <summary>
    /// Byte offsets into each board's log, so Bands(Start1) returns only setpoints posted from this
    /// run's start. The offset is 0 when no board was listening.
    /// </summary>
    public readonly long Start1, Start2;   // the boards' logs before the start
    public readonly long Extra;   // a second program of device 1, "Víkend", with no slots until a test adds one

    public ControllerRun()
    {
        // Empties the controller's cache folder, so the later wait for tblDevices.txt is met only
        // by a file this run writes.
        if (Directory.Exists("/WINFS")) foreach (var f in Directory.GetFiles("/WINFS")) File.Delete(f);
        Hub = new HubClient(Token);
        Hub.Call("deviceManualOverloadChange", 1L, 0L);   // device 1 as seeded, whatever a run by hand left
        Hub.Call("deviceProgramChange", 1L, 1L);
        // The hub assigns the new program's Id, so it is looked up by name on the next line.
        Hub.Call("deviceProgramUpdate", new ModeProgram.Program { DeviceId = 1, Name = "Víkend" });
        // Max picks the highest Id among programs of that name, which is the one just created if
        // older ones remain. The unboxing casts require Name to come back as a string and Id as a
        // long.
        Extra = ((ArrayList)Hub.Call("deviceGetPrograms")).Cast<Hashtable>().Where(p => (string)p["Name"] == "Víkend").Max(p => (long)p["Id"]);
        // Taken before the controller starts, so every setpoint it posts at start lies after these
        // offsets.
        Start1 = Board1.Mark;
        Start2 = Board2.Mark;
        Controller = new Controller(Token);
        // Mark 0 accepts any screen printed since the process started.
        Controller.WaitScreen(0, s => s.Window == "Dashboard" && s["lblNazev"] == "Obývák", "device 1's dashboard");
        // the start's reading and setpoints, then the periodic timer's first ones
        Hub.WaitReadings(1, r => true);
        // Waiting for two bands per board means a test's later mark falls after the start-up
        // posts, so an old band cannot satisfy a WaitBand that follows.
        Env.Until(() => File.Exists("/WINFS/tblDevices.txt") && Board1.Bands(Start1).Count >= 2 && Board2.Bands(Start2).Count >= 2, "the start's setpoints");
    }

    /// <summary>
    /// Restores device 1's offset and program and deletes the extra program. The finally block
    /// closes the hub connection and stops the controller even if one of those calls throws.
    /// </summary>
    public void Dispose()
    {
        try
        {
            Hub.Call("deviceManualOverloadChange", 1L, 0L);
            Hub.Call("deviceProgramChange", 1L, 1L);
            Hub.Call("deviceProgramDelete", Extra);
        }
        finally
        {
            Hub.Dispose();
            Controller.Dispose();
        }
    }
}

/// <summary>
/// The tests share one running controller, so each one first navigates from whatever screen the
/// last test left. Tests that change hub or board values put them back in finally blocks.
/// </summary>
public class ControllerTests : IClassFixture<ControllerRun>
{
    readonly ControllerRun run;
    readonly Controller c;

    public ControllerTests(ControllerRun run)
    {
        this.run = run;
        c = run.Controller;
    }

    /// <summary>
    /// Fetches all programs from the hub and asks DeviceProgramTable for the item in force at this
    /// moment. Band checks use its modeValue, so it is read close to when the controller computes
    /// its setpoint.
    /// </summary>
    ProgramItemInfo Actual(long programId)
    {
        return new DeviceProgramTable((ArrayList)run.Hub.Call("deviceGetPrograms")).GetActual(programId, DateTime.Now);
    }

    static string Band(double value)
    {
        // Formats the band the boards log for a setpoint, using one decimal and a dot. For
        // example, 21 gives "20.5 21.5", which matches the two tokens captured by Board.Bands.
        return (value - 0.5).ToString("f1", CultureInfo.InvariantCulture) + " " + (value + 0.5).ToString("f1", CultureInfo.InvariantCulture);
    }

    static Hashtable Of(Hashtable[] readings, long device)
    {
        // Returns null when that push holds no entry for the device; the cast requires DeviceID to
        // be a long.
        return readings.FirstOrDefault(r => (long)r["DeviceID"] == device);
    }

    /// <summary>Back to device 1's dashboard from wherever the panel is.</summary>
    void Dashboard1()
    {
        // Last is the newest complete screen; the fixture has already waited for a dashboard, so
        // it is not null here.
        var s = c.Last;
        if (s.Window == "Settings")
            s = c.WaitScreen(c.Touch("tap btnBack"), x => x.Window == "Dashboard", "dashboard");
        // With two devices, one Next from the other device's dashboard lands on device 1.
        if (s["lblNazev"] != "Obývák")
            c.WaitScreen(c.Touch("tap btnNext"), x => x.Window == "Dashboard" && x["lblNazev"] == "Obývák", "device 1");
    }

    /// <summary>Device 1 back on its program 1, once the controller has pushed that program's setpoint.</summary>
    void Program1()
    {
        // Returns at once if the hub already has program 1, and then no band is awaited. Otherwise
        // the mark is taken before the change, so only a band posted after it counts.
        if ((long)run.Hub.Device(1)["ProgramId"] == 1) return;
        long mark = run.Board1.Mark;
        run.Hub.Call("deviceProgramChange", 1L, 1L);
        run.Board1.WaitBand(mark, Band(Actual(1).modeValue));
    }

    Screen Settings1()
    {
        Dashboard1();
        return c.WaitScreen(c.Touch("tap btnConfig"), s => s.Window == "Settings" && s["lblNazev"] == "Obývák", "device 1's settings");
    }

    [Fact]
    public void StartCachesTablesPushesSetpointsShowsDashboardAndReportsReadings()
    {
        // Reads the controller's cached device table, not the hub, to prove the start wrote it.
        var devices = new DeviceTable("/WINFS/tblDevices.txt").GetList().Cast<DeviceConfig>().Select(d => d.Name);
        Assert.Equal(new[] { "Obývák", "Dílna" }, devices);
        // Expects the cached program to keep a data length of 21.
        Assert.Contains(new DeviceProgramTable("/WINFS/tblPrograms.txt").GetList(1), p => p.Name == "Pracovní týden" && p.Data.Length == 21);
        Assert.Equal("Obývák", c.WaitScreen(0, s => s.Window == "Dashboard", "the first dashboard")["lblNazev"]);
        Assert.NotEmpty(run.Board1.Bands(run.Start1));
        Assert.NotEmpty(run.Board2.Bands(run.Start2));
        // Mark 0 means the first push this hub client received.
        var first = run.Hub.WaitReadings(0, r => true);
        Assert.NotNull(Of(first, 1));
        Assert.NotNull(Of(first, 2));

        // Port 9 has no hub listening, so this second controller must end on the disconnected
        // screen. Its output must not contain the file-access message while the first controller
        // is still running.
        using (var second = new Controller(run.Token, "http://127.0.0.1:9/signalr"))
        {
            second.WaitScreen(0, s => s.Window == "PanelDisconnected", "the second start");
            Assert.DoesNotContain("FileAccess problem", second.Output);
        }
    }

    [Fact]
    public void WrongTokenShowsDisconnectedAndReloadRestarts()
    {
        using (var bad = new Controller("wrong-token"))
        {
            var s = bad.WaitScreen(0, x => x.Window == "PanelDisconnected", "the disconnected screen");
            Assert.Equal("Nelze se připojit na API serveru", s["lblMsg"]);
            // The mark comes before the tap, so the disconnected screen awaited is the one printed
            // after the reboot line.
            int mark = bad.Touch("tap btnReload");
            bad.WaitLine("start-controller.sh: reboot");
            bad.WaitScreen(mark, x => x.Window == "PanelDisconnected", "the screen after the reboot");
        }
    }

    [Fact]
    public void DashboardShowsReadingsRelayProgramAndStatus()
    {
        Dashboard1();
        try
        {
            // New board values reach the screen only after the hub asks for data, so deviceGetData
            // is called after the mark.
            run.Board1.Set("temp2 19.5");
            run.Board1.Set("temp1 15.5");
            // A slot boundary may pass during the test, so lblInfo may show the title from before
            // or after the update.
            string before = Actual(1).title;
            int mark = c.Mark;
            run.Hub.Call("deviceGetData");
            var s = c.WaitScreen(mark, x => x.Window == "Dashboard" && x["lblSenzor1Temp"] == "15.5°C", "the new reading");
            Assert.Equal("19.5°C", s["lblSenzor2Temp"]);
            Assert.Equal("ò {red}", s["lblSenzor1Chng"]);
            Assert.Equal("TOPÍ", s["lblRelayStatus"]);
            Assert.Contains(s["lblInfo"], new[] { before, Actual(1).title });
            Assert.StartsWith("Udržuje se teplota ", s["lblInfo"]);
            Assert.Equal("Systém je ONLINE", s["lblStatus"]);

            run.Board1.Set("temp1 30.0");
            mark = c.Mark;
            run.Hub.Call("deviceGetData");
            s = c.WaitScreen(mark, x => x.Window == "Dashboard" && x["lblSenzor1Temp"] == "30.0°C", "the warm reading");
            Assert.Equal("ñ {green}", s["lblSenzor1Chng"]);
            // With temp1 at 30.0, the relay label is expected to be empty and the change marker
            // switches to the other glyph and colour.
            Assert.Equal("", s["lblRelayStatus"]);
        }
        finally
        {
            // Puts back the values that NotAvailableAndEmptyTemperaturesAreNotMeasured also
            // restores, so later tests see the same readings.
            run.Board1.Set("temp1 21.5");
            run.Board1.Set("temp2 19.0");
        }
    }

    [Fact]
    public void NextCyclesThroughTheDevices()
    {
        Dashboard1();
        // Two Next taps from device 1 return to it, which the test relies on with exactly two
        // devices.
        c.WaitScreen(c.Touch("tap btnNext"), s => s.Window == "Dashboard" && s["lblNazev"] == "Dílna", "device 2");
        c.WaitScreen(c.Touch("tap btnNext"), s => s.Window == "Dashboard" && s["lblNazev"] == "Obývák", "device 1 again");
    }

    [Fact]
    public void ConfigShowsProgramsWithoutDiacriticsAndTheCurrentOne()
    {
        var s = Settings1();
        Assert.Equal("Pracovní týden", s["cmbText"]);
        Assert.Equal("0 [°C]", s["lblManualOverloadValue"]);
        // A non-empty List means the program drop-down is open.
        s = c.WaitScreen(c.Touch("tap cmbProgram"), x => x.List.Count > 0, "the program list");
        // The list shows names without diacritics, each followed by " = " and its Id, in this
        // order.
        Assert.Equal(new[] { "Pracovni tyden = 1", "Vikend = " + run.Extra }, s.List);
        // Picking program 1, which is already current, closes the list without changing the hub.
        c.WaitScreen(c.Touch("pick 1"), x => x.List.Count == 0, "the list closed");
    }

    [Fact]
    public void PickingAProgramSavesItOnTheHub()
    {
        Settings1();
        try
        {
            c.WaitScreen(c.Touch("tap cmbProgram"), x => x.List.Count > 0, "the program list");
            // Mark taken before the pick, so the band awaited is the one the new program causes.
            long mark = run.Board1.Mark;
            c.WaitScreen(c.Touch("pick " + run.Extra), x => x.Window == "Settings" && x["cmbText"] == "Víkend", "the picked program's name");
            Env.Until(() => (long)run.Hub.Device(1)["ProgramId"] == run.Extra, "device 1's program on the hub");
            run.Board1.WaitBand(mark, Band(Actual(run.Extra).modeValue));
        }
        finally
        {
            // Restores program 1 and waits for its band, so the next test sees the start setpoint
            // again.
            Program1();
        }
    }

    [Fact]
    public void SliderSendsTheOffsetAndTheBoardGetsTheNewBand()
    {
        // Read before touching the slider; the band is then expected at value+2. For example, 21
        // gives "22.5 23.5".
        double value = Actual(1).modeValue;
        Settings1();
        long mark = run.Board1.Mark;
        try
        {
            // The test expects slider position 6 to show +2 and the hub to store 2.
            c.WaitScreen(c.Touch("slide sliderManualOverload 6"), x => x["lblManualOverloadValue"] == "+2 [°C]", "the offset label");
            Env.Until(() => (long)run.Hub.Device(1)["ManualOverLoad"] == 2, "offset 2 on the hub");
            run.Board1.WaitBand(mark, Band(value + 2));
            // opened again after the hub's reload, the screen shows the saved offset
            Settings1();
            Assert.Equal("+2 [°C]", c.Last["lblManualOverloadValue"]);
            // The slider's printed text puts its position between angle brackets.
            Assert.Equal("<6>", c.Last["sliderManualOverload"]);
        }
        finally
        {
            // New mark, so only the band posted after the offset reset satisfies the wait.
            mark = run.Board1.Mark;
            run.Hub.Call("deviceManualOverloadChange", 1L, 0L);
            run.Board1.WaitBand(mark, Band(value));
        }
    }

    [Fact]
    public void BackShowsTheDashboard()
    {
        Settings1();
        c.WaitScreen(c.Touch("tap btnBack"), s => s.Window == "Dashboard" && s["lblNazev"] == "Obývák", "the dashboard");
    }

    [Fact]
    public void HubPushesSwitchProgramReloadAndBringReadings()
    {
        try
        {
            long mark = run.Board1.Mark;
            run.Hub.Call("deviceProgramChange", 1L, run.Extra);
            run.Board1.WaitBand(mark, Band(0.0));   // a program with no slot: heating off

            // Maps today onto the program's base week with Monday as day 0. For example, Sunday
            // gives (0+6)%7 = 6 and Monday gives 0. The slot then covers that whole day up to one
            // second before midnight.
            DateTime day = new ModeProgram().ProgramBaseDate.AddDays(((int)DateTime.Now.DayOfWeek + 6) % 7);
            mark = run.Board1.Mark;
            // Call returns object, so the hub's reply is compared with boxed true.
            Assert.Equal(true, run.Hub.Call("deviceProgramDataUpdate", new ProgramItem(0, run.Extra, 4, day, day.AddDays(1).AddSeconds(-1))));
            run.Board1.WaitBand(mark, Band(Actual(run.Extra).modeValue));

            // Counts the pushes already received, so only a push after the board change is
            // examined.
            int readings = run.Hub.Mark;
            run.Board2.Set("temp1 17.5");
            run.Hub.Call("deviceGetData");
            // Waits for a push whose device 2 entry carries the new temperature; the cast requires
            // Temp1 to be a double.
            run.Hub.WaitReadings(readings, r => Of(r, 2) != null && (double)Of(r, 2)["Temp1"] == 17.5);
        }
        finally
        {
            Program1();
            // Puts device 2's temp1 back to the value the other tests start from.
            run.Board2.Set("temp1 18.0");
        }
    }

    [Fact]
    public void TheBandIsTheValuePlusMinusHalfAKelvin()
    {
        // Index 0 is the first band after the start mark, which is the start's setpoint, so this
        // checks the format of Band against what the controller posted.
        Assert.Equal(Band(Actual(1).modeValue), run.Board1.Bands(run.Start1)[0]);
        Assert.Equal(Band(Actual(2).modeValue), run.Board2.Bands(run.Start2)[0]);
    }

    [Fact]
    public void NotAvailableAndEmptyTemperaturesAreNotMeasured()
    {
        try
        {
            int mark = run.Hub.Mark;
            run.Board1.Set("temp1 N/A");
            run.Board1.Set("temp2");
            run.Hub.Call("deviceGetData");
            // Waits for a push in which device 1's Temp1Spec is false, then expects Temp2Spec
            // false and both temperatures 0.0.
            var d = Of(run.Hub.WaitReadings(mark, r => Of(r, 1) != null && !(bool)Of(r, 1)["Temp1Spec"]), 1);
            Assert.False((bool)d["Temp2Spec"]);
            Assert.Equal(0.0, (double)d["Temp1"]);
            Assert.Equal(0.0, (double)d["Temp2"]);
        }
        finally
        {
            run.Board1.Set("temp1 21.5");
            run.Board1.Set("temp2 19.0");
        }
    }
}

// The rules the dashboard's program sentence and the Next button rest on: DeviceProgramTable.GetActual and
// DeviceTable.GetNext of 005's MessageTypes.
using System;
using System.Collections;
using System.Linq;
using Xunit;
using static MessageTypes.IPSmartBoard;

public class ProgramTableTests
{
    // A slot of the reference week (2014-12-01 is its Monday), as the hub sends it.
    static Hashtable Slot(int day, string from, string to, double value)
    {
        string date = "2014-12-0" + day + "T";
        return new Hashtable { { "id", 0L }, { "start", date + from + ":00" }, { "end", date + to }, { "modeid", 2L },
            { "programid", 1L }, { "allDay", from == "00:00" && to == "23:59:59" }, { "modeName", "m" }, { "modeValue", value } };
    }

    static string Sentence(DateTime now, params Hashtable[] slots)
    {
        var program = new Hashtable { { "Id", 1L }, { "Name", "p" }, { "DeviceId", 1L }, { "Data", new ArrayList(slots) } };
        return new DeviceProgramTable(new ArrayList { program }).GetActual(1, now).title;
    }

    [Fact]
    public void GetActualTellsWhatComesNext()
    {
        var monday10 = new DateTime(2026, 12, 14, 10, 0, 0);
        // the next slot later the same day
        Assert.Equal("Udržuje se teplota 24°C do 22:00. Potom se ochladí na 19.0°C",
            Sentence(monday10, Slot(1, "00:00", "05:59:59", 19), Slot(1, "06:00", "21:59:59", 24), Slot(1, "22:00", "23:59:59", 19)));
        // the next slot on another day
        Assert.Equal("Udržuje se teplota 19°C do středy 00:00. Potom se zatopí na 24.0°C",
            Sentence(new DateTime(2026, 12, 15, 21, 0, 0), Slot(2, "20:00", "23:59:59", 19), Slot(3, "00:00", "05:59:59", 24)));
        // the same temperature next
        Assert.Equal("Udržuje se teplota 24°C",
            Sentence(monday10, Slot(1, "06:00", "21:59:59", 24), Slot(1, "22:00", "23:59:59", 24)));
        // no slot today
        Assert.Equal("Topení bude vypnuto celý den", Sentence(monday10, Slot(2, "06:00", "21:59:59", 24)));
        // no program of that id
        Assert.Equal("Topení bude vypnuto celý den", new DeviceProgramTable(new ArrayList()).GetActual(9, monday10).title);
        // from Sunday's last slot round to Monday's first
        Assert.Equal("Udržuje se teplota 24°C do pondělí 00:00. Potom se ochladí na 19.0°C",
            Sentence(new DateTime(2026, 12, 20, 12, 0, 0), Slot(1, "00:00", "05:59:59", 19), Slot(7, "06:00", "23:59:59", 24)));
    }

    [Fact]
    public void GetNextWrapsToTheFirstDevice()
    {
        var table = new DeviceTable();
        foreach (long id in new[] { 1L, 2L, 3L })
            table.Put(new DeviceConfig(id, "d" + id, "", "", "", "", 1, 0, DateTime.MinValue));
        Assert.Equal(2L, table.GetNext(1).DeviceID);
        Assert.Equal(1L, table.GetNext(3).DeviceID);
        Assert.Equal(1L, table.GetNext(0).DeviceID);
    }
}

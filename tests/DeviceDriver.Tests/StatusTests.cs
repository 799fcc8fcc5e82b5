// The board's status.xml as the server-side DeviceDriver.dll (001) reads it into ItemNotify.
using System.Globalization;
using System.Threading;
using Xunit;
using static MessageTypes.IPSmartBoard.Data;

/// <summary>
/// Checks that ItemNotify turns the board's status XML into typed readings: both temperatures
/// present, their values and the relay state.
/// </summary>
public class StatusTests
{
    [Fact]
    public void EveryFieldIsReadWithoutWhitespaceAndUnderACommaCulture()
    {
        var culture = Thread.CurrentThread.CurrentCulture;
        // cs-CZ writes decimals with a comma, so the asserts on 21.5 and 19.0 pass only if the
        // dot-decimal XML is parsed without regard to the thread's culture.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("cs-CZ");
        try
        {
            var status = new ItemNotify("<status><temp1>21.5</temp1><temp2>19.0</temp2><output>Turned ON</output></status>");
            Assert.True(status.Temp1Spec && status.Temp2Spec);
            Assert.Equal(21.5, status.Temp1);
            Assert.Equal(19.0, status.Temp2);
            Assert.True(status.Relay);
        }
        finally
        {
            // Puts the thread's culture back even when an assert throws, so tests that run later
            // on this thread see the old culture.
            Thread.CurrentThread.CurrentCulture = culture;
        }
    }
}

/*
 * Tests the ErrorReporting Log methods: every level must reach System.Diagnostics.Trace, and
 * Critical must also send a mail, while the other levels must not. The static fields read the smtp
 * section of the app config and start SmtpPickup.Server with its port and pickup directory, where
 * the tests then find sent mails as files. Each test instance hooks a fresh trace writer and
 * empties that directory first, so a test sees only the traces and mails it caused.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Configuration;
using System.Configuration;
using ErrorReporting;
using Xunit;

public class LogTests : IDisposable
{
    static readonly SmtpSection smtp = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
    static readonly string pickup = smtp.SpecifiedPickupDirectory.PickupDirectoryLocation;
    /// <summary>
    /// Static initialisers run in textual order, so smtp and pickup are set before this line uses
    /// them.
    /// </summary>
    static readonly System.Net.Sockets.TcpListener server = SmtpPickup.Server.Start(smtp.Network.Port, pickup);

    readonly StringWriter trace = new StringWriter();
    readonly TextWriterTraceListener listener;

    public LogTests()
    {
        listener = new TextWriterTraceListener(trace);
        Trace.Listeners.Add(listener);
        foreach (var f in Directory.GetFiles(pickup)) File.Delete(f);
    }

    /// <summary>
    /// Trace.Listeners is process-wide, so the listener is removed or it would keep capturing the
    /// traces of later tests.
    /// </summary>
    public void Dispose() { Trace.Listeners.Remove(listener); }

    [Fact]
    public void CriticalTracesAndMailsMessageWithErrorText()
    {
        // The braces check that the error text reaches both trace and mail verbatim and is not
        // expanded as a format string.
        Log.Critical("Hub down", "Cannot connect: ", new Exception("refused {host}"));

        Assert.Contains("refused {host}", trace.ToString());
        var text = File.ReadAllText(Assert.Single(Directory.GetFiles(pickup)));
        Assert.Contains("From: error@reports.example", text);
        Assert.Contains("To: support@reports.example", text);
        Assert.Contains("Subject: Hub down", text);
        // The mail body is the message followed directly by the exception's Message.
        Assert.Contains("Cannot connect: refused {host}", text);
    }

    [Fact]
    public void OtherLevelsTraceWithoutMail()
    {
        Log.Information("info text");
        Log.Warning(new Exception("warning {text}"));
        Log.Error("s", "m", new Exception("error {text}"));

        var t = trace.ToString();
        Assert.Contains("info text", t);
        Assert.Contains("warning {text}", t);
        Assert.Contains("error {text}", t);
        Assert.Empty(Directory.GetFiles(pickup));
    }
}

// What the controller's start, hub pushes and board readings rest on below the screen: the board's status.xml read into ItemNotify, hub calls
// serialized by the controller's SignalrClient, and its listener against a small hub on this machine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;
using static MessageTypes.IPSmartBoard.Data;

public class MessageTests
{
    [Fact]
    public void StatusXmlWithoutWhitespaceGivesEveryField()
    {
        // XML with no whitespace between elements; the test expects "Turned ON" to set Relay.
        var status = new ItemNotify("<status><temp1>21.5</temp1><temp2>19.0</temp2><output>Turned ON</output></status>");
        Assert.Equal(21.5, status.Temp1);
        Assert.Equal(19.0, status.Temp2);
        Assert.True(status.Temp1Spec && status.Temp2Spec && status.Relay);
    }

    [Fact]
    public void HubCallsAreValidJsonWithEveryArgument()
    {
        // Backslash, non-ASCII letters, newline and quotes all have to survive JSON escaping.
        string text = "C:\\Topení\n\"2\"";
        string json = SignalrClient.JsonUtil.Serialize(new SignalrClient.RemoteGenericMethod("connectionhub", "deviceNote",
            new object[] { text, null, 21.125, 2.5f, (short)3 }));
        var args = (ArrayList)((Hashtable)Json.NETMF.JsonSerializer.DeserializeString(json))["A"];
        // Expected round trip: the double and the float come back as doubles, null stays null, and
        // the short comes back as the string "3".
        Assert.Equal(new object[] { text, null, 21.125, 2.5, "3" }, args.ToArray());
        // Casting null to object makes the params array hold one null element instead of being
        // null itself.
        json = SignalrClient.JsonUtil.Serialize(new SignalrClient.RemoteGenericMethod("connectionhub", "deviceNote", (object)null));
        Assert.Equal(new object[] { null }, ((ArrayList)((Hashtable)Json.NETMF.JsonSerializer.DeserializeString(json))["A"]).ToArray());
    }

    /// <summary>A hub on this machine that answers negotiate, connect and start; polls get the reply given.</summary>
    class SmallHub : IDisposable
    {
        readonly HttpListener server = new HttpListener();
        /// <summary>
        /// Filled on the listener thread and read by tests under the same lock.
        /// </summary>
        public readonly List<string> Polls = new List<string>();   // "poll" or "reconnect", with the time

        public SmallHub(int port, Func<string> poll)
        {
            Console.SetOut(TextWriter.Null);   // the client's debug output
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext c = server.GetContext();
                        // The SignalR command is the path segment after "/signalr/".
                        string command = c.Request.Url.AbsolutePath.Substring("/signalr/".Length);
                        // Negotiate, connect and start get fixed replies. Any other command is
                        // logged as a poll and answered by the callback; a null answer becomes an
                        // empty 500 response.
                        string reply = command == "negotiate" ? "{\"ConnectionToken\":\"t\",\"ConnectionId\":\"i\"}"
                            : command == "connect" ? "{\"C\":\"c\",\"S\":1,\"M\":[]}" : command == "start" ? "{\"Response\":\"started\"}" : null;
                        if (reply == null)
                        {
                            lock (Polls) Polls.Add(command + " " + DateTime.UtcNow.ToString("o"));
                            reply = poll();
                        }
                        c.Response.StatusCode = reply == null ? 500 : 200;
                        byte[] bytes = Encoding.UTF8.GetBytes(reply ?? "");
                        c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        c.Response.Close();
                    }
                }
                catch (Exception) { }   // stopped
            }) { IsBackground = true }.Start();
        }

        public void Dispose() { server.Stop(); }
    }

    [Fact]
    public void AFailedPollIsFollowedByAReconnectAfterAPause()
    {
        // The callback returns null, so every poll fails with 500.
        using (var hub = new SmallHub(58771, () => null))
        {
            var client = new SignalrClient("http://127.0.0.1:58771/signalr", "connectionhub", "token");
            client.IncomingMessage += (s, e) => { };
            Assert.True(client.ClientInit());
            // Within 7 seconds the test expects exactly two reconnects, more than 4 seconds apart.
            Thread.Sleep(7000);
            client.CancelConnectionAsync();
            string[] polls;
            lock (hub.Polls) polls = hub.Polls.ToArray();
            Assert.Equal(2, polls.Length);
            Assert.All(polls, p => Assert.StartsWith("reconnect ", p));
            // Substring(10) drops the "reconnect " prefix, leaving the round-trip timestamp.
            Assert.True(DateTime.Parse(polls[1].Substring(10)) - DateTime.Parse(polls[0].Substring(10)) > TimeSpan.FromSeconds(4));
        }
    }

    [Fact]
    public void AStartAfterACancelListensAgain()
    {
        // Each poll waits 200 ms and then returns one deviceUpdateData message, so messages keep
        // arriving while the client listens.
        using (var hub = new SmallHub(58772, () => { Thread.Sleep(200); return "{\"C\":\"c\",\"M\":[{\"H\":\"connectionhub\",\"M\":\"deviceUpdateData\",\"A\":[]}]}"; }))
        {
            var client = new SignalrClient("http://127.0.0.1:58772/signalr", "connectionhub", "token");
            int received = 0;
            client.IncomingMessage += (s, e) => Interlocked.Increment(ref received);
            Assert.True(client.ClientInit());
            Env.Until(() => received > 0, "a message");
            client.CancelConnectionAsync();
            // Restarts the same client instance after the cancel.
            Assert.True(client.ClientInit());
            Thread.Sleep(1000);
            // The count is taken after a pause, so only messages arriving after it prove the
            // second start is listening.
            int mark = received;
            Env.Until(() => received > mark, "a message after the second start");
            client.CancelConnectionAsync();
        }
    }
}

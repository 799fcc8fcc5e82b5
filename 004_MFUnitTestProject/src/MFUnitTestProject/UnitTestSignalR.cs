/*
 * Tests the SignalR client in two ways. The first parses a captured hub message offline. The
 * second runs the client against a small HTTP server on a background thread. That server records
 * the URL, content type and body of each request, so the test can check what the client sent. It
 * also answers only negotiate, start and send, so the test sees both a successful hub call and a
 * failed start.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Microsoft.SPOT;
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace MFUnitTestProject {
    [TestClass]
    public class UnitTestSignalR {
        SignalrClient client = new SignalrClient("http://localhost:58760/signalr", "connectionhub");

        [TestMethod]
        public void ResponseMessageDeserialize() {
            Debug.Print("ResponseMessageDeserialize");
            String json = "{\"C\":\"d-56F288A8-W,0|X,2|Y,1|Z,0\",\"M\":[{\"H\":\"connectionHub\",\"M\":\"modesUpdate\",\"A\":[[{\"Id\":0,\"Name\":\"Program\",\"Value\":null},{\"Id\":2,\"Name\":\"Den\",\"Value\":24.0},{\"Id\":3,\"Name\":\"Noc\",\"Value\":19.0},{\"Id\":4,\"Name\":\"Útlum\",\"Value\":13.0},{\"Id\":5,\"Name\":\"Vypnout\",\"Value\":null}]]}]}";
            // The parser reads H and M from the first entry of the "M" array, so the hub and
            // method names asked for here come from that entry.
            SignalrClient.Messages.IncomingMessage m = SignalrClient.JsonUtil.DeserializeGenericMessage(json);
            Assert.AreEqual(m.HubName, "connectionHub");
            Assert.AreEqual(m.MessageName, "modesUpdate");
        }

        /// <summary>
        /// A hub call and a start against a small server on this machine: it answers negotiate,
        /// start and send, and fails connect and poll.
        /// </summary>
        [TestMethod]
        public void SendAndStartAgainstAServer() {
            HttpListener server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:58761/");
            server.Start();
            ArrayList requests = new ArrayList();   // url, content type, body
            Thread serving = new Thread(() => {
                try {
                    while (true) {
                        HttpListenerContext c = server.GetContext();
                        requests.Add(new string[] { c.Request.RawUrl, c.Request.ContentType, new StreamReader(c.Request.InputStream).ReadToEnd() });
                        string path = c.Request.Url.AbsolutePath;
                        string reply = path.EndsWith("/negotiate") ? "{\"ConnectionToken\":\"t\",\"ConnectionId\":\"i\"}"
                            : path.EndsWith("/start") ? "{\"Response\":\"started\"}" : path.EndsWith("/send") ? "{\"I\":\"0\",\"R\":true}" : null;
                        // Any other path, connect and poll among them, gets 500 with an empty
                        // body.
                        c.Response.StatusCode = reply == null ? 500 : 200;
                        byte[] bytes = Encoding.UTF8.GetBytes(reply ?? "");
                        c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        c.Response.Close();
                    }
                } catch (Exception) { }   // the server stopped
            });
            serving.IsBackground = true;
            serving.Start();
            SignalrClient local = new SignalrClient("http://127.0.0.1:58761/signalr", "connectionhub");
            // A handler is attached because the listening loop throws when none is set.
            local.IncomingMessage += (sender, e) => { };
            try {
                // The text holds a backslash, a non-ASCII letter, a line break, an ampersand and
                // quotes. This tests both JSON escaping and UTF-8 percent-encoding.
                string text = "C:\\Topení\n#1 & \"2\"";
                // An object[] argument picks the object overload, which wraps it once more, so "A"
                // becomes [[text, 21.5, 7]]. No token exists yet, so this send is the first
                // request recorded.
                Assert.IsTrue(local.CallGenericRemoteMethod("deviceNote", new object[] { text, 21.5, 7L }).Result);
                string[] send = (string[])requests[0];
                Assert.IsTrue(send[1].StartsWith("application/x-www-form-urlencoded"));
                string json = WebUtility.UrlDecode(send[2].Substring("data=".Length));
                // The query's last part is the same message, URL-encoded.
                Assert.AreEqual(json, WebUtility.UrlDecode(send[0].Substring(send[0].LastIndexOf('&') + 1)));
                ArrayList args = (ArrayList)((ArrayList)((Hashtable)Json.NETMF.JsonSerializer.DeserializeString(json))["A"])[0];
                Assert.AreEqual(text, args[0]);
                Assert.AreEqual(21.5, args[1]);
                Assert.AreEqual(7L, args[2]);

                // Negotiate succeeds, but connect gets 500, so the start fails before any poll
                // thread begins.
                Assert.IsFalse(local.ClientInit());
            } finally {
                local.CancelConnectionAsync();
                server.Stop();
            }
        }

    }
}

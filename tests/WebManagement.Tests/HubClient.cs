/*
 * Test helpers that drive the running site over HTTP. Site signs in through the Login.aspx form
 * postback and caches the .ASPXAUTH cookie; HubClient sends that cookie in a Cookie header it
 * writes itself to run SignalR's long-polling handshake of negotiate, connect and start, then
 * sends hub calls and polls for pushed messages, all through the one shared HttpClient. Start must
 * run first, because Request adds the connection token and transport only once negotiate has set
 * the token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WebManagement.Tests
{
    /// <summary>The running site: sign-in at Login.aspx over HTTP.</summary>
    static class Site
    {
        public const string Url = "http://127.0.0.1:8080";
        /// <summary>
        /// With cookies and redirects off, SignIn reads Set-Cookie straight from the login
        /// response, and each request carries only the cookie it is given.
        /// </summary>
        public static readonly HttpClient Http = new HttpClient(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = false }) { Timeout = TimeSpan.FromSeconds(60) };
        /// <summary>
        /// Cached after the first sign-in; without a lock, parallel first uses may each sign in.
        /// </summary>
        static string auth;

        /// <summary>The .ASPXAUTH cookie of the site's user.</summary>
        public static string Auth { get { return auth ?? (auth = SignIn("admin", "admin")); } }

        /// <summary>Posts the login form back; gives the .ASPXAUTH cookie value, or null when none is set.</summary>
        public static string SignIn(string user, string password)
        {
            string page = Http.GetStringAsync(Url + "/Login.aspx").Result;
            // Collects the hidden fields whose names start with two underscores, HTML-decoded, to
            // post them back as the browser would.
            Dictionary<string, string> form = Regex.Matches(page, "<input type=\"hidden\" name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\"")
                .Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
            form["tbUserName"] = user;
            form["tbPassword"] = password;
            form["btnLogin"] = "Přihlásit";
            HttpResponseMessage res = Http.PostAsync(Url + "/Login.aspx", new FormUrlEncodedContent(form)).Result;
            IEnumerable<string> cookies;
            // A response with no Set-Cookie header at all gives null.
            if (!res.Headers.TryGetValues("Set-Cookie", out cookies))
                return null;
            // Takes the first Set-Cookie that names .ASPXAUTH, ignoring case, and its value up to
            // the first semicolon.
            Match cookie = cookies.Select(c => Regex.Match(c, @"^\.ASPXAUTH=([^;]+)", RegexOptions.IgnoreCase)).FirstOrDefault(m => m.Success);
            return cookie == null ? null : cookie.Groups[1].Value;
        }
    }

    /// <summary>A client of the hub "connectionhub" speaking SignalR long polling the way the controller does.</summary>
    class HubClient
    {
        /// <summary>
        /// The protocol version and the URL-encoded connectionData naming the hub, sent on every
        /// request.
        /// </summary>
        const string Query = "clientProtocol=1.4&connectionData=%5B%7B%22name%22%3A%22connectionhub%22%7D%5D";
        readonly string auth;
        /// <summary>
        /// Null until negotiate in Start; while it is null, URLs carry no token or transport.
        /// </summary>
        string token;

        public HubClient(string auth) { this.auth = auth; }

        public static HubClient Started() { return new HubClient(Site.Auth).Start(); }

        public HttpResponseMessage Request(string command, string data = null)
        {
            string url = Site.Url + "/signalr/" + command + "?" + Query
                + (token == null ? "" : "&connectionToken=" + Uri.EscapeDataString(token) + "&transport=longPolling");
            // A data argument makes the request a POST with a form field named data, which is how
            // SignalR's send takes a call.
            HttpRequestMessage req = new HttpRequestMessage(data == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (auth != null)
                req.Headers.Add("Cookie", ".ASPXAUTH=" + auth);
            if (data != null)
                req.Content = new FormUrlEncodedContent(new Dictionary<string, string> { { "data", data } });
            return Site.Http.SendAsync(req).Result;
        }

        JObject Json(string command, string data = null)
        {
            HttpResponseMessage res = Request(command, data);
            Assert.Equal(HttpStatusCode.OK, res.StatusCode);
            // DateParseHandling.None keeps dates as the strings the hub wrote, so tests compare
            // them exactly.
            return JsonConvert.DeserializeObject<JObject>(res.Content.ReadAsStringAsync().Result,
                new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        }

        /// <summary>negotiate, connect and start.</summary>
        public HubClient Start()
        {
            token = (string)Json("negotiate")["ConnectionToken"];
            // S equal to 1 is the started flag of the connect reply.
            Assert.Equal(1, (int)Json("connect")["S"]);
            Assert.Equal("started", (string)Json("start")["Response"]);
            return this;
        }

        /// <summary>The hub's reply {"I","R"} or {"I","E"}.</summary>
        public JObject Call(string method, params object[] args)
        {
            // Every call uses invocation id 7, and the reply must echo it.
            JObject reply = Json("send", JsonConvert.SerializeObject(new { H = "connectionhub", M = method, A = args, I = "7" }));
            Assert.Equal("7", (string)reply["I"]);
            return reply;
        }

        public JToken Result(string method, params object[] args)
        {
            JObject reply = Call(method, args);
            // Fails when the hub answered with an error E instead of a result.
            Assert.Null(reply["E"]);
            return reply["R"];
        }

        /// <summary>Polls until the hub pushes a message of that name (and matching args); gives its arguments.</summary>
        public JArray Next(string method, Func<JArray, bool> match = null, int seconds = 20)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < end)
            {
                JArray messages = (JArray)Json("poll")["M"];
                // Each poll is expected to carry at most one message.
                Assert.True(messages.Count <= 1);
                // Messages with another name, or failing match, are dropped and are not kept for
                // later calls.
                if (messages.Count == 1 && (string)messages[0]["M"] == method && (match == null || match((JArray)messages[0]["A"])))
                    return (JArray)messages[0]["A"];
            }
            // Reached only when no matching message arrived before the deadline.
            throw new TimeoutException("no " + method + " within " + seconds + " s");
        }
    }
}

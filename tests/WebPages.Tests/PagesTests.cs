// The pages of 006_WebManagement over HTTP against the site of stubs/start-web.sh, signed in as the
// user of Web.config. Hub traffic goes in SignalR's long-polling protocol; what a test changes it puts back.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace WebPages.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test signs in with its own HttpClient.
    /// </summary>
    public class PagesTests : IDisposable
    {
        const string Site = "http://127.0.0.1:8080/";
        readonly HttpClient http;

        public PagesTests()
        {
            // Redirects are off so tests can check the 302 and its Location; the cookie container
            // keeps the sign-in cookie for page requests and hub connections.
            http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() })
            { BaseAddress = new Uri(Site), Timeout = TimeSpan.FromSeconds(60) };
            // Login posts back the form with its hidden fields; a successful sign-in answers 302
            // Found.
            var login = PostBack("Login.aspx", Get("Login.aspx"), new Dictionary<string, string> { { "tbUserName", "admin" }, { "tbPassword", "admin" }, { "btnLogin", "Přihlásit" } });
            Assert.Equal(HttpStatusCode.Found, login.StatusCode);
        }

        public void Dispose() { http.Dispose(); }

        string Get(string url)
        {
            var response = http.GetAsync(url).Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        string RedirectOf(string url)
        {
            var response = http.GetAsync(url).Result;
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            // OriginalString keeps the Location exactly as sent, so a relative "/" compares as it
            // is.
            return response.Headers.Location.OriginalString;
        }

        static string Hidden(string page, string id)
        {
            // The value of the input with that id, HTML-decoded; with no match it is an empty
            // string. The regex expects id before value.
            return HttpUtility.HtmlDecode(Regex.Match(page, "id=\"" + id + "\" value=\"([^\"]*)\"").Groups[1].Value);
        }

        /// <summary>A postback of the page as __doPostBack sends it, or with the given fields.</summary>
        HttpResponseMessage PostBack(string url, string page, Dictionary<string, string> fields)
        {
            // The page's view state and event validation go with each postback, as the browser
            // would send them.
            fields["__VIEWSTATE"] = Hidden(page, "__VIEWSTATE");
            fields["__EVENTVALIDATION"] = Hidden(page, "__EVENTVALIDATION");
            return http.PostAsync(url, new FormUrlEncodedContent(fields)).Result;
        }

        string PostBack(string url, string target, string argument)
        {
            // The page is fetched fresh, so the postback carries its current hidden state.
            var response = PostBack(url, Get(url), new Dictionary<string, string> { { "__EVENTTARGET", target }, { "__EVENTARGUMENT", argument } });
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>A hub connection of this signed-in user: negotiate and connect, then send and poll.</summary>
        class Hub
        {
            readonly HttpClient http;
            readonly string query;

            public Hub(HttpClient http)
            {
                this.http = http;
                string data = HttpUtility.UrlEncode("[{\"name\":\"connectionHub\"}]");
                // The token is cut out of the negotiate JSON by regex; when it is not found it is
                // empty.
                string token = Regex.Match(http.GetStringAsync("signalr/negotiate?connectionData=" + data).Result, "\"ConnectionToken\":\"([^\"]+)\"").Groups[1].Value;
                // Every later request repeats transport, token and hub data in its query.
                query = "?transport=longPolling&connectionToken=" + token + "&connectionData=" + data;
                // The connect reply is awaited but not read.
                http.GetStringAsync("signalr/connect" + query).Wait();
            }

            public string Send(string method, params string[] args)
            {
                // The invocation JSON is built by hand and args are inserted raw, so callers pass
                // JSON literals, such as "1" for the number 1.
                string call = "{\"H\":\"connectionHub\",\"M\":\"" + method + "\",\"A\":[" + string.Join(",", args) + "],\"I\":0}";
                var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "data", call } });
                // Gives the raw reply body, which tests search for "R" and field values.
                return http.PostAsync("signalr/send" + query, form).Result.Content.ReadAsStringAsync().Result;
            }

            /// <summary>Polls until a message to the given hub method arrives; gives its arguments, or null.</summary>
            public string Receive(string method)
            {
                // At most four polls; after that the method gives null.
                for (int i = 0; i < 4; i++)
                {
                    // Captures the A array of a message to that method only when it is followed by
                    // the closing of the M list and the whole reply.
                    var m = Regex.Match(http.GetStringAsync("signalr/poll" + query).Result, "\"M\":\"" + method + "\",\"A\":(\\[.*\\])\\}\\]\\}");
                    if (m.Success)
                        return m.Groups[1].Value;
                }
                return null;
            }
        }

        [Fact]
        public void Default_ListsDevicesAndSignedInUser()
        {
            string page = Get("Default.aspx");
            // Each seeded device links to its settings page by id, next to its address.
            Assert.Contains("<a href=\"Settings.aspx?ID=1\">Obývák</a> 127.0.0.1:8081", page);
            Assert.Contains("<a href=\"Settings.aspx?ID=2\">Dílna</a> 127.0.0.1:8082", page);
            Assert.Contains("Přihlášen: admin", page);
        }

        [Fact]
        public void Logout_SignsOut()
        {
            var response = PostBack("Default.aspx", Get("Default.aspx"), new Dictionary<string, string> { { "__EVENTTARGET", "btnLogout" }, { "__EVENTARGUMENT", "" } });
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            Assert.Contains("Login.aspx", RedirectOf("Default.aspx"));
        }

        [Fact]
        public void Settings_ShowsDeviceProgramsAndOffsets()
        {
            string page = Get("Settings.aspx?ID=1");
            Assert.Contains("<span id=\"deviceName\">Obývák</span>", page);
            // Program 1 is marked selected on device 1's page.
            Assert.Matches("<li class=\"selected\">\\s*<a href=\"javascript:__doPostBack\\('SetProgramID','1'\\)\">Pracovní týden</a>", page);
            // Program 2's name does not appear on device 1's page.
            Assert.DoesNotContain("Útlum přes noc", page);
            Assert.Contains("SettingsProgram.aspx?DeviceID=1", page);
            // Offset buttons run from -4 to 4; there is no 5.
            for (int value = -4; value <= 4; value++)
                Assert.Contains("__doPostBack('ctrlGroupButton','" + value + "')", page);
            Assert.DoesNotContain("'ctrlGroupButton','5'", page);
        }

        [Fact]
        public void Settings_ChoosingProgram_SavesAndTellsController()
        {
            var controller = new Hub(http);
            // A true result makes this connection the controller.
            Assert.Contains("\"R\":true", controller.Send("controllerConnected"));
            try
            {
                // Chooses program 2 with the same postback as the program link on the page.
                PostBack("Settings.aspx?ID=1", "SetProgramID", "2");
                // A second connection of the same user reads the saved config.
                Assert.Contains("\"ProgramId\":2,", new Hub(http).Send("deviceGetConfig", "1"));
                // The controller is told the device and the new program, [1,2].
                Assert.Equal("[1,2]", controller.Receive("deviceProgramChange"));
            }
            finally
            {
                // Back to the seed's program 1.
                PostBack("Settings.aspx?ID=1", "SetProgramID", "1");
            }
        }

        [Fact]
        public void Settings_OffsetButton_SavesAndTellsClients()
        {
            var client = new Hub(http);
            try
            {
                string page = PostBack("Settings.aspx?ID=1", "ctrlGroupButton", "-3");
                // The page comes back with the -3 button marked selected.
                Assert.Contains("__doPostBack('ctrlGroupButton','-3')\" class=\"selected\"", page);
                Assert.Contains("\"ManualOverLoad\":-3,", client.Send("deviceGetConfig", "1"));
                // The offset change is pushed as deviceProgramUpdate with no arguments.
                Assert.Equal("[]", client.Receive("deviceProgramUpdate"));
            }
            finally
            {
                // Back to the seed's zero offset.
                PostBack("Settings.aspx?ID=1", "ctrlGroupButton", "0");
            }
        }

        [Fact]
        public void Settings_BadOrNoId_GoesToRoot()
        {
            // A non-numeric id and a missing id both redirect to the site root.
            Assert.Equal("/", RedirectOf("Settings.aspx?ID=x"));
            Assert.Equal("/", RedirectOf("Settings.aspx"));
        }

        [Fact]
        public void SettingsProgram_ShowsProgramModesDaysAndCalendar()
        {
            string page = Get("SettingsProgram.aspx?ID=1");
            Assert.Contains("value=\"Pracovní týden\" name=\"tbProgramName\"", page);
            Assert.Contains("id=\"programId\" value=\"1\"", page);
            // baseDate is the Monday of the reference week.
            Assert.Contains("id=\"baseDate\" value=\"2014-12-01\"", page);
            // The page writes mode values with a comma decimal, whereas the hub's titles use a
            // dot.
            Assert.Contains("Den (24,0 °C)", page);
            Assert.Contains("Útlum (13,0 °C)", page);
            // The Vypnout mode is not offered.
            Assert.DoesNotContain("Vypnout", page);
            // Day names in week order; newlines are replaced so the pattern can span lines.
            Assert.Matches("pondělí.*úterý.*středa.*čtvrtek.*pátek.*sobota.*neděle", page.Replace("\n", " "));
            Assert.DoesNotContain("calendarDay", page);
            // The mobile view offers the days as options dated in the reference week.
            Assert.Contains("<option value=\"2014-12-07\">neděle</option>", Get("SettingsProgram.aspx?ID=1&mobile=1"));
        }

        [Fact]
        public void SettingsProgram_DeviceId_CreatesProgram()
        {
            // DeviceID instead of ID creates a new program for that device, named Program followed
            // by its id.
            string page = Get("SettingsProgram.aspx?DeviceID=1");
            string id = Hidden(page, "programId");
            var hub = new Hub(http);
            try
            {
                Assert.Contains("value=\"Program " + id + "\" name=\"tbProgramName\"", page);
                Assert.Contains("\"Id\":" + id + ",\"Name\":\"Program " + id + "\",\"DeviceId\":1,", hub.Send("deviceGetProgram", id));
            }
            finally
            {
                // Deletes the program this page created.
                hub.Send("deviceProgramDelete", id);
            }
        }

        [Fact]
        public void SettingsProgram_UnknownId_GoesToRoot()
        {
            // An unknown program id redirects to the site root.
            Assert.Equal("/", RedirectOf("SettingsProgram.aspx?ID=999999"));
        }
    }
}

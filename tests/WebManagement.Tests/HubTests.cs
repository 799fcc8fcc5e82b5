/*
 * Tests of the connectionhub hub against the running site, calling hub methods through HubClient
 * and reading its pushes by polling. Controller opens a client that declares itself with
 * controllerConnected, and the tests then expect the hub to push controller messages to it;
 * NewProgram creates a program and looks up its id. Because Next drops messages that do not match,
 * tests await pushes in the order the hub sends them, and some wait for pushes only so that none
 * stays queued. Changed data is restored in finally blocks.
 */
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WebManagement.Tests
{
    /// <summary>
    /// The hub "connectionHub" through the running site. Every test puts back what it changes, so that
    /// the seed (devices 1 and 2 on programs 1 and 2, no overload) holds for the tests that follow.
    /// </summary>
    public class HubTests
    {
        static HubClient Controller()
        {
            HubClient controller = HubClient.Started();
            // A true result means the hub took this connection as the controller.
            Assert.True((bool)controller.Result("controllerConnected"));
            return controller;
        }

        static long NewProgram(HubClient hub, string name, long deviceId)
        {
            // Id 0 asks for a new program; the result only says whether it was saved, not its id.
            Assert.True((bool)hub.Result("deviceProgramUpdate", new { Id = 0, Name = name, DeviceId = deviceId }));
            // When several programs share the name, the largest id is taken.
            return ((JArray)hub.Result("deviceGetPrograms")).Where(p => (string)p["Name"] == name).Max(p => (long)p["Id"]);
        }

        [Fact]
        public void SignInGivesTheHubAndAWrongPasswordIsRefused()
        {
            Assert.NotNull(Site.Auth);
            Assert.Null(Site.SignIn("admin", "wrong"));
            // Negotiate goes through only with the signed-in cookie.
            Assert.Equal(HttpStatusCode.OK, new HubClient(Site.Auth).Request("negotiate").StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, new HubClient(null).Request("negotiate").StatusCode);
            // A well-formed Base64 value that no sign-in issued is refused just like a missing
            // cookie.
            Assert.Equal(HttpStatusCode.Forbidden, new HubClient(Convert.ToBase64String(new byte[96])).Request("negotiate").StatusCode);
            // Hub calls are refused as well, not only the handshake.
            Assert.Equal(HttpStatusCode.Forbidden, new HubClient(null).Request("send", "{\"H\":\"connectionhub\",\"M\":\"modesGet\",\"A\":[],\"I\":\"0\"}").StatusCode);
        }

        [Fact]
        public void ControllerPresenceReachesTheOtherClients()
        {
            HubClient browser = HubClient.Started();
            HubClient controller = Controller();
            // Waits for the push saying the controller is connected; its second argument is a
            // timestamp.
            JArray connected = browser.Next("controllerConnected", a => (bool)a[0]);
            // The timestamp must fall within the last minute of local time.
            Assert.True(DateTime.Parse((string)connected[1]) > DateTime.Now.AddMinutes(-1));

            // A client that connects now is told the state at once.
            Assert.True((bool)HubClient.Started().Next("controllerConnected")[0]);

            // The controller polls no more: after the disconnect timeout the others are told.
            browser.Next("controllerConnected", a => !(bool)a[0], 60);
            // With no controller connected, deviceGetData answers false.
            Assert.False((bool)browser.Result("deviceGetData"));
        }

        [Fact]
        public void ReadsGiveDevicesProgramsAndModes()
        {
            HubClient hub = HubClient.Started();
            JArray devices = (JArray)hub.Result("deviceGetConfig");
            Assert.Contains(devices, d => (long)d["DeviceID"] == 1 && (string)d["IP"] == "127.0.0.1:8081" && (long)d["ProgramId"] == 1);
            Assert.Contains(devices, d => (long)d["DeviceID"] == 2 && (string)d["IP"] == "127.0.0.1:8082");
            // With an id, which goes as a string here, deviceGetConfig returns a single device
            // instead of the array.
            JToken device = hub.Result("deviceGetConfig", "2");
            Assert.Equal("Dílna", (string)device["Name"]);
            Assert.Equal("Podlaha", (string)device["T2Name"]);

            JArray modes = (JArray)hub.Result("modesGet");
            // The ids are sorted first, so the order the hub returns them in does not matter.
            Assert.Equal(new long[] { 0, 2, 3, 4, 5 }, modes.Select(m => (long)m["Id"]).OrderBy(i => i));
            Assert.Equal(24.0, (double)modes.Single(m => (long)m["Id"] == 2)["Value"]);
            // Mode 5's value is 0; SlotEditsKeepTheirRules shows that slots in it are not listed
            // in programs.
            Assert.Equal(0.0, (double)modes.Single(m => (long)m["Id"] == 5)["Value"]);

            JToken program = hub.Result("deviceGetProgram", "2");
            Assert.Equal("Útlum přes noc", (string)program["Name"]);
            // String order of these ISO timestamps follows time, so First is the earliest slot.
            JToken first = program["Data"].OrderBy(s => (string)s["start"]).First();
            Assert.Equal(21, program["Data"].Count());
            Assert.Equal("2014-12-01T06:59:59", (string)first["end"]);
            // The title is the mode name with its value to one decimal, here 13.0.
            Assert.Equal("Útlum (13.0 °C)", (string)first["title"]);

            // Each slot's value is the mode's value plus its device's manual overload.
            Assert.True((bool)hub.Result("deviceManualOverloadChange", "1", "2"));
            // Raising device 1 by 2 must reach each slot of its program before the finally block
            // puts 0 back.
            try
            {
                JArray programs = (JArray)hub.Result("deviceGetPrograms");
                JToken[] day = programs.Single(p => (long)p["Id"] == 1)["Data"].Where(s => (long)s["modeid"] == 2).ToArray();
                // Program 1 has seven slots in mode 2, whose 24.0 becomes 24 + 2 = 26.0 with the
                // overload.
                Assert.Equal(7, day.Length);
                Assert.All(day, s => Assert.Equal("Den (26.0 °C)", (string)s["title"]));
                Assert.All(day, s => Assert.Equal(26.0, (double)s["modeValue"]));
                // Program 2 is device 2's, so its mode-2 slot keeps 24.0 while only device 1
                // carries the overload.
                Assert.Contains(programs.Single(p => (long)p["Id"] == 2)["Data"], s => (string)s["title"] == "Den (24.0 °C)");
            }
            finally
            {
                // Restores the seed's overload of zero even when an assert failed.
                hub.Result("deviceManualOverloadChange", "1", "0");
            }
        }

        [Fact]
        public void ReadingsReachTheOthersAndTheControllerIsAskedForThem()
        {
            HubClient browser = HubClient.Started();
            HubClient controller = Controller();
            // As the controller sends them: numbers, booleans and enums as strings.
            var reading = new { Info = "Test reading", DeviceID = "1", Date = "2014-12-01T06:00:00.0Z", Temp1 = 21.50, Temp1Spec = "False",
                                Temp2 = 5.25, Temp2Spec = "False", Temp1Chng = "1", Temp2Chng = "-1", Relay = "True" };
            // The cast to object passes the array as one hub argument; without it the array would
            // become the params array itself.
            Assert.True((bool)controller.Result("deviceUpdateData", (object)new[] { reading }));
            // Matches only the push that carries this test's reading.
            Func<JArray, bool> test = a => a.Count == 1 && (string)a[0][0]["Info"] == "Test reading";
            JToken item = browser.Next("deviceUpdateData", test)[0][0];
            // The hub turned the controller's strings into typed values: a number for the id, an
            // integer for the change, true for Relay.
            Assert.Equal(1, (long)item["DeviceID"]);
            Assert.Equal(21.5, (double)item["Temp1"]);
            Assert.Equal(-1, (int)item["Temp2Chng"]);
            Assert.True((bool)item["Relay"]);

            // Saving the reading pushes it to the others again.
            Assert.True((bool)controller.Result("deviceUpdateDataSave", (object)new[] { reading }));
            browser.Next("deviceUpdateData", test);

            // The controller's first deviceUpdateData is this request, not its own readings.
            Assert.True((bool)browser.Result("deviceGetData"));
            // The browser's deviceGetData reaches the controller as a deviceUpdateData with no
            // arguments.
            Assert.Empty(controller.Next("deviceUpdateData"));
        }

        [Fact]
        public void ProgramEditsAreSavedAndTellTheController()
        {
            HubClient browser = HubClient.Started();
            HubClient controller = Controller();
            // Creating the program tells the controller with deviceProgramUpdate, awaited here so
            // it is not taken for a later push.
            long id = NewProgram(browser, "Test program", 2);
            controller.Next("deviceProgramUpdate");
            try
            {
                // The same id renames the program instead of adding one.
                Assert.True((bool)browser.Result("deviceProgramUpdate", new { Id = id, Name = "Test program 2", DeviceId = 2 }));
                controller.Next("deviceProgramUpdate");
                Assert.Equal("Test program 2", (string)browser.Result("deviceGetProgram", id)["Name"]);

                // Id 0 adds a mode-2 slot on the reference Monday.
                Assert.True((bool)browser.Result("deviceProgramDataUpdate", new { id = 0, programid = id, modeid = 2, start = "2014-12-01T08:00:00", end = "2014-12-01T09:00:00", allDay = false }));
                // The new program's only slot sits at index 0.
                long slot = (long)browser.Result("deviceGetProgram", id)["Data"][0]["id"];
                controller.Next("deviceProgramUpdate");
                // Moves device 2 onto the test program, so deleting the program has to reassign
                // the device.
                Assert.True((bool)browser.Result("deviceProgramChange", 2, id));
                Assert.True((bool)browser.Result("deviceProgramDelete", id));
                controller.Next("deviceProgramUpdate");

                // Gone with its slot; its device is on the first remaining program.
                Assert.NotNull(browser.Call("deviceGetProgram", id)["E"]);
                // The slot went with its program, so deleting it now answers false.
                Assert.False((bool)browser.Result("deviceProgramDataDelete", slot));
                // The program listed first by deviceGetPrograms is where device 2 must have ended
                // up.
                long first = (long)((JArray)browser.Result("deviceGetPrograms"))[0]["Id"];
                Assert.Equal(first, (long)browser.Result("deviceGetConfig", 2)["ProgramId"]);
            }
            finally
            {
                // Call does not check E, so the cleanup goes on whether or not the program still
                // exists; device 2 returns to its seed program 2.
                browser.Call("deviceProgramChange", 2, 2);
                browser.Call("deviceProgramDelete", id);
            }
        }

        [Fact]
        public void SlotEditsKeepTheirRules()
        {
            HubClient browser = HubClient.Started();
            HubClient controller = Controller();
            long program = NewProgram(browser, "Test slots", 2);
            // put writes a mode-3 slot on a one-digit day of the reference week (2 is Tuesday
            // 2014-12-02) and returns the hub's verdict.
            Func<long, string, string, string, bool, bool> put = (id, day, from, to, allDay) => (bool)browser.Result("deviceProgramDataUpdate",
                new { id, programid = program, modeid = 3, start = "2014-12-0" + day + "T" + from, end = "2014-12-0" + day + "T" + to, allDay });
            // The program's slots ordered by start.
            Func<JToken[]> slots = () => browser.Result("deviceGetProgram", program)["Data"].OrderBy(s => (string)s["start"]).ToArray();
            try
            {
                Assert.True(put(0, "2", "10:00:00", "11:00:00", true));
                JToken allDay = slots().Single();
                // The all-day slot ignores the given times and spans its whole day, 00:00:00 to
                // 23:59:59.
                Assert.Equal("2014-12-02T00:00:00", (string)allDay["start"]);
                Assert.Equal("2014-12-02T23:59:59", (string)allDay["end"]);
                Assert.True((bool)allDay["allDay"]);

                Assert.False(put(0, "3", "12:00:00", "12:00:00", false));   // does not end after it starts
                Assert.False(put(0, "2", "00:00:00", "23:59:59", true));    // all-day over all-day
                Assert.True(put(0, "3", "08:00:00", "10:00:00", false));
                Assert.False(put(0, "3", "09:00:00", "11:00:00", false));   // timed over timed
                Assert.True(put(0, "3", "00:00:00", "00:00:00", true));     // all-day over timed
                // Tuesday's all-day slot, Wednesday's timed slot and Wednesday's all-day slot.
                Assert.Equal(3, slots().Length);
                // a slot in a mode with no temperature ("Vypnout") is left out of the program
                Assert.True((bool)browser.Result("deviceProgramDataUpdate", new { id = 0, programid = program, modeid = 5, start = "2014-12-05T08:00:00", end = "2014-12-05T09:00:00", allDay = false }));
                // Still three: the mode-5 slot is accepted with true but is not listed.
                Assert.Equal(3, slots().Length);

                long timed = (long)slots().Single(s => (string)s["start"] == "2014-12-03T08:00:00")["id"];
                // Editing by id moves the slot to Thursday, 12:00 to 13:00, rather than adding
                // another.
                Assert.True(put(timed, "4", "12:00:00", "13:00:00", false));
                Assert.Equal("2014-12-04T13:00:00", (string)slots().Single(s => (long)s["id"] == timed)["end"]);
                Assert.True((bool)browser.Result("deviceProgramDataDelete", timed));
                // Only the timed slot is gone; both all-day slots remain.
                Assert.Equal(2, slots().Length);
                // Awaits ten deviceProgramUpdate pushes to the controller; if one is missing the
                // test times out.
                for (int i = 0; i < 1 + 8 + 1; i++)
                    controller.Next("deviceProgramUpdate");
            }
            finally
            {
                // Deleting the test program also removes the slots left in it.
                browser.Call("deviceProgramDelete", program);
            }
        }

        [Fact]
        public void DeviceEditsAreSavedAndTold()
        {
            HubClient browser = HubClient.Started();
            HubClient controller = Controller();
            // The device as it was, used to restore it in the finally block.
            JToken original = browser.Result("deviceGetConfig", 1);
            try
            {
                // The controller itself moves device 1 to program 2, sending the ids as strings.
                Assert.True((bool)controller.Result("deviceProgramChange", "1", "2"));
                // The change comes back as the numbers [1, 2]; a.Count == 2 skips any other
                // deviceProgramChange push.
                Assert.Equal(new long[] { 1, 2 }, controller.Next("deviceProgramChange", a => a.Count == 2).Select(a => (long)a));
                Assert.Equal(2, (long)browser.Result("deviceGetConfig", 1)["ProgramId"]);

                Assert.True((bool)controller.Result("deviceManualOverloadChange", "1", "-3"));
                // An overload change is announced as deviceProgramUpdate.
                controller.Next("deviceProgramUpdate");
                Assert.Equal(-3, (long)browser.Result("deviceGetConfig", 1)["ManualOverLoad"]);

                // A copy of the state before the program and overload changes, so saving it with
                // new names also puts back ProgramId 1 and ManualOverLoad 0, as asserted below.
                JToken changed = original.DeepClone();
                changed["Name"] = "Test device";
                changed["T1Name"] = "Test sensor";
                Assert.True((bool)browser.Result("deviceUpdateConfig", changed));
                // The saved config is pushed to the controller as the first argument.
                Assert.Equal("Test device", (string)controller.Next("deviceUpdateConfig")[0]["Name"]);
                JToken saved = browser.Result("deviceGetConfig", 1);
                Assert.Equal("Test sensor", (string)saved["T1Name"]);
                Assert.Equal(1, (long)saved["ProgramId"]);
                Assert.Equal(0, (long)saved["ManualOverLoad"]);

                // A null config is refused with false.
                Assert.False((bool)browser.Result("deviceUpdateConfig", (object)null));
            }
            finally
            {
                // Restores the original names, program and overload.
                browser.Call("deviceUpdateConfig", original);
            }
        }
    }
}

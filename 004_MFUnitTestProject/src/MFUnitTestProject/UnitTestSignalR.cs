using Microsoft.VisualStudio.TestTools.UnitTesting;
using Microsoft.SPOT;
using System;

namespace MFUnitTestProject {
    [TestClass]
    public class UnitTestSignalR {
        /// <summary>
        /// Building the client sends nothing. Requests start only when ClientInit is called.
        /// </summary>
        SignalrClient client = new SignalrClient("http://localhost:58760/signalr", "connectionhub");

        [TestMethod]
        public void ResponseMessageDeserialize() {
            Debug.Print("ResponseMessageDeserialize");
            // This is a sample poll reply with one message, whose A holds one array of five
            // objects. Some Value fields are null, and one name has a non-ASCII letter.
            String json = "{\"C\":\"d-56F288A8-W,0|X,2|Y,1|Z,0\",\"M\":[{\"H\":\"connectionHub\",\"M\":\"modesUpdate\",\"A\":[[{\"Id\":0,\"Name\":\"Program\",\"Value\":null},{\"Id\":2,\"Name\":\"Den\",\"Value\":24.0},{\"Id\":3,\"Name\":\"Noc\",\"Value\":19.0},{\"Id\":4,\"Name\":\"Útlum\",\"Value\":13.0},{\"Id\":5,\"Name\":\"Vypnout\",\"Value\":null}]]}]}";
            // Only parsing is tested here, so no server is needed.
            SignalrClient.Messages.IncomingMessage m = SignalrClient.JsonUtil.DeserializeGenericMessage(json);
            Assert.AreEqual(m.HubName, "connectionHub");
            Assert.AreEqual(m.MessageName, "modesUpdate");
        }

    }
}

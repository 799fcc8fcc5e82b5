/*
 * Parses a fixed SignalR-style JSON message with JsonUtil.DeserializeGenericMessage. It then
 * builds one Mode from each Hashtable in the parsed message's Table, collects them in an ArrayList
 * and converts the list to a Mode array.
 */
using System.Collections;
using System.Net.NetworkInformation;
using Microsoft.SPOT;
using static SignalrClient;
using static SignalrClient.Messages;
using static MessageTypes.IPSmartBoard;


namespace MFConsoleApplicationTest
{
    public class Program
    {
        public static void Main()
        {
            // The payload's "A" argument holds one array of mode objects with Id, Name and Value
            // fields. Some of these objects have a null Value.
            string jsonMessage = "{\"C\":\"d-56F288A8-W,0|X,2|Y,1|Z,0\",\"M\":[{\"H\":\"connectionHub\",\"M\":\"modesUpdate\",\"A\":[[{\"Id\":0,\"Name\":\"Program\",\"Value\":null},{\"Id\":2,\"Name\":\"Den\",\"Value\":24.0},{\"Id\":3,\"Name\":\"Noc\",\"Value\":19.0},{\"Id\":4,\"Name\":\"Útlum\",\"Value\":13.0},{\"Id\":5,\"Name\":\"Vypnout\",\"Value\":null}]]}]}";

            IncomingMessage messageTest = JsonUtil.DeserializeGenericMessage(jsonMessage);

            ArrayList modes = new ArrayList();
            // Each entry of Table is cast to Hashtable; a non-object entry throws
            // InvalidCastException.
            foreach (Hashtable modeDict in messageTest.Table)
            {
                modes.Add(new Mode(modeDict));
            }

            modes.ToArray(typeof(Mode));
        }




        static void client_IncomingMessage(object sender, IncomingMessageEventArgs message)
        {
        }

    }
}

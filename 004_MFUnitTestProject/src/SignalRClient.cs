using Json.NETMF;
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

using Microsoft.SPOT;
using System.Runtime.CompilerServices;
using System.Reflection;

/// <summary>
/// SignalR client library
/// </summary>
class SignalrClient {

    /// <summary>
    /// Only the base URL and hub name are stored here. The token and connection id stay null until
    /// Negotiate fills them, so no request carries a token before then.
    /// </summary>
    public SignalrClient(string BaseURL, string HubName) {
        _conn.Url = BaseURL;
        _conn.HubName = HubName;
    }

    /// <summary>
    /// Flag to cancel long polling
    /// </summary>
    private bool isCanceled = false;


    /// <summary>
    /// Handle the incoming messages
    /// </summary>
    public delegate void IncomingMessageHandler(object sender, IncomingMessageEventArgs message);
    /// <summary>
    /// Manage incoming long-polling messages
    /// </summary>
    public event IncomingMessageHandler IncomingMessage;

    /// <summary>
    /// Connection details
    /// </summary>
    SignalrConnection _conn = new SignalrConnection();
    
    /// <summary>
    /// Call a hub method with string parameters
    /// </summary>
    /// <returns></returns>
    public Messages.ResponseSimple CallGenericRemoteMethod(string MethodName, string[] Params) {
        // The string array becomes the single element of A. For example, ["a","b"] is sent as
        // "A":[["a","b"]].
        RemoteGenericMethod m = new RemoteGenericMethod(_conn.HubName, MethodName, Params);
        string json = JsonUtil.Serialize(m);
        string result = CreateWebRequest(RequestSignalRMethod.send,json);
        // The reply is read as {"R":...,"I":...}. If R is not a bool, Result is false.
        return JsonUtil.DeserializeBasicResponse(result);
    }

    /// <summary>
    /// Call a hub method with an object parameter
    /// </summary>
    /// <returns></returns>
    public Messages.ResponseSimple CallGenericRemoteMethod(string MethodName, object Params) {
        RemoteGenericMethod m = new RemoteGenericMethod(_conn.HubName, MethodName, Params);
        string json = JsonUtil.Serialize(m);
        Debug.Print(json);
        string result = CreateWebRequest(RequestSignalRMethod.send, json);
        // The reply is read as {"R":...,"I":...}, as for the string overload.
        return JsonUtil.DeserializeBasicResponse(result);
    }

    /// <summary>
    /// Single long polling request
    /// </summary>
    private string CallRemoteLongPollRequest() {        
        // Hide all exceptions, so as not to break a long polling process
        try {
            // Any exception is turned into an empty string here, so the listening loop keeps
            // running.
            return CreateWebRequest(RequestSignalRMethod.poll, null);
        } catch (Exception) {
            return "";
        }
    }

    /// <summary>
    /// Initialize client (negotiate, cennect, start)
    /// </summary>
    /// <returns></returns>
    public bool ClientInit() {
        // Negotiate has to run first, because Connect, Start and the poll thread all need the
        // token it stores. A failure of any of the three fails the start.
        try {
            if (Negotiate() == false || Connect() == false || Start() == false)
                throw new Exception("Start failed");

            // Start the long pooling connection
            Thread process = new Thread(ClientStartListening);
            process.Start();

            return true;
        } catch {
            return false;
        }
    }

    /// <summary>
    /// Cancel long polling
    /// </summary>
    private bool IsCanceled {
        get { return isCanceled; }
        set { isCanceled = value; }
    }

    /// <summary>
    /// Testing if the connection is already open
    /// </summary>
    private bool isConnected = false;
    /// <summary>
    /// Test if the connection is open (negotiate)
    /// </summary>
    private bool IsConnected {
        get { return isConnected; }
        set { isConnected = value; }
    }

    /// <summary>
    /// Cancel long polling connection
    /// </summary>
    public void CancelConnectionAsync() {
        // This only sets the flag and returns. The listening thread stops after its current poll
        // returns.
        IsCanceled = true;
    }

    /// <summary>
    /// Clien start listening (long polling)
    /// </summary>
    private void ClientStartListening() {
        // test if the connection is open (negotiation)
        if (IsConnected)
            return;
        // test of existence of the event hadndler - throw an exception
        if (IncomingMessage == null)
            throw new NullReferenceException("Event IncomingMessage is not assigned");
        // start long poll for messages
        while (IsCanceled == false) {
            try {
                // A failed poll comes back as an empty string. Parsing it then throws, which lands
                // in the catch and waits half a second.
                string s = CallRemoteLongPollRequest();

                IncomingMessageEventArgs e = new IncomingMessageEventArgs();
                e.Message = JsonUtil.DeserializeGenericMessage(s);
                // An exception thrown by the handler is caught by the same catch. It delays the
                // next poll by 500 ms instead of ending the loop.
                IncomingMessage(this, e);
            } catch {
                // In the case of any failure, sleep 0.5 s a poll again after wake up
                Thread.Sleep(500);
            }
        }
        
        // Only in the case of cancel - set connected to false
        this.IsConnected = false;
    }

    /// <summary>
    /// Create web request (used to all method calls)
    /// </summary>
    /// <param name="signalRMethod">Signalr methods</param>
    /// <param name="message">Get or Post parameters -  incomming</param>
    /// <returns>Web server response</returns>
    private string CreateWebRequest(RequestSignalRMethod signalRMethod, string message) {
        if (_conn.HubName == "")
            throw new ArgumentNullException("You must specify a hubname.");

        // Only send is posted. Every other command, poll included, is a GET.
        RequestMethod rm = signalRMethod == RequestSignalRMethod.send ?
            RequestMethod.POST : RequestMethod.GET;

        // connectionData is a JSON array of one object with a "name" key, already percent-encoded
        // around the hub name. The hub name is spliced in as it stands, without UrlEncode.
        string data = "?clientProtocol=1.4&connectionData=%5B%7B%22name%22%3A%22" + _conn.HubName + "%22%7D%5D";

        // Check for conection token
        if (_conn.ConnectionToken != null)
            data += "&connectionToken=" + UrlEncoder.UrlEncode(_conn.ConnectionToken) + "&transport=longPolling";
        

        // The message is appended to the query string here, URL-encoded. For send it is also posted
        // in the body below, so it travels both ways.
        if (message != null)
            data += "&" + UrlEncoder.UrlEncode(message);

        string url = _conn.Url + "/";

        switch (signalRMethod) {
            case RequestSignalRMethod.connect:
                url += "connect";
                break;
            case RequestSignalRMethod.negotiate:
                url += "negotiate";
                break;
            case RequestSignalRMethod.ping:
                url += "ping";
                break;
            case RequestSignalRMethod.poll:
                url += "poll";
                break;
            case RequestSignalRMethod.send:
                url += "send";
                break;
            case RequestSignalRMethod.start:
                url += "start";
                break;
        }

        url += data;

        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
        switch (rm) {
            case RequestMethod.GET:
                req.Method = "GET";
                break;
            case RequestMethod.POST:
                req.Method = "POST";
                break;
        }

        // ContentLength must be set before GetRequestStream opens the body. The body is "data="
        // followed by the URL-encoded JSON, and it is written as UTF-8.
        if (message != null) {
            // prepare for POST, insert message into data variable
            data = "data=" + UrlEncoder.UrlEncode(message);
            // Create POST data and convert it to a byte array.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(data);
            // Set the ContentLength property of the WebRequest.

            req.ContentLength = bytes.Length;
            req.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
            Stream os = req.GetRequestStream();
            // Request.
            try {
                os.Write(bytes, 0, bytes.Length);
            } finally {
                if (os != null) {
                    os.Dispose();
                }
            }
        }

        // get the response from the server and return the string.
        string responseString = "";
        
        // The response is read whole into memory. A long poll blocks here until the server answers
        // or the request fails.
        using (HttpWebResponse response = (HttpWebResponse)req.GetResponse()) {
            Stream streamResponse = response.GetResponseStream();
            StreamReader streamRead = new StreamReader(streamResponse);
            responseString = streamRead.ReadToEnd();
            streamRead.Close();
            streamResponse.Close();
        }

        return responseString;

    }

    /// <summary>
    /// SignalR method connect. It is called immediately after the client has determined the chosen transport.
    /// </summary>
    /// <returns></returns>
    private bool Connect() {
        try {
            string result = CreateWebRequest(RequestSignalRMethod.connect, null);
            // Success means the "S" value reads "1". A missing key or bad JSON gives false.
            Hashtable o = JsonUtil.DeserializeHashTable(result);

            return o["S"].ToString() == "1";
        } catch {
            return false;
        }
    }

    /// <summary>
    /// SignalR method negotiate. Negotiates the transport with the server based on the supported client transports.
    /// </summary>
    /// <returns></returns>
    private bool Negotiate() {
        try {
            string result = CreateWebRequest(RequestSignalRMethod.negotiate, null);

            Hashtable o = JsonUtil.DeserializeHashTable(result);
            
            // A reply without either key throws, and the method returns false.
            _conn.ConnectionToken = o["ConnectionToken"].ToString();
            _conn.ConnectionId = o["ConnectionId"].ToString();


            return true;
        } catch {
            return false;
        }
    }

    /// <summary>
    /// SignalR method to start
    /// </summary>
    /// <returns></returns>
    private bool Start() {
        try {
            string result = CreateWebRequest(RequestSignalRMethod.start, null);

            Hashtable o = JsonUtil.DeserializeHashTable(result);

            // Only the exact text "started" counts as success.
            return o["Response"].ToString() == "started";
        } catch {
            return false;
        }
    }

    /// <summary>
    /// Definition of signake classes
    /// </summary>
    #region Object definitions

    /// <summary>
    /// Defines the HTTP methods which may be used when communicating with a SignalR endpoint
    /// </summary>
    public enum RequestMethod
    {
        /// <summary>
        /// Defines the HTTP GET method
        /// </summary>
        GET,
        /// <summary>
        /// Defines the HTTP POST method
        /// </summary>
        POST,
    }

    /// <summary>
    /// Signalr request method 
    /// </summary>
    public enum RequestSignalRMethod
    {
        /// <summary>
        /// connect command
        /// </summary>
        connect,
        /// <summary>
        /// start command
        /// </summary>
        start,
        /// <summary>
        /// negotiate command
        /// </summary>
        negotiate,
        /// <summary>
        /// poll command
        /// </summary>
        poll,
        /// <summary>
        /// send command
        /// </summary>
        send,
        /// <summary>
        /// ping command
        /// </summary>
        ping,
    }

    /// <summary>
    /// A set of JSON messages that map to the hub's methods. 
    /// </summary>
    public class RemoteGenericMethod2 {
        /// <summary>
        /// Hub name
        /// </summary>
        public string H;
        /// <summary>
        /// Method name
        /// </summary>
        public string M;
        /// <summary>
        /// Method parameters
        /// </summary>
        public string[] A;
        /// <summary>
        /// Invokation id.
        /// </summary>
        public int I;

        /// <summary>
        /// Constructor to set all properties
        /// </summary>
        /// <param name="HubName"></param>
        /// <param name="MethodName"></param>
        /// <param name="MethodParameters"></param>
        public RemoteGenericMethod2(string HubName, string MethodName, string[] MethodParameters) {
            H = HubName;
            M = MethodName;
            A = MethodParameters;
            I = 0;
        }
    }

    /// <summary>
    /// JSON message mapping to a hub method with a single object parameter
    /// </summary>
    public class RemoteGenericMethod {
        public string H;
        public string M;
        public object[] A;
        public int I;

        public RemoteGenericMethod(string HubName, string MethodName, object MethodParameters) {
            H = HubName;
            M = MethodName;
            A = new object[] { MethodParameters };
            I = 0;
        }
    }

    /// <summary>
    /// Simple class to hold connection details
    /// </summary>
    public class SignalrConnection {
        public string Url;
        public string ConnectionToken;
        public string ConnectionId;
        public string HubName;
    }

    /// <summary>
    /// Json serialization/deserialize util
    /// </summary>
    public class JsonUtil {
        /// <summary>
        /// Deserialize method simple response
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static Messages.ResponseSimple DeserializeBasicResponse(string json) {
            Hashtable responseItem = (Hashtable)JsonSerializer.DeserializeString(json);
            return new Messages.ResponseSimple(responseItem["R"],responseItem["I"]);
        }

        /// <summary>
        /// Deserialize method generic response
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static Messages.IncomingMessage DeserializeGenericMessage(string json) {
            // Only the first entry of M is read, and only the first element of its A array. That
            // element must itself be an array of objects. Any missing key or different shape
            // throws.
            Messages.IncomingMessage o = new Messages.IncomingMessage();

            Hashtable responseItem = (Hashtable)JsonSerializer.DeserializeString(json);
            o.MessageID = responseItem["C"].ToString();
            ArrayList arr = (ArrayList)responseItem["M"];
            Hashtable ri = (Hashtable)arr[0];
            o.HubName = ri["H"].ToString();
            o.MessageName = ri["M"].ToString();
            ArrayList dataArr = (ArrayList)((ArrayList)ri["A"])[0];
            // With the test payload, Data holds five hashtables, one per Id, and MessageID is the
            // whole C string.
            o.Data = (Hashtable[])dataArr.ToArray(typeof(Hashtable));
            
            return o;
           
        }

        /// <summary>
        /// Construct JSON from POCO object
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static String Serialize(object obj) {
            String json = "";
            Type objType = obj.GetType();
            // Fields come out in the order GetFields reports them. Null fields are left out, and
            // an object with no set fields gives "{}".
            FieldInfo[] fields = objType.GetFields();
            foreach (FieldInfo fi in fields) {
                object value = fi.GetValue(obj);
                if (value != null) {
                    // Example: RemoteGenericMethod("hub","Go",5) gives
                    // {"H":"hub","M":"Go","A":[5],"I":0}.
                    json += "\"" + fi.Name + "\":" + JsonEncode(value) + ",";
                }
            }
            if (json.Length > 0) {
                json = json.Substring(0, json.Length - 1); //remove last comma
            }
            json = "{" + json + "}";
            return json;
        }

        /// <summary>
        /// A helper method to serizalize POCO object into JSON string
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string JsonEncode(Object value) {
            if (value == null) {
                return "null";
            }
            Type objType = value.GetType();
            string Name = value.GetType().Name;
            // An enum's type name is its own name, so enums are detected through the base type
            // before the switch.
            if (objType.BaseType.Name == "Enum") {
                Name = "Enum";
            }
            String json = "";
            switch (Name) {
                case "String":
                    // Backslashes, double quotes and line breaks are escaped.
                    json = "\"" + StringReplace(StringReplace(StringReplace(StringReplace(value.ToString(), "\\", "\\\\"), "\"", "\\\""), "\r", "\\r"), "\n", "\\n") + "\"";
                    break;
                case "Int32":
                case "Int64":
                case "Single":
                case "Double":
                case "Decimal":
                    // A comma is turned into a dot, so a decimal printed as "1,5" is sent as 1.5.
                    json = StringReplace(StringReplace(value.ToString(), ",", "."), "\"", "\\\"");
                    break;
                case "Enum":
                    // Enums are sent as quoted numbers. For example, a member with value 2 becomes
                    // "2".
                    json = "\"" + ((Int32)value).ToString() + "\"";
                    break;
                case "DateTime":
                    json = "\"" + value.ToString() + "\"";
                    break;
                // Booleans are written as quoted text, not as JSON true or false.
                case "Boolean":
                    json = "\"" + value.ToString() + "\"";
                    break;
                // Only string and object arrays are listed here. Other array types fall to default
                // and are serialized through their fields.
                case "String[]":
                case "Object[]":
                    Object[] values = (Object[])value;
                    foreach (Object valueInArray in values) {
                        json += JsonEncode(valueInArray) + ",";
                    }
                    if (json.Length > 0) {
                        json = json.Substring(0, json.Length - 1); //remove last comma
                    }
                    json = "[" + json + "]";
                    break;
                default:
                    // Any other type is written as a nested object from its public fields.
                    json = Serialize(value);
                    break;
            }
            return json;
        }

        /// <summary>
        /// Replace all occurrences of a string
        /// </summary>
        /// <param name="value"></param>
        /// <param name="find"></param>
        /// <param name="replace"></param>
        /// <returns></returns>
        private static string StringReplace(string value, string find, string replace) {
            StringBuilder sb = new StringBuilder(value);
            return sb.Replace(find, replace).ToString();
        }

        /// <summary>
        /// Deserilize hastable
        /// </summary>
        /// <param name="json">input json</param>
        /// <returns>Hashtable</returns>
        internal static Hashtable DeserializeHashTable(string json) {
            // Top-level JSON that is not an object makes this cast throw. The callers turn that
            // into false.
            return (Hashtable)JsonSerializer.DeserializeString(json);
        }
    }

    /// <summary>
    /// Messages package. Defined generic incomming message and simple response message.
    /// </summary>
    public class Messages {

        public class IncomingMessage {
            public string MessageID;
            public string HubName;
            public string MessageName;
            public Hashtable[] Data;
        }


        [Serializable]
        public class ResponseSimple {
            /// <summary>
            /// Invoke result
            /// </summary>
            public bool Result;
            /// <summary>
            /// Message id returned by the server
            /// </summary>
            public string MessageId;

            /// <summary>
            /// If the Result cast fails, the MessageId cast is skipped, so MessageId stays null.
            /// </summary>
            public ResponseSimple(Object Result, Object MessageID) {
                try {
                    this.Result = (bool)Result;
                    MessageId = (string)MessageID;
                } catch {
                    this.Result = false;
                }
            }
        }
    }

    /// <summary>
    /// Event Agrument for handling incomming messages
    /// </summary>
    public class IncomingMessageEventArgs : Microsoft.SPOT.EventArgs {
        private Messages.IncomingMessage message;
        public Messages.IncomingMessage Message {
            get { return message; }
            set { message = value; }
        }
    }

    /// <summary>
    /// Url encoding class
    /// </summary>
    public class UrlEncoder {
        /// <summary>
        /// A null input returns null. Letters, digits and - . _ ~ are kept, and every other char
        /// becomes % plus two hex digits for each of its UTF-8 bytes.
        /// </summary>
        public static string UrlEncode(string s) {
            if (s == null)
                return null;
            string str = String.Empty;
            for (int i = 0; i < s.Length; i++) {
                if (ShouldEncodeChar(s[i]))
                    foreach (byte b in Encoding.UTF8.GetBytes(char.IsHighSurrogate(s[i]) && i + 1 < s.Length ? s.Substring(i++, 2) : s[i].ToString())) str += '%' + ByteToHex(b);
                else
                    str += s[i];
            }
            return str;
        }

        private static bool ShouldEncodeChar(char c) {
            if ('0' <= c && c <= '9')
                return false;
            if ('A' <= c && c <= 'Z')
                return false;
            if ('a' <= c && c <= 'z')
                return false;

            switch (c) {
                case '-':
                case '.':
                case '_':
                case '~':
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The result is always two uppercase digits. For example, 0x3A gives "3A" and 0x05 gives
        /// "05".
        /// </summary>
        public static string ByteToHex(byte b) {
            
            int low = b & 0x0f;
            int high = (b & 0xf0) >> 4;

            
            return new string(new char[] { "0123456789ABCDEF"[high],
                                           "0123456789ABCDEF"[low]});
        }
    }

    #endregion
}

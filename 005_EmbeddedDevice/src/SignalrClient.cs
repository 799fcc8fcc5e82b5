/*
 * Talks to a SignalR hub over the long-polling transport from a .NET Micro Framework device.
 * ClientInit runs negotiate, connect and start through CreateWebRequest. CreateWebRequest builds
 * each URL from the shared SignalrConnection and returns the response body, or "" on failure.
 * Negotiate stores the connection token that every later request carries. A listener thread then
 * loops over long polls, each on a thread of its own, and turns replies into IncomingMessage
 * events through JsonUtil. Hub methods are called through CallGenericRemoteMethod, which
 * serializes a RemoteGenericMethod with JsonUtil's reflection serializer and posts it form-encoded
 * through UrlEncoder.
 */
using System;
using System.Collections;
using System.Net;
using System.Reflection;
using System.Text;
using System.IO;
using System.Threading;
using Json.NETMF;
using Microsoft.SPOT;
using EventArgs = Microsoft.SPOT.EventArgs;

public class SignalrClient
{
    /// <summary>
    /// Signature of IncomingMessage handlers; they run on the listener thread, one message at a
    /// time.
    /// </summary>
    public delegate void IncomingMessageHandler(object sender, IncomingMessageEventArgs message);
    /// <summary>
    /// Each value is appended to the base URL as the path segment of the same name in
    /// CreateWebRequest; only send goes out as POST, the rest as GET.
    /// </summary>
    public enum RequestSignalRMethod
    {
        connect, reconnect, start, negotiate, poll, send, ping
    }
    public enum RequestMethod
    {
        GET, POST
    }

    /// <summary>
    /// Shared connection state: the constructor fills Url, HubName and AuthToken, Negotiate adds
    /// ConnectionToken and ConnectionId, and CreateWebRequest reads them for every request.
    /// </summary>
    private SignalrConnection _conn = new SignalrConnection();
    /// <summary>
    /// Read by the listener loop before each poll, so setting it ends the loop only after the poll
    /// in progress has finished.
    /// </summary>
    private bool IsCanceled { get; set; }
    /// <summary>
    /// False makes the next long poll go out as reconnect; CallRemoteLongPollRequest sets it true
    /// and a failed poll sets it back to false. The listener and poll threads both read and write
    /// it.
    /// </summary>
    private bool IsConnected { get; set; }

    /// <summary>
    /// Only stores the settings; nothing is sent until ClientInit. An empty HubName makes every
    /// request throw in CreateWebRequest.
    /// </summary>
    public SignalrClient(string BaseURL, string HubName, string AuthToken)
    {
        _conn.Url = BaseURL;
        _conn.HubName = HubName;
        _conn.AuthToken = AuthToken;
    }

    /// <summary>
    /// Zavola metodu serveru s Hubem a predanymi parametry
    /// 
    /// Priklad: SignalrMFClient.RemoteGenericMethod2 RemoteMessage = new SignalrMFClient.RemoteGenericMethod2("DeviceHub", "ReceivedFromApplication1", new string[] { "testik", "testik2" } );
    /// string result = SignalrClient.CallGenericRemoteMethod("Received", new object[] { "testik" });
    /// </summary>
    /// <param name="MethodName"></param>
    /// <param name="Params"></param>
    /// <returns></returns>
    public Messages.ResponseSimple CallGenericRemoteMethod(string MethodName, params object[] Params)
    {
        // The params array becomes the hub call's argument list as is, so each element is one
        // argument.
        RemoteGenericMethod RemoteMessage = new RemoteGenericMethod(_conn.HubName, MethodName, Params);
        string serializedMessage = JsonUtil.Serialize(RemoteMessage);
        string result = CreateWebRequest(RequestSignalRMethod.send, serializedMessage);
        return JsonUtil.DeserializeBasicResponse(result);
    }

    /// <summary>
    /// A string[] converts to object[] through array covariance, so RemoteGenericMethod's array
    /// constructor is chosen and each string is one argument, encoded through the String[] case of
    /// JsonEncode.
    /// </summary>
    public Messages.ResponseSimple CallGenericRemoteMethod(string MethodName, string[] Params)
    {
        RemoteGenericMethod RemoteMessage = new RemoteGenericMethod(_conn.HubName, MethodName, Params);
        string serializedMessage = JsonUtil.Serialize(RemoteMessage);
        string result = CreateWebRequest(RequestSignalRMethod.send, serializedMessage);
        return JsonUtil.DeserializeBasicResponse(result);
    }

    /// <summary>
    /// <example>
    /// <code>
    /// Priklad:
    /// string result = SignalrClient.CallGenericRemoteMethod("Received", new string[] { "testik", "testik2" });
    /// </code>
    /// </example>
    /// </summary>
    /// <param name="MethodName">Jmeno metody</param>
    /// <param name="Params">Pole predavanych parametru</param>
    public Messages.ResponseSimple CallGenericRemoteMethod(string MethodName, object Params)
    {
        // Params is wrapped in a one-element array, so the whole object is sent as a single hub
        // argument, written field by field if it is not a simple type.
        RemoteGenericMethod RemoteMessage = new RemoteGenericMethod(_conn.HubName, MethodName, Params);
        string serializedMessage = JsonUtil.Serialize(RemoteMessage);
        Debug.Print("SEND-> " + serializedMessage);
        string result = CreateWebRequest(RequestSignalRMethod.send, serializedMessage);
        Debug.Print("RECEIVED-> " + result);
        return JsonUtil.DeserializeBasicResponse(result);
    }

    /// <summary>
    /// Zavola non-blocking call na Poll metodu server. Ta pak ceka dokud neni neco publikovanou v SignalR hubu.
    /// </summary>
    /// <returns>Zprava pri eventu na signalR Hub</returns>
    private string CallRemoteLongPollRequest(bool reconnect = false)
    {
        try
        {
            // A reconnect marks the client connected before it is sent, so the next request is a
            // plain poll unless the poll thread resets the flag after a failure.
            if (reconnect)
            {
                IsConnected = true;
            }
            
            // A poll gets an 8 s HTTP timeout instead of the default 25 s. When it expires,
            // CreateWebRequest returns "" and the listener reconnects after a pause.
            return CreateWebRequest(reconnect ? RequestSignalRMethod.reconnect : RequestSignalRMethod.poll, null, 8);
        }
        catch (Exception)
        {
            // An empty string is what the listener takes as a lost connection.
            return "";
        }
    }


    #region public metody prace s klientem
    /// <summary>
    /// Inicializuje klienta
    /// </summary>
    /// <returns>bool uspesnosti</returns>
    public bool ClientInit()
    {
        try
        {
            // Negotiate must succeed first, because its ConnectionToken is what adds the token and
            // longPolling transport to the query of every later request.
            if (Negotiate())
            {
                // The results of Connect and Start are not checked; only a failed negotiation
                // makes ClientInit return false.
                Connect();
                Start();
            
                //zasunu na pureThread, aby se mi nepropisoval do ThreadPoolu (AutoResetThread)
                Thread IncomingMessageListenerThread = new Thread(ClientStartListening);
                // Each ClientInit call starts another listener thread, and all of them share one
                // IsCanceled flag, which a new start clears after an earlier cancel.
                IsCanceled = false;
                // ClientInit returns true without waiting; an exception in the listener, such as
                // the one for a missing IncomingMessage handler, is thrown on that thread and
                // never reaches the catch below.
                IncomingMessageListenerThread.Start();

                return true;
            }
            else
            {
                // Thrown only to reach the catch below, which turns it into false.
                throw new Exception("CONNECTION: Negotiation to HUB API failed");
            }
        }
        catch
        {
            return false;
        }
    }
    /// <summary>
    /// Only raises the flag. The listener sees it at the top of its next pass, so a poll already
    /// running (up to 8 s, plus 5 s after a failure) finishes first and may still raise one event.
    /// </summary>
    public void CancelConnectionAsync()
    {
        IsCanceled = true;
    }
    //predpokladam jen jeden consumer, uvidi se
    /// <summary>
    /// Listener incoming messaages (non-blocking event threaded)
    /// </summary>
    public event IncomingMessageHandler IncomingMessage;
    /// <summary>
    /// Non blocking notification to Hub server with message parameter
    /// </summary>
    private void ClientStartListening()
    {
        // A listener exits at once when IsConnected is true, as it is once an earlier listener has
        // sent its first poll.
        if (IsConnected)
            return;
        //nemam listener eventu -> chyba
        if (IncomingMessage == null)
        {
            // Checked once before the loop; the event is raised further down with no further null
            // check.
            throw new NullReferenceException("Event IncomingMessage is not assigned");
        }

        //hlavni smycka
        while (!IsCanceled)
        {

            // Fresh event arguments and an empty json for each poll, so a failed poll leaves json
            // empty and raises no event.
            IncomingMessageEventArgs args = new IncomingMessageEventArgs();
            string json = "";
            //volani remote non-blocking metody pres LONG POLL timeoutem
            // process parameter = true pokud opetovne prihlaseni (reconnect)
            Thread WaitingMessagesThread = new Thread(() =>
            {
                try
                {

                    Debug.Print("LONGPOLL START:" + DateTime.Now.ToString());
                    // !IsConnected selects reconnect on the first pass, since IsConnected starts
                    // false, and after any failed poll; otherwise a plain poll is sent.
                    json = CallRemoteLongPollRequest(!this.IsConnected);
                    Debug.Print("LONGPOLL Received-> " + json);
                    // A poll that failed or timed out comes back as "", which no answer of the
                    // server is, so the connection is taken as lost.
                    if (json == "") throw new WebException("No response to the poll");
                }
                catch (Exception ex)
                {
                    Debug.Print("LONGPOLL TERMINATED:" + DateTime.Now.ToString() + " " + ex.Message);
                    Debug.Print("Trying to reconnect");
                    // The pause runs on the poll thread, so the listener stays in its Join loop
                    // and the next reconnect starts about 5 s after the failure.
                    Thread.Sleep(5000);
                    this.IsConnected = false; // make reconnect after 5s
                }
            });

            WaitingMessagesThread.Start();
            // Joins in 1 s slices until the poll thread ends; IsCanceled is not looked at in
            // between.
            do
            {
                //čekám na thread se zpožděním 1s
            } while (!WaitingMessagesThread.Join(1000));

            // "" means failure, so only real replies are parsed; a reply whose M array is empty
            // still raises the event, with only MessageID set.
            if (json != null && json != "")
            {
                // The handler runs on this thread right after parsing, and the next poll is not
                // sent until it returns.
                args.Message = JsonUtil.DeserializeGenericMessage(json);

                //vyvola event onIncomingMessage v klientovi (instanci)
                IncomingMessage(this, args);
            }
        };

        // Cleared on the way out so that a listener started by a later ClientInit does not return
        // at once and begins with a reconnect.
        this.IsConnected = false;
        return;
    }

    #endregion

    #region Http Requests
    /// <summary>
    /// Creates a request and handles the response.
    /// </summary>
    /// <param name="signalRMethod">SignalR Method</param>
    /// <param name="message">The message to send.</param>
    /// <param name="timeout">Timeout in seconds.</param>
    /// <returns></returns>
    private string CreateWebRequest(RequestSignalRMethod signalRMethod, string message, int timeout = 25)
    {
        //kontrola connection jsou done
        if (_conn.HubName == "")
            throw new ArgumentNullException("You must specify a hubname.");

        // The hub name check above sits outside the try, so an empty name throws to the caller
        // instead of returning "".
        RequestMethod method = ((signalRMethod == RequestSignalRMethod.send) ? RequestMethod.POST : RequestMethod.GET);

        // The connectionData value is already percent-encoded around the hub name, which is
        // inserted as given; it and clientProtocol go on every request.
        string options = @"?clientProtocol=1.4&connectionData=%5B%7B%22name%22%3A%22" + _conn.HubName + "%22%7D%5D";
        // Token and transport are added only after Negotiate has stored a token, so the negotiate
        // request itself goes out without them.
        if (_conn.ConnectionToken != null)
            options += "&connectionToken=" + UrlEncoder.UrlEncode(_conn.ConnectionToken) + "&transport=longPolling";
        // A slash, the path segment chosen below and the query string follow the base URL in that
        // order, for example base + "/poll" + options.
        string reqUrl = _conn.Url + "/";

        switch (signalRMethod)
        {
            case RequestSignalRMethod.connect:
                reqUrl += "connect";
                break;
            case RequestSignalRMethod.reconnect:
                reqUrl += "reconnect";
                break;
            case RequestSignalRMethod.negotiate:
                reqUrl += "negotiate";
                break;
            case RequestSignalRMethod.ping:
                reqUrl += "ping";
                break;
            case RequestSignalRMethod.poll:
                reqUrl += "poll";
                break;
            case RequestSignalRMethod.send:
                reqUrl += "send";
                break;
            case RequestSignalRMethod.start:
                reqUrl += "start";
                break;
        }

        reqUrl += options;

        HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(reqUrl);
        {
            try
            {
                // The auth token travels as a cookie on every request, negotiate included.
                httpReq.Headers.Add("Cookie", ".ASPXauth=" + _conn.AuthToken);
                // Seconds to milliseconds: the default 25 gives 25000 ms, and a poll's 8 gives
                // 8000 ms.
                httpReq.Timeout = timeout * 1000;
                httpReq.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
                
                switch (method)
                {
                    case RequestMethod.GET:
                        httpReq.Method = "GET";
                        break;
                    case RequestMethod.POST:
                        httpReq.Method = "POST";
                        break;
                }
                //odesilame
                if (message != null)
                {
                    //debug
                    Debug.Print("WEBREQUEST: " + reqUrl + "\r\nSEND: " + message);
                    //kodovani text
                    message = "data=" + UrlEncoder.UrlEncode(message);

                    // The body is "data=" plus the percent-encoded JSON, so only ASCII remains and
                    // the UTF-8 byte count equals the character count; ContentLength is set from
                    // it before the stream is opened.
                    byte[] send_buffer = System.Text.Encoding.UTF8.GetBytes(message);
                    httpReq.ContentLength = send_buffer.Length;

                    //natvrdo UTF8 encoding
                    using (Stream newStream = httpReq.GetRequestStream())
                    {
                        newStream.Write(send_buffer, 0, send_buffer.Length);
                        newStream.Close();
                    }
                    
                }

                // Stays "" if the body is empty, so to callers an empty reply looks the same as a
                // failed request.
                string webResponse = "";
                //ziskani response streamu
                using (HttpWebResponse httpRes = (HttpWebResponse)httpReq.GetResponse())
                {
                    try
                    {
                        Stream streamResponse = httpRes.GetResponseStream();
                        //readuju response ze streamu
                        StreamReader sr = new StreamReader(streamResponse);
                        StringBuilder sb = new StringBuilder();
                        // Read in 1024-char chunks until Read returns 0, the end of the stream.
                        char[] buffer = new char[1024];

                        int bytes = sr.Read(buffer, 0, buffer.Length);
                        while (bytes > 0)
                        {
                            sb.Append(new string(buffer, 0, bytes));
                            bytes = sr.Read(buffer, 0, buffer.Length);
                        }

                        webResponse = sb.ToString();
                        Debug.Print("WEBRESPONSE:\r\n" + webResponse);
                        sr.Close();
                        streamResponse.Close();
                    }
                    catch (Exception ex)
                    {
                        // Rethrown as a WebException and caught by the outer catch, so a read
                        // failure also ends in "" being returned.
                        throw new WebException("Vzdaleny server nevratil zadna data: " + ex.Message);
                    }
                }
                return webResponse;
            }
            catch (Exception httpex)
            {
                // Any failure inside the try, timeouts included, is logged and reported as ""
                // rather than thrown.
                Debug.Print("EXCEPTION CreateWebRequest() " + httpex.Message);
                Debug.Print("-----------------------------");
                //vratim zpet prazdny string pri chybe celeho web requestu
                return "";
            }
        }
    }

    #endregion

    #region bubble staff processes

    /// <summary>
    /// Hub nema nastavenou autorizaci -> odpovida to "0", takze neni nutno ani delat
    /// </summary>
    /// <returns></returns>
    private bool Connect()
    {
        try
        {
            string webResponse = CreateWebRequest(RequestSignalRMethod.connect, null);
            Hashtable response = JsonUtil.DeserializeHashTable(webResponse);
            
            // The reply must have S equal to "1"; a missing S gives a null reference, which the
            // catch turns into false.
            return (response["S"].ToString() == "1");
        }
        catch
        {
            return false;
        }
    }

    private bool Negotiate()
    {
        try
        {
            string webResponse = CreateWebRequest(RequestSignalRMethod.negotiate, null); //CreateWebRequest() - kontroluje se već tady že žádný HubName není
            Hashtable response = JsonUtil.DeserializeHashTable(webResponse);
            
            // Stores the token and id that every later request depends on; a reply lacking either
            // key throws on ToString, and the method returns false.
            _conn.ConnectionToken = response["ConnectionToken"].ToString();
            _conn.ConnectionId = response["ConnectionId"].ToString();
            return true;
        }
        catch
        {
            return false;
        }
    }

    private bool Start()
    {
        try
        {
            string webResponse = CreateWebRequest(RequestSignalRMethod.start, null);
            Hashtable response = JsonUtil.DeserializeHashTable(webResponse);
            // Succeeds only when Response is "started"; any other reply, or a missing key, gives
            // false.
            return (response["Response"].ToString() == "started");
        }
        catch
        {
            return false;
        }
    }

    #endregion
    /// <summary>
    /// Struktury serializace zprav pro signalR
    /// </summary>
    public class Messages
    {
        //struktura pro prijate nove zpravy z hubu
        public class IncomingMessage
        {
            /// <summary>
            /// Filled from the C value of a poll reply.
            /// </summary>
            public string MessageID;
            public string HubName;
            public string MessageName;
            /// <summary>
            /// Set only when the single argument is a list, each element of which must be a JSON
            /// object.
            /// </summary>
            public Hashtable[] Table;         //param 1
            /// <summary>
            /// Set to the single non-list argument, or to the whole argument list when there are
            /// two or more.
            /// </summary>
            public object ResultValue;        //param 2
        }

        //odpovedi na generickou zpravu send v hubu
        [Serializable]
        public class ResponseSimple
        {
            public object Result;
            public string MessageId;
            /// <summary>
            /// MessageID must be a string or null; any other type, such as a number from the
            /// parser, fails the cast, so Result becomes false and MessageId stays null.
            /// </summary>
            public ResponseSimple(object Result, object MessageID)
            {
                try
                {
                    this.Result = Result;
                    this.MessageId = (string)MessageID;
                }
                catch
                {
                    this.Result = false;
                }
            }
        }
    }

    /// <summary>
    /// Argument pro asynchronní (event) přijmutí zprávy na klienta ze SignalR serveru
    /// </summary>
    public class IncomingMessageEventArgs : EventArgs
    {
        private Messages.IncomingMessage _message;
        public Messages.IncomingMessage Message
        {
            get { return _message; }
            set { _message = value; }
        }
    }
    /// <summary>
    /// Reprezentant pro serializaci daneho volani bez parametru na server
    /// </summary>
    public class RemoteGenericMethod2
    {
        public string H;
        public string M;
        public string[] A;
        /// <summary>
        /// An int, which JsonEncode writes as the quoted string "0".
        /// </summary>
        public int I = 0;

        public RemoteGenericMethod2(string HubName, string MethodName, string[] MethodParameters)
        {
            H = HubName;
            M = MethodName;
            A = MethodParameters;
            I = 0;
        } 
    }

    /// <summary>
    /// Reprezentant pro serializaci daneho volani bez parametru na server
    /// </summary>
    public class RemoteGenericMethod
    {
        public string H;
        public string M;
        public object[] A;
        /// <summary>
        /// A long, which JsonEncode writes quoted, so every call goes out with "I":"0".
        /// </summary>
        public long I = 0;

        /// <summary>
        /// Wraps the single value so A always holds an argument list; a null value gives a list
        /// with one null, encoded as null.
        /// </summary>
        public RemoteGenericMethod(string HubName, string MethodName, object MethodParameters)
        {
            H = HubName;
            M = MethodName;
            A = new object[]{ MethodParameters };
            I = 0;
        }
        /// <summary>
        /// Keeps the caller's array as the argument list; a null array leaves A null, and Serialize
        /// then omits the A key.
        /// </summary>
        public RemoteGenericMethod(string HubName, string MethodName, object[] MethodParameters)
        {
            H = HubName;
            M = MethodName;
            A = MethodParameters;
            I = 0;
        } 
    }
    public class SignalrConnection
    {
        /// <summary>
        /// CreateWebRequest appends "/" to Url, so a base ending in a slash gives a double slash in
        /// the path.
        /// </summary>
        public string Url;
        /// <summary>
        /// Null until Negotiate succeeds; CreateWebRequest adds the token and transport to the
        /// query only when this is set.
        /// </summary>
        public string ConnectionToken;
        public string ConnectionId;
        public string HubName;
        public string AuthToken;
    }
    /// <summary>
    /// JSON seriazlizer nad JSON .NETMF knihovnou
    /// </summary>
    public class JsonUtil
    {
        public static Messages.ResponseSimple DeserializeBasicResponse(string json)
        {
            Hashtable response = (Hashtable)JsonSerializer.DeserializeString(json);
            return new Messages.ResponseSimple(response["R"], response["I"]);
        }
        /// <summary>
        /// C becomes MessageID, and only the first entry of the M array is read; later entries in
        /// the same reply are dropped.
        /// </summary>
        public static Messages.IncomingMessage DeserializeGenericMessage(string json)
        {
            Messages.IncomingMessage m = new Messages.IncomingMessage();

            // The parse and cast sit outside the try, so their exceptions reach the caller, while
            // anything thrown after this point is caught below.
            Hashtable ht = (Hashtable)JsonSerializer.DeserializeString(json);
            try
            {
                m.MessageID = ht["C"].ToString();
                // A reply with an empty M list carries no hub message, and m is returned with only
                // MessageID set.
                if (((ArrayList)ht["M"]).Count == 0) return m;
                Hashtable items = (Hashtable)((ArrayList)ht["M"])[0];

                if (items["H"] != null)
                    m.HubName = items["H"].ToString();
                if (items["M"] != null)
                    m.MessageName = items["M"].ToString();


                // True for any entry with keys; a missing A key makes al null, and al.Count then
                // throws into the catch.
                if (items.Count > 0)
                {
                    ArrayList al = (ArrayList) items["A"];
                    // Example: A = [[{..},{..}]] gives a Table of two Hashtables, A = [5] gives
                    // ResultValue 5, A = [1, 2] gives the whole list, and A = [] gives null.
                    if (al.Count == 1)
                    {
                        string typeOfValue = al[0].GetType().Name;
                        switch (typeOfValue)
                        {
                            case("ArrayList") :
                            {
                                // Every element of the inner list must be a Hashtable, or ToArray
                                // throws and the catch runs.
                                m.Table = (Hashtable[])((ArrayList)((ArrayList)items["A"])[0]).ToArray(typeof(Hashtable));
                                break;
                            }
                            default:
                            {
                                m.ResultValue = al[0];
                                break;
                            }

                        }
                    }
                    else if (al.Count > 1)
                    {
                        m.ResultValue = al;
                    }
                    else
                    {
                        m.ResultValue = null;
                    }
                }
                else
                {
                    m.ResultValue = null;
                }

                return m;
            }
            catch (Exception ex)
            {
                Debug.Print("DeserializeGenericMessage - chyba: " + ex.Message + "\njson: " + json);
                // The exception text is put in HubName and the partly filled m is returned, so
                // HubName then holds error text rather than a hub name.
                m.HubName = ex.Message;
                return m;
            }
        }

        /// <summary>
        /// Recursively serialize the specified data.
        /// </summary>
        /// <param name="obj">Object to serialize.</param>
        /// <returns></returns>
        public static string Serialize(object obj)
        {
            // Example: a RemoteGenericMethod with hub "Hub", method "Go" and argument "x" becomes
            // {"H":"Hub","M":"Go","A":["x"],"I":"0"}, its keys in the order GetFields returns
            // them.
            string output = "";

            Type objType = obj.GetType();

            switch (objType.Name)
            {
                case ("ArrayList"):
                    // Items of a top-level ArrayList go through Serialize, not JsonEncode, so each
                    // is written as an object of its public fields.
                    foreach (object item in (ArrayList)obj)
                    {
                        output += Serialize(item) + ",";
                    }

                    // Drops the trailing comma; an empty list gives [].
                    if (output.Length > 0)
                        output = output.Substring(0, output.Length - 1);

                    output = "[" + output + "]";

                    break;
                default:
                    // Only public fields are written, not properties, and a field holding null is
                    // left out entirely.
                    FieldInfo[] fields = objType.GetFields();
                    foreach (FieldInfo field in fields)
                    {
                        object value = field.GetValue(obj);

                        if (value != null)
                            output += "\"" + field.Name + "\":" + JsonEncode(value) + ",";
                    }

                    if (output.Length > 0)
                        output = output.Substring(0, output.Length - 1);

                    output = "{" + output + "}";
                    break;
            }

            return output;
        }

        /// <summary>
        /// Encode a string for Json use.
        /// </summary>
        /// <param name="value">The string value to encode.</param>
        /// <returns></returns>
        private static string JsonEncode(object value)
        {
            // Reached by null array elements; null fields never get here, because Serialize skips
            // them.
            if (value == null)
                return "null";

            Type valueType = value.GetType();
            string typeName = value.GetType().Name;

            // Enums are detected through their base type and written as their quoted integer
            // value.
            if (valueType.BaseType.Name == "Enum")
            {
                typeName = "Enum";
            }

            string output = "";
            switch (typeName)
            {
                case ("String"):
                    // Backslashes, double quotes and line breaks are escaped.
                    output = "\"" + StringReplace(StringReplace(StringReplace(StringReplace(value.ToString(), "\\", "\\\\"), "\"", "\\\""), "\r", "\\r"), "\n", "\\n") + "\"";
                    break;
                case ("Byte"):
                case ("Int16"):
                case ("Int32"):
                case ("Int64"):
                    // Integers are written as quoted strings, so 5 becomes "5" rather than a JSON
                    // number.
                    output = "\"" + value.ToString() + "\"";
                    break;
                // Floating values are the only numbers written unquoted.
                case ("Single"):
                case ("Double"):
                    // A decimal comma is changed to a point, so 1,5 becomes 1.5.
                    output = StringReplace(StringReplace(value.ToString(), ",", "."), "\"", "\\\"");
                    break;
                case ("Enum"):
                    output = "\"" + ((int)value).ToString() + "\"";
                    break;
                case ("DateTime"):
                    // T and Z go out as literal characters, with one fractional digit; the time is
                    // not converted.
                    output = "\"" + ((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ss.fZ") + "\"";
                    break;
                case ("Boolean"):
                    // Booleans are the quoted strings True and False, not JSON true and false.
                    output = "\"" + (((Boolean)value) == true ? "True" : "False") + "\"";
                    break;
                case ("ArrayList"):
                    // An ArrayList field goes through the object[] case below, so its items are
                    // encoded like array elements.
                    object[] valueArray = ((ArrayList)value).ToArray();
                    output = JsonEncode(valueArray);
                    break;
                case ("String[]"):
                case ("Object[]"):
                    // Each element is encoded by its own type. Arrays of other element types, such
                    // as Int32[], do not match by name and fall to the default case.
                    object[] subobjArray = (object[])value;
                    foreach (object item in subobjArray)
                    {
                        output += JsonEncode(item) + ",";
                    }

                    if (output.Length > 0)
                        output = output.Substring(0, output.Length - 1);

                    output = "[" + output + "]";

                    break;
                default:
                    // Any other type is written as a nested object of its public fields.
                    output = Serialize(value); // hadam ze je to Json dtype serializovatelny

                    break;
            }

            return output;
        }

        private static string StringReplace(string value, string find, string replace)
        {
            // Replaces every occurrence of find, not just the first.
            StringBuilder sb = new System.Text.StringBuilder(value);
            return sb.Replace(find, replace).ToString();
        }

        internal static Hashtable DeserializeHashTable(string json)
        {
            // Callers index the result directly, so a reply that parses to anything but a JSON
            // object throws in this cast.
            return (Hashtable)JsonSerializer.DeserializeString(json);
        }
    }
    /// <summary>
    /// Url Encoder
    /// </summary>
    public class UrlEncoder
    {
        /// <summary>
        /// Letters, digits and - . _ ~ pass through; every other character becomes its UTF-8 bytes
        /// as %XX, so a space gives %20 and é gives %C3%A9.
        /// </summary>
        public static string UrlEncode(string s)
        {
            if (s == null) return null;

            // Built by string concatenation, one piece per character.
            string result = string.Empty;

            // Each character is handled by itself; a surrogate pair is taken whole, as the one
            // character it stands for.
            for (int i = 0; i < s.Length; i++)
            {
                if (ShouldEncodeChar(s[i]))
                {
                    // Substring(i++, 2) takes the pair and moves i past the low surrogate; a high
                    // surrogate at the end of the string is encoded alone.
                    byte[] bytes = Encoding.UTF8.GetBytes(char.IsHighSurrogate(s[i]) && i + 1 < s.Length ? s.Substring(i++, 2) : s[i].ToString());
                    foreach (byte b in bytes)
                        result += '%' + ByteToHex(b);
                }
                else
                {
                    result += s[i];
                }
            }

            return result;
        }
        private static bool ShouldEncodeChar(char c)
        {
            if (c >= '0' && c <= '9') return false; //0-9
            if (c >= 'A' && c <= 'Z') return false; //A-Z
            if (c >= 'a' && c <= 'z') return false; //a-z
            if (c == '-' || c == '.' || c == '_' || c == '~') return false; //-, ., _ or ~

            return true;
        }

        public static string ByteToHex(byte b)
        {
            // Example: 0xC3 splits into high nibble 12 and low nibble 3, giving "C3"; the result
            // is always two upper-case hex digits.
            int low = b & 0xF;
            int high = (b & 0xF0) >> 4;
            char[] hex = new char[] { ("0123456789ABCDEF")[high], ("0123456789ABCDEF")[low] };

            return new string(hex);
        }
    }


}

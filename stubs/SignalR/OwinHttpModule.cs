// Stands in for the OWIN host on System.Web (Microsoft.Owin.Host.SystemWeb) together with SignalR's
// long-polling transport: runs the owin:appStartup class once and, after MapSignalR, answers
// negotiate, connect, start, poll, reconnect, send and ping under /signalr the way a SignalR 2 server does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Web.Configuration;
using Microsoft.AspNet.SignalR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Owin.Host.SystemWeb
{
    public sealed class OwinHttpModule : IHttpModule
    {
        static readonly object startLock = new object();
        static bool started;

        public void Init(HttpApplication app)
        {
            lock (startLock)
            {
                if (!started)
                {
                    started = true;
                    RunStartup(WebConfigurationManager.AppSettings["owin:appStartup"]);
                }
            }
            // Before authorization, so <deny users="?"/> does not turn a hub request into a login redirect.
            app.PostAuthenticateRequest += (s, e) => Answer(app);
        }

        public void Dispose() { }

        static void RunStartup(string name)
        {
            // When owin:appStartup is unset, nothing starts here, unlike the OWIN host, which then
            // looks for an OwinStartup attribute or a class named Startup.
            if (string.IsNullOrEmpty(name))
                return;
            Type type = Type.GetType(name);
            foreach (string dll in Directory.GetFiles(HttpRuntime.BinDirectory, "*.dll"))
            {
                if (type != null)
                    break;
                try { type = Assembly.Load(AssemblyName.GetAssemblyName(dll)).GetType(name); }
                catch (Exception) { }
            }
            if (type == null)
                throw new TypeLoadException("owin:appStartup: type " + name + " not found");
            type.GetMethod("Configuration").Invoke(Activator.CreateInstance(type), new object[] { new AppBuilder() });
        }

        class AppBuilder : global::Owin.IAppBuilder { }

        static void Answer(HttpApplication app)
        {
            HttpContext context = app.Context;
            string prefix = "~" + HubTypes.Path + "/";
            string path = context.Request.AppRelativeCurrentExecutionFilePath;
            if (HubTypes.Path == null || !path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                return;

            HttpResponse response = context.Response;
            response.Cache.SetCacheability(HttpCacheability.NoCache);
            if (GlobalHost.HubPipeline.AuthenticationRequired && (context.User == null || !context.User.Identity.IsAuthenticated))
                response.StatusCode = 403;
            else
            {
                string json = Connections.Process(path.Substring(prefix.Length).ToLowerInvariant(), context.Request);
                if (json == null)
                    response.StatusCode = 404;
                else
                {
                    response.ContentType = "application/json; charset=UTF-8";
                    response.Write(json);
                }
            }
            app.CompleteRequest();
        }
    }
}

namespace Microsoft.AspNet.SignalR
{
    /// <summary>The long-polling connections: each has a queue of hub messages that its polls take one at a time.</summary>
    internal static class Connections
    {
        /// <summary>
        /// A poll is held at most this long, where SignalR 2 holds a long poll for its
        /// ConnectionTimeout, 110 seconds by default.
        /// </summary>
        const int PollSeconds = 5;
        const int DisconnectSeconds = 20;

        class Connection
        {
            public string Id;
            public string[] Hubs;
            public Queue<JObject> Messages = new Queue<JObject>();
            public long Cursor;
            public int Polls;
            public DateTime LastSeen = DateTime.UtcNow;
        }

        static readonly Dictionary<string, Connection> connections = new Dictionary<string, Connection>();
        static readonly Timer reaper = new Timer(Reap, null, 1000, 1000);

        internal static string Process(string command, HttpRequest request)
        {
            if (command == "negotiate")
            {
                string id = Guid.NewGuid().ToString();
                // ConnectionToken and ConnectionId are the same GUID here, whereas SignalR 2 sends
                // a protected token carrying the id and user name and rejects tokens it cannot
                // unprotect.
                return JsonConvert.SerializeObject(new
                {
                    Url = request.ApplicationPath.TrimEnd('/') + HubTypes.Path,
                    ConnectionToken = id,
                    ConnectionId = id,
                    KeepAliveTimeout = (object)null,
                    DisconnectTimeout = (double)DisconnectSeconds,
                    ConnectionTimeout = (double)PollSeconds,
                    TryWebSockets = false,
                    ProtocolVersion = "1.4",
                    LongPollDelay = 0.0
                });
            }
            if (command == "ping")
                return "{\"Response\":\"pong\"}";

            string token = request.QueryString["connectionToken"];
            if (string.IsNullOrEmpty(token))
                return null;
            Connection c = Get(token, HubNames(request.QueryString["connectionData"]));
            switch (command)
            {
                case "connect":
                    foreach (string hub in c.Hubs)
                        Call(hub, c.Id, h => h.OnConnected());
                    return Reply(c, null, ",\"S\":1");
                case "start":
                    return "{\"Response\":\"started\"}";
                case "poll":
                // Handled as a plain poll, so hubs get no OnReconnected, unlike SignalR 2.
                case "reconnect":
                    // The messageId the client sends back is not read, and each reply carries at
                    // most one message, where SignalR 2 resumes from that cursor and returns all
                    // pending ones.
                    return Reply(c, Take(c), "");
                case "send":
                    string body = new StreamReader(request.InputStream, System.Text.Encoding.UTF8).ReadToEnd();
                    return Invoke(c.Id, HttpUtility.ParseQueryString(body)["data"]);
                // No abort command is answered, so a client's stop gets 404 and hubs learn of it
                // only through Reap with stopCalled false, unlike SignalR 2's
                // OnDisconnected(true).
                default:
                    return null;
            }
        }

        static string[] HubNames(string connectionData)
        {
            try { return JArray.Parse(connectionData).Select(h => HubTypes.Find((string)h["name"])).Where(t => t != null).Select(HubTypes.NameOf).ToArray(); }
            catch (Exception) { return new string[0]; }
        }

        /// <summary>The connection of a token; a token unknown here (after a disconnect) gets its connection again.</summary>
        static Connection Get(string id, string[] hubs)
        {
            lock (connections)
            {
                Connection c;
                if (!connections.TryGetValue(id, out c))
                    connections[id] = c = new Connection { Id = id, Hubs = hubs };
                c.LastSeen = DateTime.UtcNow;
                return c;
            }
        }

        static string Reply(Connection c, JObject message, string extra)
        {
            JArray messages = message == null ? new JArray() : new JArray(message);
            return "{\"C\":\"d-" + Interlocked.Increment(ref c.Cursor) + "\"" + extra + ",\"M\":" + messages.ToString(Formatting.None) + "}";
        }

        /// <summary>Holds the poll until a message is queued, or gives null after PollSeconds.</summary>
        static JObject Take(Connection c)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(PollSeconds);
            lock (c)
            {
                c.Polls++;
                try
                {
                    TimeSpan left;
                    while (c.Messages.Count == 0 && (left = end - DateTime.UtcNow) > TimeSpan.Zero)
                        Monitor.Wait(c, left);
                    return c.Messages.Count > 0 ? c.Messages.Dequeue() : null;
                }
                finally
                {
                    c.Polls--;
                    c.LastSeen = DateTime.UtcNow;
                }
            }
        }

        internal static void Send(string hub, string method, object[] args, Func<string, bool> target)
        {
            JObject message = new JObject(new JProperty("H", hub), new JProperty("M", method), new JProperty("A", JArray.FromObject(args)));
            Connection[] targets;
            lock (connections)
                targets = connections.Values.Where(c => target(c.Id)).ToArray();
            foreach (Connection c in targets)
            {
                lock (c)
                {
                    c.Messages.Enqueue(message);
                    Monitor.PulseAll(c);
                }
            }
        }

        /// <summary>A connection whose polls stopped for DisconnectSeconds is dropped and its hubs get OnDisconnected(false).</summary>
        static void Reap(object state)
        {
            List<Connection> gone;
            lock (connections)
            {
                gone = connections.Values.Where(c => c.Polls == 0 && (DateTime.UtcNow - c.LastSeen).TotalSeconds > DisconnectSeconds).ToList();
                foreach (Connection c in gone)
                    connections.Remove(c.Id);
            }
            foreach (Connection c in gone)
                foreach (string hub in c.Hubs)
                    Call(hub, c.Id, h => h.OnDisconnected(false));
        }

        static void Call(string hub, string connectionId, Action<Hub> action)
        {
            try { action(HubTypes.Create(HubTypes.Find(hub), connectionId)); }
            catch (Exception e) { Console.Error.WriteLine("SignalR: " + hub + " " + e); }
        }

        /// <summary>A hub call {"H","M","A","I"}: the method of that name and argument count, arguments converted to its parameter types.</summary>
        static string Invoke(string connectionId, string data)
        {
            JObject call = JObject.Load(new JsonTextReader(new StringReader(data)) { DateParseHandling = DateParseHandling.None });
            string id = (string)call["I"];
            try
            {
                string method = (string)call["M"];
                JArray args = (JArray)call["A"] ?? new JArray();
                Type hub = HubTypes.Find((string)call["H"]);
                if (hub == null)
                    throw new InvalidOperationException("'" + (string)call["H"] + "' Hub could not be resolved.");
                MethodInfo m = hub.GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(x =>
                    string.Equals(x.Name, method, StringComparison.OrdinalIgnoreCase) && x.GetParameters().Length == args.Count
                    && typeof(Hub).IsAssignableFrom(x.GetBaseDefinition().DeclaringType) && x.GetBaseDefinition().DeclaringType != typeof(Hub));
                if (m == null)
                    throw new InvalidOperationException("'" + method + "' method could not be resolved.");
                object[] values = m.GetParameters().Select((p, i) => args[i].ToObject(p.ParameterType)).ToArray();
                object result = m.Invoke(HubTypes.Create(hub, connectionId), values);
                return JsonConvert.SerializeObject(new { I = id, R = result });
            }
            catch (Exception e)
            {
                if (e is TargetInvocationException && e.InnerException != null)
                    e = e.InnerException;
                // The exception's own message goes to the client, whereas SignalR 2 sends a
                // generic error unless detailed errors are enabled.
                return JsonConvert.SerializeObject(new { I = id, E = e.Message });
            }
        }
    }
}

// Stands in for ASP.NET SignalR 2's server core (Microsoft.AspNet.SignalR.Core): Hub, GlobalHost and the
// dynamic client proxies, with only the members the web site calls. OwinHttpModule.cs carries the transport.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Hubs;

namespace Microsoft.AspNet.SignalR
{
    public abstract class Hub
    {
        public IHubConnectionContext<dynamic> Clients { get; set; }
        public HubCallerContext Context { get; set; }

        public virtual Task OnConnected() { return Task.FromResult(0); }
        public virtual Task OnDisconnected(bool stopCalled) { return Task.FromResult(0); }
    }

    public class HubCallerContext
    {
        public HubCallerContext(string connectionId) { ConnectionId = connectionId; }
        public string ConnectionId { get; private set; }
    }

    public interface IHubContext
    {
        IHubConnectionContext<dynamic> Clients { get; }
    }

    public class ConnectionManager
    {
        public IHubContext GetHubContext<T>() where T : Hub
        {
            return new HubContext { Clients = new HubConnectionContext(HubTypes.NameOf(typeof(T))) };
        }

        class HubContext : IHubContext { public IHubConnectionContext<dynamic> Clients { get; set; } }
    }

    public class HubPipeline
    {
        internal bool AuthenticationRequired;
        /// <summary>Hub requests of a user who is not signed in are refused.</summary>
        public void RequireAuthentication() { AuthenticationRequired = true; }
    }

    public static class GlobalHost
    {
        public static readonly ConnectionManager ConnectionManager = new ConnectionManager();
        public static readonly HubPipeline HubPipeline = new HubPipeline();
    }

    /// <summary>The hubs that MapSignalR found, by name regardless of case.</summary>
    internal static class HubTypes
    {
        internal static string Path;
        static Dictionary<string, Type> hubs = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        internal static void Map(string path)
        {
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in types.Where(t => typeof(Hub).IsAssignableFrom(t) && !t.IsAbstract))
                    hubs[NameOf(t)] = t;
            }
            Path = path;
        }

        internal static string NameOf(Type hub)
        {
            HubNameAttribute a = (HubNameAttribute)Attribute.GetCustomAttribute(hub, typeof(HubNameAttribute));
            return a != null ? a.HubName : hub.Name;
        }

        internal static Type Find(string name)
        {
            Type t;
            return name != null && hubs.TryGetValue(name, out t) ? t : null;
        }

        /// <summary>A new hub instance for one call, with the caller's id.</summary>
        internal static Hub Create(Type type, string connectionId)
        {
            Hub hub = (Hub)Activator.CreateInstance(type);
            hub.Clients = new HubConnectionContext(NameOf(type));
            hub.Context = new HubCallerContext(connectionId);
            return hub;
        }
    }
}

namespace Microsoft.AspNet.SignalR.Hubs
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class HubNameAttribute : Attribute
    {
        public HubNameAttribute(string hubName) { HubName = hubName; }
        public string HubName { get; private set; }
    }

    public interface IHubConnectionContext<T>
    {
        T All { get; }
        T AllExcept(params string[] excludeConnectionIds);
        T Client(string connectionId);
    }

    internal class HubConnectionContext : IHubConnectionContext<object>
    {
        readonly string hub;
        internal HubConnectionContext(string hub) { this.hub = hub; }

        public object All { get { return new ClientProxy(hub, id => true); } }
        public object AllExcept(params string[] excludeConnectionIds)
        {
            return new ClientProxy(hub, id => !excludeConnectionIds.Contains(id));
        }
        public object Client(string connectionId) { return new ClientProxy(hub, id => id == connectionId); }
    }

    /// <summary>Any method called on it queues {"H","M","A"} to each connection the filter picks.</summary>
    internal class ClientProxy : DynamicObject
    {
        readonly string hub;
        readonly Func<string, bool> target;
        internal ClientProxy(string hub, Func<string, bool> target) { this.hub = hub; this.target = target; }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            Connections.Send(hub, binder.Name, args, target);
            // The task is already complete once the message is queued, whereas SignalR 2's
            // completes only when the message is published.
            result = Task.FromResult(0);
            return true;
        }
    }
}

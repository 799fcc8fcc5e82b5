/*
 * Keeps one process-wide handle on the ConnectionHub clients, built lazily on first Instance
 * access, and pushes device notifications through it: configuration changes go to every connected
 * client, program changes only to the one connection stored in ControllerConectionID.
 */
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using System;


namespace WebManagement
{
    public class SignalRConnection
    {
        /// <summary>
        /// Lazy's default thread-safe mode guarantees a single instance even when first requests
        /// race.
        /// </summary>
        private readonly static Lazy<SignalRConnection> _instance = new Lazy<SignalRConnection>(
          () => new SignalRConnection(GlobalHost.ConnectionManager.GetHubContext<ConnectionHub>().Clients));

        private readonly System.Threading.Timer _timer;

        public DateTime ControllerConectionDate = DateTime.Now;

        private SignalRConnection(IHubConnectionContext<dynamic> clients)
        {
            Clients = clients;
        }

        private void UpdateTime(object state)
        {
            Clients.All.broadcastTime(CurrentTime);
        }

        public static SignalRConnection Instance
        {
            get
            {
                return _instance.Value;
            }
        }

        private IHubConnectionContext<dynamic> Clients
        {
            get;
            set;
        }

        public string CurrentTime
        {
            get
            {
                return string.Format("Server time: {0}", DateTime.Now.ToLongTimeString());
            }
        }

        /// <summary>
        /// Assigned from outside this class; while it is null or empty, deviceProgramChange sends
        /// nothing.
        /// </summary>
        public string ControllerConectionID
        {
            get;
            set;
        }

        internal void updateDeviceConfig(long deviceId)
        {
            // Broadcasts a parameterless deviceProgramUpdate to all clients; the device ID is not
            // sent.
            Clients.All.deviceProgramUpdate();
                        
        }

        internal void deviceProgramChange(long deviceId,long programId)
        {
            if (!string.IsNullOrEmpty(ControllerConectionID))
            {
                Clients.Client(ControllerConectionID).deviceProgramChange(deviceId, programId);
            }


        }
    }
}

/*
 * Relays messages between browser clients and a single controller connection over SignalR, and
 * persists device programs and configuration through DeviceRepository. Hubs built by the
 * parameterless constructor share SignalRConnection.Instance, which holds the controller's
 * connection ID and the time its state last changed. A connection becomes the controller by
 * calling controllerConnected; disconnecting clears it. Data the controller pushes is broadcast to
 * every other connection. Edits from clients are saved first, and the controller is then told to
 * reload.
 */
using Microsoft.AspNet.SignalR;
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using static MessageTypes.IPSmartBoard.Data;
using Microsoft.AspNet.SignalR.Hubs;
using static MessageTypes.IPSmartBoard;
using static MessageTypes.IPSmartBoard.ModeProgram;


namespace WebManagement
{
    [HubName("connectionHub")]
    public class ConnectionHub : Hub
    {
        // Is set via the constructor on each creation
        private readonly SignalRConnection _connection;
        public ConnectionHub()
            : this(SignalRConnection.Instance)
        {
        }

        public ConnectionHub(SignalRConnection connection)
        {
            _connection = connection;
        }

        public override System.Threading.Tasks.Task OnDisconnected(bool stopCalled)
        {
            // Only the controller's own disconnect resets the shared state; ordinary clients
            // leaving change nothing.
            if ((_connection.ControllerConectionID != null) && (_connection.ControllerConectionID == Context.ConnectionId))
            {
                _connection.ControllerConectionID = null;
                // The date now marks when the controller was lost, and is sent to clients with the
                // status flag.
                _connection.ControllerConectionDate = DateTime.Now;

                Clients.AllExcept(_connection.ControllerConectionID).controllerConnected(false, _connection.ControllerConectionDate);
            }

            return base.OnDisconnected(stopCalled);
        }

        /// <summary>
        /// With an empty clientID and a controller present, the status is broadcast to everyone but
        /// the controller; otherwise only the given connection is told whether a controller exists
        /// and since when.
        /// </summary>
        private void ClientUpdateInfoOnLoad(string clientID)
        {
            if (string.IsNullOrEmpty(clientID) && !string.IsNullOrEmpty(_connection.ControllerConectionID))
            {
                Clients.AllExcept(_connection.ControllerConectionID).controllerConnected(!string.IsNullOrEmpty(_connection.ControllerConectionID), _connection.ControllerConectionDate);
            }
            else
            {
                Clients.Client(clientID).controllerConnected(!string.IsNullOrEmpty(_connection.ControllerConectionID), _connection.ControllerConectionDate);
            }
        }

        public override System.Threading.Tasks.Task OnConnected()
        {
            // Each new connection immediately learns the current controller status.
            ClientUpdateInfoOnLoad(Context.ConnectionId);

            return base.OnConnected();
        }

        public bool deviceUpdateData(ItemNotify[] deviceDataArr)
        {
            // The controller is excluded so that data it pushed is not echoed back to it. The
            // result is true whatever happens.
            Clients.AllExcept(_connection.ControllerConectionID).deviceUpdateData(deviceDataArr);

            return true;
        }

        public bool deviceUpdateDataSave(ItemNotify[] deviceDataArr)
        {
            // Nothing is stored here; the data is only rebroadcast to clients.
            deviceUpdateData(deviceDataArr);//notify clients Only

            return true;
        }

        public bool deviceGetData()
        {
            // Returns false when no controller is registered. Otherwise the controller is asked to
            // push its current data, which then comes back through deviceUpdateData.
            if (_connection.ControllerConectionID == null)
                return false;

            if (_connection.ControllerConectionID != null)
            {
                Clients.Client(_connection.ControllerConectionID).deviceUpdateData();
            }
            return true;
        }

        //Program of operation
        public Program deviceGetProgram(long ProgramId)
        {
            DeviceRepository dr = new DeviceRepository();
            return dr.DeviceProgram(ProgramId);
        }

        public Program[] deviceGetPrograms()
        {
            DeviceRepository dr = new DeviceRepository();
            return dr.DeviceProgram(true);
        }

        public bool deviceProgramUpdate(Program program)
        {
            DeviceRepository dr = new DeviceRepository();
            bool success = dr.DeviceProgramUpdate(program);
            // The controller is pinged to reload programs only after a successful save, and only
            // if one is connected.
            if (success)
            {
                if (_connection.ControllerConectionID != null)
                {
                    Clients.Client(_connection.ControllerConectionID).deviceProgramUpdate();
                }
            }
            return success;
        }

        public bool deviceProgramDelete(long programId)
        {
            DeviceRepository dr = new DeviceRepository();
            bool success = dr.DeviceProgramDelete(programId);
            if (success)
            {
                if (_connection.ControllerConectionID != null)
                {
                    Clients.Client(_connection.ControllerConectionID).deviceProgramUpdate();
                }
            }
            return success;
        }


        public bool deviceProgramDataUpdate(ProgramItem programDataItem)
        {
            DeviceRepository dr = new DeviceRepository();
            bool success = dr.DeviceProgramDataUpdate(programDataItem);
            if (_connection.ControllerConectionID != null)
            {
                Clients.Client(_connection.ControllerConectionID).deviceProgramUpdate();
            }
            return success;
        }

        public bool deviceProgramDataDelete(long ID)
        {
            DeviceRepository dr = new DeviceRepository();
            bool success = dr.DeviceProgramDataDelete(ID);
            if (_connection.ControllerConectionID != null)
            {

                Clients.Client(_connection.ControllerConectionID).deviceProgramUpdate();
            }
            return success;
        }


        // configuration
        public DeviceConfig deviceGetConfig(int deviceID)
        {
            DeviceRepository dr = new DeviceRepository();
            return dr.Device(deviceID);
        }

        /// <summary>
        /// Goes through deviceUpdateConfig, so the change is saved and broadcast to other clients
        /// before the controller is told to switch programs. A failed save returns false and skips
        /// that notice.
        /// </summary>
        public bool deviceProgramChange(int DeviceId, long ProgramID)
        {
            DeviceConfig dev = deviceGetConfig(DeviceId);
            dev.ProgramId = ProgramID;
            if (!deviceUpdateConfig(dev)) return false;

            if (_connection.ControllerConectionID != null)
            {
                Clients.Client(_connection.ControllerConectionID).deviceProgramChange();
            }
            return true;
        }

        /// <summary>
        /// Follows the same save path as deviceProgramChange, but signals the controller with
        /// deviceProgramUpdate instead.
        /// </summary>
        public bool deviceManualOverloadChange(int DeviceId, long value)
        {
            DeviceConfig dev = deviceGetConfig(DeviceId);
            dev.ManualOverLoad = value;
            if (!deviceUpdateConfig(dev)) return false;

            if (_connection.ControllerConectionID != null)
            {
                Clients.Client(_connection.ControllerConectionID).deviceProgramUpdate();
            }
            return true;
        }

        public DeviceConfig[] deviceGetConfig()
        {
            DeviceRepository dr = new DeviceRepository();
            return dr.Devices.ToArray();
        }

        public Mode[] modesGet()
        {

            DeviceRepository dr = new DeviceRepository();
            return dr.DeviceMode();
        } 

        /// <summary>
        /// The caller replaces any earlier controller. The empty argument makes
        /// ClientUpdateInfoOnLoad broadcast the new status to every other connection.
        /// </summary>
        public bool controllerConnected()
        {
            _connection.ControllerConectionID = Context.ConnectionId;
            _connection.ControllerConectionDate = DateTime.Now;
            
            ClientUpdateInfoOnLoad("");

            return true;
        }

        /// <summary>
        /// Returns false for null input. Otherwise the stored row picked by DeviceID is loaded and
        /// its name, sensor names and manual overload are overwritten.
        /// </summary>
        public bool deviceUpdateConfig(DeviceConfig deviceConfig)
        {
            if (deviceConfig == null)
                return false;

            DeviceRepository dr = new DeviceRepository();
            dsRemoteControl.DeviceRow dev = dr.DeviceRow(deviceConfig.DeviceID);

            dev.Name = deviceConfig.Name;
            dev.T1Name = deviceConfig.T1Name;
            dev.T2Name = deviceConfig.T2Name;
            dev.ManualOverload = deviceConfig.ManualOverLoad;
            // The comparison runs before the assignment, so the program change is forwarded only
            // when the id really differs.
            if (deviceConfig.ProgramId != dev.ProgramId)
            {
                dev.ProgramId = deviceConfig.ProgramId;
                SignalRConnection.Instance.deviceProgramChange(dev.ID, dev.ProgramId);
            }
            

            // On success, every connection except the caller receives the new config; the caller
            // already holds these values.
            bool val = new DeviceRepository().DeviceRowUpdate(dev);

            if (val )
            {
                Clients.AllExcept(Context.ConnectionId).deviceUpdateConfig(deviceConfig);
            }
            return val;
        }

    }
}

/*
 * Keeps a device controller in step with a SignalR hub. Device and program tables cached in flash
 * are loaded first. A background thread then connects, downloads programs and devices, registers,
 * pushes each device's current target temperature, and starts a timer that reads every device and
 * reports the readings. Server messages arrive through client_IncomingMessage and rerun parts of
 * the same sequence. tblDevices, tblPrograms and tblData are static and shared by the init thread,
 * the timer and the message handler; tblData holds the last periodic reading per device and is the
 * baseline for the UP/DOWN/SAME change flags.
 */
using System;
using System.Collections;
using System.Net;
using static SignalrClient;
using static SignalrClient.Messages;
using static MessageTypes.IPSmartBoard.ModeProgram;
using static MessageTypes.IPSmartBoard.Data;
using static MessageTypes.IPSmartBoard;
using Microsoft.SPOT.Time;
using Microsoft.SPOT.Hardware;
using static DeviceDriver.Devices;
using System.Threading;
using Microsoft.SPOT;

namespace EmbeddedDevice
{
    public static class Connection
    {
        static Thread _thread = null;
        /// <summary>
        /// Interval in minutes between timed measurements; 10 gives a timer period of 10 * 60 *
        /// 1000 = 600000 ms.
        /// </summary>
        static int periodicMeasurementMin = 10;
        /// <summary>
        /// Prefix for the cached table files, joined by plain concatenation, e.g. "\WINFS\" +
        /// "tblDevices.txt"; it must be set before the tables are loaded or saved.
        /// </summary>
        public static string rootFileSystemPath = null;

        /// <summary>
        /// Last reading per device, written only by periodic measurements; DeviceDataRead compares
        /// new temperatures against it.
        /// </summary>
        static DeviceDataTable tblData = new DeviceDataTable();
        static DeviceProgramTable tblPrograms = new DeviceProgramTable();
        static DeviceTable tblDevices = new DeviceTable();

        /// <summary>
        /// Set only after the initial download and program push in _Run have run; CurrentStatus
        /// reports it.
        /// </summary>
        public static bool IsConnected = false;
        public static SignalrClient client;

        public static MessageTypes.IPSmartBoard.DeviceConfig DeviceConfigGet(long DeviceID)
        {
            return tblDevices.Get(DeviceID);
        }

        /// <summary>
        /// Loads the tables saved by DevicesConfigGet and ProgramsConfigGet so data exists before
        /// the hub answers. Both reads share one try, so if the device file fails the program file
        /// is not attempted; the failure only prints a warning and the tables stay as constructed.
        /// </summary>
        public static void InitializeConfigurationFromLocalStorage()
        {
          
            try
            {
                tblDevices.DeserializeFromFile(rootFileSystemPath + @"tblDevices.txt");
                tblPrograms.DeserializeFromFile(rootFileSystemPath + @"tblPrograms.txt");
            }
            catch (Exception exc)
            {
                Debug.Print("InitializeConfigurationFromLocalStorage() - Warning: " + exc.Message);
            }
            
        }
        /// <summary>
        /// Time is synchronized first, then the client is created and the handler subscribed before
        /// the connection thread starts; the caller returns at once while _Run connects in the
        /// background.
        /// </summary>
        public static void  Inicializace(string SignalRUrlAddress, string AuthToken)
        {
            SystemTimeSynchronization(); 
            client = new SignalrClient(SignalRUrlAddress, "connectionhub", AuthToken);
            client.IncomingMessage += new SignalrClient.IncomingMessageHandler(client_IncomingMessage);
            _thread = new Thread(_Run);
            _thread.Start();
        }
        
        private static void _Run()
        {
                // Order matters below: programs and devices must be loaded before
                // DeviceProgramUpdate iterates tblDevices and looks up each device's active
                // program in tblPrograms.
                if (client.ClientInit())
                {
                    // Starting with an empty baseline means the first readings all get SAME as
                    // their change flag.
                    tblData = new DeviceDataTable();

                    ProgramsConfigGet();
                    DevicesConfigGet();
                    controllerConnected();
                    DeviceProgramUpdate();

                    
                                            IsConnected = true; 

                    Debug.Print("CONNECTION: Display initialization START");
                    

                    // vyvolat prvni zobrazení

                    
                    if (tblDevices.table != null && tblDevices.table.Count > 0)
                    {
                        // The dashboard opens on the first device returned by GetList.
                        Int64 DeviceID = ((DeviceConfig)tblDevices.GetList()[0]).DeviceID;
                        Display.DashBoardShow(DeviceID, Display.SlideDirection.None);
                        Debug.Print("CONNECTION: Display initialization OK");
                    }
                    else
                    {
                        Debug.Print("CONNECTION: Display initialization error - there is no devices"); 
                    }

                    
                    // Passing true stores each reading in tblData, so the timer's measurements
                    // have a baseline to compare with.
                    DeviceUpdateData(true);
                    RunPeriodicDataMeasurement();
                }
                else
                {
                    Debug.Print("CONNECTION: Connection to HUB API failed.");
                    Display.ShowPanelDisconected("Nelze se připojit na API serveru");
                }
        }

        private static void SystemTimeSynchronization()
        {
            // Synchronizace cas serveru

            string ntpServer = "pool.ntp.org";
            Debug.Print("CONNECTION: TimeSynchronization - Initialization(" + ntpServer + ")");

            // The primary server comes from time-a.nist.gov and the alternate from ntpServer; only
            // the first resolved address of each is used, and an empty address list leaves that
            // server unset.
            IPAddress[] addresses = Dns.GetHostEntry("time-a.nist.gov").AddressList;
            TimeServiceSettings timeServiceSettings = new TimeServiceSettings();

            timeServiceSettings.ForceSyncAtWakeUp = true;
           
            if (addresses != null && addresses.Length > 0)
                timeServiceSettings.PrimaryServer = addresses[0].GetAddressBytes();

            timeServiceSettings.RefreshTime = 3600; // 1 hour in seconds

            addresses = Dns.GetHostEntry(ntpServer).AddressList;
            if (addresses != null && addresses.Length > 0)
                timeServiceSettings.AlternateServer = addresses[0].GetAddressBytes();

            timeServiceSettings.AutoDayLightSavings = true;

            // The offset from UTC is given in minutes.
            TimeService.SetTimeZoneOffset(120);
            TimeService.Settings = timeServiceSettings;
            TimeService.Start();

            Debug.Print("CONNECTION: TimeSyncronization - thread started");
        }
        
        private static void RunPeriodicDataMeasurement()
        {
            Debug.Print("CONNECTION : RunPeriodicDataMeasurement->Starting(0," + periodicMeasurementMin.ToString());
            // Due time 0 fires the first callback immediately, then once per period; the callback
            // is the object overload of DeviceUpdateData.
            Timer timer = new Timer(DeviceUpdateData, null, 0,
                    periodicMeasurementMin * 60 * 1000);
        }

        /// <summary>
        /// Timer entry point: the object parameter matches TimerCallback, while
        /// DeviceUpdateData(true) inside binds to the bool overload. Each step has its own try, so
        /// a failed report to the hub still lets the program push run.
        /// </summary>
        public static void DeviceUpdateData(object state)
        {
            Debug.Print("DeviceUpdateData - PERIODIC MEASUREMENT Started->");
           

            // zkouska jestli projde pripojeni - uvnitř si naplňuje tblData nově
            try
            {
                DeviceUpdateData(true);
            }
            catch (Exception ex)
            {
                Debug.Print("DeviceUpdateDataTimerException: " + ex.Message);
            }

            try
            {
                DeviceProgramUpdate();
            }
            catch (Exception ex)
            {
                Debug.Print("DeviceProgramUpdateTimerException: " + ex.Message);
            }
           
            

        }

        
        private static void DevicesConfigGet()
        {
            // Devices from the response are merged into tblDevices with Put under the table's
            // lock, without clearing the table first. The table is saved to flash only when the
            // server returned a result.
            ResponseSimple rs = client.CallGenericRemoteMethod("deviceGetConfig");

            if (rs.Result != null)
            {
                lock (tblDevices.table.SyncRoot)
                {
                    foreach (Hashtable x in (ArrayList)rs.Result)
                    {
                        DeviceConfig dev = new DeviceConfig(x);

                        tblDevices.Put(dev);
                    }
                }

                tblDevices.SerializeData(rootFileSystemPath + @"tblDevices.txt");
            }
        }


        internal static MessageTypes.IPSmartBoard.ModeProgram.Program[] DeviceProgramsGet(Int64 DeviceID)
        {
            return tblPrograms.GetList(DeviceID);
        }
        
        private static void ProgramsConfigGet()
        {
            ResponseSimple rs = client.CallGenericRemoteMethod("deviceGetPrograms");
            // Unlike devices, programs are replaced by a fresh table built from the response; the
            // reference is swapped under a lock and then saved.
            DeviceProgramTable tbl = new DeviceProgramTable((ArrayList)rs.Result);
            
            lock (tblDevices.table.SyncRoot)
            {
                tblPrograms = tbl; 
             }

            tblPrograms.SerializeData(rootFileSystemPath + @"tblPrograms.txt");

        }

        //Client calls registration function on the server
        private static void controllerConnected()
        {
            client.CallGenericRemoteMethod("controllerConnected");
        }

        #region IncomingMessajes

        /// <summary>
        /// Runs for each hub message. Every exception, including the NotSupportedException for
        /// unknown names, is caught and printed, so nothing propagates back into the client.
        /// </summary>
        static void client_IncomingMessage(object sender, IncomingMessageEventArgs  message)
        {
            Debug.Print("IncomingMessage: " + message.Message.MessageName + " / " + message.Message.HubName);

            try
            {
                switch (message.Message.MessageName)
                {
                    // An empty message name is treated as a server ping and ignored.
                    case "":
                        //PING
                        Debug.Print("Server PING");
                        break;

                    // Full refresh: reload programs, then devices, push setpoints and report
                    // readings with false, so tblData keeps its periodic baseline.
                    case "deviceProgramUpdate":
                        ProgramsConfigGet();
                        DevicesConfigGet();
                        DeviceProgramUpdate();
                        DeviceUpdateData(false);
                        break;

                    case "deviceUpdateData":
                        DeviceUpdateData(false);
                        break;

                    case "deviceProgramChange":
                        // ResultValue is expected as [DeviceId, ProgramId], each a boxed Int64 for
                        // the unboxing casts. The new program is set only in memory and is not
                        // saved to tblDevices.txt.
                        ArrayList ParData = (ArrayList)message.Message.ResultValue;
                        Int64 DeviceId = (Int64)ParData[0];
                        Int64 ProgramId = (Int64)ParData[1];
                        tblDevices.Get(DeviceId).ProgramId = ProgramId;
                        DeviceProgramUpdate();
                        DeviceUpdateData(false);
                        break;

                    default:
                        throw new NotSupportedException("Neni podporovano: " + message.Message.MessageName);
                }
            }
            catch (Exception exc)
            {
                Debug.Print("Chyba pri zpracovani prichozi zpravy ze serveru: " + exc.Message);

            }
        }

        /// <summary>
        /// Only sends the value to the hub; no local table is changed here.
        /// </summary>
        internal static void deviceManualOverloadChange(Int64 DeviceId, Int64 value)
        {
            client.CallGenericRemoteMethod("deviceManualOverloadChange", DeviceId, value);

        }

        /// <summary>
        /// Sends the change without touching tblDevices; the local ProgramId is updated by the
        /// deviceProgramChange case of client_IncomingMessage.
        /// </summary>
        internal static void DeviceProgramsChange(Int64 DeviceId, Int64 ProgramId)
        {
            client.CallGenericRemoteMethod("deviceProgramChange", DeviceId, ProgramId);

        }


        /// <summary>
        /// Pushes the modeValue of the program step GetActual picks for the current time to each
        /// device as its Temp1 setpoint. A false from SetTemp is turned into an exception so it is
        /// logged with the device IP. Errors are caught per device, so one unreachable board does
        /// not stop the rest.
        /// </summary>
        private static void DeviceProgramUpdate()
        {
            foreach (DeviceConfig exchanger in tblDevices.GetList())
            {
                try
                {
                    
                    ProgramItemInfo iPrg = tblPrograms.GetActual(exchanger.ProgramId, DateTime.Now);
                    IpSmartboard sb = new IpSmartboard(exchanger.IP);
                    if (!sb.SetTemp(iPrg.modeValue, "Temp1"))
                        throw new Exception("Unable to connect to device IP: " + exchanger.IP);
                }
                catch (Exception exc)
                {
                    Debug.Print("PLC-DeviceProgramUpdate -> ERROR " + exc.Message);
                }
            }

        }

        /// <summary>
        /// Reads every device, refreshes the dashboard if that device is on screen, and sends the
        /// collected readings to the hub in one deviceUpdateData call, whose response is returned.
        /// Devices whose read throws are left out of the list, and the call is made even when the
        /// list is empty. Readings go into tblData only when isPeriodicalMeasurement is true.
        /// </summary>
        public static ResponseSimple DeviceUpdateData(bool isPeriodicalMeasurement = false)
        {
            ArrayList Sent = new ArrayList();
            foreach (DeviceConfig exchanger in tblDevices.GetList())
            {
                try
                {
                    ItemNotify dd = DeviceDataRead(exchanger.DeviceID);
                    if (Display.CurrentDeviceID == exchanger.DeviceID) Display.DashBoardUpdate(dd);
                    Sent.Add(dd);
                    if (isPeriodicalMeasurement) tblData.Put(dd);
                }
                catch(Exception exc)
                {
                    Debug.Print("PLC-DeviceDataRead -> ERROR " + exc.Message);
                } 
            }

            return client.CallGenericRemoteMethod("deviceUpdateData", Sent);
        }

        /// <summary>
        /// Builds one device's reading from its board's GetData text. If reading or parsing fails,
        /// the empty ItemNotify is kept and still gets DeviceID, change flags, Info and Date.
        /// </summary>
        public static ItemNotify DeviceDataRead(Int64 DeviceID)
        {
            MessageTypes.IPSmartBoard.DeviceConfig exchangerConfig = tblDevices.Get(DeviceID);

            Debug.Print("PLC-DeviceUpdateDataRead(" + exchangerConfig.DeviceID.ToString() + ")->IP: " + exchangerConfig.IP);

            ItemNotify exchangerData = new ItemNotify();
             
            try
            {
                IpSmartboard sb = new IpSmartboard(exchangerConfig.IP);
                string res = sb.GetData();
                exchangerData = new ItemNotify(res);
            }
            catch
            {

            }

            // porovnani teplot
            ItemNotify storedItem = tblData.Get(exchangerConfig.DeviceID);
            exchangerData.DeviceID = exchangerConfig.DeviceID;

            // No stored reading or equal values give SAME; otherwise a lower new value gives DOWN
            // and a higher one UP, e.g. stored 22 and new 21 gives DOWN.
            if (storedItem == null || storedItem.Temp1 == exchangerData.Temp1)
            {
                exchangerData.Temp1Chng = TempChng.SAME;
            }
            else
            {
                exchangerData.Temp1Chng = (storedItem.Temp1 >= exchangerData.Temp1) ? TempChng.DOWN : TempChng.UP;
            }

            if (storedItem == null || storedItem.Temp2 == exchangerData.Temp2)
            {
                exchangerData.Temp2Chng = TempChng.SAME;
            }
            else
            {
                exchangerData.Temp2Chng = (storedItem.Temp2 >= exchangerData.Temp2) ? TempChng.DOWN : TempChng.UP;
            }

            // vytvoreni informace o programu
            ProgramItemInfo iPrg = tblPrograms.GetActual(exchangerConfig.ProgramId, DateTime.Now);
            // Info is the title of the step active now. Without one, a diagnostic text with the
            // device ID, the program ID and the number of programs loaded for that device is used.
            if (iPrg != null)
            {
                exchangerData.Info = iPrg.title;
            }
            else
            {
                exchangerData.Info = "nejaky neznamy program pro " + exchangerConfig.DeviceID + "/" + exchangerConfig.ProgramId + ", nebo se nenacetla konfigurace " + tblPrograms.GetList(exchangerConfig.DeviceID).Length.ToString();
            }

            exchangerData.Date = DateTime.Now;
            return exchangerData;
        }

        internal static string CurrentStatus()
        {
            return "Systém je " + (IsConnected ? "ONLINE" : "OFFLINE");
        }

        internal static DeviceConfig DeviceConfigGetNext(long DeviceID)
        {
            return tblDevices.GetNext(DeviceID);
        }

        /// <summary>
        /// Returns the stored periodic reading, not a fresh one from the board.
        /// </summary>
        internal static ItemNotify DeviceDataGet(long DeviceID)
        {
            return tblData.Get(DeviceID);
        }

        internal static void Restart()
        {
            PowerState.RebootDevice(true);
        }

        #endregion IncomingMessajes

    }

}

/*
 * Reads and writes devices, modes, programs and program time slots through one
 * TableAdapterManager, and maps the rows to DeviceConfig, Mode, Program and ProgramItemInfo
 * objects for the pages. The constructor creates the four table adapters that every method uses.
 * Each call queries the database again, and nothing is kept between calls. Loading a program joins
 * each of its slots to its mode's value and adds the owning device's manual overload. Calendar
 * edits come back through DeviceProgramDataUpdate, which checks a slot against the rows in its
 * interval before inserting or updating it.
 */
using static MessageTypes.IPSmartBoard;
using System;
using System.Collections.Generic;
using System.Linq;
using static MessageTypes.IPSmartBoard.ModeProgram;

namespace WebManagement
{
    class DeviceRepository
    {
        WebManagement.dsRemoteControlTableAdapters.TableAdapterManager da;
        dsRemoteControl ds;


        public DeviceRepository()
        {
            da = new WebManagement.dsRemoteControlTableAdapters.TableAdapterManager();

            da.DeviceModeTableAdapter = new WebManagement.dsRemoteControlTableAdapters.DeviceModeTableAdapter();
            da.DeviceTableAdapter = new WebManagement.dsRemoteControlTableAdapters.DeviceTableAdapter();
            da.DeviceProgramTableAdapter = new WebManagement.dsRemoteControlTableAdapters.DeviceProgramTableAdapter();
            da.DeviceProgramDataTableAdapter = new WebManagement.dsRemoteControlTableAdapters.DeviceProgramDataTableAdapter();
        }

        /// <summary>
        /// Builds the slot list for one program. A programId of 0 or less reads the slots of every
        /// program instead.
        /// </summary>
        private ProgramItemInfo[] DeviceProgramData(long programId, long manualOverload = 0)
        {
            var data = programId > 0 ? da.DeviceProgramDataTableAdapter.GetDataByProgramId(programId) : da.DeviceProgramDataTableAdapter.GetData();
            var modeTable = DeviceModesForCalendar;
            var list = new List<ProgramItemInfo>();
            foreach (dsRemoteControl.DeviceProgramDataRow deviceProgramRow in data.Rows)
            {
                // Only modes with a non-null value are in modeTable; a slot whose mode is missing
                // there has no temperature and is left out.
                var modeRow = modeTable.FindByID(deviceProgramRow.ModeId);
                if (modeRow == null) continue;

                // The temperature is the mode's value plus manualOverload, so a mode at 21 on a
                // device with an overload of 2 gives 23.0.
                var newProgramItemInfo = new ProgramItemInfo (deviceProgramRow.ID
                                                                      , deviceProgramRow.ProgramId
                                                                      , deviceProgramRow.ModeId
                                                                      , deviceProgramRow.From
                                                                      , deviceProgramRow.To
                                                                      , modeRow.Name
                                                                      , Convert.ToDouble(modeRow.Value+manualOverload)

                    );

                list.Add(newProgramItemInfo);
            }


            return list.ToArray();
        }


        /// <summary>
        /// Builds one Program per program row. When loadConfigData is false, Data is left unset and
        /// no slot queries run; DeviceProgramDelete uses that lighter form.
        /// </summary>
        public Program[] DeviceProgram(bool loadConfigData)
        {
            var data = da.DeviceProgramTableAdapter.GetData();
            List<Program> dataresult = new List<Program>();

            foreach (var item in data)
            {
                Program newProgram = new Program();
                newProgram.Id = item.ID;
                newProgram.DeviceId = item.DeviceId;
                newProgram.Name = item.Name;

                // The whole device table is read again for every program. A program whose device
                // no longer exists gives null here, and its data is loaded without an overload.
                var clsDevice = Devices.SingleOrDefault(t => t.DeviceID == item.DeviceId);
                if (loadConfigData) 
                    newProgram.Data = DeviceProgramData(item.ID, clsDevice != null ? clsDevice.ManualOverLoad : 0);

                dataresult.Add(newProgram);
            }

            return dataresult.ToArray();
        }

        /// <summary>
        /// Saves a slot edited in the calendar. An id of 0 inserts a new slot and any other id
        /// updates that row. A refused slot or a failed write gives false instead of an exception.
        /// </summary>
        public bool DeviceProgramDataUpdate(ProgramItem programRow)
        {
            //record insertion / modification from front end calendar

            if (programRow.allDay)
            {
                // An all-day slot is stretched over the whole day of its start, whatever end was
                // sent: a start of 14:30 becomes 00:00:00 to 23:59:59 of that day.
                programRow.start = new DateTime(programRow.start.Year, programRow.start.Month, programRow.start.Day);
                programRow.end = programRow.start.AddDays(1).AddSeconds(-1);
            }
            else
            {
                // A timed slot must end after it starts, so equal times are refused as well.
                if (programRow.start >= programRow.end)
                    return false;
            }


            var data = da.DeviceProgramDataTableAdapter.GetDataByInterval(programRow.start,programRow.programid,programRow.id, programRow.end);

            if (programRow.allDay)
            {
                // Rows are sorted by their times formatted to minutes, so an all-day row reads
                // 00:00-23:59 because the seconds are dropped. A new all-day slot is refused when
                // any returned row is all-day; timed rows do not block it.
                if (data.Where(t => t.From.ToString("HH:mm") + "-" + t.To.ToString("HH:mm") == "00:00-23:59").Count() > 0)
                    return false;
            }
            else
            {
                // The mirror rule applies here: a timed slot is refused when any returned row is
                // timed, such as 08:00-10:00, while all-day rows do not block it.
                if (data.Where(t => t.From.ToString("HH:mm") + "-" + t.To.ToString("HH:mm") != "00:00-23:59").Count() > 0)
                    return false;
            }


            long count = 0;
            try
            {
                if (programRow.id == 0)    
                {   
                    //insert
                    count = da.DeviceProgramDataTableAdapter.Insert(programRow.start, programRow.end, programRow.modeid, programRow.programid);
                }
                else                       
                {
                    //update
                    var id = Convert.ToInt32(programRow.id);
                    count = da.DeviceProgramDataTableAdapter.Update(programRow.start, programRow.end, programRow.modeid, programRow.programid, programRow.id);
                }
            }
            catch
            {
                // Any exception from the adapter ends as a false result and does not reach the
                // caller.
                count = 0;
            }

            return (count > 0);

        }
        public bool DeviceProgramDataDelete(long ID)
        {
            // True when a row was removed, and an unknown id gives false. An ID above
            // Int32.MaxValue throws OverflowException in the conversion.
            return (da.DeviceProgramDataTableAdapter.Delete(Convert.ToInt32(ID)) > 0);
        }



        public dsRemoteControl.DeviceModeRow DeviceMode(int ID)
        {
            // First throws InvalidOperationException when no mode has this ID.
            return da.DeviceModeTableAdapter.GetDataByID(ID).First();
        }
        public dsRemoteControl.DeviceModeDataTable DeviceModesTable
        {
            get { return   da.DeviceModeTableAdapter.GetData();  }
        }
        /// <summary>
        /// Maps every mode row, including rows that have no value. Name and Value keep their
        /// defaults where the column holds a database null.
        /// </summary>
        public Mode[] DeviceMode()
        {
            List< Mode > dataresult = new List<Mode>();
            var data = new DeviceRepository().DeviceModesTable;
            foreach (var item in data)
            {
                var mode = new Mode();
                mode.Id = item.ID;
                if (!item.IsNameNull()) mode.Name = item.Name;
                if (!item.IsValueNull()) mode.Value = Convert.ToDouble(item.Value);
                dataresult.Add(mode);
            }
            return dataresult.ToArray();
        }

        public dsRemoteControl.DeviceModeDataTable DeviceModesForCalendar
        {
            get { return da.DeviceModeTableAdapter.GetDataNotNullValue(); }
        }


        public dsRemoteControl.DeviceRow DeviceRow(long ID)
        {
            // First throws InvalidOperationException when no device has this ID, so Device throws
            // as well.
            return da.DeviceTableAdapter.GetDataByID(ID).First();
        }
        public DeviceConfig Device(long ID)
        {
            var row = DeviceRow(ID);
            return new DeviceConfig{ 
                DeviceID = row.ID,
                IP = row.IP,
                ProgramId = row.ProgramId,
                Name = row.Name,
                T1Name = row.T1Name,
                T2Name = row.T2Name,
                ManualOverLoad = row.ManualOverload,
                TermType = row.TermType,
                Timestamp = row.Timestamp
                };
        }
        public bool DeviceRowUpdate(dsRemoteControl.DeviceRow device)
        {
            // Stamps the row with the local time before writing it, so Timestamp records the last
            // save made through this method. True when the adapter reports a changed row.
            device.Timestamp = DateTime.Now;
            return da.DeviceTableAdapter.Update(device) > 0;
        }

        public dsRemoteControl.DeviceDataTable DevicesTable
        {
            get { return da.DeviceTableAdapter.GetData(); }
        }
        /// <summary>
        /// Each get builds a new list from a fresh query of the device table.
        /// </summary>
        public List<DeviceConfig> Devices
        {
            get
            {
                var dataresult = new List<DeviceConfig>();
                var deviceTable =  DevicesTable;
                foreach (var item in deviceTable)
                {
                    dataresult.Add(new DeviceConfig {
                        DeviceID = item.ID,
                        IP = item.IP,
                        ProgramId = item.ProgramId,
                        Name = item.Name,
                        T1Name = item.T1Name,
                        T2Name = item.T2Name,
                        ManualOverLoad = item.ManualOverload,
                        TermType = item.TermType,
                        Timestamp = item.Timestamp
                    });
                }

                return dataresult;


            }
        }

        public Program DeviceProgram(long ProgramId)
        {
            // Loads every program with all of its slots and then picks one. First throws when no
            // program has this Id, for example for 0.
            return DeviceProgram(true).Where(t=>t.Id == ProgramId).First();
        }
        /// <summary>
        /// Inserts a program with a name made from the current short time, then renames it after
        /// its new id and returns that id. For example, program 7 ends up named Program 7.
        /// </summary>
        public long DeviceProgramNew(long DeviceId)
        {
            string newProgramName = "Program " + DateTime.Now.ToShortTimeString();
            var data = da.DeviceProgramTableAdapter.InsertWithReturnNew(DeviceId, newProgramName);
            var first = data.First();
            if (first != null)
            {
                da.DeviceProgramTableAdapter.Update(DeviceId, "Program " + first.ID.ToString(), first.ID);
                return first.ID;
            }   
            else throw new Exception("Nový program nebyl vytvořen");
        }

        /// <summary>
        /// A positive Id updates that program, and 0 or less inserts a new one. True when a row was
        /// written.
        /// </summary>
        public bool DeviceProgramUpdate(Program program)
        {
            int count = 0;
            if (program.Id > 0)
            {
                //update
                count = da.DeviceProgramTableAdapter.Update(program.DeviceId, program.Name, program.Id);
            }
            else
            {
                //insert
                count = da.DeviceProgramTableAdapter.Insert(program.DeviceId, program.Name);
            }

            return count > 0;
        }
        /// <summary>
        /// Deletes the program's slots before the program itself. Devices that used it are then
        /// pointed at the first remaining program, if one remains. True when the program was
        /// deleted.
        /// </summary>
        public bool DeviceProgramDelete(long programID)
        {
            // Loading the program first makes an unknown id throw here, before any slot or program
            // row is deleted.
            Program program = DeviceProgram(programID);
            int count = da.DeviceProgramDataTableAdapter.DeleteByProgramId(programID);
            count = da.DeviceProgramTableAdapter.Delete(programID);
            if (count > 0)
            {
                // The list is read after the delete, so the deleted program is no longer in it and
                // the first remaining program becomes the fallback.
                var lst = DeviceProgram(false);
                if (lst.Length > 0)
                {
                    var first = lst.First();
                    da.DeviceTableAdapter.UpdateAllProgram(first.Id, programID);
                }
            }
            return count > 0;
        }




    }
}

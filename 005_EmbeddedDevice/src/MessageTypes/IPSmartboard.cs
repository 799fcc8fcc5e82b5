using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using Microsoft.SPOT;

namespace MessageTypes
{
    /// <summary>
    /// Holds the message and table types for the thermostat board. The tables are flat ArrayLists
    /// searched linearly by id.
    /// </summary>
    public class IPSmartBoard
    {
        public IPSmartBoard() { }

        [Serializable]
        public class DeviceConfig : DeserializableFromHashTable
        {
            public long DeviceID;
            public string Name;
            public string IP;
            public string T1Name;
            public string T2Name;
            public string TermType;
            public long ProgramId;
            public long ManualOverLoad;
            public DateTime Timestamp;

            public DeviceConfig() { }
            public DeviceConfig(long DeviceID, string Name, string IP, string T1Name,string T2Name ,string TermType, long ProgramId, long ManualOverload, DateTime Timestamp)
            {
                this.DeviceID = DeviceID;
                this.Name = Name;
                this.IP = IP;
                this.ProgramId = ProgramId;
                this.T1Name = T1Name;
                this.T2Name = T2Name;
                this.TermType = TermType;
                this.ManualOverLoad = ManualOverload;
                this.Timestamp = Timestamp;
            }

            /// <summary>
            /// Fields are filled by reflection from hashtable keys that match the field names
            /// exactly. Missing keys leave the field at its default value.
            /// </summary>
            public DeviceConfig(Hashtable table) : base(table) { }
        }

        public class Data
        {
            public Data() { }
            public class ItemNotify
            {
                public string Info = "";
                public long DeviceID;
                public DateTime Date;
                public double Temp1;
                public bool Temp1Spec = false;
                public double Temp2;
                public bool Temp2Spec = false;
                public TempChng Temp1Chng;
                public TempChng Temp2Chng;
                public bool Relay;

                /// <summary>
                /// Parses the board's status XML. Every element except the "status" root is read by
                /// name. Unknown elements are skipped. Temp1Spec and Temp2Spec stay false when the
                /// value is empty or "N/A", and then Temp1 and Temp2 remain 0.
                /// </summary>
                public ItemNotify(string xml)
                {
                    using (XmlReader reader = XmlReader.Create(new MemoryStream(Encoding.UTF8.GetBytes(xml))))
                    {
                        while (!reader.EOF)
                        {
                            if (reader.NodeType == XmlNodeType.Element && reader.LocalName != "status")
                            {
                                string ElementName = reader.LocalName;
                                // ReadElementString moves the reader past the element, onto the
                                // next node, so only the nodes that are not read here are stepped
                                // over with Read.
                                string ElementValue = reader.ReadElementString();

                                switch (ElementName)
                                {
                                    case "temp1":
                                        if (ElementValue != "" && ElementValue != @"N/A")
                                        {
                                            // double.Parse throws on any text other than a number,
                                            // "" or "N/A". The exception is not caught here, so
                                            // the whole constructor fails.
                                            this.Temp1 = double.Parse(ElementValue);
                                            this.Temp1Spec = true;
                                        }
                                        break;
                                    case "temp2":
                                        if (ElementValue != "" && ElementValue != @"N/A")
                                        {
                                            this.Temp2 = double.Parse(ElementValue);
                                            this.Temp2Spec = true;
                                        }
                                        break;
                                    case "output":
                                        // The relay counts as on only for the exact text "Turned
                                        // ON". Any other text, or a different case, means off.
                                        if (ElementValue == @"Turned ON")
                                            this.Relay = true;
                                        else
                                            this.Relay = false;
                                        break;
                                    default:
                                        break;
                                }
                            }
                            else reader.Read();
                        }
                    }
                }

                public ItemNotify() { }
            }
            public enum TempChng
            {
                DOWN = -1,
                SAME = 0,
                UP = 1
            }
        }

        /// <summary>
        /// Class Program for setting up the IPSmartBoard. One say 24 hours ahead
        /// </summary>
        public class ModeProgram
        {
            /// <summary>
            /// All program items are stored on one fixed reference week starting on this date,
            /// which is a Monday. Item start and end values are compared against this week, not
            /// against real dates.
            /// </summary>
            public readonly DateTime ProgramBaseDate = new DateTime(year: 2014, month: 12, day: 1);

            public DateTime[] AvailableDays()
            {
                // Returns the seven reference days. Index 0 is Monday and index 6 is Sunday.
                DateTime[] week = new DateTime[7];

                for (int i = 0; i <= 6; i++)
                {
                    week[i] = ProgramBaseDate.AddDays(i);
                }

                return week;
            }

            [Serializable]
            public class Program : DeserializableFromHashTable
            {
                public long Id;
                public string Name;
                public long DeviceId;
                public ProgramItemInfo[] Data;

                public Program() { }
                public Program(Hashtable table) : base(table) { }
            }

            [Serializable]
            public class ProgramItem : DeserializableFromHashTable
            {
                public long id;
                public DateTime start;
                public DateTime end;
                public long modeid;
                public long programid;
                public bool allDay;

                // Note allDay is only a @&%$ trick  !!!!
                // The IPSmartBoard itself isn't able to store Start and End time AND the same day
                // Splitting one day period to the to periods firstoneday 00:00 - 23:59 and secondday 00:00 - 23:59 is not always reasonable

                public ProgramItem() { }

                public ProgramItem(Hashtable table) : base(table) { }

                public ProgramItem(long ID, long ProgramId, long ModeId, DateTime From, DateTime To)
                {
                    this.id = ID;
                    this.programid = ProgramId;
                    this.modeid = ModeId;
                    this.start = From;
                    this.end = To;
                    // An item counts as all-day only when it starts exactly at 00:00 and ends at
                    // 23:59. The comparison uses HH:mm, so seconds are ignored; an end of 23:59:59
                    // also qualifies.
                    allDay = From.ToString("HH:mm") == @"00:00" && To.ToString("HH:mm") == @"23:59";
                }
            }

            [Serializable]
            public class ProgramItemInfo : ProgramItem
            {
                public string modeName;
                public double modeValue;
                public string title;

                public ProgramItemInfo(Hashtable table) : base(table) { }

                public ProgramItemInfo(long ID, long ProgramId, long ModeId, DateTime From, DateTime To, string ModeName, double ModeValue)
                {
                    this.id = ID;
                    this.programid = ProgramId;
                    this.modeid = ModeId;
                    this.start = From;
                    this.end = To;
                    allDay = From.ToString("HH:mm") == @"00:00" && To.ToString("HH:mm") == @"23:59";

                    this.modeName = ModeName;
                    this.modeValue = ModeValue;
                    // The default title has the form "Name (21.5 °C)". GetActual overwrites it
                    // with the descriptive sentence.
                    this.title = modeName + @" (" + ModeValue.ToString("f1") + @" °C)";
                }
            }
        }


        public class Mode : DeserializableFromHashTable
        {
            public long Id;
            public string Name;
            public double Value;

            public Mode() { }
            public Mode(Hashtable table) : base(table) { }
        }

        [Serializable]
        public class ModeTable
        {
            ArrayList table = new ArrayList();

            public ModeTable() { }

            public ModeTable(Hashtable[] modes)
            {
                foreach (Hashtable mode in modes)
                {
                    table.Add(new IPSmartBoard.Mode(mode));
                }
            }

            public ModeTable(ArrayList modes)
            {
                foreach (Hashtable mode in modes)
                {
                    table.Add(new IPSmartBoard.Mode(mode));
                }
            }

            public void Add(Mode mode)
            {
                table.Add(mode);
            }

            /// <summary>
            /// Returns the first mode with a matching Id, or null when none matches.
            /// </summary>
            public IPSmartBoard.Mode Get(long Id)
            {
                foreach (IPSmartBoard.Mode mode in table)
                {
                    if (mode.Id == Id)
                        return mode;
                }
                return null;
            }
        }


        public class DeviceDataTable: DeserializableFromFile
        {
            public DeviceDataTable()
            {
                this.table = new ArrayList();
            }

            void Add(IPSmartBoard.Data.ItemNotify item)
            {
                this.table.Add(item);
            }

            /// <summary>
            /// Keeps at most one status entry per DeviceID. A newer item replaces the stored one in
            /// place; otherwise it is appended. This method takes no lock, unlike DeviceTable.
            /// </summary>
            public void Put(IPSmartBoard.Data.ItemNotify item)
            {
                for (int i = 0; i < this.table.Count; ++i)
                {
                    if (((IPSmartBoard.Data.ItemNotify)(this.table[i])).DeviceID == item.DeviceID)
                    {
                        this.table[i] = item;
                        return;
                    }
                }
                this.Add(item);
                return;
            }

            public IPSmartBoard.Data.ItemNotify Get(long Id)
            {
                foreach (IPSmartBoard.Data.ItemNotify item in this.table)
                {
                    if (item.DeviceID == Id)
                        return item;
                }
                return null;
            }
        }

        public class DeviceProgramTable : DeserializableFromHashTable
        {
            public DeviceProgramTable(string fullPathFileName)
            {
                // Volám konstruktor předka
                // jen jsem nemohl použít dodatek ":  base(fullPathFileName)" ale natiskq to masivně v TCP cliente
                // volání předka musí být ze stejné třídy jako this přitom z fullPathFileName nemohu  třídu vytáhnout
                DeserializableFromFile(fullPathFileName);
            }

            public IPSmartBoard.ModeProgram.Program Get(long ProgramId)
            {
                lock (table.SyncRoot)
                {
                    foreach (IPSmartBoard.ModeProgram.Program item in table)
                    {
                        if (item.Id == ProgramId)
                            return item;
                    }
                }

                return null;
            }


            public IPSmartBoard.ModeProgram.Program[] GetList(long DeviceId)
            {
                ArrayList list = new ArrayList();

                lock (table.SyncRoot)
                {
                    foreach (IPSmartBoard.ModeProgram.Program item in table)
                    {
                        if (item.DeviceId == DeviceId)
                            list.Add(item);
                    }
                }
                return (IPSmartBoard.ModeProgram.Program[])list.ToArray(typeof(IPSmartBoard.ModeProgram.Program));
            }

            /// <summary>
            /// Always returns an item. When no entry covers ActualDate, a synthetic "Vypnuto" item
            /// is built for the whole day with mode 0 and value 0.0, and its title says heating is
            /// off all day.
            /// </summary>
            public IPSmartBoard.ModeProgram.ProgramItemInfo GetActual(long ProgramId, DateTime ActualDate)
            {
                // Step 1 - Get Actual ModeProgram Item
                IPSmartBoard.ModeProgram.ProgramItemInfo result = GetItemActual(ProgramId, ActualDate);

                if(result == null) {
                    // Not found program for the actual day - the heating is off for the whole day
                    DateTime start = new DateTime(ActualDate.Year, ActualDate.Month, ActualDate.Day, 0, 0, 0);
                    DateTime end = new DateTime(ActualDate.Year, ActualDate.Month, ActualDate.Day, 23, 59, 59);

                    result = new IPSmartBoard.ModeProgram.ProgramItemInfo(0, ProgramId, 0, start, end, "Vypnuto", 0.0);
                    result.title = "Topení bude vypnuto celý den";
                }
                else {
                    // Step 2 - we have got Actual mode - get next one to create a probable advice to the user
                    result.title = "Udržuje se teplota " + result.modeValue + "°C";

                    IPSmartBoard.ModeProgram.ProgramItemInfo next = GetItemNext(ProgramId, ActualDate);

                    // With no next item, the text says heating switches off at the end of the
                    // current item.
                    if (next == null)
                    {
                        result.title += " do " + result.end.ToString("HH:mm");
                        result.title += ", potom se topení vypne.";
                    }
                    else
                    {
                        // A day name is added only when the next item starts on a different
                        // weekday. It uses the "do ..." form, for example "do středy 06:00".
                        string day = result.start.DayOfWeek != next.start.DayOfWeek ? DayOfWeekNameGet(next.start) + " " : "";

                        // When the next item has the same temperature, nothing more is added,
                        // because the user would see no change.
                        if (result.modeValue != next.modeValue)
                        {
                            if (!next.allDay)
                                result.title += " do " + day + next.start.ToString("HH:mm") + @". ";
                            else
                                result.title += " do " + day + result.end.ToString("HH:mm") + @". ";
                            // Picks "zatopí" when the next value is higher and "ochladí" when it
                            // is lower. Equal values never reach this line.
                            result.title += "Potom se " + (result.modeValue < next.modeValue ? @"zatopí" : @"ochladí") + " na " + next.modeValue.ToString("f1") + "°C";
                        }
                    }
                }
                return result;
            }

            /// <summary>
            /// Indexed by DayOfWeek, where Sunday is 0. fromTo selects the genitive forms used
            /// after "do".
            /// </summary>
            private string DayOfWeekNameGet(DateTime dateTime, bool fromTo = true)
            {
                // This procedure is just a goddamn shit because I haven't found any book of phylosophy from czechs how the word for the phrase:  "Something is valid from middle of day monday to the next day thuesday" !!!

                string[] Days = { @"neděle", @"pondělí", @"úterý", @"středa", @"čtvrtek", @"pátek", @"sobota" };
                string[] DaysFromTo = { @"neděle", @"pondělí", @"úterý", @"středy", @"čtvrtka", @"pátku", @"soboty" };

                if (fromTo)
                    return DaysFromTo[(int)dateTime.DayOfWeek];
                else
                    return Days[(int)dateTime.DayOfWeek];
            }

            private IPSmartBoard.ModeProgram.ProgramItemInfo GetItemNext(long ProgramId, DateTime ActualDate)
            {
                return GetItemActual(ProgramId, ActualDate, true);
            }

            private IPSmartBoard.ModeProgram.ProgramItemInfo GetItemActual(long ProgramId, DateTime ActualDate, bool getNext = false)
            {
                DateTime BaseDate = new IPSmartBoard.ModeProgram().ProgramBaseDate;

                // Converts DayOfWeek, where Sunday is 0, into an offset from Monday. For example,
                // Wednesday (3) gives 2, which is 3 December 2014 in the reference week. Sunday
                // gives 6.
                int daynr = ((int)ActualDate.DayOfWeek + 6) % 7;

                // Only the weekday, hour and minute of ActualDate are kept. Seconds are dropped,
                // so the lookup has minute resolution.
                DateTime ActualMinutes = BaseDate.AddDays(daynr).AddHours(ActualDate.Hour).AddMinutes(ActualDate.Minute);

                IPSmartBoard.ModeProgram.ProgramItemInfo result = null;

                IPSmartBoard.ModeProgram.Program program = Get(ProgramId);

                int itemActualPos = 0;

                if (program != null && program.Data != null)  // Find the actual Mode program from "The table Programs"
                {
                    IPSmartBoard.ModeProgram.ProgramItemInfo itemAllDayActual = null, itemActual = null, itemNext = null;

                    for (int i = 0; i < program.Data.Length; i++)  // This can be done in SQL as well
                    {
                        IPSmartBoard.ModeProgram.ProgramItemInfo item = program.Data[i];

                        // Start is inclusive and end is exclusive. When several items match, the
                        // later one in Data wins, and itemActualPos ends at the last match.
                        if (item.start <= ActualMinutes && ActualMinutes < item.end)
                        {
                            itemActualPos = i;
                            // An all-day item is stored in both itemAllDayActual and itemActual. A
                            // shorter matching item later in Data replaces only itemActual. The
                            // current mode therefore prefers the specific period, while
                            // itemAllDayActual keeps the all-day mode to fall back to.
                            if (item.allDay)
                            {  // Note This is only a trick to display correct always the most actual mode (temperature) The trick is in the way that allDay  mode item updates both memory storages
                                itemAllDayActual = item;
                                itemActual = item;
                            }
                            else
                                itemActual = item;
                        }
                    }

                    if (getNext)
                    {
                        // A little bit basic algoritm to get Next ModeProgram Item
                        // We can move this methodology back to Method "GetActual" to speed up the process (But is it really a problem? I think we get ProgrammItem in ms. scale) But we can do this case with index
                        if (program.Data.Length > 1)
                        {
                            // The next item is taken as the one after the last match in Data
                            // order, wrapping to index 0. This relies on Data being sorted by
                            // start.
                            if (itemActualPos >= program.Data.Length - 1) itemActualPos = 0; else itemActualPos++;      // Note this is basic circlulation
                            itemNext = program.Data[itemActualPos];

                            // The candidate is accepted only if it starts exactly one second after
                            // the current item ends. At the end of the week, an end of 7 December
                            // 23:59:59 plus one second gives day 8, and then the candidate must
                            // start at the reference Monday 00:00. Otherwise the all-day item
                            // itemAllDayActual is used, which may be null.
                            if (itemActual.end.AddSeconds(1) != itemNext.start && !(itemActual.end.AddSeconds(1).Day == 8 && BaseDate == itemNext.start)) itemNext = itemAllDayActual;

                        }
                        // With one item or fewer, itemNext stays null, so GetActual reports that
                        // heating switches off.
                        return itemNext;
                    }
                    else
                        return itemActual;

                }
                return result;
            }


            /// <summary>
            /// Each program hashtable must contain a "Data" key holding an ArrayList of item
            /// hashtables. The base constructor skips array fields, so Data is filled here.
            /// </summary>
            public DeviceProgramTable(ArrayList program)
            {
                this.table = new ArrayList();

                foreach (Hashtable p in program)
                {
                    IPSmartBoard.ModeProgram.Program newProgram = new IPSmartBoard.ModeProgram.Program(p);
                    ArrayList items = new ArrayList();

                    foreach (Hashtable item in (ArrayList)p["Data"])
                    {
                        items.Add(new IPSmartBoard.ModeProgram.ProgramItemInfo(item));
                    }
                    newProgram.Data = (IPSmartBoard.ModeProgram.ProgramItemInfo[])items.ToArray(typeof(IPSmartBoard.ModeProgram.ProgramItemInfo));
                    this.table.Add(newProgram);
                }
            }
            public DeviceProgramTable()
            {
                this.table = new ArrayList();
            }

        }
        

        public class DeviceTable: DeserializableFromHashTable
        {
            public DeviceTable()
            {
                this.table = new ArrayList();
            }


            public DeviceTable(string fullPathFileName)
            {
                // Volám konstruktor předka
                // jen jsem nemohl použít dodatek ":  base(fullPathFileName)" ale natiskq to masivně v TCP cliente
                // volání předka musí být ze stejné třídy jako this přitom z fullPathFileName nemohu  třídu vytáhnout
                DeserializableFromFile(fullPathFileName);
            }
            public DeviceTable(Hashtable[] devices)
            {
                this.table = new ArrayList(); 
                lock (this.table.SyncRoot)
                {
                    foreach (Hashtable device in devices)
                    {
                        this.table.Add(new IPSmartBoard.DeviceConfig(device));
                    }
                }
            }

            void Add(IPSmartBoard.DeviceConfig device)
            {
                lock (this.table.SyncRoot)
                {
                    this.table.Add(device);
                }
            }

            /// <summary>
            /// Replaces the entry with the same DeviceID, or appends if none exists, both under
            /// one lock.
            /// </summary>
            public void Put(IPSmartBoard.DeviceConfig device)
            {
                lock (this.table.SyncRoot)
                {
                    for (int i = 0; i < this.table.Count; ++i)
                    {
                        if (((IPSmartBoard.DeviceConfig)(this.table[i])).DeviceID == device.DeviceID)
                        {
                            this.table[i] = device;
                            return;
                        }
                    }
                    this.Add(device);
                }
                return;
            }

            public IPSmartBoard.DeviceConfig Get(long Id)
            {
                lock (this.table.SyncRoot)
                {
                    foreach (IPSmartBoard.DeviceConfig device in this.table)
                    {
                        if (device.DeviceID == Id)
                            return device;
                    }
                }

                return null;
            }

            public IPSmartBoard.DeviceConfig GetNext(long Id)
            {
                int x;

                lock (this.table.SyncRoot)
                {
                    for (x = 0; x < this.table.Count; ++x)
                    {
                        if (((IPSmartBoard.DeviceConfig)(this.table[x])).DeviceID == Id)
                        {
                            break;
                        }
                    }
                    if (x < this.table.Count) x++;

                    return (IPSmartBoard.DeviceConfig)(this.table[((x == this.table.Count) ? 0 : x)]);
                }
            }

            /// <summary>
            /// Returns the internal list itself, not a copy. Callers iterating it should lock
            /// SyncRoot.
            /// </summary>
            public ArrayList GetList()
            {
                return table;
            }
        }
    }
}

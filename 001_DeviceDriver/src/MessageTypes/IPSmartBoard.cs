/*
 * Holds the data types for smartboard devices and their weekly heating programs, and the lists
 * that store them. Records arrive either as Hashtables, whose entries DeserializableFromHashTable
 * copies into same-named public fields by reflection, or from a binary file read by
 * DeserializableFromFile, whose binder admits only a fixed set of types; the same base class
 * writes the shared list back to the last path used. ItemNotify turns a board's status XML into
 * temperatures and relay state. DeviceProgramTable maps a real date and time onto a fixed
 * Monday-to-Sunday base week to find the program item in force and the one after it, and builds a
 * Czech status sentence from them.
 */
using System;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Text;

namespace MessageTypes
{
    public class IPSmartBoard
    {
       


        /// <summary>
        /// Configuration of one board, kept in DeviceTable and found there by DeviceID; through the
        /// Hashtable constructor Timestamp must arrive as ISO text, while the other fields take the
        /// stored values as they are.
        /// </summary>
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
            public DeviceConfig(long DeviceID, string Name, string IP, string T1Name, string T2Name,
                                    string TermType, long ProgramId, long ManualOverload, DateTime Timestamp)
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
            /// Keys must match the field names, such as "DeviceID" or "IP"; a missing or null entry
            /// leaves its field at the default.
            /// </summary>
            public DeviceConfig(System.Collections.Hashtable table) : base(table) { }
        }

         public class Data
        {
            public Data() { }

            

            /// <summary>
            /// Snapshot of one board's readings. The XML constructor fills only the two
            /// temperatures, their Spec flags and Relay; DeviceID, Date, Info and the two change
            /// directions keep their defaults for the caller to set.
            /// </summary>
            public class ItemNotify
            {
                public String Info = "";
                public long DeviceID;
                public DateTime Date;
                public Double Temp1;
                public bool Temp1Spec;
                public Double Temp2;
                public bool Temp2Spec;
                public TempChng Temp1Chng;
                public TempChng Temp2Chng;
                public bool Relay;

                public ItemNotify(String xml)
                {
                    using (XmlReader reader = XmlReader.Create(new MemoryStream(Encoding.UTF8.GetBytes(xml))))
                    {
                        while (!reader.EOF)
                        {
                            {
                                // The root "status" element is skipped so that its children are
                                // read one by one; ReadElementString advances the reader past each
                                // element it reads, onto the next node, so only other nodes are
                                // stepped over with Read.
                                if (reader.NodeType == XmlNodeType.Element && reader.LocalName != "status")
                                {
                                    var nodeName = reader.LocalName;
                                    var val = reader.ReadElementString();

                                    // Element names are compared as they are, so an element named
                                    // "Temp1" or any other unknown name is read and dropped.
                                    switch (nodeName)
                                    {
                                        case "temp1":
                                            // Empty and "N/A" readings leave Temp1 at 0 and
                                            // Temp1Spec false, so callers check the flag before
                                            // trusting the value. The board writes a decimal point
                                            // whatever the culture.
                                            if (val != "" && val != "N/A" ) { Temp1 = double.Parse(val, System.Globalization.CultureInfo.InvariantCulture); Temp1Spec = true;}
                                            break;
                                        case "temp2":
                                            if (val != "" && val != "N/A") { Temp2 = double.Parse(val, System.Globalization.CultureInfo.InvariantCulture); Temp2Spec = true; }
                                            break;
                                        // Relay is true only for the exact text "Turned ON"; any
                                        // other text, other casing included, gives false.
                                        case "output":
                                            Relay = val == "Turned ON";
                                            break;
                                    }
                                }
                                else reader.Read();
                            }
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
        /// Weekly program model: program items are stored on the dates of one fixed base week that
        /// starts on a Monday, so only the weekday and the time of day count when a real date is
        /// looked up.
        /// </summary>
        public class ModeProgram
        {
            public readonly DateTime ProgramBaseDate = new DateTime(2014, 12, 1); // napevno od pondělí do neděle
            /// <summary>
            /// Returns the seven dates of the base week at midnight, Monday at index 0 through
            /// Sunday at index 6.
            /// </summary>
            public DateTime[] AvailableDays()
            {
                DateTime[] d = new DateTime[7];
                for (int i = 0; i <= 6; i++)
                    d[i] = ProgramBaseDate.AddDays(i);
                return d;
            }

            /// <summary>
            /// The Hashtable constructor skips array fields, so Data stays null here;
            /// DeviceProgramTable(ArrayList) fills it afterwards from the "Data" entry.
            /// </summary>
            [Serializable()]
            public class Program : DeserializableFromHashTable
            {
                public long Id;
                public string Name;
                public long DeviceId;
                public ProgramItemInfo[] Data;
                public Program() { }
                public Program(System.Collections.Hashtable table) : base(table) { }
            }

            [Serializable()]
            public class ProgramItem : DeserializableFromHashTable
            {                
                public long id;
                public DateTime start;
                public DateTime end;
                public long modeid;
                public long programid;
                public bool allDay;

                public ProgramItem() { }
                public ProgramItem(System.Collections.Hashtable table) : base(table) { }
                public ProgramItem(long ID, long ProgramId, long ModeId, DateTime From, DateTime To)
                {
                    this.id = ID;
                    this.programid = ProgramId;
                    this.modeid = ModeId;
                    this.start = From;
                    this.end = To;
                    // All-day is decided by hour and minute alone, seconds ignored: 00:00 to
                    // 23:59:59 counts, 00:00 to 23:58 does not. Only the time of day is compared,
                    // so a span across several days that starts at 00:00 and ends at 23:59 also
                    // counts.
                    allDay = (From.ToString("HH:mm") == "00:00" && To.ToString("HH:mm") == "23:59");
                }

            }

            /// <summary>
            /// Adds the mode's name and value and a display title to an item; GetActual later
            /// overwrites title with a longer sentence.
            /// </summary>
            [Serializable()]
            public class ProgramItemInfo : ProgramItem
            {
                public string modeName;
                public double modeValue;
                public string title;

                /// <summary>
                /// Reflection also sees the inherited public fields, so id, start, end, modeid,
                /// programid and allDay come from the Hashtable too, and title is taken as stored,
                /// not rebuilt.
                /// </summary>
                public ProgramItemInfo(System.Collections.Hashtable table) : base(table) { }
                public ProgramItemInfo(long ID, long ProgramId, long ModeId, DateTime From, DateTime To, string ModeName, double ModeValue)
                {
                    this.id = ID;
                    this.programid = ProgramId;
                    this.modeid = ModeId;
                    this.start = From;
                    this.end = To;
                    allDay = (From.ToString("HH:mm") == "00:00" && To.ToString("HH:mm") == "23:59");
                    modeName = ModeName;
                    modeValue = ModeValue;
                    // For mode "Comfort" with value 21.5 the title is "Comfort (21.5 °C)"; f1
                    // rounds to one decimal and uses the current culture's decimal separator.
                    title = modeName + " (" + ModeValue.ToString("f1") + " °C)";
                }
            }
        }



        


        /// <summary>
        /// A named mode with its value; ModeTable finds modes by Id.
        /// </summary>
        public class Mode : DeserializableFromHashTable
        {
            public long Id;
            public string Name;
            public Double Value;

            public Mode() { }
            public Mode(System.Collections.Hashtable table) : base(table) { }
        }

        [Serializable()]
        public class ModeTable
        {
            ArrayList table = new ArrayList();

            public ModeTable() { }
            /// <summary>
            /// Each element is passed to the Mode Hashtable constructor in array order.
            /// </summary>
            public ModeTable(System.Collections.Hashtable[] modes)
            {
                foreach (Hashtable item in modes)
                {
                    table.Add(new Mode(item));
                }
            }

            public ModeTable(ArrayList modes)
            {
                // Every element must be a Hashtable; the foreach cast throws on anything else.
                foreach (Hashtable item in modes)
                {
                    table.Add(new Mode(item));
                }
            }

            public void Add(Mode mode)
            {
                table.Add(mode);
            }

            /// <summary>
            /// Linear search that returns the first mode with the Id, or null; later entries with
            /// the same Id are never returned.
            /// </summary>
            public Mode Get(long Id)
            {
                foreach (Mode item in table)
                {
                    if (item.Id == Id) { return item; }
                }
                return null;
            }
        }



        

        /// <summary>
        /// Keeps the latest ItemNotify per device in the inherited list, which the base class can
        /// save to and load from a file.
        /// </summary>
        public class DeviceDataTable : DeserializableFromFile
        {
            public DeviceDataTable()
            {
                table = new ArrayList();
            }

            private void Add(IPSmartBoard.Data.ItemNotify item)
            {
                table.Add(item);
            }

            /// <summary>
            /// Replaces the entry with the same DeviceID in its place, or appends when none has it,
            /// so repeated puts for one device keep a single entry.
            /// </summary>
            public void Put(Data.ItemNotify item)
            {
                for (int i = 0; i < table.Count; i++)
                {
                    if (((IPSmartBoard.Data.ItemNotify)(table[i])).DeviceID == item.DeviceID)
                    {
                        this.table[i] = item;
                        return;
                    }
                }
                this.Add(item);
            }

            public IPSmartBoard.Data.ItemNotify Get(long Id)
            {
                foreach (IPSmartBoard.Data.ItemNotify item in table)
                {
                    if (item.DeviceID == Id)
                    {
                        return item;
                    }
                }
                return null;
            }


        }



        /// <summary>
        /// Holds Program objects in the inherited list; Get and GetList lock table.SyncRoot while
        /// they scan it.
        /// </summary>
        public class DeviceProgramTable : DeserializableFromHashTable //POUZE K VYPISU PROGRAMU DLE DEVICE ID
        {

            /// <summary>
            /// With an empty path nothing is loaded and table stays null; if loading fails, table
            /// is an empty list.
            /// </summary>
            public DeviceProgramTable(string fullPathFileName)
            {
                DeserializableFromFile(fullPathFileName);
            }


            public ModeProgram.Program Get(long ProgramId)
            {
                lock (table.SyncRoot)
                {
                    foreach (ModeProgram.Program item in table)
                    {
                        if (item.Id == ProgramId)
                        {
                            return item;
                        }
                    }
                }
                return null;
            }


            /// <summary>
            /// Copies the matching programs into a typed array; a device with no programs gives an
            /// empty array, not null.
            /// </summary>
            public ModeProgram.Program[] GetList(long DeviceId)
            {
                ArrayList _table = new ArrayList();
                lock (table.SyncRoot)
                {
                    foreach (ModeProgram.Program item in table)
                    {
                        if (item.DeviceId == DeviceId) _table.Add(item);
                    }
                }
                return (ModeProgram.Program[])_table.ToArray(typeof(ModeProgram.Program));
            }


            
            /// <summary>
            /// With no item in force, returns a new whole-day item for that date with id, mode and
            /// value 0. Otherwise the sentence is written into title of the stored item itself, so
            /// later reads of that program see it too. When the next item keeps the same value, the
            /// sentence names only the kept temperature.
            /// </summary>
            public ModeProgram.ProgramItemInfo GetActual(long ProgramId, DateTime ActualDate)
            {
                ModeProgram.ProgramItemInfo itemActual = GetItemActual(ProgramId, ActualDate);
                if (itemActual == null) //topení je vypnuté
                {
                    DateTime actualFrom = new DateTime(ActualDate.Year, ActualDate.Month, ActualDate.Day, 0, 0, 0);
                    DateTime actualTo = new DateTime(ActualDate.Year, ActualDate.Month, ActualDate.Day, 23, 59, 59);
                    itemActual = new MessageTypes.IPSmartBoard.ModeProgram.ProgramItemInfo(0, ProgramId, 0, actualFrom, actualTo, "Vypnuto", 0);
                    itemActual.title = "Topení bude vypnuto celý den";
                }
                else
                {
                    itemActual.title = "Udržuje se teplota " + itemActual.modeValue + "°C";
                    ModeProgram.ProgramItemInfo itemNext = GetItemNext(ProgramId, ActualDate);
                    if (itemNext == null)
                    {
                        itemActual.title += " do " + itemActual.end.ToString("HH:mm");
                        itemActual.title += ", potom se topení vypne.";
                    }
                    else
                    {
                        // Adds the weekday of the next item, in the form used after "do", only
                        // when it starts on another weekday; a current item on Friday and a next
                        // one on Saturday gives "soboty ".
                        string whenNextDay = itemActual.start.DayOfWeek == itemNext.start.DayOfWeek ? "" : DayOfWeekNameGet(itemNext.start, true) + " ";


                        if (itemActual.modeValue != itemNext.modeValue)
                        {
                            // When the next item is all-day, the time shown is the current item's
                            // end, not the next item's start.
                            itemActual.title += (!itemNext.allDay ? " do " + whenNextDay + itemNext.start.ToString("HH:mm") : " do " + whenNextDay + itemActual.end.ToString("HH:mm")) + ". ";
                            // The verb follows whether the next value is higher or lower; equal
                            // values never reach this line.
                            itemActual.title += "Potom se " + (itemActual.modeValue < itemNext.modeValue ? "zatopí" : "ochladí") + " na " + itemNext.modeValue.ToString("f1") + "°C";
                        }
                    }
                }
                return itemActual;
            }

            /// <summary>
            /// Both arrays are indexed by DayOfWeek, Sunday at 0; fromTo true picks the second
            /// array, and GetActual always passes true.
            /// </summary>
            private string DayOfWeekNameGet(DateTime dateTime, bool fromTo = true)
            {
                string[] dayOfWeekName = { "neděle", "pondělí", "úterý", "středa", "čtvrtek", "pátek", "sobota" };
                string[] dayOfWeekNameFrom = { "neděle", "pondělí", "úterý", "středy", "čtvrtka", "pátku", "soboty" };

                return fromTo ? dayOfWeekNameFrom[(int)dateTime.DayOfWeek] : dayOfWeekName[(int)dateTime.DayOfWeek];
            }
            private ModeProgram.ProgramItemInfo GetItemNext(long ProgramId, DateTime ActualDate)
            {
                return GetItemActual(ProgramId, ActualDate, true);
            }
                
            /// <summary>
            /// Maps ActualDate onto the base week: DayOfWeek is shifted so Monday is 0 and Sunday
            /// 6, then hours and minutes are added and seconds dropped. A Sunday at 14:35 gives (0
            /// + 6) % 7 = 6, so the search runs at base Monday plus six days, 14:35.
            /// </summary>
            private ModeProgram.ProgramItemInfo GetItemActual(long ProgramId, DateTime ActualDate, bool getNext = false)
            {
                DateTime StartDate = new ModeProgram().ProgramBaseDate; //1.12.2014 pondělí

                int idDayOfWeek = ((int)ActualDate.DayOfWeek + 6) % 7;

                DateTime ActualDateSearch = StartDate.AddDays(idDayOfWeek);
                ActualDateSearch = ActualDateSearch.AddHours(ActualDate.Hour);
                ActualDateSearch = ActualDateSearch.AddMinutes(ActualDate.Minute);
                ModeProgram.Program program = Get(ProgramId);
                int idProgramItem = 0;

                if (program.Data != null)
                {
                    ModeProgram.ProgramItemInfo itemAllDayActual = null;
                    ModeProgram.ProgramItemInfo itemActual = null;
                    ModeProgram.ProgramItemInfo itemNext = null;
                    // Start is inclusive and end exclusive. Every item is checked, so when several
                    // match, the last one in Data order wins and itemAllDayActual keeps the last
                    // matching all-day item; idProgramItem stays 0 when nothing matches.
                    for (int i = 0; i < program.Data.Length; i++)
                    {
                        ModeProgram.ProgramItemInfo itemInf = program.Data[i];
                        if (itemInf.start <= ActualDateSearch && ActualDateSearch < itemInf.end) {
                            idProgramItem = i;
                            if (itemInf.allDay) { itemAllDayActual = itemInf;  itemActual = itemInf; }
                            else { itemActual = itemInf; } }                        
                    }

                    
                    if (getNext)
                    {
                        // With one item or none there is no next item, and null is returned.
                        if (program.Data.Length > 1)
                        {
                            // The candidate is the item after the matched index in Data order,
                            // wrapping from the last to the first, so Data order stands for time
                            // order.
                            if (idProgramItem < program.Data.Length - 1) idProgramItem++; else idProgramItem = 0;
                            itemNext = program.Data[idProgramItem];

                            // The candidate is kept only if it starts one second after the current
                            // item ends, as 08:00 after 07:59:59, or if it starts at base Monday
                            // 00:00 while the current end plus one second lands on day 8, the day
                            // after the base Sunday. Otherwise the last matching all-day item is
                            // returned, which can be null.
                            if (!(itemActual.end.AddSeconds(1) == itemNext.start || StartDate == itemNext.start && (itemActual.end.AddSeconds(1).Day == 8)))
                                { itemNext = itemAllDayActual; }
                        }
                        return itemNext;
                    }

                    return itemActual;

                }
                else return null;
            }

            /// <summary>
            /// Each element must be a Hashtable whose "Data" entry is an ArrayList of Hashtables;
            /// Data is filled here because the Hashtable constructor skips arrays.
            /// </summary>
            public DeviceProgramTable(ArrayList program)
            {
                table = new ArrayList();
                foreach (Object prg in program)
                {
                    ModeProgram.Program prog = new ModeProgram.Program((Hashtable)prg);
                    ArrayList array = new ArrayList();
                    foreach (Hashtable item in (ArrayList)((Hashtable)prg)["Data"])
                    {
                        array.Add(new ModeProgram.ProgramItemInfo((Hashtable)item));
                    }
                    prog.Data = (ModeProgram.ProgramItemInfo[])array.ToArray(typeof(ModeProgram.ProgramItemInfo));
                    table.Add(prog);
                }
            }


            public DeviceProgramTable()
            {
                this.table = new ArrayList();
            }
        }


        /// <summary>
        /// Stores DeviceConfig records in the inherited list; every member except GetList locks
        /// table.SyncRoot.
        /// </summary>
        public class DeviceTable : DeserializableFromHashTable
        {

            public DeviceTable()
            {
                this.table = new ArrayList();
            }

            public DeviceTable(string fullPathFileName)
            {
                DeserializableFromFile(fullPathFileName);
            }

            public DeviceTable(System.Collections.Hashtable[] devices)
            {
                table = new ArrayList();
                lock (table.SyncRoot)
                {
                    foreach (Hashtable item in devices)
                    {
                        table.Add(new IPSmartBoard.DeviceConfig(item));
                    }
                }
            }

            private void Add(DeviceConfig device)
            {
                lock (table.SyncRoot)
                {
                    table.Add(device);
                }
            }

            /// <summary>
            /// Replaces the config with the same DeviceID in place or appends it. Add takes the
            /// same lock again; Monitor locks are reentrant, so the nested lock does not block.
            /// </summary>
            public void Put(DeviceConfig device)
            {    
                lock (table.SyncRoot)
                {
                    for (int i = 0; i < table.Count; i++)
                    {
                        if (((DeviceConfig)this.table[i]).DeviceID == device.DeviceID)
                        {
                            this.table[i] = device;
                            return;
                        }
                    }
                    Add(device);
                }
            }

            public DeviceConfig Get(long Id)
            {
                lock (table.SyncRoot) { 
                    foreach (DeviceConfig item in table)
                    {
                        if (item.DeviceID == Id)
                        {
                            return item;
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// Round robin: returns the config after the one with Id, wrapping from the last to the
            /// first. An Id that is not stored also gives the first, because the loop ends with i
            /// equal to Count. With IDs 5, 7 and 9, GetNext(9) and GetNext(4) both return 5.
            /// </summary>
            public DeviceConfig GetNext(long Id)
            {
                lock (table.SyncRoot)
                {
                    int i;
                    for (i = 0; i < table.Count; i++)
                    {
                        if (((DeviceConfig)this.table[i]).DeviceID == Id)
                        {
                            break;
                        }
                    }

                    if (i < table.Count) i++;
                    return (DeviceConfig)this.table[(i == table.Count) ? 0 : i];
                }
            }





            /// <summary>
            /// Returns the list itself, not a copy, and takes no lock; changes made through it show
            /// in the table.
            /// </summary>
            public ArrayList GetList() { return this.table; }




           
        }

       
    }



    /// <summary>
    /// Base of the tables: holds the shared list and the path it was last loaded from or saved to.
    /// </summary>
    public class DeserializableFromFile
    {
        /// <summary>
        /// Internal rather than public, so the reflection copy in DeserializableFromHashTable does
        /// not touch it.
        /// </summary>
        internal ArrayList table;
        
        private string fullPathFileName = "";

        public DeserializableFromFile() { }

        /// <summary>
        /// An empty path does nothing; any other path is remembered for SerializeData. The list is
        /// replaced by the one read, not merged. Any failure, such as a missing file or a rejected
        /// type, is caught and leaves the list already there, or a new empty one.
        /// </summary>
        public void DeserializeFromFile(string fullPathFileName)
        {
            if (fullPathFileName != "")
            {
                this.fullPathFileName = fullPathFileName;
                try
                {
                    if (this.table == null) this.table = new ArrayList();
                    lock (table.SyncRoot)
                    {
                        using (FileStream fs = new FileStream(fullPathFileName, FileMode.Open))
                        {
                            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                            // The binder limits which types the stream is allowed to create.
                            formatter.Binder = new DeserializableTypesBinder();
                            table = (ArrayList)formatter.Deserialize(fs);
                        }
                    }
                }
                catch (Exception)
                {
                }

            }
        }

        /// <summary>
        /// Writes the whole list to the given path, or to the remembered one when the argument is
        /// empty; the bytes are built in memory first and then written in one call. Exceptions are
        /// caught and dropped, so callers get no sign of failure.
        /// </summary>
        public void SerializeData(string fullPathFileName = "")
        {
            if (fullPathFileName != "") this.fullPathFileName = fullPathFileName;
            try
            {
                MemoryStream memStream = new MemoryStream();
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(memStream, table);
                byte[] buffer = memStream.ToArray();
                File.WriteAllBytes(this.fullPathFileName, buffer);
           }
            catch (Exception) {}
        }
    }


    internal sealed class DeserializableTypesBinder : System.Runtime.Serialization.SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // With throwOnError false, a name that cannot be resolved gives null, which is
            // rejected the same way as a type outside the list.
            Type type = Type.GetType(typeName + ", " + assemblyName, false);
            if (type == null || !IsAllowed(type))
                throw new System.Runtime.Serialization.SerializationException("Type not allowed: " + typeName);
            return type;
        }

        /// <summary>
        /// Arrays are checked by element type, so ItemNotify[] passes because ItemNotify is in this
        /// assembly; nested arrays are unwrapped level by level.
        /// </summary>
        private static bool IsAllowed(Type type)
        {
            while (type.IsArray) type = type.GetElementType();
            return type.Assembly == typeof(DeserializableTypesBinder).Assembly
                || type.IsPrimitive
                || type == typeof(string) || type == typeof(DateTime) || type == typeof(decimal)
                || type == typeof(object) || type == typeof(ArrayList) || type == typeof(Hashtable);
        }
    }


    public class DeserializableFromHashTable : DeserializableFromFile
    {
        public DeserializableFromHashTable() { }
        /// <summary>
        /// Named like the base class; it only forwards to DeserializeFromFile.
        /// </summary>
        public void DeserializableFromFile(string fullPathFileName) { base.DeserializeFromFile(fullPathFileName); }

        /// <summary>
        /// The parameter hides the inherited table field, so lookups here read the Hashtable. Each
        /// public field, inherited ones included, takes the entry with its own name; null or
        /// missing entries leave the field unchanged.
        /// </summary>
        public DeserializableFromHashTable(System.Collections.Hashtable table)
        {
            System.Reflection.FieldInfo[] fields = this.GetType().GetFields();
            foreach (System.Reflection.FieldInfo field in fields)
            {
                DateTime tmpDateTime = new DateTime(0);
                try
                {
                    if (table[field.Name] != null)
                    {
                        // Array fields are found by IsArray and others by type name; array and
                        // ArrayList fields are skipped, so their owners fill them separately.
                        switch (field.FieldType.IsArray ? "Array" : field.FieldType.Name)
                        {
                            case "DateTime":
                                string tmpString = (string)table[field.Name];
                                // Expects ISO text such as "2014-12-01T06:30:00"; that splits into
                                // 6 parts, so milliseconds become 0. A fraction such as ".1234567"
                                // gives its first three digits as milliseconds.
                                string[] tmpSplit = tmpString.Split('-', 'T', ':', '.');
                                string milliseconds = (tmpSplit.Length > 6) ? (tmpSplit[6] + "00").Substring(0, 3) : "0";
                                tmpDateTime = new DateTime(int.Parse(tmpSplit[0]), int.Parse(tmpSplit[1]), int.Parse(tmpSplit[2]), int.Parse(tmpSplit[3]), int.Parse(tmpSplit[4]), int.Parse(tmpSplit[5]), int.Parse(milliseconds));
                                field.SetValue(this, tmpDateTime);
                                break;
                            case "Array": case "ArrayList":
                                break;
                            default:
                                // The stored object is set with no conversion; SetValue throws
                                // when it does not fit the field type, and the catch rethrows,
                                // ending the construction.
                                field.SetValue(this, table[field.Name]);
                                break;
                        }
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }
    }


}

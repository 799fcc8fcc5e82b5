// Typed DataSet dsRemoteControl: tables Device, DeviceMode, DeviceProgram, DeviceProgramData and their
// table adapters (PostgreSQL through Npgsql, connection string "RemoteControlConnectionString" in Web.config).
// Only the members that DeviceRepository, ConnectionHub and the pages use.
using System;
using System.Data;
using System.Configuration;
using Npgsql;

namespace WebManagement
{
    [Serializable]
    [System.ComponentModel.DesignerCategory("code")]
    public partial class dsRemoteControl : DataSet
    {
        static DataColumn AddColumn(DataTable table, string name, Type type)
        {
            DataColumn column = new DataColumn(name, type, null, MappingType.Element);
            table.Columns.Add(column);
            return column;
        }

        static StrongTypingException NullValue(string column, string table, Exception e)
        {
            return new StrongTypingException("The value for column '" + column + "' in table '" + table + "' is DBNull.", e);
        }

        public partial class DeviceDataTable : TypedTableBase<DeviceRow>
        {
            internal DataColumn columnID, columnName, columnIP, columnT1Name, columnT2Name, columnTermType, columnProgramId, columnManualOverload, columnTimestamp;

            public DeviceDataTable()
            {
                TableName = "Device";
                columnID = AddColumn(this, "ID", typeof(long));
                columnName = AddColumn(this, "Name", typeof(string));
                columnIP = AddColumn(this, "IP", typeof(string));
                columnT1Name = AddColumn(this, "T1Name", typeof(string));
                columnT2Name = AddColumn(this, "T2Name", typeof(string));
                columnTermType = AddColumn(this, "TermType", typeof(string));
                columnProgramId = AddColumn(this, "ProgramId", typeof(long));
                columnManualOverload = AddColumn(this, "ManualOverload", typeof(long));
                columnTimestamp = AddColumn(this, "Timestamp", typeof(DateTime));
                PrimaryKey = new DataColumn[] { columnID };
            }

            protected override DataTable CreateInstance() { return new DeviceDataTable(); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new DeviceRow(builder); }
            protected override Type GetRowType() { return typeof(DeviceRow); }
        }

        public partial class DeviceRow : DataRow
        {
            private DeviceDataTable tableDevice;

            internal DeviceRow(DataRowBuilder rb) : base(rb) { tableDevice = (DeviceDataTable)Table; }

            public long ID { get { return (long)this[tableDevice.columnID]; } set { this[tableDevice.columnID] = value; } }
            public string Name { get { return Text(tableDevice.columnName); } set { this[tableDevice.columnName] = value; } }
            public string IP { get { return Text(tableDevice.columnIP); } set { this[tableDevice.columnIP] = value; } }
            public string T1Name { get { return Text(tableDevice.columnT1Name); } set { this[tableDevice.columnT1Name] = value; } }
            public string T2Name { get { return Text(tableDevice.columnT2Name); } set { this[tableDevice.columnT2Name] = value; } }
            public string TermType { get { return Text(tableDevice.columnTermType); } set { this[tableDevice.columnTermType] = value; } }
            public long ProgramId { get { return (long)this[tableDevice.columnProgramId]; } set { this[tableDevice.columnProgramId] = value; } }
            public long ManualOverload { get { return (long)this[tableDevice.columnManualOverload]; } set { this[tableDevice.columnManualOverload] = value; } }
            public DateTime Timestamp { get { return (DateTime)this[tableDevice.columnTimestamp]; } set { this[tableDevice.columnTimestamp] = value; } }

            private string Text(DataColumn column)
            {
                try { return (string)this[column]; }
                catch (InvalidCastException e) { throw NullValue(column.ColumnName, "Device", e); }
            }
        }

        public partial class DeviceModeDataTable : TypedTableBase<DeviceModeRow>
        {
            internal DataColumn columnID, columnName, columnValue;

            public DeviceModeDataTable()
            {
                TableName = "DeviceMode";
                columnID = AddColumn(this, "ID", typeof(long));
                columnName = AddColumn(this, "Name", typeof(string));
                columnValue = AddColumn(this, "Value", typeof(decimal));
                PrimaryKey = new DataColumn[] { columnID };
            }

            public DeviceModeRow FindByID(long ID)
            {
                return (DeviceModeRow)Rows.Find(new object[] { ID });
            }

            protected override DataTable CreateInstance() { return new DeviceModeDataTable(); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new DeviceModeRow(builder); }
            protected override Type GetRowType() { return typeof(DeviceModeRow); }
        }

        public partial class DeviceModeRow : DataRow
        {
            private DeviceModeDataTable tableDeviceMode;

            internal DeviceModeRow(DataRowBuilder rb) : base(rb) { tableDeviceMode = (DeviceModeDataTable)Table; }

            public long ID { get { return (long)this[tableDeviceMode.columnID]; } set { this[tableDeviceMode.columnID] = value; } }

            public string Name
            {
                get
                {
                    try { return (string)this[tableDeviceMode.columnName]; }
                    catch (InvalidCastException e) { throw NullValue("Name", "DeviceMode", e); }
                }
                set { this[tableDeviceMode.columnName] = value; }
            }

            public decimal Value
            {
                get
                {
                    try { return (decimal)this[tableDeviceMode.columnValue]; }
                    catch (InvalidCastException e) { throw NullValue("Value", "DeviceMode", e); }
                }
                set { this[tableDeviceMode.columnValue] = value; }
            }

            public bool IsNameNull() { return IsNull(tableDeviceMode.columnName); }
            public bool IsValueNull() { return IsNull(tableDeviceMode.columnValue); }
        }

        public partial class DeviceProgramDataTable : TypedTableBase<DeviceProgramRow>
        {
            internal DataColumn columnID, columnDeviceId, columnName;

            public DeviceProgramDataTable()
            {
                TableName = "DeviceProgram";
                columnID = AddColumn(this, "ID", typeof(long));
                columnDeviceId = AddColumn(this, "DeviceId", typeof(long));
                columnName = AddColumn(this, "Name", typeof(string));
                PrimaryKey = new DataColumn[] { columnID };
            }

            protected override DataTable CreateInstance() { return new DeviceProgramDataTable(); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new DeviceProgramRow(builder); }
            protected override Type GetRowType() { return typeof(DeviceProgramRow); }
        }

        public partial class DeviceProgramRow : DataRow
        {
            private DeviceProgramDataTable tableDeviceProgram;

            internal DeviceProgramRow(DataRowBuilder rb) : base(rb) { tableDeviceProgram = (DeviceProgramDataTable)Table; }

            public long ID { get { return (long)this[tableDeviceProgram.columnID]; } set { this[tableDeviceProgram.columnID] = value; } }
            public long DeviceId { get { return (long)this[tableDeviceProgram.columnDeviceId]; } set { this[tableDeviceProgram.columnDeviceId] = value; } }
            public string Name { get { return (string)this[tableDeviceProgram.columnName]; } set { this[tableDeviceProgram.columnName] = value; } }
        }

        public partial class DeviceProgramDataDataTable : TypedTableBase<DeviceProgramDataRow>
        {
            internal DataColumn columnID, columnFrom, columnTo, columnModeId, columnProgramId;

            public DeviceProgramDataDataTable()
            {
                TableName = "DeviceProgramData";
                columnID = AddColumn(this, "ID", typeof(long));
                columnFrom = AddColumn(this, "From", typeof(DateTime));
                columnTo = AddColumn(this, "To", typeof(DateTime));
                columnModeId = AddColumn(this, "ModeId", typeof(long));
                columnProgramId = AddColumn(this, "ProgramId", typeof(long));
                PrimaryKey = new DataColumn[] { columnID };
            }

            protected override DataTable CreateInstance() { return new DeviceProgramDataDataTable(); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new DeviceProgramDataRow(builder); }
            protected override Type GetRowType() { return typeof(DeviceProgramDataRow); }
        }

        public partial class DeviceProgramDataRow : DataRow
        {
            private DeviceProgramDataDataTable tableDeviceProgramData;

            internal DeviceProgramDataRow(DataRowBuilder rb) : base(rb) { tableDeviceProgramData = (DeviceProgramDataDataTable)Table; }

            public long ID { get { return (long)this[tableDeviceProgramData.columnID]; } set { this[tableDeviceProgramData.columnID] = value; } }
            public DateTime From { get { return (DateTime)this[tableDeviceProgramData.columnFrom]; } set { this[tableDeviceProgramData.columnFrom] = value; } }
            public DateTime To { get { return (DateTime)this[tableDeviceProgramData.columnTo]; } set { this[tableDeviceProgramData.columnTo] = value; } }
            public long ModeId { get { return (long)this[tableDeviceProgramData.columnModeId]; } set { this[tableDeviceProgramData.columnModeId] = value; } }
            public long ProgramId { get { return (long)this[tableDeviceProgramData.columnProgramId]; } set { this[tableDeviceProgramData.columnProgramId] = value; } }
        }
    }
}

namespace WebManagement.dsRemoteControlTableAdapters
{
    /// <summary>
    /// What every table adapter shares: the connection from Web.config, a query that fills a typed table
    /// and a command that returns the count of rows it changed. Values always go as parameters.
    /// </summary>
    [System.ComponentModel.DesignerCategory("code")]
    public abstract class TableAdapterBase : System.ComponentModel.Component
    {
        private NpgsqlConnection _connection;

        internal NpgsqlConnection Connection
        {
            get
            {
                if (_connection == null)
                    _connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["RemoteControlConnectionString"].ConnectionString);
                return _connection;
            }
        }

        private NpgsqlCommand Command(string sql, object[] parameters)
        {
            NpgsqlCommand command = new NpgsqlCommand(sql, Connection);
            for (int i = 0; i < parameters.Length; i++)
                command.Parameters.AddWithValue("p" + i, parameters[i] ?? DBNull.Value);
            return command;
        }

        internal T Fill<T>(T table, string sql, params object[] parameters) where T : DataTable
        {
            using (NpgsqlCommand command = Command(sql, parameters))
            using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(command))
            {
                adapter.Fill(table);
            }
            return table;
        }

        internal int Execute(string sql, params object[] parameters)
        {
            using (NpgsqlCommand command = Command(sql, parameters))
            {
                Connection.Open();
                try { return command.ExecuteNonQuery(); }
                finally { Connection.Close(); }
            }
        }
    }

    public partial class DeviceTableAdapter : TableAdapterBase
    {
        const string Select = "SELECT \"ID\", \"Name\", \"IP\", \"T1Name\", \"T2Name\", \"TermType\", \"ProgramId\", \"ManualOverload\", \"Timestamp\" FROM \"Device\"";

        public dsRemoteControl.DeviceDataTable GetData()
        {
            return Fill(new dsRemoteControl.DeviceDataTable(), Select + " ORDER BY \"ID\"");
        }

        public dsRemoteControl.DeviceDataTable GetDataByID(long ID)
        {
            return Fill(new dsRemoteControl.DeviceDataTable(), Select + " WHERE \"ID\" = @p0", ID);
        }

        public int Update(dsRemoteControl.DeviceRow row)
        {
            int count = Execute("UPDATE \"Device\" SET \"Name\" = @p0, \"IP\" = @p1, \"T1Name\" = @p2, \"T2Name\" = @p3, \"TermType\" = @p4, \"ProgramId\" = @p5, \"ManualOverload\" = @p6, \"Timestamp\" = @p7 WHERE \"ID\" = @p8",
                row["Name"], row["IP"], row["T1Name"], row["T2Name"], row["TermType"], row.ProgramId, row.ManualOverload, row["Timestamp"], row.ID);
            row.AcceptChanges();
            return count;
        }

        public int UpdateAllProgram(long newProgramId, long oldProgramId)
        {
            return Execute("UPDATE \"Device\" SET \"ProgramId\" = @p0 WHERE \"ProgramId\" = @p1", newProgramId, oldProgramId);
        }
    }

    public partial class DeviceModeTableAdapter : TableAdapterBase
    {
        const string Select = "SELECT \"ID\", \"Name\", \"Value\" FROM \"DeviceMode\"";

        public dsRemoteControl.DeviceModeDataTable GetData()
        {
            return Fill(new dsRemoteControl.DeviceModeDataTable(), Select + " ORDER BY \"ID\"");
        }

        public dsRemoteControl.DeviceModeDataTable GetDataByID(long ID)
        {
            return Fill(new dsRemoteControl.DeviceModeDataTable(), Select + " WHERE \"ID\" = @p0", ID);
        }

        public dsRemoteControl.DeviceModeDataTable GetDataNotNullValue()
        {
            return Fill(new dsRemoteControl.DeviceModeDataTable(), Select + " WHERE \"Value\" IS NOT NULL ORDER BY \"ID\"");
        }
    }

    public partial class DeviceProgramTableAdapter : TableAdapterBase
    {
        public dsRemoteControl.DeviceProgramDataTable GetData()
        {
            return Fill(new dsRemoteControl.DeviceProgramDataTable(), "SELECT \"ID\", \"DeviceId\", \"Name\" FROM \"DeviceProgram\" ORDER BY \"ID\"");
        }

        public int Insert(long DeviceId, string Name)
        {
            return Execute("INSERT INTO \"DeviceProgram\" (\"DeviceId\", \"Name\") VALUES (@p0, @p1)", DeviceId, Name);
        }

        public dsRemoteControl.DeviceProgramDataTable InsertWithReturnNew(long DeviceId, string Name)
        {
            return Fill(new dsRemoteControl.DeviceProgramDataTable(), "INSERT INTO \"DeviceProgram\" (\"DeviceId\", \"Name\") VALUES (@p0, @p1) RETURNING \"ID\", \"DeviceId\", \"Name\"", DeviceId, Name);
        }

        public int Update(long DeviceId, string Name, long Original_ID)
        {
            return Execute("UPDATE \"DeviceProgram\" SET \"DeviceId\" = @p0, \"Name\" = @p1 WHERE \"ID\" = @p2", DeviceId, Name, Original_ID);
        }

        public int Delete(long Original_ID)
        {
            return Execute("DELETE FROM \"DeviceProgram\" WHERE \"ID\" = @p0", Original_ID);
        }
    }

    public partial class DeviceProgramDataTableAdapter : TableAdapterBase
    {
        const string Select = "SELECT \"ID\", \"From\", \"To\", \"ModeId\", \"ProgramId\" FROM \"DeviceProgramData\"";

        public dsRemoteControl.DeviceProgramDataDataTable GetData()
        {
            return Fill(new dsRemoteControl.DeviceProgramDataDataTable(), Select + " ORDER BY \"ProgramId\", \"From\", \"ID\"");
        }

        public dsRemoteControl.DeviceProgramDataDataTable GetDataByProgramId(long ProgramId)
        {
            return Fill(new dsRemoteControl.DeviceProgramDataDataTable(), Select + " WHERE \"ProgramId\" = @p0 ORDER BY \"From\", \"ID\"", ProgramId);
        }

        /// <summary>The program's other slots (not ID) that overlap the interval start..end.</summary>
        public dsRemoteControl.DeviceProgramDataDataTable GetDataByInterval(DateTime start, long ProgramId, long ID, DateTime end)
        {
            return Fill(new dsRemoteControl.DeviceProgramDataDataTable(), Select + " WHERE \"ProgramId\" = @p1 AND \"ID\" <> @p2 AND \"From\" < @p3 AND \"To\" > @p0", start, ProgramId, ID, end);
        }

        public int Insert(DateTime From, DateTime To, long ModeId, long ProgramId)
        {
            return Execute("INSERT INTO \"DeviceProgramData\" (\"From\", \"To\", \"ModeId\", \"ProgramId\") VALUES (@p0, @p1, @p2, @p3)", From, To, ModeId, ProgramId);
        }

        public int Update(DateTime From, DateTime To, long ModeId, long ProgramId, long Original_ID)
        {
            return Execute("UPDATE \"DeviceProgramData\" SET \"From\" = @p0, \"To\" = @p1, \"ModeId\" = @p2, \"ProgramId\" = @p3 WHERE \"ID\" = @p4", From, To, ModeId, ProgramId, Original_ID);
        }

        public int Delete(long Original_ID)
        {
            return Execute("DELETE FROM \"DeviceProgramData\" WHERE \"ID\" = @p0", Original_ID);
        }

        public int DeleteByProgramId(long ProgramId)
        {
            return Execute("DELETE FROM \"DeviceProgramData\" WHERE \"ProgramId\" = @p0", ProgramId);
        }
    }

    [System.ComponentModel.DesignerCategory("code")]
    public partial class TableAdapterManager : System.ComponentModel.Component
    {
        public DeviceTableAdapter DeviceTableAdapter { get; set; }
        public DeviceModeTableAdapter DeviceModeTableAdapter { get; set; }
        public DeviceProgramTableAdapter DeviceProgramTableAdapter { get; set; }
        public DeviceProgramDataTableAdapter DeviceProgramDataTableAdapter { get; set; }
    }
}

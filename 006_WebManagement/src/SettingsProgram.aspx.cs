/*
 * Code-behind of the program editing page, shown in Czech culture. Page_Load adds the day or week
 * calendar control, then InicializaceFormulare finds or creates the program and fills the name box
 * and the default mode. Only a request that is not a postback binds the mode and weekday
 * repeaters. A failure in any of these steps sends the user to the site root.
 */
using static MessageTypes.IPSmartBoard;
using static MessageTypes.IPSmartBoard.ModeProgram;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebManagement
{
    public partial class SettingsProgram : System.Web.UI.Page
    {
        DeviceRepository clsDevices;
        public Program program;
        public string baseDate;
        public long modeDefaultId;

        public SettingsProgram()
        {
            clsDevices = new DeviceRepository();
            DateTime programBaseDate = new ModeProgram().ProgramBaseDate;
            // The custom pattern uses '-' as a literal, so the string keeps this form under any
            // culture.
            baseDate = programBaseDate.ToString("yyyy-MM-dd");
        }
      
        protected override void InitializeCulture()
        {
            // Both the culture and the UI culture are set to Czech for every request.
            string language = "cs-CZ";

            System.Threading.Thread.CurrentThread.CurrentCulture =
                System.Globalization.CultureInfo.CreateSpecificCulture(language);
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(language);
            base.InitializeCulture();
        }


        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // The day control is chosen for mobile browsers, or when the query string has a
                // mobile key with any value, even an empty one.
                string userControl = this.Request.Browser.IsMobileDevice || this.Request["mobile"] != null ? "DeviceSettingsProgramCalendarDay.ascx" : "DeviceSettingsProgramCalendarWeek.ascx";

                System.Web.UI.Control ctrl = Page.LoadControl(userControl);
                controlPanelCalendar.Controls.Add(ctrl);

                InicializaceFormulare();
            }
            catch (Exception ex) when (!(ex is System.Threading.ThreadAbortException))
            {
                // Any failure while building the page sends the user to the site root; a redirect
                // made while building it stands.
                Response.Redirect("/");
            }

            if (!IsPostBack)
                ZobrazData();
        }

        private void InicializaceFormulare()
        {
            long DeviceProgramID = 0;
            // A DeviceID without an ID creates a new program on that device; a request with an ID
            // opens that program.
            if (Request["ID"] == null && Request["DeviceID"] != null)
            {
                long deviceID;
                if (long.TryParse(Request["DeviceID"], out deviceID))
                {
                    try
                    {
                        DeviceProgramID = clsDevices.DeviceProgramNew(deviceID);
                    }
                    catch (Exception)
                    {
                        // When creating the program fails, the user is sent back to that device's
                        // settings page.
                        Response.Redirect("Settings.aspx?ID=" + deviceID);
                    }
                }
                else
                {
                    Response.Redirect("/");
                }
            }
            else
            {
                // A missing ID becomes 0, and a non-numeric one throws. In both cases
                // DeviceProgram then fails and the request ends at the site root.
                DeviceProgramID = Convert.ToInt64(Request["ID"]);
            }

            program = clsDevices.DeviceProgram(DeviceProgramID);
            var clsDevice = clsDevices.Device(program.DeviceId);
          
            tbProgramName.Text =  program.Name;

            try
            {
                // The default mode is the first row of the full mode table, which may be a mode
                // with no value. An empty table makes Rows[0] throw, and the default stays 0.
                modeDefaultId = (long)clsDevices.DeviceModesTable.Rows[0]["ID"];
            }
            catch
            {
                modeDefaultId = 0;
            }
        }
        private void ZobrazData()
        {
            try
            {
                repeaterEventMode.DataSource = clsDevices.DeviceModesForCalendar;
                repeaterEventMode.DataBind();

                repeaterWeekDay.DataSource = new ModeProgram().AvailableDays();
                repeaterWeekDay.DataBind();
            }
            catch (Exception)
            {
                Response.Redirect("/");
            }
        }
    }
}

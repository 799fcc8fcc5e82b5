/*
 * Day-view calendar control: on each load it sets DeviceID to 1 and binds the weekday repeater to
 * the days that ModeProgram.AvailableDays returns.
 */
using static MessageTypes.IPSmartBoard;
using static MessageTypes.IPSmartBoard.ModeProgram;
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;


namespace WebManagement
{
    public partial class DeviceSettingsProgramCalendarDay : System.Web.UI.UserControl
    {
        public int DeviceID;


        protected void Page_Load(object sender, EventArgs e)
        {
            DeviceID = 1;

            repeaterWeekDay.DataSource = new ModeProgram().AvailableDays();
            repeaterWeekDay.DataBind();
        }
    }
}

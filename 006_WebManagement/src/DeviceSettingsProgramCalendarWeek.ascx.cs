/*
 * Week-view calendar control whose code-behind only sets its public DeviceID to 1 on every load.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace WebManagement
{
    public partial class DeviceSettingsProgramCalendarWeek : System.Web.UI.UserControl
    {
        public int DeviceID;

        protected void Page_Load(object sender, EventArgs e)
        {
            DeviceID = 1;
        }
    }
}

namespace WebManagement
{
    public partial class DeviceSettingsProgramCalendarDay
    {
        protected global::System.Web.UI.WebControls.Repeater repeaterWeekDay;
    }
}

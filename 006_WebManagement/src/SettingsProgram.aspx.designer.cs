namespace WebManagement
{
    public partial class SettingsProgram
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.TextBox tbProgramName;

        protected global::System.Web.UI.WebControls.Panel controlPanelCalendar;

        protected global::System.Web.UI.WebControls.Repeater repeaterWeekDay;

        protected global::System.Web.UI.WebControls.Repeater repeaterEventMode;
    }
}

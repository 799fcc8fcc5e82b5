namespace WebManagement
{
    public partial class Settings
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Label deviceName;

        protected global::System.Web.UI.WebControls.Repeater Repeater1;

        protected ctrlGroupButton ctrlGroupButton;
    }
}

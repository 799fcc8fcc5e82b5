namespace WebManagement
{
    public partial class Default
    {
        protected global::WebManagement.clientJavascript clientJavascript;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Repeater RepeaterDevices;

        protected global::System.Web.UI.WebControls.Literal lblLoggedUser;

        protected global::System.Web.UI.WebControls.LinkButton btnLogout;
    }
}

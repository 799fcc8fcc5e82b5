namespace WebManagement
{
    public partial class ctrlGroupButton
    {
        protected global::System.Web.UI.WebControls.Repeater Repeater1;
    }
}

/*
 * Code-behind for the main page: on each load it binds the device table to a repeater and shows
 * the signed-in user name. Logging out signs the user out and redirects them to the login page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebManagement
{
    public partial class Default : System.Web.UI.Page
    {

        protected void Page_Load(object sender, EventArgs e)
        {
            RepeaterDevices.DataSource = new DeviceRepository().DevicesTable;
            RepeaterDevices.DataBind();
           
            // If reading the identity throws, such as when no user is set, " - " is shown instead.
            try
            {
                lblLoggedUser.Text = HttpContext.Current.User.Identity.Name;
            }
            catch
            {
                lblLoggedUser.Text = " - ";
            }
        }

        protected void btnLogout_Click(object sender, EventArgs e)
        {
            System.Web.Security.FormsAuthentication.SignOut();
            System.Web.Security.FormsAuthentication.RedirectToLoginPage();
        }
    }
}

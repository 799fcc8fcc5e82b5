/*
 * Signs a user in from the form's two text boxes; if the check fails, the user stays on the page
 * and a message is shown.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebManagement
{
    public partial class Login : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The user and password are checked against the credentials in Web.config.
        /// </summary>
        protected void btnLogin_Click(object sender, EventArgs e)
        {
            if (FormsAuthentication.Authenticate(tbUserName.Text, tbPassword.Text))
            {
                // False gives a cookie that lasts only for the browser session. The redirect goes
                // to the ReturnUrl query value, or else to the configured default page.
                FormsAuthentication.RedirectFromLoginPage(tbUserName.Text, false);
            }
            else
            {
                lblMessage.Text = "Nesprávné jméno nebo heslo.";
            }
        }
    }
}

/*
 * Greets a signed-in user by their forms-authentication name and sends anyone not signed in to
 * LoginPage instead.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace TestProject
{
    public partial class WelcomePage : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (this.Page.User.Identity.IsAuthenticated)
            {
                nameLabel.Text = this.Page.User.Identity.Name;
            }
            else
            {
                Response.Redirect("~/LoginPage.aspx");
            }
        }
    }
}

/*
 * Checks the typed user ID and password with UserRepository and, on success, issues a
 * forms-authentication cookie that lasts only for the browser session. A login reached from a
 * protected page returns there through ReturnUrl. A direct login goes to WelcomePage, and a failed
 * check shows an alert instead.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Web.Security;

namespace TestProject
{
    public partial class LoginPage : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected void loginButton_Click(object sender, EventArgs e)
        {
            UserRepository repo = new UserRepository();
            string userID = userIDTextBox.Text.Trim();
            // The password is trimmed the same way RegisterPage trims it before hashing, otherwise
            // a password with surrounding spaces would never match its stored hash.
            string password = passwordTextBox.Text.Trim();

            if (repo.IsValidUser(userID, password))
            {
                if (!string.IsNullOrEmpty(Request.QueryString["ReturnUrl"]))
                {
                    FormsAuthentication.RedirectFromLoginPage(userID, false);
                }
                else
                {
                    FormsAuthentication.SetAuthCookie(userID, false);
                    Response.Redirect("~/WelcomePage.aspx");
                }
            }
            else
            {
                //alert 기능 비슷
                this.Page.ClientScript.RegisterStartupScript(this.GetType(),
                    "loginButton_Click", "<script>alert('잘못된 사용자입니다.');</script>");
            }
        }

        


    }
}

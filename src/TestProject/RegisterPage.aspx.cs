/*
 * Creates an account from the two text boxes, then shows an alert and sends the browser to
 * MainPage.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;

namespace TestProject
{
    public partial class RegisterPage : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected void registerButton_Click(object sender, EventArgs e)
        {
            UserRepository repo = new UserRepository();
            repo.AddUser(userIDTextBox.Text.Trim(), passwordTextBox.Text.Trim());
            // The script runs as the returned page loads, so the alert appears before
            // location.href leaves for MainPage.
            string js = "<script>alert('등록 완료');location.href='MainPage.aspx';</script>";
            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "registerButton_Click", js);
        }
    }
}

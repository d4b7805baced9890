/*
 * Lets a signed-in user view and edit their account. It loads the account by the cookie's name on
 * first load and saves changes by ID.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Web.Configuration;
using TestProject.Models;

namespace TestProject
{
    public partial class UserPage : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Response.Redirect ends the request here, so an anonymous user never reaches
            // DisplayData.
            if(!this.Page.User.Identity.IsAuthenticated)
                Response.Redirect("~/LoginPage.aspx");

            // Filling the form only on first load stops a postback from overwriting the user's
            // edits before updateButton_Click reads them.
            if(!this.Page.IsPostBack)
                DisplayData();
            
        }

        protected void updateButton_Click(object sender, EventArgs e)
        {
            UserRepository repo = new UserRepository();
            // The ID comes from the label that DisplayData set and that is restored on postback. A
            // non-numeric value makes Convert.ToInt32 throw.
            repo.UpdateUser(Convert.ToInt32(idLabel.Text),userIDTextBox.Text.Trim(), passwordTextBox.Text.Trim());
            string js = "<script>alert('수정 완료');location.href='MainPage.aspx';</script>";
            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "updateButton_Click",  js);
        }

        private void DisplayData()
        {
            UserRepository repo = new UserRepository();
            UserModel user = repo.GetUser(this.Page.User.Identity.Name);
            idLabel.Text = user.ID.ToString();
            userIDTextBox.Text = user.UserID;
            passwordTextBox.Text = user.Password;
              
        }


    }
}

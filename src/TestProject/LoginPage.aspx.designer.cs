namespace TestProject
{
    public partial class LoginPage
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form;

        protected global::System.Web.UI.WebControls.TextBox userIDTextBox;

        protected global::System.Web.UI.WebControls.TextBox passwordTextBox;

        protected global::System.Web.UI.WebControls.Button loginButton;
    }
}

namespace TestProject
{
    public partial class UserPage
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form;

        protected global::System.Web.UI.WebControls.Label idLabel;

        protected global::System.Web.UI.WebControls.TextBox userIDTextBox;

        protected global::System.Web.UI.WebControls.TextBox passwordTextBox;

        protected global::System.Web.UI.WebControls.Button updateButton;
    }
}

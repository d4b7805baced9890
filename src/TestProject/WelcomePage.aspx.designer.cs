namespace TestProject
{
    public partial class WelcomePage
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form;

        protected global::System.Web.UI.WebControls.Label nameLabel;
    }
}

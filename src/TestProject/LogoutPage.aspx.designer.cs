namespace TestProject
{
    public partial class LogoutPage
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form;
    }
}

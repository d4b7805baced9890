namespace TestProject.Management
{
    public partial class MainPage
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form;

        protected global::System.Web.UI.WebControls.LoginName LoginName1;
    }
}

namespace Web
{
    public partial class SwitchMode
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Button SwitchToExamMode;
    }
}

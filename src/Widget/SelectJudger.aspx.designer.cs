namespace Web.Widget
{
    public partial class SelectJudger
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.ScriptManager ScriptManager1;
        protected global::Web.UserControl.SelectUserByRegionGroupControl SelectUser1;
    }
}

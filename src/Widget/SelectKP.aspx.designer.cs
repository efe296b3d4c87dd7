namespace Web.Widget
{
    public partial class SelectKP
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.CheckBoxList kpList;
    }
}

namespace Web.ExamMgr
{
    public partial class ExamMgr1
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.ScriptManager ScriptManager1;
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.Panel ExamsList_ContentPanel;
        protected global::System.Web.UI.WebControls.DropDownList ExamStateSelect;
        protected global::System.Web.UI.WebControls.DropDownList ExamModeSelect;
        protected global::System.Web.UI.WebControls.DropDownList ExamMgr_PaperTypeSelect;
        protected global::System.Web.UI.WebControls.DropDownList SortOrderSelect;
        protected global::System.Web.UI.WebControls.TextBox SearchKeywords;
        protected global::System.Web.UI.WebControls.GridView ExamList;
        protected global::System.Web.UI.WebControls.TextBox PageBox;
        protected global::System.Web.UI.WebControls.Button RefreshButton;
    }
}

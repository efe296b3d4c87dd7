namespace Web
{
    public partial class JudgeExam_DetailView
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.ScriptManager ScriptManager1;
        protected global::System.Web.UI.WebControls.DropDownList SortOrderSelect;
        protected global::System.Web.UI.WebControls.DropDownList JudgeStateSelect;
        protected global::System.Web.UI.WebControls.TextBox SearchKeywords;
        protected global::System.Web.UI.HtmlControls.HtmlButton Search;
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.Panel ExamsList_ContentPanel;
        protected global::System.Web.UI.WebControls.ListView ListView1;
        protected global::System.Web.UI.WebControls.TextBox PageBox;
        protected global::System.Web.UI.WebControls.Button RefreshButton;
        protected global::System.Web.UI.WebControls.HiddenField _EXAMID_HiddenField;
    }
}

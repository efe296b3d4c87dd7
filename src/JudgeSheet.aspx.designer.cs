namespace Web
{
    public partial class JudgeSheet
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.ScriptManager ScriptManager1;
        protected global::System.Web.UI.WebControls.Label lbl_ExamName;
        protected global::System.Web.UI.WebControls.Label lbl_TotalCount;
        protected global::System.Web.UI.WebControls.Label lbl_RemainCount;
        protected global::System.Web.UI.WebControls.DropDownList SortOrderSelect;
        protected global::System.Web.UI.WebControls.DropDownList PaperJudgeState;
        protected global::System.Web.UI.WebControls.TextBox SearchKeywords;
        protected global::System.Web.UI.WebControls.ImageButton Search;
        protected global::System.Web.UI.WebControls.LinkButton ReGetSheet_LnkBtn;
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.GridView SheetList;
        protected global::System.Web.UI.WebControls.TextBox PageBox;
        protected global::System.Web.UI.WebControls.Button RefreshButton;
        protected global::System.Web.UI.WebControls.Label Label1;
    }
}

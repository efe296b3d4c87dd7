namespace Web
{
    public partial class StuRes
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.ScriptManager ScriptManager1;
        protected global::System.Web.UI.WebControls.Literal ltr_nameAndNo;
        protected global::System.Web.UI.WebControls.HiddenField StudentID;
        protected global::System.Web.UI.WebControls.HiddenField AnswerSheetIds;
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.GridView MySheetList;
        protected global::System.Web.UI.WebControls.TextBox PageBox;
        protected global::System.Web.UI.WebControls.Button RefreshButton;
        protected global::System.Web.UI.WebControls.HiddenField _SHEETIDS_HiddenField;
        protected global::System.Web.UI.WebControls.HiddenField _EXAMID_HiddenField;
    }
}

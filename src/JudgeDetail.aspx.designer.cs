namespace Web
{
    public partial class JudgeDetail
    {
        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.ScriptManager ScriptManager1;
        protected System.Web.UI.WebControls.DropDownList SortOrderSelect;
        protected System.Web.UI.WebControls.DropDownList ExamStateSelect;
        protected System.Web.UI.WebControls.Label lbl_ExamName;
        protected System.Web.UI.WebControls.Label lbl_TotalCount;
        protected System.Web.UI.WebControls.Literal ltl_JudgedCount;
        protected System.Web.UI.WebControls.Literal ltl_JudgingCount;
        protected System.Web.UI.WebControls.Literal lbl_RemainCount;
        protected System.Web.UI.WebControls.LinkButton BackBtn;
        protected System.Web.UI.WebControls.LinkButton lnk_nextSheet;
        protected System.Web.UI.WebControls.HiddenField hfield_examid;
        protected System.Web.UI.WebControls.HiddenField HiddenField_DetailIdList;
        protected System.Web.UI.WebControls.HiddenField HiddenField_JudgeModeList;
        protected System.Web.UI.WebControls.HiddenField HiddenField_JudgeTimesList;
        protected System.Web.UI.WebControls.DataList DataList1;
        protected System.Web.UI.WebControls.LinkButton lnk_nextSheet_bottom;
        protected System.Web.UI.WebControls.Label Label1;
    }
}

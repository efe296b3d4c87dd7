namespace Web.JudgeManage
{
    public partial class JudgeManageExamDetail
    {
        protected global::System.Web.UI.ScriptManagerProxy ScriptManagerProxy1;

        protected global::System.Web.UI.WebControls.Label lbl_ExamName;

        protected global::System.Web.UI.WebControls.Label lbl_ExamJudgeState;

        protected global::System.Web.UI.WebControls.Panel Panel_MRQ;

        protected global::System.Web.UI.WebControls.DropDownList ddl_MRQ;

        protected global::System.Web.UI.WebControls.DropDownList analyseNAR;

        protected global::System.Web.UI.WebControls.Button ObjStartBtn;

        protected global::System.Web.UI.WebControls.Label lbl_tip;

        protected global::System.Web.UI.UpdatePanel UpdatePanel3;

        protected global::System.Web.UI.WebControls.DropDownList DropDownListTotalTimesOnRound1;

        protected global::System.Web.UI.UpdatePanel UpdatePanel2;

        protected global::System.Web.UI.WebControls.DropDownList DropDownListProIsArbiter;

        protected global::System.Web.UI.WebControls.LinkButton lnk;

        protected global::System.Web.UI.UpdatePanel UpdatePanel4;

        protected global::System.Web.UI.WebControls.DropDownList DropDownListAllowMaxDiffRate;

        protected global::System.Web.UI.WebControls.Button refreshBtn;

        protected global::System.Web.UI.UpdatePanel UpdatePanel1;

        protected global::System.Web.UI.WebControls.Literal selectedJudgeManagerNames;

        protected global::System.Web.UI.WebControls.Literal LiteralSetJudgeManager;

        protected global::System.Web.UI.WebControls.Panel Panel_openJudgeObject;

        protected global::System.Web.UI.WebControls.Literal Literal1;

        protected global::System.Web.UI.WebControls.Label LabelKpNames;

        protected global::System.Web.UI.WebControls.Label LabelJudgeManager;

        protected global::System.Web.UI.WebControls.Label LabelTotalOfASDByTeacher;

        protected ExamJudgeProgressSumary ProgressSumary;

        protected global::System.Web.UI.WebControls.HyperLink HyperLink1;

        protected global::System.Web.UI.WebControls.ImageButton ImageButtonCloseJudge;

        protected global::System.Web.UI.WebControls.Literal LiteralRounded1;

        protected global::System.Web.UI.WebControls.Literal LiteralRounded2;

        protected global::System.Web.UI.WebControls.Literal LiteralRounded3;

        protected global::System.Web.UI.WebControls.HiddenField EXAMID_HIDDENFIELD;
    }
}

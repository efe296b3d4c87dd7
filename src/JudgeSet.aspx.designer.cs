namespace Web
{
    public partial class JudgeSet
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.ScriptManager ScriptManager1;
        protected global::System.Web.UI.WebControls.HiddenField sysVersion;
        protected global::System.Web.UI.WebControls.Label lbl_ExamName;
        protected global::System.Web.UI.WebControls.Panel Panel_MRQ;
        protected global::System.Web.UI.WebControls.DropDownList ddl_MRQ;
        protected global::System.Web.UI.WebControls.Label lbl_tip;
        protected global::System.Web.UI.WebControls.Panel Panel1_judgemode;
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.RadioButton rbt_Normal;
        protected global::System.Web.UI.WebControls.Panel Panel_Professional;
        protected global::System.Web.UI.WebControls.RadioButton rbt_Professional;
        protected global::System.Web.UI.WebControls.HiddenField Selected_Judgemode;
        protected global::System.Web.UI.WebControls.HiddenField EXAMID_HIDDENFIELD;
        protected global::System.Web.UI.UpdatePanel UpdatePanel2;
        protected global::System.Web.UI.WebControls.Panel SelectJudgerPanel;
        protected global::System.Web.UI.WebControls.Button ButtonSelectJudgers;
        protected global::System.Web.UI.WebControls.Panel PanelTips;
        protected global::System.Web.UI.UpdatePanel UpdatePanel5;
        protected global::System.Web.UI.WebControls.Button btnAllocate;
        protected global::System.Web.UI.WebControls.Panel Panel_openJudgeObject;
        protected global::System.Web.UI.WebControls.Literal Literal1;
    }
}

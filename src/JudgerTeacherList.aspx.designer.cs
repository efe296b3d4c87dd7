namespace Web
{
    public partial class JudgerTeacherList
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.ScriptManager ScriptManager1;
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.Panel Prior_Panel;
        protected global::System.Web.UI.WebControls.CheckBox CheckBox1;
        protected global::System.Web.UI.WebControls.HiddenField HIDDENFIELD_JUDGEMODE;
        protected global::System.Web.UI.WebControls.Literal JudgerTitle;
        protected global::System.Web.UI.WebControls.Repeater rep1;
        protected global::System.Web.UI.WebControls.Panel Panel_Professional;
        protected global::System.Web.UI.WebControls.Repeater rep2;
        protected global::System.Web.UI.WebControls.HiddenField HiddenField_ExamID;
    }
}

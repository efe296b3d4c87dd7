namespace Web
{
    public partial class ScoreStatistics
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.ScriptManager ScriptManager1;
        protected global::System.Web.UI.UpdatePanel UpdatePanel2;
        protected global::System.Web.UI.WebControls.Literal lblExamName;
        protected global::System.Web.UI.WebControls.Panel Panel1;
        protected global::System.Web.UI.WebControls.DropDownList ddlSchools;
        protected global::System.Web.UI.WebControls.DropDownList ddlClasses;
        protected global::System.Web.UI.WebControls.Label lbl_ExamScore;
        protected global::System.Web.UI.WebControls.Label lbl_ExamDuration;
        protected global::System.Web.UI.WebControls.Label lbl_average;
        protected global::System.Web.UI.WebControls.Label lbl_variance;
        protected global::System.Web.UI.WebControls.Label lbl_MaxScore;
        protected global::System.Web.UI.WebControls.Label lbl_MinScore;
        protected global::System.Web.UI.WebControls.Label lbl_ExamTime;
        protected global::System.Web.UI.WebControls.Label lbl_PaperType;
        protected global::System.Web.UI.WebControls.Label lbl_ExamSolution;
        protected global::System.Web.UI.WebControls.Label lbl_ShouldArriveCount;
        protected global::System.Web.UI.WebControls.Label lbl_ActualArriveCount;
        protected global::System.Web.UI.WebControls.Label lbl_AbsentRate;
        protected global::System.Web.UI.WebControls.Label lbl_HandCount;
        protected global::System.Web.UI.WebControls.Label lbl_AutoHandCount;
        protected global::System.Web.UI.WebControls.ListView ListView1;
        protected global::System.Web.UI.WebControls.Image ImgBrokenLine;
        protected global::System.Web.UI.WebControls.Label lbl_Excellent;
        protected global::System.Web.UI.WebControls.Label lbl_Well;
        protected global::System.Web.UI.WebControls.Label lbl_General;
        protected global::System.Web.UI.WebControls.Label lbl_Fail;
        protected global::System.Web.UI.WebControls.Image imgPie;
        protected global::System.Web.UI.WebControls.Image imgBar;
        protected global::System.Web.UI.WebControls.ListView ErrorDetailList;
    }
}

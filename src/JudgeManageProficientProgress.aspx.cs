/*
 * Builds one exam's judging-progress page. It adds links to whole-exam progress, to the exam's
 * default group progress and back to the exam detail, and binds AmbiguousDetailForProficient1 to
 * the exam.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BELDARIO.Exam.BLL;

namespace Web
{
    public partial class JudgeManageProficientProgress : System.Web.UI.Page
    {
        /// <summary>
        /// ExamID keeps its value in _examid and mirrors it in ViewState, so a zero cached value is
        /// refilled from ViewState.
        /// </summary>
        private int _examid;
        public int ExamID
        {
            get
            {
                if (_examid == 0)
                {
                    _examid = Convert.ToInt32(this.ViewState["EXAMID"]);
                }
                return _examid;
            }
            set
            {
                this.ViewState["EXAMID"] = _examid = value;
            }
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // A missing id converts to 0.
                ExamID = Convert.ToInt32(Request.QueryString["id"]);
                int gid = new BELDARIO.Exam.BLL.JudgeManageBLL(UserState.ID).GetDefaultGroupIDByExamID(this.ExamID);



                HyperLinkWholeProgress.NavigateUrl = string.Format("~/JudgeManage/JudgeManageExamDetail.aspx?id={0}&state=2", ExamID);
                HyperLinkJGroupProgress.NavigateUrl = string.Format("~/JudgeManage/JudgeManageManualProgress.aspx?id={0}&gid={1}", ExamID,gid);

                hyperLnk_back.NavigateUrl = string.Format("~/JudgeManage/JudgeManageExamDetail.aspx?id={0}", ExamID);
            }
            catch (Exception)
            {
                // If the id or group lookup throws, the method returns before the control receives
                // its exam id.
                return;
            }


            AmbiguousDetailForProficient1.ExamID = this.ExamID;
        }
    }
}

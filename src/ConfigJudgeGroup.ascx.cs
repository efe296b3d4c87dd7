/*
 * Code-behind for a user control that prepares a judge-group form for one exam. It keeps the exam
 * id across postbacks in ViewState and copies it to a hidden field. It also fills TextBox1 with
 * the default group name and shows the exam's minimum number of judges.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Model.Entity;

namespace Web
{
    public partial class ConfigJudgeGroup : System.Web.UI.UserControl
    {
        private int _examID;

        public int ExamID
        {
            get
            {
                // Zero means not yet loaded; Convert.ToInt32 turns a missing ViewState entry into
                // 0.
                if (_examID == 0)
                {
                    _examID = Convert.ToInt32(ViewState["examID_cfg"]);
                }

                return _examID;
            }
            set { this.ViewState["examID_cfg"] = _examID = value; }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
           
            // Without an exam id, the hidden field, the default name and the judge count are all
            // left unset.
            if (this.ExamID == 0)
            {
                return;
            }

            this.HiddenField_ExamID.Value = this.ExamID.ToString();

            //在创建时获取默认的评分小组名，并将它添加到TextBox1
            this.RenderDefaultJGroupNameOnCreate();

            Exams exam;
            new ExamBLL().RetrieveDetails(this.ExamID, out exam);
            this.Literal1.Text = string.Format("（至少应选{0}位老师）",exam.LeastNumberOfJudgersPerASD);

        }

        /// <summary>
        /// Runs after postback event handlers, so TextBox1 is reset to the default name on every
        /// request.
        /// </summary>
        protected void Page_PreRender(object sender,EventArgs e)
        {
            this.RenderDefaultJGroupNameOnCreate();
           
        }

        #region method
        /// <summary>
        /// 在创建时取得默认的评分小组名，并将它添加到TextBox1
        /// </summary>
        private void RenderDefaultJGroupNameOnCreate()
        {
            string defaultName = new JudgeManageBLL(UserState.ID).GetDefaultJGroupNameOnCreate(this.ExamID);

            this.TextBox1.Text = defaultName;
        }
        #endregion

    }
}

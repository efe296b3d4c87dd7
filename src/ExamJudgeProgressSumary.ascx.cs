/*
 * Fills this user control's labels with judging-progress figures from a view model that the
 * hosting page sets on the public property. The labels cover judged, in-progress, ambiguous and
 * remaining counts, each with its percentage and per-group breakdowns. Each value is shown through
 * ToString exactly as supplied, except that a negative remainder is clamped to zero first. When no
 * view model has been set, Page_Load leaves every label untouched.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using BELDARIO.Exam.Model.Entity;

namespace Web
{
    public partial class ExamJudgeProgressSumary : System.Web.UI.UserControl
    {
        /// <summary>
        /// Must be assigned by the host before this control's Page_Load runs; if it is still null
        /// at that point, nothing is rendered.
        /// </summary>
        public JudgeProgressSumaryViewModel judgeProgressSumaryViewModel { get; set; }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (judgeProgressSumaryViewModel != null)
            {
                RenderJudgeProgessSumary();
            }
        }

        //判卷进度与几个比例数据
        private void RenderJudgeProgessSumary()
        {
           

            this.LabelDoneASD.Text = judgeProgressSumaryViewModel.CoundOfJudged.ToString();
            this.LabelDoneASDPercent.Text = judgeProgressSumaryViewModel.CoundOfJudgedPercent.ToString();
            this.LabelDoneASD_Nomal.Text = judgeProgressSumaryViewModel.CoundOfJudged_NomalJGroup.ToString();
            this.LabelDoneASD_JGroupLeader.Text = judgeProgressSumaryViewModel.CoundOfJudged_JGroupLeader.ToString();
            this.LabelDoneASD_Proficient.Text = judgeProgressSumaryViewModel.CoundOfJudged_Proficient.ToString();
            this.LabelCountOfAmbiguous.Text = judgeProgressSumaryViewModel.CountOfAmbiguous.ToString();
            this.LabelCountOfAmbiguousPercent.Text = judgeProgressSumaryViewModel.CountOfAmbiguousPercent.ToString();
            this.LabelCountOfAmbiguous_FirstTrial.Text = judgeProgressSumaryViewModel.CountOfAmbiguous_FirstTrial.ToString();
            this.LabelCountOfAmbiguous_Retrial.Text = judgeProgressSumaryViewModel.CountOfAmbiguous_ReTrial.ToString();

            this.LabelJudging.Text = judgeProgressSumaryViewModel.CoundOfJudging.ToString();
            this.LabelJudgingPercent.Text = judgeProgressSumaryViewModel.CoundOfJudgingPercent.ToString();
            this.LabelJudging_JGroupLeader.Text = judgeProgressSumaryViewModel.CoundOfJudging_JGroupLeader.ToString();
            this.LabelJudging_Nomal.Text = judgeProgressSumaryViewModel.CoundOfJudging_NomalJGroup.ToString();
            this.LabelJudging_Proficient.Text = judgeProgressSumaryViewModel.CoundOfJudging_Proficient.ToString();

            // Clamps a negative remainder to zero before display, e.g. -3 shows as 0. This writes
            // back into the view model object, so other code holding the same instance also sees 0
            // afterwards. RemainderPercent is displayed unchanged.
            if (judgeProgressSumaryViewModel.Remainder < 0) { judgeProgressSumaryViewModel.Remainder = 0; }

            this.LabelRemainder.Text = judgeProgressSumaryViewModel.Remainder.ToString();
            this.LabelRemainderPercent.Text = judgeProgressSumaryViewModel.RemainderPercent.ToString();

            
        }
    }
}

/*
 * Shows the theory and objective exam results for the student whose test-card number is held in
 * the session, and sends visitors without one to the login page. The student found by that card
 * provides the exam and user ids used to fetch the answer sheet and the exam. The student number
 * is used to fetch the theory score. Each result label ends up as 未公布 (not published), 合格 (pass)
 * or 不合格 (fail). The objective result can also be a fail for cheating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BELDARIO.Exam.BLL;


namespace Web
{
    public partial class ExamResult : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // The session value is the only input; without it no lookup runs and the request is
            // redirected.
            if(Session["score_serach_testcardnumber"]!=null)
            {
                string testCard=Session["score_serach_testcardnumber"].ToString();
                var student=Service<ExamStudentBLL>.Load().RetrieveStudentByTestCardName(testCard);
                // Both this lookup and the next are keyed by the student's ExamID, so they depend
                // on the student found above having ExamID and UserID set.
                var answerSheet=Service<AnswerSheetBLL>.Load().RetrieveByExamIdAndUserId(student.ExamID.Value,student.UserID.Value);
                var exam=Service<ExamBLL>.Load().Retrieve(student.ExamID.Value);
                RealName.Text=student.RealName;
                IDCardNumber.Text=student.StudentNum;
                // Several theory records can share one student number; ordering by Id descending
                // and taking the first keeps the highest Id, or null when none match.
                var subScore = new SubScoreBLL().RetrieveStudentByIDCards(new[] { student.StudentNum }).OrderByDescending(item=>item.Id.Value).FirstOrDefault();
                //理论分数
                if (subScore == null || (subScore.Score.GetValueOrDefault() == 0 && subScore.PassScore.GetValueOrDefault() == 0))
                {
                    // A missing record, or one whose Score and PassScore are both zero or null,
                    // counts as unpublished; e.g. Score 0 with PassScore 0 lands here, while Score
                    // 0 with PassScore 60 shows a result.
                    TheoryScore.Text = "未公布";
                }
                else
                {
                    // Only Passed decides the label, and a null Passed counts as a fail.
                    TheoryScore.Text = subScore.Passed.GetValueOrDefault() ? "合格" : "不合格";
                }
                //客观题分数
                if (answerSheet.ObjectiveScore != null)
                { 

                    // The centre's state, when set, takes precedence over the student's own state,
                    // and a cheating state overrides any score.
                    if((answerSheet.CenterStudentState??answerSheet.StudentState)==BELDARIO.Exam.Enum.Enum_StudentState.舞弊)
                    {
                        ObjecScore.Text = "不合格（舞弊）";
                    }
                    else
                    {
                        // Pass means ObjectiveScore at or above the exam's PassScore, with a null
                        // PassScore treated as 0; e.g. 58 against 60 gives 不合格.
                        ObjecScore.Text = answerSheet.ObjectiveScore >= exam.PassScore.GetValueOrDefault() ? "合格" : "不合格";
                    }

                    
                }
                else
                {
                    // A null ObjectiveScore means the objective result is not yet published.
                    ObjecScore.Text = "未公布";
                }

                
                
                
            }
            else
            {
                Response.Redirect("/userLogin.aspx");
            }
        }
    }
}

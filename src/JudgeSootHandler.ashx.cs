/*
 * Records a score submitted during marking and replies with the plain text succed or fail.
 * Requests with isNewVersion set to true go to JudgeManageBLL, which method is chosen by the
 * posted judgerType. All other requests take the older path, which builds a JudgeDetail and passes
 * it to AnswerSheetDetailsBLL according to JudgeMode. Both paths write fail when UserState is not
 * valid.
 */
using System;
using System.Web;
using BELDARIO.Exam.BLL;
using System.Web.SessionState;

namespace Web
{
    /// <summary>
    /// 处理阅卷时的评分提交
    /// </summary>
    public class JudgeScoreHandler : IHttpHandler, IReadOnlySessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            string result = "fail";
            // Only the exact, case-sensitive text true in the isNewVersion field selects the new
            // path; an absent or empty field selects the old one.
            string isNewVerion = string.Empty;
            //判定是在新版阅卷流程阅卷还是老版阅卷流程
            if (TryGetFormValue(context, "isNewVersion", out isNewVerion) && isNewVerion == "true")
            {
                if (UserState.IsValid)
                {
                    int examid=Convert.ToInt32(context.Request.Form["examid"]);
                    int asdid = Convert.ToInt32(context.Request.Form["asdid"]);
                    BELDARIO.Exam.Enum.Enum_JudgerType judgerType =(BELDARIO.Exam.Enum.Enum_JudgerType)Convert.ToInt32(context.Request.Form["judgerType"]);
                    // The value is lower-cased before comparison, so True or TRUE also set
                    // iamarbiter; a missing field becomes an empty string and gives false.
                    bool iamarbiter=(context.Request.Form["iamarbiter"] ?? "").ToLower()=="true"?true:false;
                    int totalTimesOnRoeund1 = Convert.ToInt32(context.Request.Form["totalTimesOnRoeund1"]);
                    int ambiguousID = Convert.ToInt32(context.Request.Form["ambiguousID"]);
                    int judgedetailid = Convert.ToInt32(context.Request.Form["judgedetailid"]);
                    var Score = Convert.ToDouble(context.Request.Form["Score"]);
                    var judgeManageBLL = new JudgeManageBLL(UserState.ID);
                    // A judgerType outside the three cases calls nothing and leaves result as
                    // fail.
                    switch (judgerType)
                    {
                        case BELDARIO.Exam.Enum.Enum_JudgerType.Priority:
                            // Priority judgers are scored by judgedetailid and also pass
                            // totalTimesOnRoeund1; ambiguousID is not used on this branch.
                            judgeManageBLL.JudgeScoreByJudger(examid, UserState.ID, asdid, judgedetailid, Score, totalTimesOnRoeund1);
                            result = "succed";
                            break;
                        case BELDARIO.Exam.Enum.Enum_JudgerType.ProficientJudger:
                            //更新分歧卷的分数
                            judgeManageBLL.JudgeScoreByProficient(examid, UserState.ID, ambiguousID, asdid, Score);
                            result = "succed";
                            break;
                        case BELDARIO.Exam.Enum.Enum_JudgerType.Reviewer:
                            judgeManageBLL.JudgeScoreByJGroupLeader(examid, UserState.ID, asdid, ambiguousID, Score,iamarbiter);
                            result = "succed";
                            break;
                    }
                    context.Response.Write(result);
                    return;
                }
                // This line is reached only when the session is not valid, so the reply is fail.
                context.Response.Write(result);
                return;
            }
            //否则阅卷方式为老版流程
            BELDARIO.Exam.Enum.Enum_JudgeMode JudgeMode = BELDARIO.Exam.Enum.Enum_JudgeMode.All;
            int DetailID = 0;
            double total = 0;
            BELDARIO.Exam.Enum.Enum_JudgeTimes JudgeTimes = BELDARIO.Exam.Enum.Enum_JudgeTimes.None;

                // The old path parses its fields before checking UserState, so malformed input
                // throws even when the session is invalid.
                JudgeMode = (BELDARIO.Exam.Enum.Enum_JudgeMode)Convert.ToInt32(context.Request.Form["JudgeMode"]);
                DetailID = Convert.ToInt32(context.Request.Form["DetailID"]);
                total = Convert.ToDouble(context.Request.Form["Score"]);
                JudgeTimes = (BELDARIO.Exam.Enum.Enum_JudgeTimes)Convert.ToInt32(context.Request.Form["JudgeTimes"]);
            if (UserState.IsValid)
            {
                var answerSheetDetailBLL = new AnswerSheetDetailsBLL(UserState.ID);
                // Every old-path score is saved with the same fixed placeholder comment.
                var model = new BELDARIO.Exam.Model.Entity.JudgeDetail();
                model.AnswerSheetDetailID = DetailID;
                model.Score = total;
                model.Comments = "（暂无评论）";

                // A JudgeMode other than Anonymity or Flosfer saves nothing and leaves result as
                // fail. Only Flosfer copies JudgeTimes onto the model.
                if (JudgeMode == BELDARIO.Exam.Enum.Enum_JudgeMode.Anonymity)
                {
                    answerSheetDetailBLL.Judge( model);
                    result = "succed";
                }
                else if (JudgeMode == BELDARIO.Exam.Enum.Enum_JudgeMode.Flosfer)
                {
                    model.JudgeTimes = JudgeTimes;
                    answerSheetDetailBLL.JudgeOnProfessional_New0830(model);

                    result = "succed";
                }
            }
            context.Response.Write(result);
        }

        /// <summary>
        /// get表单字段
        /// </summary>
        /// <param name="context"></param>
        /// <param name="keyName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool TryGetFormValue(HttpContext context, string keyName, out string value)
        {
            // Returns true only for a present, non-empty field, with value holding the raw text.
            // Any exception from reading the form is rethrown unchanged.
            bool result = false;
            value = string.Empty;
            try
            {
                value = context.Request.Form[keyName];
                if (!string.IsNullOrEmpty(value))
                    result = true;
            }
            catch (Exception)
            {
                throw;
            }
            return result;
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}

/*
 * Serves JSON score data and export results to script callers, and reads the logged-in user's ID
 * from UserState through session-enabled web methods. The two paged score queries load one page of
 * answer sheets. They then fetch the matching exam students by user ID and the sub-scores by ID
 * card number, and join them in memory, one row per sheet, with a total count. The three export
 * methods call ExamBLL.ExportExamScore with different argument sets and report either the returned
 * path or the caught exception message. GetEndedExams lists the exams whose score publishing is
 * enabled for the caller's account type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Script.Serialization;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Model.Entity;
using Newtonsoft.Json;

namespace Web
{
    /// <summary>
    /// ScoreMgr 的摘要说明
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.Web.Script.Services.ScriptService]
    public class ScoreMgr : System.Web.Services.WebService
    {

        /// <summary>
        /// Passing true enables session state, which UserState.ID needs; without a session the ID
        /// reads as 0. The method returns void and writes its JSON straight to the response.
        /// </summary>
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void GetExamScores(int examId, int page, int rows,int companyId=0)
        {
            var examEntry = Service<ExamBLL>.Load().RetrieveExamById(examId);
            // A missing pass score becomes 0, so every sheet whose objective score is at least 0
            // is labelled as passing.
            double passScore = examEntry.PassScore ?? 0;
            //学生成绩
            int total;
            // The paging start is 1-based: page 3 with 20 rows asks for items starting at 41. The
            // current user's ID goes in the organisation argument, and total receives the full
            // count for the pager.
            var answerSheets = Service<AnswerSheetBLL>.Load().RetrieveByExamIdAndOrgId(examId, UserState.ID, (page - 1) * rows + 1, rows, out total);
            // These Select calls are deferred, so each later use enumerates answerSheets again.
            var IDCardNumbers = answerSheets.Select(t => t.IDCardNumber);
            var userIds = answerSheets.Select(t => t.UserID.Value);
            //准考证号以及姓名
            var examStudentBLL = new ExamStudentBLL();
            var examStudents = examStudentBLL.RetrieveStudentByExamIdAndUserId(examId, userIds);

            //学生单科成绩
            var subSocresBLL = new SubScoreBLL();
            // Sub-scores are matched to sheets by ID card number, not by user ID.
            var subSocres = subSocresBLL.RetrieveStudentByIDCards(IDCardNumbers);

            var json = JsonConvert.SerializeObject(new
            {
                rows = answerSheets.Select(item =>
                {
                    // Links each sheet to its exam student by user ID to get the student number.
                    var examStudent = examStudents.FirstOrDefault(t => t.UserID == item.UserID);
                    // When several sub-score records share an ID card number, the one with the
                    // highest Id wins, and a null Id counts as 0. With no match, both Score and
                    // SubPassScore are 0.
                    var subScore = subSocres.Where(t => t.IdCardNumber == item.IDCardNumber).OrderByDescending(t => t.Id ?? 0).FirstOrDefault();
                    // For the cheating hint, CenterStudentState takes precedence over
                    // StudentState. If both are null the student counts as Normal, and only
                    // Cheating produces the hint text.
                    return new
                    {
                        StudentNumber = examStudent.StudentNum,
                        StudentName = item.StudentName,
                        SchoolName = item.SchoolName,
                        PassStatus = ((item.ObjectiveScore ?? 0) >= passScore) ? "合格" : "不合格",
                        Score = subScore == null ? 0 : subScore.Score ?? 0,
                        SubPassScore = subScore == null ? 0 : subScore.PassScore ?? 0,
                        CheatingHint = ((item.CenterStudentState ?? (item.StudentState ?? BELDARIO.Exam.Enum.Enum_StudentState.Normal)) == BELDARIO.Exam.Enum.Enum_StudentState.Cheating ? "舞弊" : "")
                    };
                }),
                total = total
            });
            Context.Response.ContentType = "application/json";
            Context.Response.Write(json);
        }

        /// <summary>
        /// Uses the same join and row shape as GetExamScores, but the answer sheets are selected
        /// with the current user's ID in the company argument.
        /// </summary>
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void GetExamScoresByCompany(int examId, int page, int rows)
        {
            var examEntry = Service<ExamBLL>.Load().RetrieveExamById(examId);
            double passScore = examEntry.PassScore ?? 0;
            //学生成绩
            int total;
            // Uses the same 1-based paging start as GetExamScores, e.g. page 2 with 10 rows starts
            // at 11.
            var answerSheets = Service<AnswerSheetBLL>.Load().RetrieveByExamIdAndCompanyId(examId, UserState.ID, (page - 1) * rows + 1, rows, out total);
            var userIds = answerSheets.Select(t => t.UserID.Value);
            //准考证号以及姓名
            var examStudentBLL = new ExamStudentBLL();
            var examStudents = examStudentBLL.RetrieveStudentByExamIdAndUserId(examId, userIds);
            var IDCardNumbers = answerSheets.Select(t => t.IDCardNumber);
            //学生单科成绩
            var subSocresBLL = new SubScoreBLL();
            var subSocres = subSocresBLL.RetrieveStudentByIDCards(IDCardNumbers);

            var json = JsonConvert.SerializeObject(new
            {
                rows = answerSheets.Select(item =>
                {
                    var examStudent = examStudents.FirstOrDefault(t => t.UserID == item.UserID);
                    var subScore = subSocres.Where(t => t.IdCardNumber == item.IDCardNumber).OrderByDescending(t => t.Id ?? 0).FirstOrDefault();
                    return new
                    {
                        StudentNumber = examStudent.StudentNum,
                        StudentName = item.StudentName,
                        SchoolName = item.SchoolName,
                        PassStatus = ((item.ObjectiveScore ?? 0) >= passScore) ? "合格" : "不合格",
                        Score = subScore == null ? 0 : subScore.Score ?? 0,
                        SubPassScore = subScore == null ? 0 : subScore.PassScore ?? 0,
                        CheatingHint = (((item.CenterStudentState ?? (item.StudentState ?? BELDARIO.Exam.Enum.Enum_StudentState.Normal)) == BELDARIO.Exam.Enum.Enum_StudentState.Cheating) ? "舞弊" : "")
                    };
                }),
                total = total
            });
            Context.Response.ContentType = "application/json";
            Context.Response.Write(json);
        }

        /// <summary>
        /// Exports scores with the current user's ID in the organisation argument and null for the
        /// company. ok is true only when a non-blank path comes back. If the call throws, path
        /// stays empty and error carries the message.
        /// </summary>
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void ExportExamScores(int examId)
        {
            ExamBLL examBLL = new ExamBLL();
            string path = string.Empty;
            string errorMsg = string.Empty;
            try
            {
                path = examBLL.ExportExamScore(examId, UserState.ID, null, true, false, "成绩表", true);
            }
            catch (Exception e)
            {
                errorMsg = e.Message;
            }
            var json = JsonConvert.SerializeObject(new
            {
                ok = !string.IsNullOrWhiteSpace(path),
                path = path,
                error = errorMsg
            });
            Context.Response.ContentType = "application/json";
            Context.Response.Write(json);
        }

        /// <summary>
        /// Mirrors ExportExamScores with the user's ID moved into the company argument and the
        /// organisation argument set to null.
        /// </summary>
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void ExportExamScoresByCompany(int examId)
        {
            ExamBLL examBLL = new ExamBLL();
            string path = string.Empty;
            string errorMsg = string.Empty;
            try
            {
                path = examBLL.ExportExamScore(examId, null, UserState.ID, true, false, "成绩表", true);
            }
            catch (Exception e)
            {
                errorMsg = e.Message;
            }
            var json = JsonConvert.SerializeObject(new
            {
                ok = !string.IsNullOrWhiteSpace(path),
                path = path,
                error = errorMsg
            });
            Context.Response.ContentType = "application/json";
            Context.Response.Write(json);
        }

        /// <summary>
        /// Builds the import template through the same export call. The first flag is false,
        /// allExams is passed through, the last flag is false, and a template title is used.
        /// </summary>
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void ExportSubScoreTemplate(int examId,bool allExams=false)
        {
            ExamBLL examBLL = new ExamBLL();
            string path = string.Empty;
            string errorMsg = string.Empty;
            try
            {
                path = examBLL.ExportExamScore(examId, UserState.ID, null, false, allExams, "实操导入模板", false);
            }
            catch (Exception e)
            {
                errorMsg = e.Message;
            }
            var json = JsonConvert.SerializeObject(new
            {
                ok = !string.IsNullOrWhiteSpace(path),
                path = path,
                error = errorMsg
            });
            Context.Response.ContentType = "application/json";
            Context.Response.Write(json);
        }

        /// <summary>
        /// Returns value/text pairs of exams whose register config enables score publishing for the
        /// caller: the company flag for CompanyAdmin, the organisation flag for OrgnizationAdmin.
        /// Any other account type leaves the filter empty, so Retrieve gets no publishing
        /// condition.
        /// </summary>
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void GetEndedExams()
        {
            var registerConfigBLL = new ExamRegisterConfigBLL();

            BELDARIO.Exam.Model.Filter.Filter_ExamRegisterConfig filter = new BELDARIO.Exam.Model.Filter.Filter_ExamRegisterConfig();
            if (UserState.Type == "CompanyAdmin")
            {
                filter.ScorePublish_Company = true;
            }
            else if (UserState.Type == "OrgnizationAdmin")
            {
                filter.ScorePublish_Org = true;
            }
            IEnumerable<int> examIds = registerConfigBLL.Retrieve(filter).Select(item => item.ExamId.Value);
            // Each exam becomes a value/text pair so the JSON can fill a selector directly.
            var iExams = new ExamBLL().RetrieveExamById(examIds).Select(item => new { value = item.Id.Value, text = item.ExamName });
            Context.Response.ContentType = "application/json";
            Context.Response.Write(JsonConvert.SerializeObject(iExams));
        }
    }
}

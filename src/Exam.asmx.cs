/*
 * Serves the student exam client over JSON and a few staff calls for exam settings. The session
 * carries the exam session (ESID), the answer sheet (ASID) and the exam mode, which the
 * constructor copies into fields on every request. The calls need this order: EnterExam sets ESID,
 * GetMyInfo stores the mode, and StartExam waits for the sheet and sets ASID. Only after that do
 * GetProblem, Submit, SubmitFile, KeepState and HandIn address the right sheet.
 * SetAllowSubmitState and SetPassScore also need the EXAM_SET_ANY permission.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection.Emit;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Services;
using System.Web.UI;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
namespace Web
{
	/// <summary>
	/// Exam 的摘要说明
	/// </summary>
	[WebService(Namespace = "http://exam.example/")]
	[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
	[System.ComponentModel.ToolboxItem(false)]
	[System.Web.Script.Services.ScriptService]
	public class Exam : System.Web.Services.WebService
	{
        private int ESID;//考试期次序号
        private int ASID;//答卷序号
        private Enum_ExamMode EM;
		/// <summary>
		/// Absent session keys leave the fields at 0 or the enum default. Calls that write the
		/// session update the field as well, so the change is seen within the same request.
		/// </summary>
		public Exam()
		{
            if (Session["ESID"] != null)
                ESID = (int)Session["ESID"];
            if (Session["ASID"] != null)
                ASID = (int)Session["ASID"];
            if (Session["ExamMode"] != null)
                EM = (Enum_ExamMode)Session["ExamMode"];
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public DataAdapter.DataList GetExamList()
        {
            // The list is built from the BLL's own result, so each item's mode decides its type.
            // Only PaperExercise becomes exercise; everything else, including a missing mode,
            // becomes exam.
            var list = Service<ExamSessionBLL>.Load().RetrieveExamListByStudentID(null);
            List<DataAdapter.ExSession> exlist = new List<DataAdapter.ExSession>();
            foreach (var item in list)
            {
                exlist.Add(new DataAdapter.ExSession(item) { type = (item.ExamMode != null && item.ExamMode == Enum_ExamMode.PaperExercise) ? "exercise" : "exam" });
            }
            // OrderBy is stable, so entries with equal over keep the BLL's order.
            exlist = exlist.OrderBy(item => item.over).ToList();
            var result = new DataAdapter.DataList<DataAdapter.ExSession>();
            result.count = exlist.Count;
            result.data.rows = exlist;
            return result;
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public DataAdapter.BasicResult EnterExam(int esid)
        {
            var result = new DataAdapter.BasicResult<string>() { ok = false };
            try
            {
                var examSessionBLL = Service<ExamSessionBLL>.Load();

                // The client address goes to the BLL along with the session number. On success,
                // ASID is removed so that a sheet from an earlier session cannot be reused before
                // StartExam sets a new one.
                if (examSessionBLL.StudentEnterExamSession(esid, HttpContext.Current.Request.UserHostAddress) == Enum_Result.Success)
                {
                    result.ok = true;
                    Session["ESID"] = esid;
                    Session.Remove("ASID");
                }
                else
                {
                    result.ok = false;
                    result.msg = "不能进入考试";
                }

            }
            catch (Exception ex)
            {
                result.ok = false;
                // The exception text goes back to the client as the message.
                result.msg = ex.Message;
            }
            return result;
        }

        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public DataAdapter.BasicResult GetMyInfo()
        {
            var result = new DataAdapter.BasicResult<DataAdapter.ExClientInfo>() { ok = false };
            if (UserState.IsValid)
            {
                ExamSession examSession = null;
                Service<ExamSessionBLL>.Load().RetrieveExamSession(ESID, out examSession);
                // The mode is stored from the exam session so that StartExam, in a later request,
                // can tell exercise modes from exams.
                Session["ExamMode"] = EM = examSession.ExamMode.Value;
                Exams myExam = null;
                Service<ExamBLL>.Load().RetrieveDetails(examSession.ExamId.Value, out myExam);
                var answerSheet = Service<AnswerSheetBLL>.Load().RetrieveByExamSessionId(examSession.Id.Value);
                ExamStudent examStudent = new ExamStudentBLL().RetrieveStudentByExamIdAndUserId(examSession.ExamId.Value, UserState.ID);
                // ok stays false unless an answer sheet exists for this exam session.
                if (answerSheet != null)
                {
                    result.ok = true;
                    // exType is 0 for PaperExercise and 1 otherwise. wait is the number of seconds
                    // until the start: 30 when the start is 30 seconds away, and negative once it
                    // has passed. isCenterMode covers both center modes.
                    result.data = new DataAdapter.ExClientInfo()
                    {
                        studentName = UserState.Name,
                        studentId = examStudent.StudentNum,
                        studentFrom = answerSheet.SchoolName,
                        exDesc = myExam.ExamNote,
                        exType = (myExam.ExamMode == Enum_ExamMode.PaperExercise ? 0 : 1),
                        totalTime = myExam.ExamTime.Value,
                        minTime = myExam.MinTime.Value,
                        wait = ((int)(examSession.StartTime.Value - DateTime.Now).TotalSeconds),
                        exName = myExam.ExamName,
                        isCenterMode = (myExam.ExamMode == Enum_ExamMode.CenterExercise || myExam.ExamMode == Enum_ExamMode.CenterExam),
                        studentSex = UserState.Sex == Enum_Sex.NoChoice ? "" : UserState.Sex.ToDescription()
                    };
                }
            }
            return result;
        }

        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public DataAdapter.BasicResult StartExam()
        {


            AnswerSheet sheet = null;
            var answerSheetBLL = Service<AnswerSheetBLL>.Load();
            answerSheetBLL.RetrieveByExamSessionId(ESID, ref sheet);
            // In the exercise modes, a sheet that already exists at this point is treated as
            // handed in, and the call is refused.
            if ((EM == Enum_ExamMode.CenterExercise || EM == Enum_ExamMode.PaperExercise) && sheet != null)
            {
                return new DataAdapter.BasicResult<string> { ok = false, data = "你已经交卷了" };
            }
            // Polls every 100 ms and blocks the request thread. The loop ends only when the BLL
            // returns a sheet.
            while (sheet == null)
            {
                System.Threading.Thread.Sleep(100);
                answerSheetBLL.RetrieveByExamSessionId(ESID, ref sheet);
            }
            Session["ASID"] = ASID = sheet.Id.Value;
            var responsed = new List<int>();
            answerSheetBLL.RetrieveCurrentStudentPaperProblems(sheet.Id.Value, out DataAdapter.DataList<AnswerSheetDetail> paper);
            // Gives one flag per problem in paper order: 0 when both the objective text and the
            // subjective answer are empty, 1 otherwise.
            paper.data.rows.ForEach(x => responsed.Add(string.IsNullOrEmpty(x.StudentObjectAnswer) && x.StudentSubjectAnswer == null ? 0 : 1));

            new CenterExamLogBLL(UserState.ID).WriteExamSessionLog(ESID, Enum_CenterExamLogType.StudentClickExam, "获取试题，进入答题界面");
            // The returned array holds, in order, the per-type summaries, the answered flags and
            // the paper score. A type's score is ProblemScore times its count, rounded half to
            // even: 2.5 × 3 = 7.5 gives 8, and 2.5 × 5 = 12.5 gives 12.
            return new DataAdapter.BasicResult<object[]>
            {
                ok = true,
                data = new object[]{
                    sheet.ProblemTypeCountList.ConvertAll(x => new DataAdapter.ExProbType { name = x.ProblemTypeName, count = x.ProblemsCount, id = x.ProblemTypeID, score = (int)Math.Round((double)(x.ProblemScore * x.ProblemsCount)) }),
                    responsed,
                    sheet.PaperScore.Value
                }
            };
        }


        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public DataAdapter.BasicResult GetProblem(int index)
        {
            var result = new DataAdapter.BasicResult<DataAdapter.ExProblem>() { ok = false };
            if (UserState.IsValid)
            {
                AnswerSheetDetail ap_problem = null;
                // Reads from the sheet in ASID, so StartExam must have run in this session.
                Service<AnswerSheetBLL>.Load().RetrieveCurrentStudentPaperProblems(ASID, index, out ap_problem);
                var problem = ap_problem.ProblemInfo;
                // The stored content bytes are decoded with Encoding.Default, the system code
                // page, before being cleaned and having their image sources fixed.
                var content = Utility.String.Clean(System.Text.Encoding.Default.GetString(problem.ProContent), true);
                result.ok = true;
                // count falls back to 1 when FiledCount is null. attach holds the name after the
                // last backslash (C:\files\a.doc gives a.doc; empty when there is no name), the
                // download and upload extensions, and a same-file flag that defaults to true.
                result.data = new DataAdapter.ExProblem
                {
                    content = Utility.HTMLHelper.FixImageSrc(content),
                    type = problem.ProbTypeID.Value,
                    answer = ap_problem.StudentObjectAnswerArr,
                    count = problem.FiledCount ?? 1,
                    attach = new object[]{
                        (problem.AttachFileName??"").Split ('\\').Last(),
                        problem.DownLoadFileExtensionName,
                        problem.UploadFileExtensionName,
                        problem.IsUploadFileSameWithDownloadFile??true
                    }
                };
            }
            return result;
        }

        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public DataAdapter.BasicResult Submit(int index, string[] answer)
        {
            var result = new DataAdapter.BasicResult<string[]> { ok = false };
            // ASID > 0 means StartExam has set a sheet in this session. Otherwise ok stays false
            // and there is no message.
            if (UserState.IsValid && ASID > 0)
            {
                try
                {
                    Service<AnswerSheetBLL>.Load().Submit(ASID, index, answer);
                    result.ok = true;
                    // On success the submitted answers are echoed back unchanged.
                    result.data = answer;
                }
                catch (Exception ex)
                {
                    result.msg = ex.Message;
                }
            }
            return result;
        }

        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public DataAdapter.BasicResult SubmitFile(int index, System.IO.Stream answer, string contentType, string fileName)
        {
            var result = new DataAdapter.BasicResult<int> { ok = false };
            if (UserState.IsValid && ASID > 0)
            {
                // A zero-length upload is refused with a message and never reaches the BLL.
                if (answer.Length > 0)
                {
                    // The buffer is sized to the stream's full Length, and one Read call fills it
                    // from offset 0.
                    var answerData = new byte[answer.Length];
                    try
                    {
                        answer.Read(answerData, 0, (int)answer.Length);
                        Service<AnswerSheetBLL>.Load().Submit(ASID, index, answerData, contentType, fileName);
                        result.ok = true;
                        // data is the index minus one, so index 3 returns 2.
                        result.data = index - 1;
                    }
                    catch (Exception ex)
                    {
                        result.msg = ex.Message;
                    }
                }
                else
                    result.msg = "不能提交大小为0的文件";
            }
            return result;
        }

        [WebMethod(EnableSession=true)]
        public DataAdapter.BasicResult<byte[]> GetAttachData(int index)
        {
           
            var result = new DataAdapter.BasicResult<byte[]> { ok = false, data = null };
            if (UserState.IsValid)
            {
                // Only the one requested index is fetched, so rows[0] is that problem. msg carries
                // the attachment's file name after the last backslash, not an error.
                Service<AnswerSheetBLL>.Load().RetrieveCurrentStudentPaperProblems(ASID, new int[] {index}, out DataAdapter.DataList<AnswerSheetDetail> paper);
                var problem = paper.data.rows[0].ProblemInfo;
                result.ok = true;
                result.data = problem.AttachData;
                result.msg = problem.AttachFileName.Split('\\').Last();
            }
            return result;
        }

        [WebMethod(true)]
        public DataAdapter.BasicResult<byte[]> GetSubmittedAttachment(int index)
        {
            var result = new DataAdapter.BasicResult<byte[]> { ok = false, data = null };
            if (UserState.IsValid)
            {
                // As in GetAttachData, rows[0] is the single requested problem. Here msg carries
                // the stored file type of the student's submitted file.
                Service<AnswerSheetBLL>.Load().RetrieveCurrentStudentPaperProblems(ASID, new int[] { index }, out DataAdapter.DataList<AnswerSheetDetail> paper);
                result.ok = true;
                result.data = paper.data.rows[0].StudentSubjectAnswer;
                result.msg = paper.data.rows[0].StudentSubjectFileType;
            }
            return result;
        }
        
        

        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public DataAdapter.BasicResult KeepState()
        {
            var result = new DataAdapter.BasicResult<object>() { ok = false };
            if (UserState.IsValid)
            {

                Enum_ExamState state;
                Enum_StudentState stustate;
                int tmspan;

                // The client IP goes along with the sheet number. On success, tmspan is put into
                // lTime, and over or forbidden adds a state.
                if (Service<AnswerSheetBLL>.Load().KeepState(ASID, out state, out stustate, out tmspan, UserState.IP) == Enum_Result.Success)
                {
                    string stateInfo = "lTime:" + tmspan;
                    switch (state)
                    {
                        case Enum_ExamState.Over:
                            stateInfo += ",state:'over'";
                            break;
                        case Enum_ExamState.Forbidden:
                            stateInfo += ",state:'forbidden'";
                            break;
                        default:
                            break;
                    }
                    // cheat is reported only for a rule-breaking student in the school edition
                    // running in ConformityCheat mode.
                    if (stustate == Enum_StudentState.RuleBreaking
                        && SystemInfo.Version == SystemInfo.VersionType.SchoolEdition
                        && SystemInfo.SchoolMode == SystemInfo.SchoolExamMode.ConformityCheat)
                    {
                        stateInfo += ",state:'cheat'";
                    }
                    result.ok = true;
                    // The assembled text is parsed back into an object so the client gets
                    // structured data. For example, tmspan 120 with Over gives the text
                    // {lTime:120,state:'over'}.
                    result.data = new JavaScriptSerializer().DeserializeObject("{" + stateInfo + "}");
                }
            }
            return result;
        }
       

        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public DataAdapter.BasicResult HandIn(bool isManul)
        {
            string msg = "";
            bool ok;
            try
            {
                var answerSheetBLL = Service<AnswerSheetBLL>.Load();
                // isManul is passed through unchanged.
                answerSheetBLL.HandIn(ASID, isManul);
                //考场模式全部收卷后学生自动登出
                if (SystemInfo.SchoolMode == SystemInfo.SchoolExamMode.AutoCheck)
                {
                    new User().Logout();
                }
                ok = true;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                ok = false;
            }

            return new DataAdapter.BasicResult { ok = ok, msg = msg };
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public DataAdapter.BasicResult GetLoginType()
        {
            var result = new DataAdapter.BasicResult<int>();
            var type = Service<ExamBLL>.Load().GetCurrentLoginType();
            result.ok = true;
            // A null login type is sent as 0; otherwise the enum's numeric value is sent.
            result.data = type == null ? 0 : (int)type;
            return result;
            
            
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public Object GetAllowSubmitEndTime(int exid)
        {
            var exam = Service<ExamBLL>.Load().Retrieve(exid);
            // Returns the end time as yyyy-MM-dd HH:mm on a 24-hour clock, or an empty string when
            // none is set.
            return new { data = exam.AllowSubmitEndTime.HasValue ? exam.AllowSubmitEndTime.Value.ToString("yyyy-MM-dd HH:mm") : "" };
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public Object SetAllowSubmitState(int exid, DateTime submitEndTime)
        {
            var result = new DataAdapter.BasicResult();
            // Without a valid user and EXAM_SET_ANY, the result is returned as built, and nothing
            // is updated.
            if (!UserState.IsValid || !Service<UserRoleRangeBindInfosBLL>.Load().CheckSpecialPermisionOfUser(Enum_Operations.EXAM_SET_ANY))
                return result;
            try
            {
                Service<ExamBLL>.Load().UpdateAllowSubmitTime(exid, submitEndTime);
                result.ok = true;
            }
            catch (Exception e)
            {
                result.msg = e.Message;
            }
            return result;
        }

        /// <summary>
        /// Carries one problem for Sample: base64 text, the saved answer, and a number of seconds.
        /// </summary>
        public struct TypeProblem {
            public string content;
            public string answer;
            public int seconds;
        }
        
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public Object Sample(int index)
		{

            var result = new DataAdapter.BasicResult<TypeProblem>() { ok = false };
            if (UserState.IsValid)
            {
                AnswerSheetDetail ap_problem = null;
                Service<AnswerSheetBLL>.Load().RetrieveCurrentStudentPaperProblems(ASID, index, out ap_problem);
                var problem = ap_problem.ProblemInfo;
                result.ok = true;
                // The text is sent as base64 of its UTF-8 bytes. answer is the first saved answer,
                // or empty when there is none. seconds is parsed from the problem's Answer field,
                // and int.Parse throws if that field is not a whole number.
                result.data = new TypeProblem{
                    content = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes (problem.ProContentText)),
                    answer = ap_problem.StudentObjectAnswerArr == null ? "" : ap_problem.StudentObjectAnswerArr[0],
                    seconds = int.Parse(ap_problem.ProblemInfo.Answer)
                };
            }
            return result;
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public Object SetPassScore(double score, int examId)
		{
            var result = new DataAdapter.BasicResult<TypeProblem>() { ok = false };
            if (UserState.IsValid && Service<UserRoleRangeBindInfosBLL>.Load().CheckSpecialPermisionOfUser(Enum_Operations.EXAM_SET_ANY))
            {
                // The pass score is saved first, so the rate is computed against the new score.
                // The rate counts absent students (exceptAbsent false) and is returned as text in
                // msg.
                Service<ExamBLL>.Load().SetPassScore(examId,score);
                double passRate = new ScoreBLL(0).CalculatePassRate(examId,score,false);
                result.ok = true;
                result.msg = passRate.ToString();
            }
            return result;
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public Object GetPassScoreAndRate(int examId, Boolean exceptAbsent)
        {
            var result = new DataAdapter.BasicResult<TypeProblem>() { ok = false };
            if (UserState.IsValid)
            {
                // A missing pass score counts as 0. msg joins the score and the rate with a comma,
                // so a score of 60 gives a message starting with 60,.
                var score = Service<ExamBLL>.Load().Retrieve(examId).PassScore ?? 0;
                var passrate = new ScoreBLL(0).CalculatePassRate(examId, score, exceptAbsent);
                result.ok = true;
                result.msg = score + "," + passrate;
            }
            return result;
        }

    }
}

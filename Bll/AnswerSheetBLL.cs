/*
 * Manages one candidate's answer sheet through an exam session. Generate creates the sheet plus
 * one detail row per problem of the chosen paper. Submit saves answers while the sheet is still
 * open, and KeepState is the heartbeat that reports remaining time and hands in automatically once
 * it runs out. HandIn marks objective answers and stores their total. Candidate-facing methods act
 * for CurrentUserId, which is normally set through the int constructor, and Own rejects sheets
 * owned by anyone else. The methods near the end act on sheets by id to change delay, state, login
 * and start time. Submit and KeepState both take their deadline from EndTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.BLL.OtherComponents;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using DataAdapter;

namespace BELDARIO.Exam.BLL
{
    /// <summary>答卷：考生进入场次时由场次的试卷生成，交卷时评出客观题分数</summary>
    public partial class AnswerSheetBLL : BLL_Root
    {
        private readonly EntityDAL<AnswerSheet> dal = new EntityDAL<AnswerSheet>();
        private readonly EntityDAL<AnswerSheetDetail> details = new EntityDAL<AnswerSheetDetail>();

        public AnswerSheetBLL() { }

        public AnswerSheetBLL(int currentUserId)
        {
            CurrentUserId = currentUserId;
        }

        /// <summary>当前用户在场次中的答卷（带各题型题数与每题平均分值），尚未生成时为 null</summary>
        public AnswerSheet RetrieveByExamSessionId(int esid)
        {
            // When several sheets exist for the same user and session, the one with the highest Id
            // is used.
            var sheet = dal.Retrieve(new { ExamSessionID = esid, UserID = CurrentUserId }, null, "\"Id\" DESC").FirstOrDefault();
            if (sheet == null) return null;
            var types = new EntityDAL<ProblemType>().Retrieve(null).ToDictionary(x => x.Id.Value, x => x.Name);
            // Summarises the sheet's details per problem type. ProblemScore is the type's mean
            // value per problem, so problems worth 2, 2 and 5 give 3.
            sheet.ProblemTypeCountList = details.Retrieve(new { AnswerSheetID = sheet.Id }, null, "\"ProblemIndex\"").GroupBy(x => x.ProblemTypeID)
                .Select(g => new PTC { ProblemTypeID = g.Key.Value, ProblemTypeName = types[g.Key.Value], ProblemsCount = g.Count(), ProblemScore = g.Sum(x => x.ProblemScore) / g.Count() }).ToList();
            return sheet;
        }

        /// <summary>同上；还没有答卷时开始生成，下一次取得</summary>
        public void RetrieveByExamSessionId(int esid, ref AnswerSheet sheet)
        {
            sheet = RetrieveByExamSessionId(esid);
            // After a sheet is generated, sheet stays null for this call; the caller receives it
            // on a later call.
            if (sheet == null) Generate(new EntityDAL<ExamSession>().Retrieve(esid), HttpIP());
        }

        private static string HttpIP()
        {
            var context = System.Web.HttpContext.Current;
            // Outside a web request the IP is recorded as empty.
            return context == null ? "" : context.Request.UserHostAddress;
        }

        /// <summary>
        /// 生成当前用户在场次中的答卷：从场次的试卷中取一份，逐题生成明细；state 为 Created 时是考试创建时为考生备下的答卷（未参加即缺考），
        /// 考生进入时（OnExamination）接着用这份答卷
        /// </summary>
        internal void Generate(ExamSession es, string ip, Enum_ExamState state = Enum_ExamState.OnExamination)
        {
            var now = DateTime.Now;
            // The start is the later of now and the session start, so a candidate who enters early
            // still starts at the scheduled time.
            var start = now > es.StartTime ? now : es.StartTime;
            var made = dal.Retrieve(new { ExamSessionID = es.Id, UserID = CurrentUserId }).FirstOrDefault();
            // An existing sheet is only moved forward in state. A Created sheet becomes
            // OnExamination when the candidate enters, while re-entering a sheet already in that
            // state changes nothing and keeps the original start time and IP.
            if (made != null)
            {
                if (made.ExamState < state)
                    dal.Update(new AnswerSheet { Id = made.Id, IPAddress = ip, IsOnline = true, LastActiveTime = now, ExamStartTime = start, ExamState = state });
                return;
            }
            var exam = new EntityDAL<Exams>().Retrieve(es.ExamId.Value);
            // First() throws when the current user is not registered as a candidate of the exam.
            var student = new EntityDAL<ExamStudent>().Retrieve(new { ExamID = exam.Id, UserID = CurrentUserId }).First();
            var paperIds = es.PapersCollection.Split(',').Select(int.Parse).ToList();
            var uni = exam.PaperType == Enum_PaperType.A ? new EntityDAL<UniPaper>().Retrieve(exam.PaperSolution.Value) : new UniPaper();
            // The paper is random when the exam's uniform paper solution sets IsRandomOrder.
            // Otherwise papers are handed out round-robin by the number of sheets the exam already
            // has: with 3 papers and 7 existing sheets, the 8th sheet gets paperIds[1]. Exams
            // whose PaperType is not A use an empty UniPaper, so they always go round-robin.
            var paperId = uni.IsRandomOrder == true ? paperIds[new Random().Next(paperIds.Count)] : paperIds[dal.Count(new { ExamID = exam.Id }) % paperIds.Count];
            Paper paper;
            new PaperBLL().RetrieveDetails(paperId, out paper);
            var problems = new EntityDAL<PaperDetails>().Retrieve(new { PaperID = paperId }, null, "\"InnerIndex\"");
            var studentUser = new StudentUserBLL().RetrieveByID(CurrentUserId);
            // Sheets prepared in the Created state are not marked online and get no start time
            // until the candidate enters.
            var entered = state >= Enum_ExamState.OnExamination;
            var sheetId = dal.Create(new AnswerSheet
            {
                ExamID = exam.Id,
                ExamSessionID = es.Id,
                UserID = CurrentUserId,
                PaperID = paperId,
                PaperName = paper.PaperName,
                PaperScore = problems.Sum(x => x.Score ?? 0),
                StudentName = student.RealName,
                PersonNumber = student.StudentNum,
                TestCardNum = student.TestCardNum,
                IDCardNumber = student.StudentNum,
                SchoolName = student.SchoolName,
                ClassID = studentUser == null ? null : studentUser.ClassID_Cur,
                ClassName = studentUser == null ? null : studentUser.ClassName,
                Sex = student.Gender,
                IPAddress = ip,
                IsOnline = entered,
                LastActiveTime = entered ? now : (DateTime?)null,
                ExamStartTime = entered ? start : null,
                ExamState = state,
                StudentState = Enum_StudentState.Normal,
                TimeDelay = 0
            });
            var types = new EntityDAL<ProblemType>().Retrieve(null).ToDictionary(x => x.Id.Value);
            int index = 1;
            // Problems are numbered from 1 in the paper's InnerIndex order. IsObject, taken from
            // the problem type's default judge type, decides which details HandIn marks
            // automatically.
            foreach (var p in problems)
            {
                var problem = new EntityDAL<Problem>().Retrieve(p.ProblemId.Value);
                details.Create(new AnswerSheetDetail
                {
                    AnswerSheetID = sheetId,
                    ProblemID = problem.Id,
                    ProblemIndex = index++,
                    ProblemTypeID = problem.ProbTypeID,
                    IsObject = types[problem.ProbTypeID.Value].DefaultJudgeType == Enum_JudgeType.ObjectiveQuestionJudgeType,
                    ProblemScore = p.Score
                });
            }
        }

        /// <summary>当前用户的答卷</summary>
        private AnswerSheet Own(int asid)
        {
            var sheet = dal.Retrieve(asid);
            // A missing sheet is refused with the same exception as someone else's sheet.
            if (sheet == null || sheet.UserID != CurrentUserId) throw new ApplicationException("不是你的答卷");
            return sheet;
        }

        private List<AnswerSheetDetail> Details(int asid, int[] indexes)
        {
            Own(asid);
            // Only the requested problem numbers are loaded. Each detail is then given its full
            // problem through ProblemBLL, and its saved text answer is split on '|' the same way
            // Submit joined it.
            var list = details.Retrieve(new { AnswerSheetID = asid, ProblemIndex_IN = indexes }, null, "\"ProblemIndex\"");
            foreach (var d in list)
            {
                Problem problem;
                new ProblemBLL(CurrentUserId).RetrieveDetail(d.ProblemID.Value, out problem, GlobleVariable.TempPath);
                d.ProblemInfo = problem;
                d.StudentObjectAnswerArr = d.StudentObjectAnswer == null ? null : d.StudentObjectAnswer.Split('|');
            }
            return list;
        }

        /// <summary>答卷的各题（按题号），含试题与考生的答案</summary>
        public void RetrieveCurrentStudentPaperProblems(int asid, out DataList<AnswerSheetDetail> list)
        {
            RetrieveCurrentStudentPaperProblems(asid, null, out list);
        }

        public void RetrieveCurrentStudentPaperProblems(int asid, int index, out AnswerSheetDetail detail)
        {
            detail = Details(asid, new[] { index }).FirstOrDefault();
        }

        public void RetrieveCurrentStudentPaperProblems(int asid, int[] indexes, out DataList<AnswerSheetDetail> list)
        {
            list = new DataList<AnswerSheetDetail>();
            list.data.rows = Details(asid, indexes);
            list.count = list.data.rows.Count;
        }

        /// <summary>答卷的截止时间：开始时间加考试时长与延时，不晚于场次结束（允许补交时到补交截止）</summary>
        private static DateTime EndTime(AnswerSheet sheet, Exams exam, ExamSession es)
        {
            var end = es.EndTime.Value;
            // The exam-length limit applies only when it ends before the session does. For
            // example, a start of 9:10 with a 90-minute exam and a session ending at 11:00 gives
            // 10:40; a TimeDelay of 300 seconds then makes it 10:45. ExamTime null or 0 leaves the
            // session end.
            if (exam.ExamTime > 0 && sheet.ExamStartTime.Value.AddMinutes(exam.ExamTime.Value) < end) end = sheet.ExamStartTime.Value.AddMinutes(exam.ExamTime.Value);
            end = end.AddSeconds(sheet.TimeDelay ?? 0);
            // AllowSubmitEndTime can only extend the deadline, never shorten it.
            return exam.AllowSubmitEndTime > end ? exam.AllowSubmitEndTime.Value : end;
        }

        private AnswerSheetDetail Answerable(int asid, int index)
        {
            var sheet = Own(asid);
            // The hand-in check runs before the deadline check, so a sheet handed in early reports
            // that rather than that the exam has ended.
            if (sheet.ExamState >= Enum_ExamState.Over) throw new ApplicationException("你已经交卷了");
            if (DateTime.Now > EndTime(sheet, new EntityDAL<Exams>().Retrieve(sheet.ExamID.Value), new EntityDAL<ExamSession>().Retrieve(sheet.ExamSessionID.Value)))
                throw new ApplicationException("考试已结束");
            // First() throws when the sheet has no problem with that number.
            return details.Retrieve(new { AnswerSheetID = asid, ProblemIndex = index }).First();
        }

        /// <summary>保存客观题或文字答案（多个空以“|”分隔）</summary>
        public void Submit(int asid, int index, string[] answer)
        {
            var d = Answerable(asid, index);
            // A null answer is stored as an empty string, which RetrieveSubmittedInfo and Right
            // both treat as unanswered.
            details.Update(new AnswerSheetDetail { Id = d.Id, StudentObjectAnswer = string.Join("|", answer ?? new string[0]) });
        }

        /// <summary>保存上传的答案文件</summary>
        public void Submit(int asid, int index, byte[] data, string contentType, string fileName)
        {
            var d = Answerable(asid, index);
            details.Update(new AnswerSheetDetail { Id = d.Id, StudentSubjectAnswer = data, StudentSubjectFileType = contentType, StudentSubjectFileName = fileName });
        }

        /// <summary>考生心跳：记下在线与IP，算出剩余秒数，到时自动交卷；报告考试与考生状态</summary>
        public Enum_Result KeepState(int asid, out Enum_ExamState examState, out Enum_StudentState studentState, out int secondsLeft, string ip)
        {
            examState = Enum_ExamState.NoProcessing;
            studentState = Enum_StudentState.Normal;
            secondsLeft = 0;
            var sheet = dal.Retrieve(asid);
            if (sheet == null || sheet.UserID != CurrentUserId) return Enum_Result.失败;
            // The heartbeat is recorded before any time or state check, so it is stored even after
            // hand-in.
            dal.Update(new AnswerSheet { Id = asid, IsOnline = true, LastActiveTime = DateTime.Now, IPAddress = ip });
            // The cast truncates toward zero, so 0.9 seconds left already counts as 0 and triggers
            // the hand-in below.
            secondsLeft = (int)(EndTime(sheet, new EntityDAL<Exams>().Retrieve(sheet.ExamID.Value), new EntityDAL<ExamSession>().Retrieve(sheet.ExamSessionID.Value)) - DateTime.Now).TotalSeconds;
            if (secondsLeft <= 0 && sheet.ExamState < Enum_ExamState.Over)
            {
                // Automatic hand-in passes isManual false, so the minimum exam time does not block
                // it. The local copy is set to Over so that this heartbeat reports the exam as
                // ended without reading the row again.
                HandIn(asid, false);
                sheet.ExamState = Enum_ExamState.Over;
            }
            secondsLeft = Math.Max(secondsLeft, 0);
            studentState = sheet.StudentState ?? Enum_StudentState.Normal;
            // A Forbidden candidate is reported as Forbidden whatever the sheet's exam state.
            examState = studentState == Enum_StudentState.Forbidden ? Enum_ExamState.Forbidden : sheet.ExamState ?? Enum_ExamState.NoProcessing;
            return Enum_Result.Success;
        }

        /// <summary>交卷：主动交卷须满最短时间；客观题按标准答案评分</summary>
        public void HandIn(int asid, bool isManual)
        {
            var sheet = dal.Retrieve(asid);
            // A second hand-in throws here, and KeepState avoids it by checking the state first.
            if (sheet.ExamState >= Enum_ExamState.Over) throw new ApplicationException("你已经交卷了");
            var exam = new EntityDAL<Exams>().Retrieve(sheet.ExamID.Value);
            // The minimum time applies only to manual hand-in and is measured from the sheet's own
            // start time.
            if (isManual && exam.MinTime > 0 && DateTime.Now < sheet.ExamStartTime.Value.AddMinutes(exam.MinTime.Value))
                throw new ApplicationException("开考" + exam.MinTime + "分钟后才能交卷");
            double total = 0;
            var problems = new EntityDAL<Problem>();
            // Only objective details are marked, all or nothing per problem; subjective details
            // keep whatever score they already had.
            foreach (var d in details.Retrieve(new { AnswerSheetID = asid, IsObject = true }))
            {
                var right = Right(d, problems.Retrieve(d.ProblemID.Value));
                details.Update(new AnswerSheetDetail { Id = d.Id, Score = right ? d.ProblemScore : 0 });
                total += right ? d.ProblemScore ?? 0 : 0;
            }
            // Objective details just marked wrong are stored with score 0, so ObjectiveScore is
            // the sum of full marks of the right ones. TakenSheets.Score falls back to
            // ObjectiveScore while TotalScore is unset.
            dal.Update(new AnswerSheet { Id = asid, ExamState = Enum_ExamState.Submitted, HandInTime = DateTime.Now, IsManulSubmit = isManual, IsOnline = false, ObjectiveScore = total });
        }

        /// <summary>客观题的作答与标准答案一致（不计空白、分隔符与大小写），没作答不算</summary>
        internal static bool Right(AnswerSheetDetail d, Problem p)
        {
            var answer = Normalize(d.StudentObjectAnswer);
            // A blank answer is never right, even when the standard answer is blank too.
            return answer != "" && answer == Normalize(p.Answer);
        }

        private static string Normalize(string answer)
        {
            // Removes whitespace, '|' and ',' and upper-cases the rest, so "a, c" and "A|C" both
            // become "AC"; order still matters, so "CA" does not match.
            return new string((answer ?? "").Where(c => !char.IsWhiteSpace(c) && c != '|' && c != ',').ToArray()).ToUpperInvariant();
        }

        /// <summary>场次（某班级）中考生的答卷</summary>
        public void RetrieveAllStudentInfoByExamSessionId(int esid, out DataList<AnswerSheet> list, int? classId)
        {
            list = new DataList<AnswerSheet>();
            list.data.rows = dal.Retrieve(new { ExamSessionID = esid, ClassID = classId });
            list.count = list.data.rows.Count;
        }

        /// <summary>考生延时 seconds 秒</summary>
        public void ExamTimeDelay(int asid, int seconds, bool replace)
        {
            var sheet = dal.Retrieve(asid);
            // With replace the delay becomes exactly seconds; otherwise it is added, so 300
            // existing plus 120 gives 420. EndTime reads the delay in seconds.
            dal.Update(new AnswerSheet { Id = asid, TimeDelay = (replace ? 0 : sheet.TimeDelay ?? 0) + seconds });
        }

        /// <summary>已交卷的考生重新开考</summary>
        public void ReOpenExam(int asid)
        {
            // After reopening, Submit and HandIn accept the sheet again, but only until the
            // EndTime deadline.
            dal.Update(new AnswerSheet { Id = asid, ExamState = Enum_ExamState.OnExamination });
        }

        public void SetSate(int asid, Enum_StudentState state)
        {
            dal.Update(new AnswerSheet { Id = asid, StudentState = state });
        }

        /// <summary>换机：放开考生的机位，让他在别的机器上继续</summary>
        public void ChangeMachine(int asid, int userId, string ip)
        {
            var sheet = dal.Retrieve(asid);
            // The sheet is marked offline under the new IP, and the owner's login is released
            // through ReLoginManager so the candidate can log in on another machine.
            dal.Update(new AnswerSheet { Id = asid, IPAddress = ip, IsOnline = false });
            ReLoginManager.Logout(sheet.UserID.Value);
        }

        /// <summary>清除考生的登录状态，使其可以重新登录</summary>
        public void ClearStudentLoginState(int studentUserId)
        {
            ReLoginManager.Logout(studentUserId);
            foreach (var sheet in dal.Retrieve(new { UserID = studentUserId, IsOnline = true }))
                dal.Update(new AnswerSheet { Id = sheet.Id, IsOnline = false });
        }

        /// <summary>立即开考：场次（某班级）中还没到开始时间的答卷从现在开始</summary>
        public void OpenExam(int esid, int? classId)
        {
            var now = DateTime.Now;
            var sessions = new EntityDAL<ExamSession>();
            // The session start is only moved earlier, never later.
            if (sessions.Retrieve(esid).StartTime > now) sessions.Update(new ExamSession { Id = esid, StartTime = now });
            // Sheets whose start lies after now are pulled back to now, so their remaining time
            // counts from this moment.
            foreach (var sheet in dal.Retrieve(new { ExamSessionID = esid, ClassID = classId, ExamStartTime_GT = now }))
                dal.Update(new AnswerSheet { Id = sheet.Id, ExamStartTime = now });
        }
    }
}

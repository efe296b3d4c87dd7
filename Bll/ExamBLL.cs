/*
 * Manages the exam lifecycle: saving an exam with one session, generating its papers, students and
 * answer sheets on a thread-pool thread, then opening, closing, listing and deleting it. Save
 * writes the exam in state Creating, plus a session whose ExamClassList holds comma-joined class
 * ids, and then queues Generate. Generate reads that list back and leaves the exam either Created
 * or CreateExamError. OpenExam moves Created to Current and CloseExam moves Current to Over, and
 * each pulls session times to the present. The static sessions DAL and the directory properties
 * are shared by every instance and by the static generation code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using DataAdapter;

namespace BELDARIO.Exam.BLL
{
    public partial class ExamBLL : BLL_Root
    {
        /// <summary>
        /// Static and shared by all instances; DeleteOldExams combines paths with it, so it must be
        /// set before that method runs.
        /// </summary>
        public static string PackageDirectory { get; set; }
        public static string AnswerFilesDirectory { get; set; }

        /// <summary>考试列表的排序</summary>
        public enum SortOrder
        {
            /// <summary>
            /// RetrieveBrief turns anything that is not 考试前向后排, ByExamStartTime or ByExamName into
            /// end time descending, which covers ByExamEndTime and its alias EndTime (both 1).
            /// </summary>
            ByExamStartTime,
            ByExamEndTime,
            EndTime = ByExamEndTime,
            ByExamName,
            /// <summary>
            /// Takes the value 3 because it follows ByExamName (2); it sorts by start time
            /// ascending and then by Id.
            /// </summary>
            考试前向后排,
        }

        private readonly EntityDAL<Exams> dal = new EntityDAL<Exams>();
        /// <summary>
        /// Static so that the static Generate and Save paths and the instance methods all use the
        /// same session DAL.
        /// </summary>
        private static readonly EntityDAL<ExamSession> sessions = new EntityDAL<ExamSession>();

        public ExamBLL() { }

        public ExamBLL(int currentUserId)
        {
            CurrentUserId = currentUserId;
        }

        public IList<Exams> RetrieveAll()
        {
            return dal.Retrieve(null);
        }

        /// <summary>
        /// 生成失败或生成时中断的考试重新生成
        /// </summary>
        public void RefreshFailedExams()
        {
            // Both failed and interrupted exams are set back to Creating and queued again; each
            // one is generated on its own pool thread, so this returns before any of them finish.
            foreach (var exam in dal.Retrieve(new { ExamState_IN = new[] { Enum_ExamState.CreateExamError, Enum_ExamState.Creating } }))
            {
                dal.Update(new Exams { Id = exam.Id, ExamState = Enum_ExamState.Creating });
                GenerateInBackground(exam.Id.Value);
            }
        }

        /// <summary>删除结束时间早于 before 的考试及其考试包、答案文件夹</summary>
        public void DeleteOldExams(DateTime before)
        {
            foreach (var exam in dal.Retrieve(new { ExamEndTime_LT = before }))
            {
                // Three folders per exam: PackageDirectory/exam/{id}, PackageDirectory/result/{id}
                // and AnswerFilesDirectory/{id}; missing ones are skipped, and existing ones are
                // removed recursively.
                foreach (var dir in new[] { Path.Combine(PackageDirectory, "exam", exam.Id.ToString()), Path.Combine(PackageDirectory, "result", exam.Id.ToString()), Path.Combine(AnswerFilesDirectory, exam.Id.ToString()) })
                    if (Directory.Exists(dir)) Directory.Delete(dir, true);
                // Rows are removed only after the folders, so an exception while deleting files
                // leaves the database row in place.
                DeleteRows(exam.Id.Value);
            }
        }

        /// <summary>考试及其创建者姓名、实考人数</summary>
        public void RetrieveDetails(int id, out Exams exam)
        {
            exam = dal.Retrieve(id);
            // A missing exam leaves the out value null; callers such as RetrieveExamById(ids)
            // depend on that null to drop the entry.
            if (exam == null) return;
            var creater = exam.CreaterID.HasValue ? new EntityDAL<Model.Entity.UserInfo>().Retrieve(exam.CreaterID.Value) : null;
            // With no creator, or a creator id that no longer resolves, the name is an empty
            // string, not null.
            exam.CreaterName = creater == null ? "" : creater.RealName;
            // Counts answer sheets whose state is OnExamination or later in the enum, so prepared
            // but unopened sheets (Created) are not counted.
            exam.ActualStudentCount = new EntityDAL<AnswerSheet>().Count(new { ExamID = id, ExamState_GE = Enum_ExamState.OnExamination });
            LoadUniPaper(exam);
        }

        public Exams Retrieve(int id)
        {
            Exams exam;
            RetrieveDetails(id, out exam);
            return exam;
        }

        public Exams RetrieveExamById(int id)
        {
            return Retrieve(id);
        }

        public void RetrieveExamById(int id, out Exams exam)
        {
            RetrieveDetails(id, out exam);
        }

        public IEnumerable<Exams> RetrieveExamById(IEnumerable<int> ids)
        {
            // Each id triggers a full detail load; missing exams are dropped, and the list is
            // materialised in input order.
            return ids.Select(Retrieve).Where(x => x != null).ToList();
        }

        /// <summary>考生登录方式（系统设置 LoginType），未设置为 null</summary>
        public int? GetCurrentLoginType()
        {
            var setting = new EntityDAL<SystemSetting>().Retrieve(new { Name = "LoginType" }).FirstOrDefault();
            int type;
            // Returns null both when the setting row is absent and when its value is not an
            // integer.
            return setting != null && int.TryParse(setting.Value, out type) ? type : (int?)null;
        }

        public void UpdateAllowSubmitTime(int examId, DateTime time)
        {
            dal.Update(new Exams { Id = examId, AllowSubmitEndTime = time });
        }

        public void SetPassScore(int examId, double score)
        {
            dal.Update(new Exams { Id = examId, PassScore = score });
        }

        /// <summary>考试列表一页；restrict 时只列当前用户创建的考试；考试前向后排为按开考时间先后</summary>
        public void RetrieveBrief(Filter_Exam filter, int pageSize, int pageNum, SortOrder order, out DataList<Exams> list, bool withDetails = false, bool restrict = false)
        {
            int count;
            // The column names are quoted and passed to the DAL as raw ORDER BY text.
            var orderBy = order == SortOrder.考试前向后排 ? "\"ExamStartTime\", \"Id\"" : order == SortOrder.ByExamStartTime ? "\"ExamStartTime\" DESC" : order == SortOrder.ByExamName ? "\"ExamName\"" : "\"ExamEndTime\" DESC";
            // Null filter collections become null arrays, which leaves those conditions out;
            // restrict adds CreaterID = CurrentUserId, and otherwise the null lets every creator
            // through.
            var rows = dal.Retrieve(new { ExamState_IN = filter.ExamStates == null ? null : filter.ExamStates.ToArray(), filter.ExamState, filter.ExamMode, filter.PaperType, filter.State, ExamEndTime_LE = filter.ExamEndTime, ExamName_MM = filter.ExamNameLike, Id_IN = filter.IDs == null ? null : filter.IDs.ToArray(), CreaterID = restrict ? CurrentUserId : (int?)null },
                null, pageSize, pageNum, out count, orderBy);
            // Replaces each page row with a full detail load, which adds one set of queries per
            // row; count still reflects all matching exams, not the page.
            if (withDetails) rows = rows.ConvertAll(x => Retrieve(x.Id.Value));
            list = new DataList<Exams> { count = count };
            list.data.rows = rows;
        }

        /// <summary>中心编排好的考试凭密码开启</summary>
        public void OpenBigExam(int examId, string password)
        {
            var exam = dal.Retrieve(examId);
            if (exam.ExamState != Enum_ExamState.CreateExamAndArrangeOK) throw new ApplicationException("考试不是待开启状态");
            // Null and empty passwords are treated as equal, so an exam with no password opens
            // with either.
            if ((exam.ExamPassword ?? "") != (password ?? "")) throw new ApplicationException("开启密码错误");
            dal.Update(new Exams { Id = examId, ExamState = Enum_ExamState.Current });
        }

        /// <summary>删除考试及其场次、考生、答卷；正在进行的考试不能删除</summary>
        public Enum_Result Delete(int id)
        {
            var exam = dal.Retrieve(id);
            if (exam == null) return Enum_Result.失败;
            // Delete returns 失败 for a missing exam but throws for one that is Current, so callers
            // must handle both outcomes.
            if (exam.ExamState == Enum_ExamState.Current) throw new ApplicationException("考试正在进行，不能删除");
            DeleteRows(id);
            return Enum_Result.成功;
        }

        private void DeleteRows(int id)
        {
            // Order matters: sheets and their details go first, then students and sessions, and
            // the exam row is deleted last.
            DeleteSheets(id);
            new EntityDAL<ExamStudent>().Delete(new { ExamID = id });
            sessions.Delete(new { ExamId = id });
            DeleteCenterRows(id);
            dal.Delete(id);
        }

        private static void DeleteSheets(int id)
        {
            // Sheet ids are collected before anything is deleted, because details are found only
            // through AnswerSheetID; deleting the sheets first would lose them.
            var sheetIds = new EntityDAL<AnswerSheet>().Retrieve(new { ExamID = id }).Select(x => x.Id.Value).ToArray();
            new EntityDAL<AnswerSheetDetail>().Delete(new { AnswerSheetID_IN = sheetIds });
            new EntityDAL<AnswerSheet>().Delete(new { ExamID = id });
        }

        /// <summary>创建考试：先记下考试与场次（状态“创建中”），考生与试卷在后台生成</summary>
        public void Create(Exams exam, List<int> classIds, List<int> sessionClassIds)
        {
            // The session's classes come from sessionClassIds.
            Save(exam, sessionClassIds);
        }

        public void CreateExercise(Exams exam, IEnumerable<int> classIds)
        {
            Save(exam, classIds);
        }

        /// <summary>修改未开始的考试，重新生成；examSessionId 为其场次</summary>
        public void UpdateExam(Exams exam, List<int> classIds, out int examSessionId)
        {
            // examSessionId is the id of the newly created session, because Save deletes the old
            // sessions and creates a new one.
            examSessionId = Save(exam, classIds);
        }

        public void UpdateExercise(Exams exam, IEnumerable<int> classIds)
        {
            Save(exam, classIds);
        }

        private int Save(Exams exam, IEnumerable<int> classIds)
        {
            // Equal times are rejected as well; the start must be strictly earlier.
            if (exam.ExamStartTime >= exam.ExamEndTime) throw new ApplicationException("开始时间应早于结束时间");
            if (exam.Id.HasValue)
            {
                var old = dal.Retrieve(exam.Id.Value);
                // Only exams that are Created or CreateExamError can be edited; their sheets,
                // students and sessions are cleared so that Generate can rebuild them from
                // scratch.
                if (old.ExamState != Enum_ExamState.Created && old.ExamState != Enum_ExamState.CreateExamError) throw new ApplicationException("只能修改未开始的考试");
                DeleteSheets(exam.Id.Value);
                new EntityDAL<ExamStudent>().Delete(new { ExamID = exam.Id });
                sessions.Delete(new { ExamId = exam.Id });
                exam.CreaterID = null;
            }
            if (exam.UniPaper != null)
                exam.PaperSolution = new EntityDAL<UniPaper>().Create(exam.UniPaper);
            exam.ExamState = Enum_ExamState.Creating;
            exam.JudgeState = Enum_ExamJudgeState.None;
            exam.State = Enum_State.Valid;
            // exam.Id.Value is read below, so for a new exam Create must fill in the Id.
            if (exam.Id.HasValue) dal.Update(exam); else dal.Create(exam);
            var sessionId = sessions.Create(new ExamSession
            {
                ExamId = exam.Id,
                ExamMode = exam.ExamMode,
                StartTime = exam.ExamStartTime,
                EndTime = exam.ExamEndTime,
                ExamClassList = string.Join(",", classIds)
            });
            // The caller gets the session id back at once, while the exam stays in Creating until
            // the background work finishes.
            GenerateInBackground(exam.Id.Value);
            return sessionId;
        }

        private static void GenerateInBackground(int examId)
        {
            // Generate catches all of its own exceptions; an exception left uncaught on a pool
            // thread would end the process.
            System.Threading.ThreadPool.QueueUserWorkItem(x => Generate(examId));
        }

        /// <summary>生成考试：检查固定试卷或按组卷方案生成试卷（系统设置 PreSetPaperCount 套，缺省一套），作为场次的试卷；为场次中各班级的学生生成考生（准考证号、密码、所在学校），考试方式下连同其答卷</summary>
        private static void Generate(int examId)
        {
            var dal = new EntityDAL<Exams>();
            try
            {
                var exam = dal.Retrieve(examId);
                // For type A, the fixed papers are checked first; a missing one throws, and the
                // exam is marked CreateExamError.
                var paperIds = PaperIds(exam);
                foreach (var paperId in paperIds)
                {
                    Paper paper;
                    new PaperBLL().RetrieveDetails(paperId, out paper);
                    if (paper == null) throw new ApplicationException("试卷 " + paperId + " 不存在");
                }
                if (exam.PaperType == Enum_PaperType.B)
                {
                    // Type B generates papers from the solution instead: as many as the
                    // PreSetPaperCount setting says, or 1 when it is unset; a non-numeric setting
                    // makes int.Parse throw. The out parameter replaces paperIds.
                    var count = SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.PreSetPaperCount, true);
                    new PaperBLL(exam.CreaterID ?? 0).CreatePaper(exam.PaperSolution.Value, exam.ExamName, count == null ? 1 : int.Parse(count), out paperIds);
                }
                var students = new EntityDAL<ExamStudent>();
                foreach (var es in sessions.Retrieve(new { ExamId = examId }))
                {
                    var classIds = (es.ExamClassList ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
                    // Only current class bindings count, and Distinct keeps a student who belongs
                    // to two chosen classes from being enrolled twice.
                    var userIds = new EntityDAL<StudentUserAndClassBindinfo>().Retrieve(new { ClassID_IN = classIds, IsCurrent = true }).Select(x => x.StudentUserID.Value).Distinct().ToList();
                    // A session with no students fails the whole generation.
                    if (userIds.Count == 0) throw new ApplicationException("所选班级中没有学生");
                    // Every session gets the same paper list; for types other than A and B the
                    // list is empty, so this is an empty string.
                    es.PapersCollection = string.Join(",", paperIds);
                    foreach (var userId in userIds)
                    {
                        var student = new StudentUserBLL().RetrieveByID(userId);
                        var school = student.GroupIDOfSchool.HasValue ? new EntityDAL<ComGroup>().Retrieve(student.GroupIDOfSchool.Value) : null;
                        students.Create(new ExamStudent
                        {
                            ExamID = examId,
                            UserID = userId,
                            RealName = student.RealName,
                            StudentNum = string.IsNullOrEmpty(student.IdNumber) ? student.PersonNumber ?? student.UserName : student.IdNumber,
                            TestCardNum = examId.ToString("D4") + userId.ToString("D6"),
                            Password = new Random(userId * 7919 + examId).Next(100000, 999999).ToString(),
                            SchoolID = student.GroupIDOfSchool,
                            SchoolName = school == null ? "" : school.Name,
                            Gender = student.Gender
                        });
                        // Both exercise modes get no pre-built answer sheets; every other mode
                        // prepares one per student in state Created.
                        if (es.ExamMode != Enum_ExamMode.PaperExercise && es.ExamMode != Enum_ExamMode.CenterExercise)
                            new AnswerSheetBLL(userId).Generate(es, "", Enum_ExamState.Created);
                    }
                    sessions.Update(new ExamSession { Id = es.Id, StudentCount = userIds.Count, PapersCollection = es.PapersCollection });
                }
                // StudentCount is recounted from the ExamStudent rows, so it covers all sessions.
                dal.Update(new Exams { Id = examId, ExamState = Enum_ExamState.Created, StudentCount = students.Count(new { ExamID = examId }) });
            }
            catch (Exception ex)
            {
                int logId;
                new UserLogBLL().Create(new Log { LogInfo = "创建考试失败：" + ex.Message, LogTime = DateTime.Now, Operation = Enum_AllOperaion.创建考试 }, out logId);
                // ErrorLogId links the failed exam to the log row just written, which carries the
                // exception message.
                dal.Update(new Exams { Id = examId, ExamState = Enum_ExamState.CreateExamError, ErrorLogId = logId });
            }
        }

        /// <summary>考试所用的固定试卷</summary>
        internal static List<int> PaperIds(Exams exam)
        {
            // Only type A with a solution has fixed papers; every other case yields an empty list.
            if (exam.PaperType != Enum_PaperType.A || !exam.PaperSolution.HasValue) return new List<int>();
            var uni = new EntityDAL<UniPaper>().Retrieve(exam.PaperSolution.Value);
            // Both ',' and '/' separate ids: "3,7/9" gives 3, 7 and 9; an empty or null collection
            // gives no ids, and a non-numeric token throws.
            return (uni.PapersCollection ?? "").Split(new[] { ',', '/' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
        }

        /// <summary>立即开启已创建的考试</summary>
        public Enum_Result OpenExam(int id)
        {
            var exam = dal.Retrieve(id);
            if (exam == null || exam.ExamState != Enum_ExamState.Created) return Enum_Result.失败;
            var now = DateTime.Now;
            // The start time is moved only earlier: with a schedule of 10:00 and an opening at
            // 9:40, it becomes 9:40; opening at 10:20 keeps 10:00.
            dal.Update(new Exams { Id = id, ExamState = Enum_ExamState.Current, ExamStartTime = now < exam.ExamStartTime ? now : exam.ExamStartTime });
            // Only sessions that were due to start later are pulled forward to now.
            foreach (var es in sessions.Retrieve(new { ExamId = id, StartTime_GT = now }))
                sessions.Update(new ExamSession { Id = es.Id, StartTime = now });
            return Enum_Result.成功;
        }

        /// <summary>立即结束正在进行的考试，考试准备批阅</summary>
        public Enum_Result CloseExam(int id)
        {
            var exam = dal.Retrieve(id);
            if (exam == null || exam.ExamState != Enum_ExamState.Current) return Enum_Result.失败;
            var now = DateTime.Now;
            // Judging begins immediately; the exam's end time becomes now even if the scheduled
            // end was earlier.
            dal.Update(new Exams { Id = id, ExamState = Enum_ExamState.Over, ExamEndTime = now, JudgeState = Enum_ExamJudgeState.Judging });
            foreach (var es in sessions.Retrieve(new { ExamId = id, EndTime_GT = now }))
                sessions.Update(new ExamSession { Id = es.Id, EndTime = now });
            return Enum_Result.成功;
        }
    }
}

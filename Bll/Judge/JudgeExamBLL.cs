/*
 * Runs an exam's judging for judges, experts and managers. Judge assignments are JudgerAllocate
 * rows, one per user and exam, whose TaskSize caps how many sheets that judge receives. In
 * whole-sheet mode a judge claims the next unassigned sheet by writing the judge's id onto it. In
 * per-item mode details come from the Distributor queue, which is filled from the database when
 * missing, and experts draw disputed details from ProfessionalTaskData. JudgeSheets, the submitted
 * sheets with at least one subjective detail, is the base set for most counts. SetRejudge resets
 * the scores, the sheet states and both in-memory queues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.BLL.Judge.Controller;
using BELDARIO.Exam.BLL.OtherComponents;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using DataAdapter;
using UserInfo = BELDARIO.Exam.Model.Entity.UserInfo;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 批阅：阅卷教师的设置与分工（JudgerAllocate.TaskSize 为分给他的答卷份数），整份批阅时取答卷，分题批阅时从队列取答题
    /// </summary>
    public class JudgeExamBLL : BLL_Root
    {
        private readonly EntityDAL<JudgerAllocate> allocates = new EntityDAL<JudgerAllocate>();
        private static readonly EntityDAL<AnswerSheet> sheets = new EntityDAL<AnswerSheet>();
        private static readonly EntityDAL<AnswerSheetDetail> details = new EntityDAL<AnswerSheetDetail>();

        public JudgeExamBLL() { }

        public JudgeExamBLL(int currentUserId)
        {
            CurrentUserId = currentUserId;
        }

        /// <summary>可选作阅卷教师的教师；HasSettedJudger 为已是该身份的</summary>
        public class Judger
        {
            public int? Id { get; set; }
            public string UserName { get; set; }
            public string RealName { get; set; }
            public bool? HasSettedJudger { get; set; }
        }

        /// <summary>考试中要人工批阅的答卷：已交卷、含主观题</summary>
        internal static List<AnswerSheet> JudgeSheets(int examId)
        {
            // Sheets with no subjective detail are dropped, since they need no manual judging.
            var list = sheets.Retrieve(new { ExamID = examId, ExamState = Enum_ExamState.Submitted });
            var withSubject = new HashSet<int>(SubjectDetails(list).Select(x => x.AnswerSheetID.Value));
            return list.Where(x => withSubject.Contains(x.Id.Value)).ToList();
        }

        internal static List<AnswerSheetDetail> SubjectDetails(IEnumerable<AnswerSheet> list)
        {
            // Runs one query over the subjective details of all the given sheets.
            return details.Retrieve(new { AnswerSheetID_IN = list.Select(x => x.Id.Value).ToArray(), IsObject = false });
        }

        internal static bool Answered(AnswerSheetDetail d)
        {
            // An empty objective answer text together with a null subjective answer means
            // unanswered.
            return !string.IsNullOrEmpty(d.StudentObjectAnswer) || d.StudentSubjectAnswer != null;
        }

        private static List<UserInfo> Teachers()
        {
            // Teachers are all active users who are not students.
            return new EntityDAL<UserInfo>().Retrieve(new { Type_NE = Enum_UserType.学生, Active_Flag = Enum_ActiveFlag.正常 });
        }

        public List<Judger> GetSelectingJudger(int examId, Enum_JudgerType type)
        {
            var set = new HashSet<int>(allocates.Retrieve(new { ExamID = examId, JudgerType = type }).Select(x => x.UserID.Value));
            return Teachers().ConvertAll(u => new Judger { Id = u.Id, UserName = u.UserName, RealName = u.RealName, HasSettedJudger = set.Contains(u.Id.Value) });
        }

        /// <summary>该身份的阅卷教师换成 userIds</summary>
        public Enum_Result SetJudger(int examId, int[] userIds, Enum_JudgerType type)
        {
            // The existing set of this type is deleted before adding, so the call replaces rather
            // than merges. Duplicate ids are added once, with no TaskSize.
            allocates.Delete(new { ExamID = examId, JudgerType = type });
            foreach (var id in userIds.Distinct()) Allocate(examId, id, type, null);
            return Enum_Result.SUCCESS;
        }

        internal void Allocate(int examId, int userId, Enum_JudgerType type, int? size)
        {
            var u = new EntityDAL<UserInfo>().Retrieve(userId);
            // The user name and real name are copied onto the allocation row when it is created.
            allocates.Create(new JudgerAllocate { ExamID = examId, UserID = userId, UserName = u.UserName, RealName = u.RealName, JudgerType = type, TaskSize = size });
        }

        /// <summary>重新批阅：主观题的评分清除，答卷回到批阅中</summary>
        public void SetRejudge(int examId)
        {
            var list = JudgeSheets(examId);
            var ids = SubjectDetails(list).Select(x => x.Id.Value).ToArray();
            // Judge rows are removed first, then the scores are cleared. Sheets that have a judge
            // go back to Judging; unassigned sheets are left as they are.
            new EntityDAL<JudgeDetail>().Delete(new { AnswerSheetDetailID_IN = ids });
            DBHelper.Execute("UPDATE \"AnswerSheetDetail\" SET \"Score\" = NULL WHERE \"Id\" = ANY(@p0)", ids);
            foreach (var s in list.Where(x => x.JudgerID.HasValue)) sheets.Update(new AnswerSheet { Id = s.Id, PaperJudgeState = Enum_PaperJudgeState.Judging });
            // Both in-memory queues are dropped so that per-item judging refills from the reset
            // scores.
            Distributor.Clear(examId);
            ProfessionalTaskData.Clear(examId);
            new EntityDAL<Exams>().Update(new Exams { Id = examId, JudgeState = Enum_ExamJudgeState.JudgeUnderWay });
        }

        private List<JudgerAllocate> WithDone(List<JudgerAllocate> list)
        {
            foreach (var a in list)
            {
                a.DoneSize = sheets.Count(new { ExamID = a.ExamID, JudgerID = a.UserID, PaperJudgeState = Enum_PaperJudgeState.Judged });
                // A zero or missing TaskSize gives 0 percent instead of dividing by zero. Example:
                // 3 done out of 12 gives 0.25.
                a.Percent = a.TaskSize > 0 ? (double)a.DoneSize / a.TaskSize : 0;
            }
            return list;
        }

        public void RetrieveJudgePercentForEveryJudger(int examId, out List<JudgerAllocate> list, out int count, int pageNum, int rowsPerPage)
        {
            list = WithDone(allocates.Retrieve(new { ExamID = examId }, null, rowsPerPage, pageNum, out count));
        }

        public void RetrieveAllocate(int examId, out List<JudgerAllocate> list, out int total, int pageNum, int rowsPerPage, bool all)
        {
            list = WithDone(all ? allocates.Retrieve(new { ExamID = examId }) : allocates.Retrieve(new { ExamID = examId }, null, rowsPerPage, pageNum, out total));
            // The total is set here from a separate count, even when all is true and every row was
            // returned.
            total = allocates.Count(new { ExamID = examId });
        }

        public Exams Retrieve(int examId)
        {
            return new ExamBLL(CurrentUserId).Retrieve(examId);
        }

        /// <summary>批阅的考试列表一页，带主观题的计数；未开始批阅含没有批阅状态的</summary>
        public void Retrieve(Filter_Exam filter, int rowsPerPage, int pageNum, ExamBLL.SortOrder order, out DataList<Exams> exams, string fields, bool withCount)
        {
            int count;
            // The default order is by end time, newest first.
            var orderBy = order == ExamBLL.SortOrder.ByExamStartTime ? "\"ExamStartTime\" DESC" : order == ExamBLL.SortOrder.ByExamName ? "\"ExamName\"" : "\"ExamEndTime\" DESC";
            // For None, the state is left out of the main match and a second object with
            // JudgeState_IsNull is passed. Rows that are still null are then shown as None.
            var none = filter.JudgeState == Enum_ExamJudgeState.None;
            var rows = new EntityDAL<Exams>().Retrieve(new { JudgeState = none ? null : filter.JudgeState, ExamName_MM = filter.ExamNameLike, Id_IN = filter.IDs == null ? null : filter.IDs.ToArray() },
                none ? new { JudgeState_IsNull = true, filter.JudgeState } : null, rowsPerPage, pageNum, out count, orderBy);
            foreach (var e in rows)
            {
                e.JudgeState = e.JudgeState ?? Enum_ExamJudgeState.None;
                if (!withCount) continue;
                var list = SubjectDetails(sheets.Retrieve(new { ExamID = e.Id, ExamState = Enum_ExamState.Submitted }));
                // Counts the distinct sheets that have at least one answered subjective detail.
                e.AnsweredSheetWhichHasAnsweredSubjectDetailCount = list.Where(Answered).Select(x => x.AnswerSheetID).Distinct().Count();
                e.DetailNeedJudgeCount = list.Count;
                e.DetailJudgedCount = list.Count(x => x.Score.HasValue);
            }
            exams = new DataList<Exams> { count = count };
            exams.data.rows = rows;
        }

        /// <summary>取下一份未分出的答卷给当前用户；分给他的份数已满或没有答卷时为 null</summary>
        public AnswerSheet GetPreJudgePaper(int examId)
        {
            var mine = allocates.Retrieve(new { ExamID = examId, UserID = CurrentUserId }).FirstOrDefault();
            // A positive TaskSize caps how many sheets a judge may hold, counting every sheet with
            // that judge's id, finished or not. With no row or no size there is no cap.
            if (mine != null && mine.TaskSize > 0 && sheets.Count(new { ExamID = examId, JudgerID = CurrentUserId }) >= mine.TaskSize) return null;
            // Claims the first unassigned sheet in the order the list is returned.
            var next = JudgeSheets(examId).FirstOrDefault(x => x.JudgerID == null);
            if (next == null) return null;
            sheets.Update(new AnswerSheet { Id = next.Id, JudgerID = CurrentUserId, PaperJudgeState = Enum_PaperJudgeState.Judging });
            return next;
        }

        /// <summary>分题批阅：从考试的队列取至多 maxCount 道当前用户未评过的答题；专家从等待终评的答题中取</summary>
        public void GetWillJudgeAnswerSheetDetailID(int examId, int maxCount, out List<AnswerDetail> list)
        {
            if (IsExpert(examId))
            {
                // Expert items are marked THIRDTIME so that JudgeOnProfessional_New0830 treats
                // their score as final.
                list = ProfessionalTaskData.Take(examId, maxCount).ConvertAll(x => new AnswerDetail { ID = x, JudgeTimes = Enum_JudgeTimes.THIRDTIME });
                return;
            }
            var judged = new EntityDAL<JudgeDetail>();
            if (!Distributor.HasQueue(examId))
            {
                // The queue is built only when missing. For each unscored subjective detail, every
                // one of FIRSTTIME and SECONDTIME not yet recorded in JudgeDetail becomes a task,
                // in detail order, with first before second.
                var tasks = new List<AnswerDetail>();
                foreach (var d in SubjectDetails(JudgeSheets(examId)).Where(x => !x.Score.HasValue))
                {
                    var done = judged.Retrieve(new { AnswerSheetDetailID = d.Id }).Select(x => x.JudgeTimes).ToList();
                    foreach (var t in new[] { Enum_JudgeTimes.FIRSTTIME, Enum_JudgeTimes.SECONDTIME }.Where(t => !done.Contains(t)))
                        tasks.Add(new AnswerDetail { ID = d.Id.Value, JudgeTimes = t });
                }
                Distributor.Fill(examId, tasks);
            }
            // Details the user has judged in any exam are skipped, so nobody scores the same item
            // twice.
            list = Distributor.Take(examId, maxCount, new HashSet<int>(judged.Retrieve(new { JudgerID = CurrentUserId }).Select(x => x.AnswerSheetDetailID.Value)));
        }

        internal bool IsExpert(int examId)
        {
            // A user is an expert for the exam when any allocation row of type Expert exists for
            // that user.
            return allocates.Count(new { ExamID = examId, UserID = CurrentUserId, JudgerType = Enum_JudgerType.Expert }) > 0;
        }

        /// <summary>整份批阅：已分给当前用户的答卷；还没有时分给他一份（sheetId）</summary>
        public void StartJudgeExamOnNormal(int examId, out List<int> sheetIds, out int sheetId)
        {
            sheetIds = sheets.Retrieve(new { ExamID = examId, JudgerID = CurrentUserId }).Select(x => x.Id.Value).ToList();
            sheetId = 0;
            // A judge who already holds sheets gets them back and sheetId stays 0. Only when the
            // judge holds none is a new sheet claimed.
            if (sheetIds.Count > 0) return;
            var next = GetPreJudgePaper(examId);
            if (next != null) sheetId = next.Id.Value;
        }

        public void SaveJudgeMode(int examId, Enum_JudgeMode mode)
        {
            new EntityDAL<Exams>().Update(new Exams { Id = examId, JudgeMode = mode });
        }

        public void SetJudgeMode(int examId, Enum_JudgeMode mode)
        {
            SaveJudgeMode(examId, mode);
        }

        public IEnumerable<int> GetExamIDByUserIDAndJudgerType(int userId, Enum_JudgerType[] types)
        {
            return allocates.Retrieve(new { UserID = userId, JudgerType_IN = types }).Select(x => x.ExamID.Value).Distinct().ToList();
        }

        public bool Allocated(int examId)
        {
            // Allocation counts as done once any row has a positive TaskSize.
            return allocates.Count(new { ExamID = examId, TaskSize_GT = 0 }) > 0;
        }

        /// <summary>答卷平均分给考试的阅卷教师，余下的从前往后各多一份</summary>
        public void AutoAllocate(int examId)
        {
            var judgers = allocates.Retrieve(new { ExamID = examId, JudgerType = Enum_JudgerType.Judger });
            var total = JudgeSheets(examId).Count;
            for (int i = 0; i < judgers.Count; i++)
                allocates.Update(new JudgerAllocate { Id = judgers[i].Id, TaskSize = total / judgers.Count + (i < total % judgers.Count ? 1 : 0) });
        }

        public bool JudgerHasSeted(int examId)
        {
            return allocates.Count(new { ExamID = examId }) > 0;
        }

        public bool JudgerHasSeted(int examId, out int[] ids)
        {
            ids = allocates.Retrieve(new { ExamID = examId }).Select(x => x.UserID.Value).ToArray();
            return ids.Length > 0;
        }

        public bool JudgerHasSeted(int examId, out List<JudgerAllocate> list)
        {
            list = allocates.Retrieve(new { ExamID = examId });
            return list.Count > 0;
        }

        public void SetDefalutJudger(int examId, int userId)
        {
            // Adds the user as a plain judger only when the exam has no judge rows at all.
            if (!JudgerHasSeted(examId)) Allocate(examId, userId, Enum_JudgerType.Judger, null);
        }

        public void WriteLog(Enum_AllOperaion operation, string message, bool isError, bool toDataBase)
        {
            new EntityDAL<Log>().Create(new Log { UserID = CurrentUserId.ToString(), LogInfo = message, LogTime = DateTime.Now, Operation = operation });
        }

        private JudgerAllocate Allocation(int examId, int userId)
        {
            // First throws when the user has no allocation row for the exam.
            return allocates.Retrieve(new { ExamID = examId, UserID = userId }).First();
        }

        public void IncreaseSize(int examId, int userId, int size)
        {
            var a = Allocation(examId, userId);
            // A missing TaskSize counts as 0 before the size is added.
            allocates.Update(new JudgerAllocate { Id = a.Id, TaskSize = (a.TaskSize ?? 0) + size });
        }

        public void DecreaseSize(int examId, int userId, int size)
        {
            var a = Allocation(examId, userId);
            // The size never drops below 0. Example: a size of 2 minus 5 gives 0.
            allocates.Update(new JudgerAllocate { Id = a.Id, TaskSize = Math.Max((a.TaskSize ?? 0) - size, 0) });
        }

        /// <summary>还不是阅卷教师的教师</summary>
        public List<UserInfo> GetAddibleTeacher(int examId)
        {
            var set = new HashSet<int>(allocates.Retrieve(new { ExamID = examId }).Select(x => x.UserID.Value));
            return Teachers().Where(x => !set.Contains(x.Id.Value)).ToList();
        }

        /// <summary>还没有分给阅卷教师的答卷份数</summary>
        public int GetUnAllocatedSize(int examId)
        {
            // The result can be negative when more sheets have been handed out than exist.
            return JudgeSheets(examId).Count - allocates.Retrieve(new { ExamID = examId }).Sum(x => x.TaskSize ?? 0);
        }

        /// <summary>加一位阅卷教师（已是则加份数），分给他 size 份</summary>
        public void AddJudger(int examId, int userId, int size)
        {
            // An existing row of any type grows by size. Otherwise a new Judger row is created
            // with that size.
            if (allocates.Count(new { ExamID = examId, UserID = userId }) > 0) IncreaseSize(examId, userId, size);
            else Allocate(examId, userId, Enum_JudgerType.Judger, size);
        }

        /// <summary>各阅卷教师（用户Id）已阅完的答卷份数</summary>
        public Dictionary<string, int> GetDoneSizes(int examId)
        {
            List<JudgerAllocate> list;
            int total;
            // With all set to true every row comes back, so the paging arguments of 0 do not limit
            // it.
            RetrieveAllocate(examId, out list, out total, 0, 0, true);
            // WithDone fills DoneSize for every row, so Value is always set. The keys are user ids
            // as text.
            return list.ToDictionary(x => x.UserID.ToString(), x => x.DoneSize.Value);
        }

        /// <summary>在线的阅卷教师</summary>
        public IEnumerable<int> GetOnlineJudger()
        {
            // Judges of any exam count here, not just one exam.
            var judgers = new HashSet<int>(allocates.Retrieve(null).Select(x => x.UserID.Value));
            return ReLoginManager.OnlineUsers.Select(x => x.UserID).Where(judgers.Contains).ToList();
        }

        /// <summary>整份批阅的进度：各阅卷教师分到、批阅中、已阅完的答卷份数与是否在线</summary>
        public List<ManualJudgingJudger> GetManualJudgingJudger(int examId)
        {
            var list = sheets.Retrieve(new { ExamID = examId, JudgerID_IsNull = false });
            var online = new HashSet<int>(ReLoginManager.OnlineUsers.Select(x => x.UserID));
            // Lists only Judger-type rows. The counts come from one fetched list of assigned
            // sheets, and a sheet counts as judging until its state is Judged.
            return allocates.Retrieve(new { ExamID = examId, JudgerType = Enum_JudgerType.Judger }).ConvertAll(a => new ManualJudgingJudger
            {
                UserID = a.UserID.Value, UserName = a.UserName, RealName = a.RealName, TaskSize = a.TaskSize ?? 0, IsOnline = online.Contains(a.UserID.Value),
                JudgingSize = list.Count(x => x.JudgerID == a.UserID && x.PaperJudgeState != Enum_PaperJudgeState.Judged),
                DoneSize = list.Count(x => x.JudgerID == a.UserID && x.PaperJudgeState == Enum_PaperJudgeState.Judged),
            });
        }

        /// <summary>要人工批阅的答卷份数</summary>
        public int GetTotalManualJudgeTask(int examId)
        {
            return JudgeSheets(examId).Count;
        }

        public int GetManualJudgedTask(int examId)
        {
            return JudgeSheets(examId).Count(x => x.PaperJudgeState == Enum_PaperJudgeState.Judged);
        }

        /// <summary>已分给阅卷教师、还没阅完的答卷份数</summary>
        public int GetManualJudgingTask(int examId)
        {
            // Unlike GetManualJudgedTask, this counts only sheets that have a judge.
            return JudgeSheets(examId).Count(x => x.JudgerID.HasValue && x.PaperJudgeState != Enum_PaperJudgeState.Judged);
        }
    }

    /// <summary>整份批阅中一位阅卷教师的进度</summary>
    public class ManualJudgingJudger
    {
        public int UserID { get; set; }
        public string UserName { get; set; }
        public string RealName { get; set; }
        public int TaskSize { get; set; }
        public int JudgingSize { get; set; }
        public int DoneSize { get; set; }
        public bool IsOnline { get; set; }
    }
}

/*
 * Manages an exam's judging groups and the first-round task flow for subjective answers.
 * GroupDetails sets a group's scope: the exam's subjective answer details whose problem shares a
 * knowledge point with the group's KpIDs. Capacity counts, allocation, the unallocated lookup,
 * member progress and deletion all work over those detail ids. Each first-round task is a
 * JudgeDetail row whose Score is null. A member gets tasks in bulk through IncreaseTaskSize or one
 * at a time through GetJudgingASDByJudger, and ReduceTaskSize takes unscored ones back. Leaders
 * and experts pull disputed AmbiguousDetails rows through NextAmbiguous instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;

namespace BELDARIO.Exam.BLL
{
    /// <summary>未完成的分数：争议尚未定分时 FinalScore 记作它</summary>
    public static class ExtendForException
    {
        public const double UNDONE = -1;
    }

    /// <summary>
    /// 分组批阅的任务：第一轮每道答题分给组内 LeastNumberOfJudgersPerASD 位组员，每份任务是一行未评分的 JudgeDetail
    /// （JudgeTime 记其被抽到的时间）；组长、专家处理 AmbiguousDetails
    /// </summary>
    public partial class JudgeManageBLL
    {
        /// <summary>
        /// One static DAL instance is shared by every JudgeManageBLL object and by the methods of
        /// both files shown here.
        /// </summary>
        private static readonly EntityDAL<JudgeGroup> groups = new EntityDAL<JudgeGroup>();

        private static List<Exams> ExamsOf(IEnumerable<int> ids, int pageSize, int pageNum)
        {
            int count;
            // Ids are deduplicated before the IN filter, so an exam linked to several groups
            // appears once; the total count from the out parameter is discarded.
            return new EntityDAL<Exams>().Retrieve(new { Id_IN = ids.Distinct().ToArray() }, null, pageSize, pageNum, out count);
        }

        private static List<JudgeGroup> GroupsOfUser(int userId)
        {
            // Membership is a list field, so every group is loaded and filtered in memory; groups
            // with null UserIDs never match, and a user in no group gets an empty list.
            return groups.Retrieve(null).Where(g => g.UserIDs != null && g.UserIDs.Contains(userId)).ToList();
        }

        public IList<Exams> RetrieveExamsByJGroupLeader(int userId, int pageSize, int pageNum)
        {
            // Exams where the user leads a group; each matching group must have an ExamID.
            return ExamsOf(groups.Retrieve(new { GroupLeaderUserID = userId }).Select(g => g.ExamID.Value), pageSize, pageNum);
        }

        public IList<Exams> RetrieveExamsByProficietn(int userId, int pageSize, int pageNum)
        {
            // Expert exams come from JudgerAllocate rows of type Expert, not from judging groups.
            return ExamsOf(new EntityDAL<JudgerAllocate>().Retrieve(new { UserID = userId, JudgerType = Enum_JudgerType.Expert }).Select(a => a.ExamID.Value), pageSize, pageNum);
        }

        /// <summary>用户是组员、批阅状态为 status 的考试：批阅中为准备批阅（开启前）或已开启</summary>
        public IList<Exams> RetrieveExamsByJudger(int userId, int pageSize, Enum_ExamStatus status)
        {
            // Page 1 is always fetched and the state filter runs afterwards, so fewer than
            // pageSize exams can come back. An exam in OPEN_JUDGE_SUBJECT passes whatever status
            // is, and the int? cast means a null JudgeState never equals status.
            return ExamsOf(GroupsOfUser(userId).Select(g => g.ExamID.Value), pageSize, 1).Where(x => (int?)x.JudgeState == (int)status || x.JudgeState == Enum_ExamJudgeState.OPEN_JUDGE_SUBJECT).ToList();
        }

        /// <summary>评卷组负责的答题：考试中知识点属于该组的主观题</summary>
        internal static List<AnswerSheetDetail> GroupDetails(JudgeGroup g)
        {
            var problems = new EntityDAL<Problem>();
            // A null KpIDs is treated as empty, so the group then owns no details.
            var kps = g.KpIDs ?? new List<int>();
            var details = JudgeExamBLL.SubjectDetails(JudgeExamBLL.JudgeSheets(g.ExamID.Value));
            // Each distinct problem is loaded once and kept if any of its knowledge points is in
            // the group's list. For example, a problem with points {3,7} is kept for a group with
            // {7}. The next line then keeps every student's answer to the kept problems.
            var mine = new HashSet<int>(details.Select(d => d.ProblemID.Value).Distinct().Where(id => ProblemBLL.KPIdsOf(problems.Retrieve(id)).Intersect(kps).Any()));
            return details.Where(d => mine.Contains(d.ProblemID.Value)).ToList();
        }

        internal static int[] ExamDetailIds(int examId)
        {
            // Covers all of the exam's subjective answer details, whatever the group; used to
            // limit JudgeDetail queries to this exam.
            return JudgeExamBLL.SubjectDetails(JudgeExamBLL.JudgeSheets(examId)).Select(d => d.Id.Value).ToArray();
        }

        private static int TimesOnRound1(int examId)
        {
            // An unset per-answer judger count reads as 0, which makes Unallocated empty and
            // GetCanAllocated 0.
            return new EntityDAL<Exams>().Retrieve(examId).LeastNumberOfJudgersPerASD ?? 0;
        }

        /// <summary>组员第一轮的当前答题：先取上次抽到未评的，再取分给他未评的，都没有则从组里还缺评分的答题抽一道</summary>
        public JGroupMemberJudingASD GetJudgingASDByJudger(int userId, int examId)
        {
            // Lists the user's unscored first-round tasks in this exam. Tasks already drawn
            // (JudgeTime set) come first, oldest first, then undrawn ones by Id. An answer the
            // judge opened and left is therefore handed back before a fresh one.
            var open = judges.Retrieve(new { JudgerID = userId, JudgeTimes = Enum_JudgeTimes.FIRSTTIME, Score_IsNull = true, AnswerSheetDetailID_IN = ExamDetailIds(examId) }, null, "\"JudgeTime\" NULLS LAST, \"Id\"");
            var task = open.FirstOrDefault();
            if (task == null)
            {
                // With no open task, one is drawn from the user's group for this exam; no group,
                // or nothing left to judge, returns null.
                var g = GroupsOfUser(userId).FirstOrDefault(x => x.ExamID == examId);
                var next = g == null ? null : Unallocated(g, userId).FirstOrDefault();
                if (next == null) return null;
                task = new JudgeDetail { AnswerSheetDetailID = next.Id, JudgerID = userId, JudgeTimes = Enum_JudgeTimes.FIRSTTIME };
                // Create returns the new row id, which is kept so the returned JudgeDetailID
                // points at the real row.
                task.Id = judges.Create(task);
            }
            // A task that already has a JudgeTime was handed out by an earlier call, and that is
            // reported as GotOnLast.
            var seen = task.JudgeTime.HasValue;
            // Stamping the draw time on first hand-out moves the task to the front of the ordering
            // above for later calls.
            if (!seen) judges.Update(new JudgeDetail { Id = task.Id, JudgeTime = DateTime.Now });
            return new JGroupMemberJudingASD { ASDID = task.AnswerSheetDetailID.Value, GotOnLast = seen, JudgeDetailID = task.Id.Value, TotalTimesOfJudgeOnRound1 = TimesOnRound1(examId) };
        }

        /// <summary>组内第一轮评分人数未满、且不曾分给 userId 的答题</summary>
        private static IEnumerable<AnswerSheetDetail> Unallocated(JudgeGroup g, int userId)
        {
            var times = TimesOnRound1(g.ExamID.Value);
            var list = GroupDetails(g);
            // Loads every first-round row for the group's details, scored or not, so a detail
            // counts as full once it has `times` rows.
            var given = judges.Retrieve(new { JudgeTimes = Enum_JudgeTimes.FIRSTTIME, AnswerSheetDetailID_IN = list.Select(d => d.Id.Value).ToArray() });
            // Example with times 2: a detail judged by users 5 and 8 is excluded; a detail with
            // only user 5's row is offered to user 8 but not to user 5. The filter is lazy and
            // reuses the rows already loaded in `given`.
            return list.Where(d => given.Count(j => j.AnswerSheetDetailID == d.Id) < times && !given.Any(j => j.AnswerSheetDetailID == d.Id && j.JudgerID == userId));
        }

        /// <summary>组长复评：给定的或组内下一道未复评的争议；专家是仲裁者时组长的复评不定分</summary>
        public JGroupLeaderJudingASD GetJudingASDByJGroupLeader(int userId, int examId, int? ambiguousDetailsId)
        {
            // The leader's queue holds disputes in the leader's group that are not marked
            // NoAmbiguous and have no first-review score. A user who leads no group gets group id
            // 0.
            var a = NextAmbiguous(ambiguousDetailsId, new { ExamID = examId, JudgeGroupID = GetJGroupIDByGLeaderID(examId, userId), NoAmbiguous_IsNull = true, FirstReviewScore_IsNull = true });
            if (a == null) return null;
            // IamArbiter is true when the exam's ProficientIsArbiter is false or unset.
            var arbiter = !(new EntityDAL<Exams>().Retrieve(examId).ProficientIsArbiter ?? false);
            return new JGroupLeaderJudingASD { ASDID = a.AnswerSheetDetailID.Value, AmbiguousDetailsID = a.Id, GotOnLast = ambiguousDetailsId.HasValue, IamArbiter = arbiter };
        }

        /// <summary>专家终评：专家池里给定的或下一道未终评的争议</summary>
        public ProficientJudingASD GetJudingASDByProficient(int userId, int examId, int? ambiguousDetailsId)
        {
            // The expert queue spans the whole exam: pooled disputes that have no
            // SpecialisticScore yet, with no group filter.
            var a = NextAmbiguous(ambiguousDetailsId, new { ExamID = examId, IsInExpertPool = true, SpecialisticScore_IsNull = true });
            return a == null ? null : new ProficientJudingASD { ASDID = a.AnswerSheetDetailID.Value, AmbiguousDetailsID = a.Id, GotOnLast = ambiguousDetailsId.HasValue };
        }

        private static AmbiguousDetails NextAmbiguous(int? id, object filter)
        {
            var list = ambiguous.Retrieve(filter);
            // A given id that is no longer in the filtered queue, for example one already
            // reviewed, yields null rather than the next row.
            return id.HasValue ? list.FirstOrDefault(x => x.Id == id) : list.FirstOrDefault();
        }

        public AnswerSheetDetail RetrieveAnswerSheetDetail(int asdId, string tempDirPhysical)
        {
            return new EntityDAL<AnswerSheetDetail>().Retrieve(asdId);
        }

        /// <summary>用户在考试中任组长的评卷组，没有为 0</summary>
        public int GetJGroupIDByGLeaderID(int examId, int leaderUserId)
        {
            // If several groups match, the first row returned is used.
            var g = groups.Retrieve(new { ExamID = examId, GroupLeaderUserID = leaderUserId }).FirstOrDefault();
            return g == null ? 0 : g.Id.Value;
        }

        internal static int? GroupIdOf(int examId, int userId)
        {
            // Unlike GetJGroupIDByGLeaderID, this checks membership in UserIDs, not leadership.
            var g = GroupsOfUser(userId).FirstOrDefault(x => x.ExamID == examId);
            return g == null ? (int?)null : g.Id;
        }
        /// <summary>组内第一轮还没分给组员的评分次数</summary>
        public int GetCanAllocated(int examId, int jgroupId)
        {
            var list = GroupDetails(groups.Retrieve(jgroupId));
            // Counts first-round rows whether scored or not.
            var given = judges.Count(new { JudgeTimes = Enum_JudgeTimes.FIRSTTIME, AnswerSheetDetailID_IN = list.Select(d => d.Id.Value).ToArray() });
            // Capacity is details times judgers per answer, minus rows already given out. For
            // example, 10 details × 3 − 12 rows gives 18. The result is clamped at 0 when rows
            // exceed the product. The exam id sets the judger count and the group id sets the
            // details.
            return Math.Max(list.Count * TimesOnRound1(examId) - given, 0);
        }

        private static List<JudgeDetail> Open(int jgroupId, int userId)
        {
            var ids = GroupDetails(groups.Retrieve(jgroupId)).Select(d => d.Id.Value).ToArray();
            // Undrawn tasks (null JudgeTime) come first, newest Id first, so ReduceTaskSize takes
            // back the latest undrawn allocations before any drawn task.
            return judges.Retrieve(new { JudgerID = userId, JudgeTimes = Enum_JudgeTimes.FIRSTTIME, Score_IsNull = true, AnswerSheetDetailID_IN = ids }, null, "\"JudgeTime\" NULLS FIRST, \"Id\" DESC");
        }

        /// <summary>用户在组内分到、还没评的任务数</summary>
        public int GetRemainder(int examId, int jgroupId, int userId)
        {
            // Includes tasks already drawn but not yet scored.
            return Open(jgroupId, userId).Count;
        }

        /// <summary>把至多 size 道他还没参与第一轮的答题分给用户，返回实际分到的数目</summary>
        public int IncreaseTaskSize(int examId, int jgroupId, int userId, int size)
        {
            // The list is materialized before any row is created, so each detail is given to this
            // user at most once per call; with less capacity than size, fewer rows are created.
            var list = Unallocated(groups.Retrieve(jgroupId), userId).Take(size).ToList();
            foreach (var d in list) judges.Create(new JudgeDetail { AnswerSheetDetailID = d.Id, JudgerID = userId, JudgeTimes = Enum_JudgeTimes.FIRSTTIME });
            return list.Count;
        }

        /// <summary>收回用户 size 道未评的任务，先收还没抽到的</summary>
        public void ReduceTaskSize(int examId, int jgroupId, int userId, int size)
        {
            // Only unscored tasks are removed; a size above the open count removes them all, drawn
            // ones last.
            judges.Delete(Open(jgroupId, userId).Take(size).Select(j => j.Id.Value).ToArray());
        }
        /// <summary>组员与其任务进度</summary>
        public IList<JudgeGroupAndUserBindinfos> Retrieve(int jgroupId)
        {
            var g = groups.Retrieve(jgroupId);
            var ids = GroupDetails(g).Select(d => d.Id.Value).ToArray();
            // The online set is built once instead of being searched for each member.
            var online = new HashSet<int>(OtherComponents.ReLoginManager.OnlineUsers.Select(u => u.UserID));
            // Each member costs one user query, an optional organization query and two counts.
            // AllocatedTotalASD minus DoneASD equals that member's GetRemainder.
            return (g.UserIDs ?? new List<int>()).Select(id =>
            {
                var u = new EntityDAL<UserInfo>().Retrieve(id);
                var org = u.Group_ID.HasValue ? new EntityDAL<ComGroup>().Retrieve(u.Group_ID.Value) : null;
                return new JudgeGroupAndUserBindinfos
                {
                    UserID = id, RealName = u.RealName, UserName = u.UserName, ComGroupName = org == null ? null : org.Name, IsOnline = online.Contains(id),
                    AllocatedTotalASD = judges.Count(new { JudgerID = id, JudgeTimes = Enum_JudgeTimes.FIRSTTIME, AnswerSheetDetailID_IN = ids }),
                    DoneASD = judges.Count(new { JudgerID = id, JudgeTimes = Enum_JudgeTimes.FIRSTTIME, Score_IsNull = false, AnswerSheetDetailID_IN = ids }),
                };
            }).ToList();
        }

        // 评卷组与专家的设置（JudgeManageTaskAllocate、SelectKP、SelectJudger）

        /// <summary>考试主观题涉及的知识点与其需人工批阅的题数</summary>
        public List<KPInfo_JG> GetKPFromExam(int examId)
        {
            var problems = new EntityDAL<Problem>();
            var kps = new EntityDAL<KP>();
            // Total counts answer details, not problems, and a problem with several points counts
            // toward each. For example, a problem with points {1,2} answered by 30 students adds
            // 30 to both.
            return JudgeExamBLL.SubjectDetails(JudgeExamBLL.JudgeSheets(examId)).GroupBy(d => d.ProblemID.Value)
                .SelectMany(p => ProblemBLL.KPIdsOf(problems.Retrieve(p.Key)).Select(k => new { k, n = p.Count() }))
                .GroupBy(x => x.k).Select(g => new KPInfo_JG { ID = g.Key, Name = kps.Retrieve(g.Key).KPName, Total = g.Sum(x => x.n) }).ToList();
        }

        /// <summary>已分给考试的评卷组的知识点</summary>
        public List<int> GetAllocatedKP(int examId)
        {
            return groups.Retrieve(new { ExamID = examId }).SelectMany(x => x.KpIDs ?? new List<int>()).Distinct().ToList();
        }

        /// <summary>已在考试某评卷组中的组员与组长</summary>
        public IEnumerable<int> GetUserIDInAllCurrentJGroup(int examId)
        {
            // The leader is included even when not listed in UserIDs; every group must have
            // GroupLeaderUserID set.
            return groups.Retrieve(new { ExamID = examId }).SelectMany(g => (g.UserIDs ?? new List<int>()).Concat(new[] { g.GroupLeaderUserID.Value })).Distinct().ToList();
        }

        /// <summary>评卷组；withDetails 时带知识点（名称、题数）与组员（“用户名（姓名）”）</summary>
        public IList<JudgeGroup> Retrieve(Filter_JudgeGroup filter, bool withDetails)
        {
            // Only the filter's ExamID narrows the rows.
            var list = groups.Retrieve(new { filter.ExamID });
            if (!withDetails) return list;
            var users = new EntityDAL<UserInfo>();
            foreach (var g in list)
            {
                // The exam's knowledge-point totals are recomputed for each group.
                var all = GetKPFromExam(g.ExamID.Value);
                // A group point with no subjective answers left is still listed, with its name
                // loaded directly and no Total.
                g.KpInfos = (g.KpIDs ?? new List<int>()).Select(k => all.FirstOrDefault(x => x.ID == k) ?? new KPInfo_JG { ID = k, Name = new EntityDAL<KP>().Retrieve(k).KPName }).ToList();
                g.UserInfos = (g.UserIDs ?? new List<int>()).Select(users.Retrieve).Select(u => new UserInfo_JG { UserID = u.Id.Value, UserNameAndRealName = string.Format("{0}（{1}）", u.UserName, u.RealName) }).ToList();
            }
            return list;
        }

        /// <summary>新的评卷组默认名：第 n 组</summary>
        public string GetDefaultJGroupNameOnCreate(int examId)
        {
            var names = groups.Retrieve(new { ExamID = examId }).Select(g => g.Name).ToList();
            // Counting starts just past the number of groups and skips names already taken. For
            // example, with 第1组 and 第3组 it starts at 3, finds it taken, and returns 第4组.
            int n = names.Count + 1;
            while (names.Contains("第" + n + "组")) n++;
            return "第" + n + "组";
        }

        /// <summary>建评卷组：知识点不能已分给别的组，组长、组员不能已在别的组（ApplicationException）；组员的任务在批阅时按组抽取</summary>
        public void Create(JudgeGroup group)
        {
            // KpIDs and UserIDs must be non-null, since LINQ Intersect throws on a null second
            // sequence.
            var kps = GetAllocatedKP(group.ExamID.Value).Intersect(group.KpIDs).ToList();
            if (kps.Count > 0) throw new ApplicationException("知识点已分配到其他组：" + string.Join(",", kps));
            // The new group's leader is checked along with its members against every existing
            // member and leader.
            var users = GetUserIDInAllCurrentJGroup(group.ExamID.Value).Intersect(group.UserIDs.Concat(new[] { group.GroupLeaderUserID.Value })).ToList();
            if (users.Count > 0) throw new ApplicationException("用户已在其他组：" + string.Join(",", users));
            groups.Create(group);
        }

        /// <summary>删除评卷组与其组员还没评的第一轮任务</summary>
        public void Delete(int jgroupId)
        {
            // The group's details are read before the group row is deleted, because GroupDetails
            // needs its KpIDs.
            var ids = GroupDetails(groups.Retrieve(jgroupId)).Select(d => d.Id.Value).ToArray();
            // Scored first-round rows are kept; only unscored tasks on the group's details are
            // removed.
            judges.Delete(new { JudgeTimes = Enum_JudgeTimes.FIRSTTIME, Score_IsNull = true, AnswerSheetDetailID_IN = ids });
            groups.Delete(jgroupId);
        }

        /// <summary>设专家；已是本考试专家的不能再设（ApplicationException）</summary>
        public void AddProficient(List<int> userIds, int examId)
        {
            // Only existing experts are checked here; repeated ids inside userIds are collapsed by
            // Distinct below.
            var set = RetrieveProficientByExamID(examId).Select(a => a.UserID.Value).Intersect(userIds).ToList();
            if (set.Count > 0) throw new ApplicationException("已是专家：" + string.Join(",", set));
            var bll = new JudgeExamBLL(CurrentUserId);
            foreach (var id in userIds.Distinct()) bll.Allocate(examId, id, Enum_JudgerType.Expert, null);
        }

        public IList<JudgerAllocate> RetrieveProficientByExamID(int examId)
        {
            return new EntityDAL<JudgerAllocate>().Retrieve(new { ExamID = examId, JudgerType = Enum_JudgerType.Expert });
        }

        /// <summary>删除一位专家（其 JudgerAllocate 行）</summary>
        public void DeleteProficient(int id)
        {
            // The type filter means an id belonging to a non-expert allocation deletes nothing.
            new EntityDAL<JudgerAllocate>().Delete(new { Id = id, JudgerType = Enum_JudgerType.Expert });
        }
    }
}

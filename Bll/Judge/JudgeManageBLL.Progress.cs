/*
 * Computes judging progress for a whole exam or for one group, plus small shared helpers. Both
 * RetrieveProgressSumary overloads choose a set of answer details, knowledge points and users and
 * pass them to Sumary. Sumary sorts the details by their AmbiguousDetails rows and first-round
 * JudgeDetail rows into judged, being judged and remaining, each with a percentage of the total. A
 * permission check for judge managers, a name-list formatter and a JSON extension sit beside it.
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
    /// <summary>阅卷管理：一场考试的评卷组、进度与任务量</summary>
    public partial class JudgeManageBLL
    {
        /// <summary>考试中要教师批阅的答题数</summary>
        public int CountTotalNeedManualJudge(int examId)
        {
            // Counts every subjective answer detail in the exam, across all groups.
            return ExamDetailIds(examId).Length;
        }

        /// <summary>考试的第一个评卷组，没有为 0</summary>
        public int GetDefaultGroupIDByExamID(int examId)
        {
            // "First" follows the order the DAL returns.
            var g = groups.Retrieve(new { ExamID = examId }).FirstOrDefault();
            return g == null ? 0 : g.Id.Value;
        }

        /// <summary>第一轮每道答题的评分人数（考试设置）</summary>
        public int GetCountOfJudgerOnRounded1(int examId)
        {
            return TimesOnRound1(examId);
        }

        /// <summary>各评卷组第一轮还没分给组员的评分次数之和</summary>
        public int GetUnAllocatedTaskSize(int examId)
        {
            // Each group's capacity reloads its details and first-round rows separately.
            return groups.Retrieve(new { ExamID = examId }).Sum(g => GetCanAllocated(examId, g.Id.Value));
        }

        /// <summary>按 itemFormat（{0} 用户名，{1} 姓名）逐个写出，去掉末尾的逗号</summary>
        public static string GetUserNameAndRealNameString(List<string> userNames, List<string> realNames, string itemFormat)
        {
            // realNames must be at least as long as userNames. With format "{0}（{1}）,", a and b
            // with names A and B give "a（A）,b（B）," before RemoveLastComma.
            return string.Concat(userNames.Select((n, i) => string.Format(itemFormat, n, realNames[i]))).RemoveLastComma();
        }

        /// <summary>一场考试的批阅进度，带全部知识点与阅卷管理员</summary>
        public JudgeProgressSumaryViewModel RetrieveProgressSumary(int examId)
        {
            var details = JudgeExamBLL.SubjectDetails(JudgeExamBLL.JudgeSheets(examId));
            var managers = new EntityDAL<ExamIdentityUserBindInfos>().Retrieve(new { ExamID = examId, Type = Enum_ExamIdentityType.JudgeManager }).Select(x => x.UserID.Value);
            // The exam-wide knowledge points are derived from the answer details themselves, not
            // from group settings.
            var model = Sumary(examId, details, KPIdsOf(details), managers);
            model.UserNameAndRealNames = GetUserNameAndRealNameString(model.UserNames, model.RealNames, "{0}（{1}）,");
            return model;
        }

        /// <summary>一个评卷组的批阅进度，带组的知识点与组长</summary>
        public JudgeProgressSumaryViewModel RetrieveProgressSumary(int examId, int jgroupId)
        {
            var g = groups.Retrieve(jgroupId);
            // The group overload lists the group's own KpIDs and only its leader, and does not
            // fill UserNameAndRealNames.
            return Sumary(examId, GroupDetails(g), g.KpIDs ?? new List<int>(), new[] { g.GroupLeaderUserID.Value });
        }

        private static List<int> KPIdsOf(List<AnswerSheetDetail> details)
        {
            var problems = new EntityDAL<Problem>();
            return details.Select(d => d.ProblemID.Value).Distinct().SelectMany(id => ProblemBLL.KPIdsOf(problems.Retrieve(id))).Distinct().ToList();
        }

        private static JudgeProgressSumaryViewModel Sumary(int examId, List<AnswerSheetDetail> details, List<int> kpIds, IEnumerable<int> userIds)
        {
            var ids = details.Select(d => d.Id.Value).ToArray();
            // A row with NoAmbiguous true means the first-round scores agreed; any other row
            // counts as a dispute.
            var rows = ambiguous.Retrieve(new { ExamID = examId, AnswerSheetDetailID_IN = ids });
            var disputed = rows.Where(a => a.NoAmbiguous != true).ToList();
            // Collects details with at least one first-round row, scored or not.
            var started = judges.Retrieve(new { JudgeTimes = Enum_JudgeTimes.FIRSTTIME, AnswerSheetDetailID_IN = ids }).Select(j => j.AnswerSheetDetailID.Value).Distinct();
            var users = userIds.Select(id => new EntityDAL<UserInfo>().Retrieve(id)).ToList();
            var kps = new EntityDAL<KP>();
            // Normal judging counts started details that have no AmbiguousDetails row yet. Leader
            // judging counts disputes without a FirstReviewScore, and expert judging counts pooled
            // disputes without a SpecialisticScore.
            var m = new JudgeProgressSumaryViewModel
            {
                TotalASDByTeacher = ids.Length,
                CoundOfJudged_NomalJGroup = rows.Count(a => a.NoAmbiguous == true),
                CoundOfJudged_JGroupLeader = disputed.Count(a => a.AdoptedFinalscoreCause == Enum_AdoptedFinalscoreCause.GroupLeader),
                CoundOfJudged_Proficient = disputed.Count(a => a.AdoptedFinalscoreCause == Enum_AdoptedFinalscoreCause.Proficient),
                CountOfAmbiguous_FirstTrial = disputed.Count,
                CountOfAmbiguous_ReTrial = disputed.Count(a => a.IsInExpertPool == true),
                CoundOfJudging_NomalJGroup = started.Count(id => !rows.Any(a => a.AnswerSheetDetailID == id)),
                CoundOfJudging_JGroupLeader = disputed.Count(a => a.FirstReviewScore == null),
                CoundOfJudging_Proficient = disputed.Count(a => a.IsInExpertPool == true && a.SpecialisticScore == null),
                KpNames = kpIds.Select(k => kps.Retrieve(k).KPName).ToList(),
                UserNames = users.Select(u => u.UserName).ToList(),
                RealNames = users.Select(u => u.RealName).ToList(),
            };
            m.CoundOfJudged = m.CoundOfJudged_NomalJGroup + m.CoundOfJudged_JGroupLeader + m.CoundOfJudged_Proficient;
            m.CountOfAmbiguous = m.CountOfAmbiguous_FirstTrial;
            m.CoundOfJudging = m.CoundOfJudging_NomalJGroup + m.CoundOfJudging_JGroupLeader + m.CoundOfJudging_Proficient;
            // Remaining is what is neither judged nor being judged; for example, 100 − 40 − 25 =
            // 35.
            m.Remainder = m.TotalASDByTeacher - m.CoundOfJudged - m.CoundOfJudging;
            // A zero total gives 0% instead of dividing by zero. Percentages are rounded to two
            // places, so 1 of 3 gives 33.33.
            Func<int, double> percent = n => m.TotalASDByTeacher == 0 ? 0 : Math.Round(n * 100.0 / m.TotalASDByTeacher, 2);
            m.CoundOfJudgedPercent = percent(m.CoundOfJudged);
            m.CountOfAmbiguousPercent = percent(m.CountOfAmbiguous);
            m.CoundOfJudgingPercent = percent(m.CoundOfJudging);
            m.RemainderPercent = percent(m.Remainder);
            return m;
        }
    }
}

namespace BELDARIO.Exam.BLL
{
    public partial class ExamIdentityUserBindInfosBLL
    {
        /// <summary>可进入阅卷管理：有“管理本次考试批阅人员和老师分工”的权限，或是某场考试的阅卷管理员</summary>
        public bool HasJudgeOfPermision(int userId)
        {
            // Either the special permission or a JudgeManager binding in any exam grants access.
            return new UserRoleRangeBindInfosBLL().CheckSpecialPermisionOfUser(userId, Enum_Operations.阅卷用户管理_管理本次考试批阅人员和老师分工, false)
                || dal.Count(new { UserID = userId, Type = Enum_ExamIdentityType.JudgeManager }) > 0;
        }

        /// <summary>考试中该身份的教师：“用户名（姓名）”以逗号连接</summary>
        public string GetJudgeManagerNamesByExamID(int examId, Enum_ExamIdentityType type)
        {
            // One user query runs per binding, in binding order.
            var users = dal.Retrieve(new { ExamID = examId, Type = type }).Select(x => new EntityDAL<UserInfo>().Retrieve(x.UserID.Value)).ToList();
            return JudgeManageBLL.GetUserNameAndRealNameString(users.ConvertAll(u => u.UserName), users.ConvertAll(u => u.RealName), "{0}（{1}）,");
        }
    }
}

namespace BELDARIO.Exam.BLL
{
    public static partial class ExtendMethod
    {
        public static string ToJsonString(this object o)
        {
            return JsonProvider.ToJsonString(o);
        }
    }
}

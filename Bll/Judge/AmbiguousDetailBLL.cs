/*
 * Counts and pages grouped-judging records round by round. First-round counts read JudgeDetail
 * rows limited to the detail ids of one judge group or of the whole exam. Later rounds count
 * AmbiguousDetails rows by which score column is still empty: NoAmbiguous is unset for open
 * disputes, FirstReviewScore marks a group leader's review, and SpecialisticScore marks the expert
 * pool. Every count is a fresh database query.
 */
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;

namespace BELDARIO.Exam.BLL
{
    /// <summary>分组批阅各轮的计数与争议列表：第一轮是组员的 JudgeDetail，其后是 AmbiguousDetails（NoAmbiguous 为初评一致）</summary>
    public class AmbiguousDetailBLL : BLL_Root
    {
        private static readonly EntityDAL<AmbiguousDetails> dal = new EntityDAL<AmbiguousDetails>();
        private static readonly EntityDAL<JudgeDetail> judges = new EntityDAL<JudgeDetail>();

        public AmbiguousDetailBLL() { }

        public AmbiguousDetailBLL(int currentUserId)
        {
            CurrentUserId = currentUserId;
        }

        /// <summary>
        /// A positive group id limits the ids to that group's answer details, and null or zero uses
        /// every detail id of the exam. The array feeds the _IN filters of the first-round counts.
        /// </summary>
        private static int[] Details(int examId, int? jgroupId)
        {
            return jgroupId > 0 ? JudgeManageBLL.GroupDetails(new EntityDAL<JudgeGroup>().Retrieve(jgroupId.Value)).Select(d => d.Id.Value).ToArray() : JudgeManageBLL.ExamDetailIds(examId);
        }

        /// <summary>分给用户的第一轮任务数</summary>
        public int CountTotalTaskForGroups(int examId, int? jgroupId, int userId)
        {
            // Counts the user's FIRSTTIME judge rows among those details, whether scored yet or
            // not.
            return judges.Count(new { JudgerID = userId, JudgeTimes = Enum_JudgeTimes.FIRSTTIME, AnswerSheetDetailID_IN = Details(examId, jgroupId) });
        }

        public int CountJudgedForGroupsByCounter(int examId, int? jgroupId, int userId)
        {
            // Uses the same set as the total but keeps only rows whose Score is set, so the two
            // counts together give the user's progress.
            return judges.Count(new { JudgerID = userId, JudgeTimes = Enum_JudgeTimes.FIRSTTIME, Score_IsNull = false, AnswerSheetDetailID_IN = Details(examId, jgroupId) });
        }

        public int CountJudgedButHasAmbiguousForGroups(int examId, int jgroupId)
        {
            return dal.Count(new { ExamID = examId, JudgeGroupID = jgroupId, NoAmbiguous_IsNull = true });
        }

        public int CountJudgedForGroupLeaders(int examId, int? jgroupId, int userId)
        {
            return dal.Count(new { ExamID = examId, JudgeGroupID = jgroupId, ReviewerID = userId });
        }

        public int CountRemainderForGroupLeaders(int examId, int jgroupId)
        {
            // Open disputes the leader has not yet reviewed: the agreement flag is unset and there
            // is no first-review score.
            return dal.Count(new { ExamID = examId, JudgeGroupID = jgroupId, NoAmbiguous_IsNull = true, FirstReviewScore_IsNull = true });
        }

        public int CountTotalForProficient(int examId)
        {
            return dal.Count(new { ExamID = examId, IsInExpertPool = true });
        }

        public int CountJudgedForProficient(int examId, int? jgroupId = null, int? proficientid = null)
        {
            return dal.Count(new { ExamID = examId, JudgeGroupID = jgroupId, IsInExpertPool = true, SpecialisticScore_IsNull = false, SpecialistID = proficientid });
        }

        public int CountRemainderForProficient(int examId, int? jgroupId, int? proficientid)
        {
            return dal.Count(new { ExamID = examId, JudgeGroupID = jgroupId, IsInExpertPool = true, SpecialisticScore_IsNull = true });
        }

        public int CountJudgedAndHasAmbiguousOfRound1(int examId)
        {
            return dal.Count(new { ExamID = examId, NoAmbiguous_IsNull = true });
        }

        public int CountJudgedAndHasAmbiguousOfRound2(int examId)
        {
            // Round-two disputes are the ones in the expert pool, so this reuses the pool total.
            return CountTotalForProficient(examId);
        }

        /// <summary>一页争议（或全部已定分的答题）；orderBy 为列名</summary>
        public IList<AmbiguousDetails> RetrieveAmbiguousDetail(int examId, int pageNum, int rowsPerPage, out int total, Filter_AmbiguousDetails filter, string orderBy)
        {
            // A null filter is replaced by an empty one, so the where object below can read its
            // fields.
            filter = filter ?? new Filter_AmbiguousDetails();
            var where = new { ExamID = examId, filter.JudgeGroupID, filter.IsInExpertPool, NoAmbiguous_IsNull = filter.NoAmbiguousIsNull };
            // orderBy is inserted as a quoted column name. Rows with null in that column come
            // first, and Id breaks ties so the pages stay in a fixed order.
            return dal.Retrieve(where, null, rowsPerPage, pageNum, out total, "\"" + orderBy + "\" NULLS FIRST, \"Id\"");
        }

        public AmbiguousDetails Retrieve(int id)
        {
            return dal.Retrieve(id);
        }

        /// <summary>要教师批阅的答题数</summary>
        public int CountTotalOfRound1(int examId)
        {
            return JudgeManageBLL.ExamDetailIds(examId).Length;
        }

        /// <summary>第一轮评满的答题数</summary>
        public int CountJudgedOnRounded1ByExamID(int examId)
        {
            // One AmbiguousDetails row exists per detail whose first round is complete, so the row
            // count is the round-one total.
            return dal.Count(new { ExamID = examId });
        }

        /// <summary>组长复评过的争议数</summary>
        public int CountJudgedOnRounded2ByExamID(int examId)
        {
            return dal.Count(new { ExamID = examId, FirstReviewScore_IsNull = false });
        }

        /// <summary>专家终评过的争议数</summary>
        public int CountJudgedOnRounded3ByExamID(int examId)
        {
            return CountJudgedOfRound3(examId);
        }

        /// <summary>第一轮评分一致而定分的答题数</summary>
        public int CountJudgedAndHasnotAmbiguousOfRound1(int examId)
        {
            return dal.Count(new { ExamID = examId, NoAmbiguous = true });
        }

        /// <summary>组长仲裁定分的争议数</summary>
        public int CountJudgedAndHasnotAmbiguousOfRound2(int examId)
        {
            return dal.Count(new { ExamID = examId, AdoptedFinalscoreCause = Enum_AdoptedFinalscoreCause.GroupLeader });
        }

        public int CountJudgedOfRound3(int examId)
        {
            return dal.Count(new { ExamID = examId, SpecialisticScore_IsNull = false });
        }
    }
}

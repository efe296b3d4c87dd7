/*
 * Scores subjective answers in rounds. Group members each give a first-round score. Once an answer
 * has enough first-round scores, their spread is compared with the threshold rate times the
 * problem's full score. Agreeing scores are averaged into the answer's score. Otherwise a dispute
 * row is created, which a group leader either settles or passes to the expert pool for a final
 * score. Each settling step writes the chosen score through AnswerSheetDetailsBLL.SetScore and
 * records why it was adopted, and a second partial class lists the exams for which a user holds
 * any of the given identities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 分组批阅：组员第一轮评分，相差超过考试的争议比例（ThreSholdRate）的答题成为争议，由组长复评、专家终评
    /// </summary>
    public partial class JudgeManageBLL : BLL_Root
    {
        /// <summary>
        /// Shared by all instances: judges holds per-judge first-round rows, ambiguous holds one
        /// outcome row per answer.
        /// </summary>
        private static readonly EntityDAL<JudgeDetail> judges = new EntityDAL<JudgeDetail>();
        private static readonly EntityDAL<AmbiguousDetails> ambiguous = new EntityDAL<AmbiguousDetails>();

        public JudgeManageBLL(int currentUserId)
        {
            CurrentUserId = currentUserId;
        }

        /// <summary>考试主观题涉及、还没有分给评卷组的知识点，带其题数</summary>
        public List<KPInfo_JG> GetUnAllocatedKP(int examId)
        {
            var allocated = GetAllocatedKP(examId);
            // Knowledge points already given to a judge group are filtered out of those the exam's
            // problems cover.
            return GetKPFromExam(examId).Where(k => !allocated.Contains(k.ID)).ToList();
        }

        public bool HasSettedProficient(int examId)
        {
            return new EntityDAL<JudgerAllocate>().Count(new { ExamID = examId, JudgerType = Enum_JudgerType.Expert }) > 0;
        }

        /// <summary>组员第一轮评分；评满 totalTimesOnRound1 次后，相差不超过争议比例取平均定分，否则成为争议</summary>
        public void JudgeScoreByJudger(int examId, int userId, int asdId, int judgeDetailId, double score, int totalTimesOnRound1)
        {
            // A positive judgeDetailId re-scores an existing first-round row; otherwise a new
            // first-round row is added for this judge.
            if (judgeDetailId > 0) judges.Update(new JudgeDetail { Id = judgeDetailId, Score = score, JudgeTime = DateTime.Now });
            else judges.Create(new JudgeDetail { AnswerSheetDetailID = asdId, JudgerID = userId, JudgeTimes = Enum_JudgeTimes.FIRSTTIME, Score = score, JudgeTime = DateTime.Now });
            // Only first-round rows that already hold a score count; if there are more than
            // totalTimesOnRound1, all of them are used.
            var scores = judges.Retrieve(new { AnswerSheetDetailID = asdId, JudgeTimes = Enum_JudgeTimes.FIRSTTIME, Score_IsNull = false }).Select(x => x.Score.Value).ToList();
            if (scores.Count < totalTimesOnRound1) return;
            // The exam's own rate wins; the system setting JUDGE_THRESHOLDRATE is used only when
            // the exam has none, and it must parse as a number.
            var rate = new EntityDAL<Exams>().Retrieve(examId).ThreSholdRate
                ?? Convert.ToDouble(SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.JUDGE_THRESHOLDRATE, true));
            // Once an outcome row exists for this answer the result is fixed, so later re-scores
            // by members neither add a second row nor change the settled score.
            if (ambiguous.Count(new { AnswerSheetDetailID = asdId }) > 0) return;
            // AdoptedDiffSource keeps the comma-joined first-round scores, e.g. "6,8".
            var row = new AmbiguousDetails { ExamID = examId, AnswerSheetDetailID = asdId, IsInExpertPool = false, JudgeGroupID = GroupIdOf(examId, userId), AdoptedDiffSource = string.Join(",", scores) };
            // Example: with rate 0.2 and full score 10, scores 6 and 8 have a spread of 2 ≤ 2, so
            // 7 is adopted; 6 and 9 have 3 > 2 and become a dispute. A missing full score counts
            // as 0, so only identical scores agree.
            if (scores.Max() - scores.Min() <= rate * (new EntityDAL<AnswerSheetDetail>().Retrieve(asdId).ProblemScore ?? 0))
            {
                AnswerSheetDetailsBLL.SetScore(asdId, scores.Average());
                row.NoAmbiguous = true;
                row.FinalScore = scores.Average();
                row.AdoptedFinalscoreCause = Enum_AdoptedFinalscoreCause.Round1Average;
            }
            else
            {
                row.FinalScore = ExtendForException.UNDONE;
                row.AdoptedCause = Enum_AdoptedCause.Round1Diff;
            }
            ambiguous.Create(row);
        }

        /// <summary>组长复评争议：是仲裁者时即定分，否则交专家</summary>
        public void JudgeScoreByJGroupLeader(int examId, int userId, int asdId, int ambiguousId, double score, bool iamArbiter)
        {
            // An arbiter's score becomes final and keeps the row out of the expert pool; otherwise
            // the leader's score is only recorded as the first review and the row enters the
            // expert pool.
            ambiguous.Update(new AmbiguousDetails { Id = ambiguousId, FirstReviewScore = score, IsInExpertPool = !iamArbiter, FinalScore = iamArbiter ? score : (double?)null, ProcessedTime = DateTime.Now, ReviewerID = userId, AdoptedFinalscoreCause = iamArbiter ? Enum_AdoptedFinalscoreCause.GroupLeader : (Enum_AdoptedFinalscoreCause?)null });
            if (iamArbiter) AnswerSheetDetailsBLL.SetScore(asdId, score);
        }

        /// <summary>专家终评争议</summary>
        public void JudgeScoreByProficient(int examId, int userId, int ambiguousId, int asdId, double score)
        {
            // The expert's score is final whatever the earlier review was, and it is written to
            // the answer as well.
            ambiguous.Update(new AmbiguousDetails { Id = ambiguousId, SpecialisticScore = score, FinalScore = score, ProcessedTime = DateTime.Now, SpecialistID = userId, AdoptedFinalscoreCause = Enum_AdoptedFinalscoreCause.Proficient });
            AnswerSheetDetailsBLL.SetScore(asdId, score);
        }
    }
}

namespace BELDARIO.Exam.BLL
{
    public partial class ExamIdentityUserBindInfosBLL
    {
        /// <summary>用户有其中某一身份的考试</summary>
        public IEnumerable<int> GetExamIDByPermision(int userId, Enum_ExamIdentityType[] types)
        {
            // Exams the user created count only when ExamCreator is among the types; Union merges
            // them with the bound exams without duplicates.
            var created = types.Contains(Enum_ExamIdentityType.ExamCreator) ? new EntityDAL<Exams>().Retrieve(new { CreaterID = userId }).Select(x => x.Id.Value) : new int[0];
            return dal.Retrieve(new { UserID = userId, Type_IN = types }).Select(x => x.ExamID.Value).Union(created).ToList();
        }
    }
}

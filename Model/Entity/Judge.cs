/*
 * Judging data: the exam's judging settings and computed counts, a sheet's judge and scores, the
 * reference answer, each single scoring, judge assignments, judge groups with their knowledge
 * points, disputed items and per-knowledge-point statistics.
 */
using System;
using System.Collections.Generic;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>考试的批阅设置与状态；后三项为批阅列表算出的主观题计数</summary>
    public partial class Exams
    {
        public Enum_JudgeMode? JudgeMode { get; set; }
        public Enum_ExamJudgeState? JudgeState { get; set; }
        /// <summary>两次评分之差超过题目分值的这一比例即为争议</summary>
        public double? ThreSholdRate { get; set; }
        public int? MultiNotAllRightScore { get; set; }
        public int? AnalyseNotAllRight { get; set; }
        public bool? ObjecttiveIsJudging { get; set; }
        public bool? ProficientIsArbiter { get; set; }
        public int? AnsweredSheetWhichHasAnsweredSubjectDetailCount { get; set; }
        public int? DetailJudgedCount { get; set; }
        public int? DetailNeedJudgeCount { get; set; }
    }

    /// <summary>整份批阅时答卷分给的阅卷教师与批阅状态</summary>
    public partial class AnswerSheet
    {
        public int? JudgerID { get; set; }
        public Enum_PaperJudgeState? PaperJudgeState { get; set; }
        public double? SubjectiveScore { get; set; }
        public double? TotalScore { get; set; }
    }

    public partial class AnswerSheetDetail
    {
        /// <summary>参考答案（试题的答案）</summary>
        public string ObjectProbAnswer { get; set; }
    }

    /// <summary>一次评分</summary>
    public class JudgeDetail
    {
        public int? Id { get; set; }
        /// <summary>
        /// A detail can have several JudgeDetail rows, one per scoring, told apart by JudgeTimes
        /// and JudgerID. Comparing them against ThreSholdRate is what marks a dispute.
        /// </summary>
        public int? AnswerSheetDetailID { get; set; }
        public int? JudgerID { get; set; }
        public double? Score { get; set; }
        public string Comments { get; set; }
        public int? ProbID { get; set; }
        public Enum_JudgeTimes? JudgeTimes { get; set; }
        public DateTime? JudgeTime { get; set; }
    }

    /// <summary>考试的阅卷教师与分给他的答卷份数（TaskSize）</summary>
    public class JudgerAllocate
    {
        public int? Id { get; set; }
        public int? ExamID { get; set; }
        public int? UserID { get; set; }
        public string UserName { get; set; }
        public string RealName { get; set; }
        public Enum_JudgerType? JudgerType { get; set; }
        /// <summary>
        /// DoneSize and Percent report progress against TaskSize.
        /// </summary>
        public int? TaskSize { get; set; }
        public int? DoneSize { get; set; }
        public double? Percent { get; set; }
    }

    /// <summary>评卷组：组长、负责的知识点与组员</summary>
    public partial class JudgeGroup
    {
        public int? Id { get; set; }
        public string Name { get; set; }
        public int? ExamID { get; set; }
        public int? GroupLeaderUserID { get; set; }
        /// <summary>
        /// KpIDs and UserIDs hold ids only; KpInfos and UserInfos, in the other declaration, carry
        /// the same group with names and totals.
        /// </summary>
        public List<int> KpIDs { get; set; }
        public List<int> UserIDs { get; set; }
    }

    /// <summary>尚未分给评卷组的知识点与其人工批阅的题数</summary>
    public class KPInfo_JG
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int Total { get; set; }
    }

    /// <summary>分组批阅中评分相差过大的答题：组长复评、专家终评</summary>
    public partial class AmbiguousDetails
    {
        public int? Id { get; set; }
        public int? ExamID { get; set; }
        public int? AnswerSheetDetailID { get; set; }
        /// <summary>
        /// FirstReviewScore is the leader's score and SpecialisticScore the expert's. FinalScore is
        /// the adopted score, and IsInExpertPool marks items passed to an expert.
        /// </summary>
        public double? FirstReviewScore { get; set; }
        public double? SpecialisticScore { get; set; }
        public double? FinalScore { get; set; }
        public bool? IsInExpertPool { get; set; }
        public DateTime? ProcessedTime { get; set; }
    }

    /// <summary>考试各知识点的得分统计</summary>
    public class KpStatistics
    {
        public int? Id { get; set; }
        public int? ExamID { get; set; }
        public int? KPID { get; set; }
        public double? TotalScore { get; set; }
        public double? GotScore { get; set; }
    }
}

/*
 * Result rows for exam analysis that are computed from scores, not stored. They cover per-paper
 * difficulty, per-school score statistics, per-problem scores and per-knowledge-point scores.
 */
namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>考试所用的一份试卷的难度：考生成绩算出的难度为 1 - 平均分/满分（不存库）</summary>
    public class ExamPaper
    {
        public int? PaperID { get; set; }
        public string PaperName { get; set; }
        public double? PaperScore { get; set; }
        public int? StudentsCount { get; set; }
        public double? Avarage { get; set; }
        public double? MaxScore { get; set; }
        public double? MinScore { get; set; }
        /// <summary>
        /// Example: PaperScore 100 and Avarage 75 give Difficulty 1 - 75/100 = 0.25, so a higher
        /// value means a harder paper.
        /// </summary>
        public double? Difficulty { get; set; }
        /// <summary>组卷时的预期难度</summary>
        public double? ExpectedDifficulty { get; set; }
    }

    /// <summary>一所学校在考试中的成绩：人数、平均分、最高最低分、方差、标准差与按平均分的名次（不存库）</summary>
    public class SchoolExamScoreInfo
    {
        public int? SchoolId { get; set; }
        public string SchoolName { get; set; }
        public string AreaCode { get; set; }
        public string ExamName { get; set; }
        public int StudentsCount { get; set; }
        public double Avarage { get; set; }
        public double MaxScore { get; set; }
        public double MinScore { get; set; }
        public double Variance { get; set; }
        /// <summary>
        /// StandardDeviation is the square root of Variance; for example, a Variance of 16 gives 4.
        /// </summary>
        public double StandardDeviation { get; set; }
        public int Rank { get; set; }
        /// <summary>0-10 … 90-100（占满分的百分比）十个分数段的人数</summary>
        public System.Collections.Generic.List<int> ScoreDistribution_int { get; set; }
    }

    /// <summary>考试中一道题的得分情况（不存库）</summary>
    public class ExamProblems
    {
        public int? ProblemID { get; set; }
        public string ProblemContent { get; set; }
        public double? ProblemScore { get; set; }
        public int? AnswerCount { get; set; }
        public double? AvarageScore { get; set; }
        public double? ScoreRate { get; set; }
    }

    /// <summary>考试中一个知识点（考试范围）的每人总分、平均得分与得分率（不存库）</summary>
    public class ExamKP
    {
        public int? KPID { get; set; }
        public string KPName { get; set; }
        public double? KPTotoalScore { get; set; }
        public double? KPAvarageScore { get; set; }
        public double? KPScoreRate { get; set; }
    }
}

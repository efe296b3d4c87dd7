/*
 * Gathers score-related models: imported subject scores, an exam's score-publishing flags and a
 * filter over them, answer-sheet filters and the score level, the statistics of an exam with
 * per-knowledge-point rates and often-missed problems, and the filter that picks an exam and
 * optionally a class or school. Several classes are partial, so each adds members to the rest of
 * the class with the same name.
 */
namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>导入的单科（实操/理论）成绩，按身份证号对应考生</summary>
    public class SubScore
    {
        public int? Id { get; set; }
        public int? ExamID { get; set; }
        public string IdCardNumber { get; set; }
        public string RealName { get; set; }
        public double? Score { get; set; }
        public double? PassScore { get; set; }
        /// <summary>
        /// Passed is stored beside Score and PassScore; nothing in this class computes it from
        /// them.
        /// </summary>
        public bool? Passed { get; set; }
    }

    /// <summary>成绩向机构（人行）、单位与考生公布</summary>
    public partial class ExamRegisterConfig
    {
        public bool? ScorePublish_Org { get; set; }
        public bool? ScorePublish_Company { get; set; }
        public bool? ScorePublish_Students { get; set; }
        /// <summary>
        /// A read-only alias that returns ExamID, so code using either spelling sees the same
        /// value, and only ExamID can be set.
        /// </summary>
        public int? ExamId { get { return ExamID; } }
    }
}

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_ExamRegisterConfig
    {
        public bool? ScorePublish_Company { get; set; }
        public bool? ScorePublish_Org { get; set; }
        public bool? ScorePublish_Students { get; set; }
    }
}

namespace BELDARIO.Exam.Model.Filter
{
    public partial class Filter_AnswerSheet
    {
        public int? ExamID { get; set; }
        public int? UserID { get; set; }
        public int? UserID_NE { get; set; }
        public bool? UserId_IsNull { get; set; }
        /// <summary>
        /// The state is compared by number, so aliases give the same bound: Over, Submitted and
        /// ExamEnd are all 5.
        /// </summary>
        public Enum.Enum_ExamState? ExamState_GE { get; set; }
        /// <summary>姓名包含</summary>
        public string StudentName { get; set; }
        public System.Collections.Generic.List<int> StudentClass { get; set; }
        /// <summary>考试结束时间不晚于</summary>
        public System.DateTime? ExamEndTime_LE { get; set; }
    }
}

namespace BELDARIO.Exam.Model.Entity
{
    public partial class AnswerSheet
    {
        /// <summary>成绩等级：按系统设置的及格、良好、优秀分数线（试卷满分的比例）算出</summary>
        public Enum.Enum_ScoreLevels? ScoreLevel { get; set; }
    }
}

namespace BELDARIO.Exam.Enum
{
    using System.ComponentModel;

    /// <summary>
    /// The values run from Fail 0 to Excellent 3, so comparing levels by number ranks them; each
    /// Description gives the display text.
    /// </summary>
    public enum Enum_ScoreLevels
    {
        [Description("不及格")] Fail = 0,
        [Description("及格")] Pass = 1,
        [Description("良好")] Good = 2,
        [Description("优秀")] Excellent = 3,
    }
}

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>一场考试（或其中一个班级、学校）的成绩统计</summary>
    public class ScoreStatistics
    {
        public string ExamName { get; set; }
        public string ExamSolution { get; set; }
        /// <summary>试卷满分；练习模式下各试卷分值不一时为 -1</summary>
        public int? PaperScore { get; set; }
        public System.TimeSpan? ExamSessionTimeSpan { get; set; }
        public System.DateTime? ExamStartTime { get; set; }
        public System.DateTime? ExamEndTime { get; set; }
        public Enum.Enum_PaperType? PaperType { get; set; }
        public int? ShouldArriveStudents { get; set; }
        public int? ActualArriveStudents { get; set; }
        public int? ActiveHandInStudents { get; set; }
        public int? AutoHandInStudents { get; set; }
        public double? MaxScore { get; set; }
        public double? MinScore { get; set; }
        public double? RateOfAbsent { get; set; }
        public double? AverageScore { get; set; }
        public double? VarianceOfClass { get; set; }
        /// <summary>
        /// Ids of the absent students, kept beside the head counts above; nothing in this class
        /// ties the list's length to those counts.
        /// </summary>
        public System.Collections.Generic.List<int> AbsentStudentUserID { get; set; }
        public string StandardDistributionGraphFilePath { get; set; }
        public string BrokenGraphFilePath { get; set; }
        public string BarGraphFilePath { get; set; }
        public string PieGraphFilePath { get; set; }
        /// <summary>
        /// Typed as non-generic IEnumerable, so its items come back as object and must be cast,
        /// unlike ErrorDetails, which is typed to ErrDetail.
        /// </summary>
        public System.Collections.IEnumerable KnowledgePointOfRate { get; set; }
        public System.Collections.Generic.IEnumerable<ErrDetail> ErrorDetails { get; set; }
    }

    /// <summary>一个知识点的得分率</summary>
    public class KpRate
    {
        public int KpId { get; set; }
        public string KpName { get; set; }
        public double TotalScore { get; set; }
        public double AverageScore { get; set; }
        public double Rate { get; set; }
    }

    /// <summary>错得多的试题：答错人数与难度（得分率）</summary>
    public class ErrDetail
    {
        public int ProbID { get; set; }
        /// <summary>
        /// ProbInfo may carry the full Problem, while ProbID holds the problem's Id on its own.
        /// </summary>
        public Problem ProbInfo { get; set; }
        public string KpName { get; set; }
        public int ErrorCount { get; set; }
        /// <summary>
        /// CurrentDifficulty, TotalDifficulty and ExpectedDifficulty are separate stored values;
        /// nothing in this class derives one from another.
        /// </summary>
        public double CurrentDifficulty { get; set; }
        public double TotalDifficulty { get; set; }
        public double ExpectedDifficulty { get; set; }
    }
}

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_ResultStatistics
    {
        /// <summary>
        /// examID is a plain int, so it always has a value (0 if never set), while ClassID and
        /// SchoolID are nullable and can be left empty to cover the whole exam.
        /// </summary>
        public int examID { get; set; }
        public int? ClassID { get; set; }
        public int? SchoolID { get; set; }
    }
}

namespace BELDARIO.Exam.Model.Entity
{
    public partial class Classe
    {
        public string SchoolName { get; set; }
    }
}

namespace BELDARIO.Exam.Model.Filter
{
    public partial class Filter_StudentUsers
    {
        public System.Collections.Generic.List<int> Ids { get; set; }
    }
}

/*
 * Core exam entities: the exam with its timing, paper choice and state; fixed paper sets; sessions
 * that bind classes and papers; answer sheets with per-type problem counts; student-side logs; and
 * teacher roles. Several classes are partial and gain fields in the center and judging
 * declarations. The file ends with the answered-problem view for invigilators, the exam room and
 * the exception thrown when an operation lacks permission.
 */
using System.Collections.Generic;
using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    public partial class Exams
    {
        public int? Id { get; set; }
        public string ExamName { get; set; }
        public DateTime? ExamStartTime { get; set; }
        public DateTime? ExamEndTime { get; set; }
        public Enum_ExamState? ExamState { get; set; }
        public string ExamNote { get; set; }
        public string ExamPassword { get; set; }
        public int? CreaterID { get; set; }
        public string CreaterName { get; set; }
        /// <summary>考试时长、最短交卷时间、开考后最迟进入时间（分钟）</summary>
        public int? ExamTime { get; set; }
        public int? MinTime { get; set; }
        public int? LatestEnterTime { get; set; }
        public Enum_ExamMode? ExamMode { get; set; }
        public Enum_PaperType? PaperType { get; set; }
        /// <summary>A：UniPaper 的Id；B：组卷方案的Id</summary>
        public int? PaperSolution { get; set; }
        public UniPaper UniPaper { get; set; }
        public int? ErrorLogId { get; set; }
        public int? StudentCount { get; set; }
        public int? ActualStudentCount { get; set; }
        public DateTime? AllowSubmitEndTime { get; set; }
        public double? PassScore { get; set; }
        public Enum_ArrangeMentMode? ArrangeMentMode { get; set; }
        public Enum_State? State { get; set; }
    }

    /// <summary>一组固定试卷：PapersCollection 为试卷Id，以逗号分隔</summary>
    public partial class UniPaper
    {
        public int? Id { get; set; }
        /// <summary>
        /// Example: '3,7,9' names three papers; PaperNames, in the other declaration, lists their
        /// names.
        /// </summary>
        public bool? IsRandomOrder { get; set; }
        public string PapersCollection { get; set; }
    }

    /// <summary>考试场次：一场考试对一批班级</summary>
    public partial class ExamSession
    {
        public int? Id { get; set; }
        public int? ExamId { get; set; }
        public Enum_ExamMode? ExamMode { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        /// <summary>参加的班级Id，以逗号分隔</summary>
        public string ExamClassList { get; set; }
        /// <summary>场次的试卷Id，以逗号分隔（固定试卷，或按组卷方案生成的试卷）</summary>
        public string PapersCollection { get; set; }
        public int? StudentCount { get; set; }
        public string RoomName { get; set; }
        /// <summary>
        /// ExamClassObjList holds the Classe objects for the ids in ExamClassList; for example,
        /// '4,5' yields two classes.
        /// </summary>
        public System.Collections.Generic.List<Classe> ExamClassObjList { get; set; }
    }

    /// <summary>考生在一个场次中的答卷</summary>
    public partial class AnswerSheet
    {
        public int? Id { get; set; }
        public int? ExamID { get; set; }
        public int? ExamSessionID { get; set; }
        public int? UserID { get; set; }
        public int? PaperID { get; set; }
        public string PaperName { get; set; }
        public double? PaperScore { get; set; }
        public string StudentName { get; set; }
        public string PersonNumber { get; set; }
        public string TestCardNum { get; set; }
        public string IDCardNumber { get; set; }
        public string SchoolName { get; set; }
        public string ClassName { get; set; }
        public int? ClassID { get; set; }
        public Enum_Sex? Sex { get; set; }
        public string IPAddress { get; set; }
        public bool? IsOnline { get; set; }
        public DateTime? LastActiveTime { get; set; }
        /// <summary>
        /// ExamStartTime and ExamEndTime here belong to this sheet, apart from the exam's fields of
        /// the same names.
        /// </summary>
        public DateTime? ExamStartTime { get; set; }
        public DateTime? ExamEndTime { get; set; }
        public DateTime? HandInTime { get; set; }
        public bool? IsManulSubmit { get; set; }
        /// <summary>延时（秒）</summary>
        public int? TimeDelay { get; set; }
        public Enum_ExamState? ExamState { get; set; }
        public Enum_StudentState? StudentState { get; set; }
        public Enum_StudentState? CenterStudentState { get; set; }
        public double? ObjectiveScore { get; set; }
        /// <summary>
        /// Gives one PTC entry per problem type on the sheet's paper.
        /// </summary>
        public System.Collections.Generic.List<PTC> ProblemTypeCountList { get; set; }
    }

    /// <summary>答卷中一种题型的题数与每题平均分值（题数乘以它即题型总分）</summary>
    public class PTC
    {
        public string ProblemTypeName { get; set; }
        public int ProblemsCount { get; set; }
        public int ProblemTypeID { get; set; }
        /// <summary>
        /// Example: 10 problems with a ProblemScore of 2.5 make 25 points for that type.
        /// </summary>
        public double? ProblemScore { get; set; }
    }

    /// <summary>考生端的考试日志</summary>
    public class CenterExamLog
    {
        public int? Id { get; set; }
        public int? ExamSessionID { get; set; }
        public int? UserID { get; set; }
        public Enum_CenterExamLogType? Type { get; set; }
        public string Content { get; set; }
        public DateTime? Time { get; set; }
    }

    /// <summary>教师在考试中的身份（场次管理员、监考）</summary>
    public class ExamIdentityUserBindInfos
    {
        public int? Id { get; set; }
        public int? ExamID { get; set; }
        public int? UserID { get; set; }
        public Enum_ExamIdentityType? Type { get; set; }
    }
}

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>答卷中各题型已作答的题号（监考查看）</summary>
    public class SubmittedInfo
    {
        /// <summary>
        /// Pairs the answered indexes of one type with that type's total; for example, indexes 1, 2
        /// and 5 out of 8 mean 3 answered and 5 left.
        /// </summary>
        public class ProblemTypeSubmitted
        {
            public string ProblemTypeName { get; set; }
            public List<int> SubmittedProblemIndexes { get; set; }
            public int TotalProblemCountInProblemType { get; set; }
        }

        /// <summary>
        /// Declared as IEnumerable, so it may be lazy and should be read once, or copied before
        /// repeated use.
        /// </summary>
        public IEnumerable<ProblemTypeSubmitted> SubmittedProblemsInProblemType { get; set; }
    }
}

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>考场</summary>
    public partial class ExamRoom
    {
        public int? Id { get; set; }
        public int? ExamID { get; set; }
        public string RoomName { get; set; }
    }
}

namespace BELDARIO.Exam.Model
{
    /// <summary>没有操作权限</summary>
    public class UnauthorizedException : System.ApplicationException
    {
        /// <summary>
        /// Derives from ApplicationException and carries only a message.
        /// </summary>
        public UnauthorizedException(string message) : base(message) { }
    }
}

/*
 * Numeric codes for exam settings, persisted as their integer values. Several names share one
 * number, so aliases such as PaperExercise and 练习, or A and UniPaper, become the same value once
 * they are saved or filtered.
 */
using System.ComponentModel;

namespace BELDARIO.Exam.Enum
{
    /// <summary>考试方式；客户端按数值提交</summary>
    public enum Enum_ExamMode
    {
        [Description("班级考试")] 考试 = 0,
        [Description("练习")] 练习 = 1,
        [Description("练习")] PaperExercise = 1,
        [Description("中心考试")] CenterExam = 2,
        [Description("中心练习")] CenterExercise = 3,
        [Description("非技术类考试")] UNTechnical = 4,
    }

    /// <summary>考生在答卷上的状态</summary>
    public enum Enum_StudentState
    {
        /// <summary>
        /// RuleBreaking, Fraud, Cheating and 舞弊 all equal 1, so a stored 1 reads back as one value
        /// no matter which name wrote it.
        /// </summary>
        Normal = 0,
        RuleBreaking = 1,
        Fraud = 1,
        Cheating = 1,
        舞弊 = 1,
        Forbidden = 2,
    }

    /// <summary>组卷方式：A 为若干固定试卷（UniPaper），B 为组卷方案</summary>
    public enum Enum_PaperType
    {
        [Description("固定试卷")] A = 1,
        [Description("固定试卷")] UniPaper = 1,
        [Description("组卷方案")] B = 2,
        [Description("组卷方案")] SingleSolution = 2,
    }

    public enum Enum_ArrangeMentMode
    {
        StudentOrderNumber = 0,
        OneExamCenter_OneExamRoom = 1,
        EachSchoolEachSession = 2,
    }

    public enum Enum_CenterExamLogType
    {
        StudentClickExam = 0,
    }

    /// <summary>教师在一场考试中的身份</summary>
    public enum Enum_ExamIdentityType
    {
        /// <summary>
        /// Names that share a value, such as Adviser with 教育局考试管理员 and JudgeManager with AS, are
        /// the same identity once stored.
        /// </summary>
        Adviser = 0,
        /// <summary>考试的管理员（Center.SetExamAdmins 所设）</summary>
        教育局考试管理员 = 0,
        ExamSessionManager = 1,
        /// <summary>管理场次时间的技术管理员</summary>
        教育局考试技术管理员 = 1,
        Monitor = 2,
        JudgeManager = 3,
        AS = 3,
        ExamManager = 4,
        ExamCreator = 5,
    }
}

namespace BELDARIO.Exam.Enum
{
    /// <summary>组卷方案的类型</summary>
    public enum Enum_PaperParamType
    {
        /// <summary>
        /// Professional and ProfessionalType share one value, as do Normal and NormalType; Quick
        /// has no alias.
        /// </summary>
        [Description("专业组卷")] Professional = 1,
        [Description("专业组卷")] ProfessionalType = 1,
        [Description("普通组卷")] Normal = 2,
        [Description("普通组卷")] NormalType = 2,
        [Description("快速组卷")] Quick = 3,
    }
}

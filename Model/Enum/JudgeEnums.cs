/*
 * Codes for how an exam is marked, how far marking has gone, who marks and which scoring round
 * applies. Each enum gives several alias names to one number, and the aliases share their
 * Description text, so whichever alias is saved, it reads back by value only.
 */
using System.ComponentModel;

namespace BELDARIO.Exam.Enum
{
    /// <summary>批阅方式：整份批阅（一人阅一份答卷）或分题批阅（答题分批分发，两人各评一次，不一致交专家）</summary>
    public enum Enum_JudgeMode
    {
        [Description("全部")] All = 0,
        [Description("整份批阅")] ByHand = 1,
        [Description("整份批阅")] Proficient = 1,
        [Description("整份批阅")] NOT_FOR_PROFESSIONAL = 1,
        [Description("整份批阅")] SINGLEJUDGE = 1,
        [Description("整份批阅")] Anonymity = 1,
        [Description("整份批阅")] Manual = 1,
        [Description("分题批阅")] Mix = 2,
        [Description("分题批阅")] Professional = 2,
        [Description("分题批阅")] FOR_PROFESSIONAL = 2,
        [Description("分题批阅")] PROFESSIONAL = 2,
        [Description("分题批阅")] Flosfer = 2,
        [Description("分题批阅")] Computer = 2,
        [Description("自由批阅")] AllConvenience = 3,
    }

    /// <summary>考试的批阅状态</summary>
    public enum Enum_ExamJudgeState
    {
        /// <summary>
        /// Values jump from 0 to 4, so 1 to 3 have no name here; a stored 1 to 3 would still
        /// convert through Enum.ToObject in DBHelper.FromDb into an unnamed value.
        /// </summary>
        [Description("未开始批阅")] None = 0,
        [Description("未开始批阅")] NOT_READY_JUDGING = 0,
        [Description("准备批阅")] Start = 4,
        [Description("准备批阅")] Judging = 4,
        [Description("准备批阅")] 批阅中 = 4,
        [Description("批阅中")] OpenNetAmbiguous = 5,
        [Description("批阅中")] OPEN_JUDGE_SUBJECT = 5,
        [Description("批阅中")] JudgeUnderWay = 5,
        /// <summary>
        /// Stop shares 5 with the in-progress names, so it is equal to JudgeUnderWay when stored or
        /// compared.
        /// </summary>
        [Description("批阅中")] Stop = 5,
        [Description("批阅中")] Processing = 5,
        [Description("批阅结束")] CLOSE_JUDGE = 6,
        [Description("批阅结束")] JudgeFinished = 6,
        [Description("批阅结束")] End = 6,
        [Description("批阅结束")] JudgementCompleted = 6,
        [Description("批阅结束")] JudgeCompleted = 6,
    }

    /// <summary>阅卷教师的身份：阅卷教师、组长、专家</summary>
    public enum Enum_JudgerType
    {
        [Description("阅卷教师")] Judger = 1,
        [Description("阅卷教师")] Priority = 1,
        [Description("阅卷教师")] JudgerFollower = 1,
        [Description("组长")] GroupLeader = 2,
        [Description("组长")] Reviewer = 2,
        [Description("专家")] Expert = 3,
        [Description("专家")] ProficientJudger = 3,
        [Description("专家")] SeniorJudger = 3,
    }

    /// <summary>分题批阅中的第几次评分；第三次为专家终评</summary>
    public enum Enum_JudgeTimes
    {
        None = 0,
        FIRSTTIME = 1,
        SECONDTIME = 2,
        THIRDTIME = 3,
    }

    /// <summary>答卷的批阅状态</summary>
    public enum Enum_PaperJudgeState
    {
        /// <summary>
        /// Paper states use 0 to 2 and are a separate scale from the exam-level
        /// Enum_ExamJudgeState, which uses 0 and 4 to 6.
        /// </summary>
        [Description("未批阅")] NotJudged = 0,
        [Description("批阅中")] Judging = 1,
        [Description("已批阅")] Judged = 2,
    }
}

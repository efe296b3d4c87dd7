/*
 * Codes for grouped judging: who scores, which page handles a disputed item, why it was disputed,
 * and where the final score came from.
 */
using System.ComponentModel;

namespace BELDARIO.Exam.Enum
{
    /// <summary>分组批阅中评分者的身份，与 Enum_JudgerType 同值</summary>
    public enum JudgerType
    {
        JudgerOfJudgeGroup = 1,
        JGroupLeader = 2,
        Proficienter = 3,
    }

    /// <summary>处理争议的业务，数值即 JudgeDetail2.aspx 的页面类型</summary>
    public enum BussinessType
    {
        GroupLeaderProcessAmbiguousDetails = 600801,
        ProficientProcessAmbiguousDetails = 900104,
    }

    /// <summary>争议的成因</summary>
    public enum Enum_AdoptedCause
    {
        [Description("初评分差超过争议比例")] Round1Diff = 1,
    }

    /// <summary>最终得分的来由</summary>
    public enum Enum_AdoptedFinalscoreCause
    {
        /// <summary>
        /// Values 1 to 3 follow the escalation order: first-round average, then group leader, then
        /// expert.
        /// </summary>
        [Description("初评平均")] Round1Average = 1,
        [Description("组长仲裁")] GroupLeader = 2,
        [Description("专家终评")] Proficient = 3,
    }
}

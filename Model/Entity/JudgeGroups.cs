/*
 * Group judging: the minimum number of judges per item in round one, how a disputed item's score
 * was adopted, and display lists for groups. It also covers member progress, the items a member,
 * leader or expert is working on, and a progress summary for an exam or a group.
 */
using System.Collections.Generic;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>分组批阅的设置：第一轮每道答题至少由几位组员评分</summary>
    public partial class Exams
    {
        /// <summary>
        /// Example: 2 means every item gets at least two member scores in the first round.
        /// </summary>
        public int? LeastNumberOfJudgersPerASD { get; set; }
    }

    /// <summary>分组批阅的答题记录：NoAmbiguous 为初评一致；ReviewerID 组长、SpecialistID 专家</summary>
    public partial class AmbiguousDetails
    {
        public int? JudgeGroupID { get; set; }
        public bool? NoAmbiguous { get; set; }
        public int? ReviewerID { get; set; }
        public int? SpecialistID { get; set; }
        /// <summary>
        /// AdoptedDiffSource, AdoptedCause and AdoptedFinalscoreCause record which score was taken
        /// and why.
        /// </summary>
        public string AdoptedDiffSource { get; set; }
        public Enum_AdoptedCause? AdoptedCause { get; set; }
        public Enum_AdoptedFinalscoreCause? AdoptedFinalscoreCause { get; set; }
    }

    public partial class AnswerSheetDetail
    {
        /// <summary>
        /// A read-only alias of ProblemID with no setter, so a mapper that writes by property name
        /// cannot set it.
        /// </summary>
        public int? ProbId { get { return ProblemID; } }
    }

    public partial class JudgeGroup
    {
        public List<KPInfo_JG> KpInfos { get; set; }
        public List<UserInfo_JG> UserInfos { get; set; }
    }

    public class UserInfo_JG
    {
        public int UserID { get; set; }
        public string UserNameAndRealName { get; set; }
    }

    /// <summary>组员与其第一轮完成/分到的任务数、所在单位、是否在线</summary>
    public class JudgeGroupAndUserBindinfos
    {
        public int UserID { get; set; }
        public string RealName { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// DoneASD out of AllocatedTotalASD gives the member's round-one progress, for example 15
        /// of 20.
        /// </summary>
        public int DoneASD { get; set; }
        public int AllocatedTotalASD { get; set; }
        public string ComGroupName { get; set; }
        public bool IsOnline { get; set; }
    }

    /// <summary>组员正在批阅的答题：GotOnLast 为上次已抽到；JudgeDetailID 为其评分行</summary>
    public class JGroupMemberJudingASD
    {
        public int ASDID { get; set; }
        /// <summary>
        /// GotOnLast is nullable, so it has three states: true, false or not set.
        /// </summary>
        public bool? GotOnLast { get; set; }
        public int TotalTimesOfJudgeOnRound1 { get; set; }
        public int JudgeDetailID { get; set; }
    }

    public class JGroupLeaderJudingASD
    {
        public int ASDID { get; set; }
        public int? AmbiguousDetailsID { get; set; }
        public bool? GotOnLast { get; set; }
        /// <summary>
        /// IamArbiter is set per item for the current leader, apart from the exam-wide
        /// ProficientIsArbiter.
        /// </summary>
        public bool IamArbiter { get; set; }
    }

    public class ProficientJudingASD
    {
        public int ASDID { get; set; }
        public int? AmbiguousDetailsID { get; set; }
        public bool? GotOnLast { get; set; }
    }
}

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>
    /// 分组批阅进度（一场考试或一个评卷组）：每道答题处于一种状态——已定分（初评一致、组长仲裁、专家终评）、批阅中（第一轮已分出未评满、
    /// 待组长复评、待专家终评）或未分出（Remainder）；争议数为第一轮评分不一致的答题（其中交专家的为复评争议）。百分比相对 TotalASDByTeacher
    /// </summary>
    public class JudgeProgressSumaryViewModel
    {
        /// <summary>
        /// Example: a TotalASDByTeacher of 200 with CoundOfJudged 50, CoundOfJudging 30 and
        /// Remainder 120 gives shares of 25%, 15% and 60%. Because every item is in exactly one of
        /// these states, the three counts add up to the total.
        /// </summary>
        public int TotalASDByTeacher { get; set; }
        /// <summary>
        /// CoundOfJudged splits into the normal-group, leader and expert counts below, and
        /// CoundOfJudging splits the same way.
        /// </summary>
        public int CoundOfJudged { get; set; }
        public double CoundOfJudgedPercent { get; set; }
        public int CoundOfJudged_NomalJGroup { get; set; }
        public int CoundOfJudged_JGroupLeader { get; set; }
        public int CoundOfJudged_Proficient { get; set; }
        public int CountOfAmbiguous { get; set; }
        public double CountOfAmbiguousPercent { get; set; }
        /// <summary>
        /// CountOfAmbiguous_ReTrial counts the disputed items that were sent to an expert.
        /// </summary>
        public int CountOfAmbiguous_FirstTrial { get; set; }
        public int CountOfAmbiguous_ReTrial { get; set; }
        public int CoundOfJudging { get; set; }
        public double CoundOfJudgingPercent { get; set; }
        public int CoundOfJudging_NomalJGroup { get; set; }
        public int CoundOfJudging_JGroupLeader { get; set; }
        public int CoundOfJudging_Proficient { get; set; }
        public int Remainder { get; set; }
        public double RemainderPercent { get; set; }
        public List<string> KpNames { get; set; }
        /// <summary>考试：阅卷管理员；评卷组：组长</summary>
        public List<string> UserNames { get; set; }
        public List<string> RealNames { get; set; }
        public string UserNameAndRealNames { get; set; }
    }
}

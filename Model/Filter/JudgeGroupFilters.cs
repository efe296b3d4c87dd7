/*
 * Conditions for listing disputed items and judging groups; null properties stay out of the query.
 */
namespace BELDARIO.Exam.Model.Filter
{
    /// <summary>争议列表的条件：NoAmbiguousIsNull 为 true 时只列真正有争议的</summary>
    public class Filter_AmbiguousDetails
    {
        public bool? IsInExpertPool { get; set; }
        public int? JudgeGroupID { get; set; }
        public bool? NoAmbiguousIsNull { get; set; }
    }

    public class Filter_JudgeGroup
    {
        public int? ExamID { get; set; }
    }
}

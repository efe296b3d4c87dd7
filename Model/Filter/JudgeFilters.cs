/*
 * Extra conditions used by the marking pages, added as partial parts to filters declared
 * elsewhere.
 */
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Filter
{
    public partial class Filter_Exam
    {
        public Enum_ExamJudgeState? JudgeState { get; set; }
        public System.Collections.Generic.List<int> IDs { get; set; }
        /// <summary>
        /// Shares storage with ExamEndTime: setting either sets both, and both are read as separate
        /// filter properties.
        /// </summary>
        public System.DateTime? ExamEndTimeLessThan { get { return ExamEndTime; } set { ExamEndTime = value; } }
    }

    public partial class Filter_TeacherUsers
    {
        public Enum_UserType? Type_NE { get; set; }
    }

    public partial class Filter_AnswerSheet
    {
        public System.Collections.Generic.List<int> Ids { get; set; }
        public Enum_PaperJudgeState? PaperJudgeState { get; set; }
    }
}

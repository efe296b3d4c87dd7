/*
 * Holds a problem type with its name, how answers are entered (text or file) and its default judge
 * type.
 */
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    public class ProblemType
    {
        public int? Id { get; set; }
        public string Name { get; set; }
        public Enum_InputType? InputType { get; set; }
        public Enum_JudgeType? DefaultJudgeType { get; set; }
    }
}

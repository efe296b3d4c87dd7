/*
 * Declares a single exam status value, Judging, fixed at 4.
 */
namespace BELDARIO.Exam.Enum
{
    /// <summary>阅卷教师看到的考试状态</summary>
    public enum Enum_ExamStatus
    {
        Judging = 4,
    }
}

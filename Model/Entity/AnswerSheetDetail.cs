/*
 * One answered problem on an answer sheet. Objective answers are kept as text and as an array, and
 * subjective answers as uploaded file bytes with their file type and name. The awarded Score sits
 * beside the problem's full ProblemScore; other declarations of the class add the reference answer
 * and ProbId.
 */
namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>答卷的一题：题号、分值、考生的文字答案或上传的答案文件、得分</summary>
    public partial class AnswerSheetDetail
    {
        public int? Id { get; set; }
        public int? AnswerSheetID { get; set; }
        public int? ProblemID { get; set; }
        public int? ProblemIndex { get; set; }
        public int? ProblemTypeID { get; set; }
        public bool? IsObject { get; set; }
        public double? ProblemScore { get; set; }
        public double? Score { get; set; }
        public string StudentObjectAnswer { get; set; }
        public string[] StudentObjectAnswerArr { get; set; }
        public byte[] StudentSubjectAnswer { get; set; }
        public string StudentSubjectFileType { get; set; }
        public string StudentSubjectFileName { get; set; }
        public Problem ProblemInfo { get; set; }
    }
}

/*
 * Looks up an exam by id and returns its name.
 */
namespace BELDARIO.Exam.BLL
{
    public partial class ExamBLL
    {
        public string GetExamName(int examId)
        {
            return dal.Retrieve(examId).ExamName;
        }
    }
}

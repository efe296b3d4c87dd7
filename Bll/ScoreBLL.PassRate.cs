/*
 * Computes an exam's pass rate from answer sheets at OnExamination or a later state. Sheets are
 * grouped by user, and each user counts once with their best objective score; a missing score
 * counts as 0.
 */
using System.Linq;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;

namespace BELDARIO.Exam.BLL
{
    public partial class ScoreBLL
    {
        /// <summary>及格率：得分不低于 passScore 的答卷占考生的比例；exceptAbsent 时只计参加了考试的考生</summary>
        public double CalculatePassRate(int examId, double passScore, bool exceptAbsent)
        {
            var sheets = new EntityDAL<AnswerSheet>().Retrieve(new { ExamID = examId, ExamState_GE = Enum_ExamState.OnExamination }).GroupBy(x => x.UserID).Select(g => g.Max(x => x.ObjectiveScore ?? 0)).ToList();
            var total = exceptAbsent ? sheets.Count : new EntityDAL<ExamStudent>().Count(new { ExamID = examId });
            // Example: 30 registered, 25 sat and 20 passed gives 20/25 = 0.8 with exceptAbsent, or
            // 20/30 ≈ 0.667 without it. An empty denominator gives 0.
            return total == 0 ? 0 : (double)sheets.Count(x => x >= passScore) / total;
        }
    }
}

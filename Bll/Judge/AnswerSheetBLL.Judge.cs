/*
 * Builds exam statistics and score totals for answer sheets. CountPerson picks one count by scope
 * from the sheets that need manual judging. CalculateSheetScore adds up a sheet's detail scores
 * into objective, subjective and total. CopyScore first writes the settled scores of grouped
 * judging into the details, then reruns that sum for every submitted sheet, so it only gives full
 * results once final scoring is done.
 */
using System.Linq;
using BELDARIO.Exam.BLL.Judge.Controller;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using DataAdapter;

namespace BELDARIO.Exam.BLL
{
    public partial class AnswerSheetBLL
    {
        public enum StaticsScope
        {
            /// <summary>考试要人工批阅的主观题数（专家为 -1）</summary>
            ALLCOUNTOFTHISEXAM,
            /// <summary>其中已分出的（已定分或在阅卷教师手中）</summary>
            ONEEXAMEXAMINEE_HASALREADYJUDGEDSHEET,
            /// <summary>分给当前用户的答卷份数（专家为 -1）</summary>
            Mine,
            MineJudged,
            /// <summary>考试要人工批阅的答卷份数</summary>
            ALL,
            DONE_JUDGE,
        }

        public void CountPerson(int examId, StaticsScope scope, ref int count)
        {
            // Experts get -1 for ALLCOUNTOFTHISEXAM and Mine. Every other scope is counted the
            // same way for them.
            var expert = new JudgeExamBLL(CurrentUserId).IsExpert(examId);
            var list = JudgeExamBLL.JudgeSheets(examId);
            switch (scope)
            {
                case StaticsScope.ALLCOUNTOFTHISEXAM:
                    count = expert ? -1 : JudgeExamBLL.SubjectDetails(list).Count;
                    break;
                case StaticsScope.ONEEXAMEXAMINEE_HASALREADYJUDGEDSHEET:
                    // Details whose first scoring is still in the distributor queue have not been
                    // handed out yet. Waiting is 0 when there is no queue, so then every detail
                    // counts. Example: 120 details with 30 first-round tasks left gives 90.
                    count = JudgeExamBLL.SubjectDetails(list).Count - Distributor.Waiting(examId);
                    break;
                case StaticsScope.Mine:
                    var mine = new EntityDAL<JudgerAllocate>().Retrieve(new { ExamID = examId, UserID = CurrentUserId }).FirstOrDefault();
                    // A set TaskSize wins. Otherwise the count is the number of sheets already
                    // assigned to the user.
                    count = expert ? -1 : mine != null && mine.TaskSize.HasValue ? mine.TaskSize.Value : list.Count(x => x.JudgerID == CurrentUserId);
                    break;
                case StaticsScope.MineJudged:
                    count = list.Count(x => x.JudgerID == CurrentUserId && x.PaperJudgeState == Enum_PaperJudgeState.Judged);
                    break;
                case StaticsScope.ALL:
                    count = list.Count;
                    break;
                case StaticsScope.DONE_JUDGE:
                    count = list.Count(x => x.PaperJudgeState == Enum_PaperJudgeState.Judged);
                    break;
            }
        }

        public void Retrieve(Filter_AnswerSheet filter, int rowsPerPage, int pageNum, ref DataList<AnswerSheet> list)
        {
            int count;
            list = new DataList<AnswerSheet>();
            // Ids is turned into an array only when it is present.
            list.data.rows = dal.Retrieve(new { Id_IN = filter.Ids == null ? null : filter.Ids.ToArray(), filter.PaperJudgeState }, null, rowsPerPage, pageNum, out count);
            list.count = count;
        }

        /// <summary>答卷的客观题、主观题得分与总分</summary>
        public void CalculateTotalScore(int examId)
        {
            foreach (var sheet in dal.Retrieve(new { ExamID = examId, ExamState = Enum_ExamState.Submitted }))
                CalculateSheetScore(sheet.Id.Value);
        }

        /// <summary>一份答卷的客观题、主观题得分与总分</summary>
        internal void CalculateSheetScore(int sheetId)
        {
            var list = details.Retrieve(new { AnswerSheetID = sheetId });
            // A detail with no score adds 0, so a partly judged sheet still gets totals. Example:
            // objective scores 30 and 10, and subjective scores 25 and unscored, give 40, 25 and
            // 65.
            var objective = list.Where(x => x.IsObject == true).Sum(x => x.Score ?? 0);
            var subjective = list.Where(x => x.IsObject != true).Sum(x => x.Score ?? 0);
            dal.Update(new AnswerSheet { Id = sheetId, ObjectiveScore = objective, SubjectiveScore = subjective, TotalScore = objective + subjective });
        }

        /// <summary>分组批阅定下的分数写入答题，再算各答卷的主观题得分与总分</summary>
        public void CopyScore(int examId)
        {
            // Copies only settled rows, meaning FinalScore is set and is not equal to
            // ExtendForException.UNDONE.
            foreach (var a in new EntityDAL<AmbiguousDetails>().Retrieve(new { ExamID = examId, FinalScore_IsNull = false }).Where(a => a.FinalScore != ExtendForException.UNDONE))
                details.Update(new AnswerSheetDetail { Id = a.AnswerSheetDetailID, Score = a.FinalScore });
            CalculateTotalScore(examId);
        }
    }

    /// <summary>批阅结束后的成绩分析</summary>
    public static class ScoreAnalysis
    {
        /// <summary>各知识点的得分统计</summary>
        public static void Analysis(int examId)
        {
            new ExamBLL().ExecKpStatistics(examId);
        }
    }
}

/*
 * Stores judges' scores on answer details and works out sheet states and statistics from them.
 * Each judgement is saved as a JudgeDetail for the current user. Whole-sheet judging settles the
 * score at once. Per-item judging waits for two scores and averages them when they agree within
 * the exam's threshold; otherwise it queues the item for an expert, whose score settles it.
 * SetScore is the shared step: it writes a detail's score and marks its sheet Judged once no
 * subjective detail is left without a score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.BLL.Judge.Controller;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using DataAdapter;

namespace BELDARIO.Exam.BLL
{
    public partial class AnswerSheetDetailsBLL
    {
        public enum staticsScope
        {
            AutoTotal, AutoDone, ManualTotal, ManualDone,
            /// <summary>
            /// The upper-case names are aliases with the same values as AutoTotal and AutoDone.
            /// </summary>
            AUTO_TOTAL = AutoTotal, AUTO_DONE = AutoDone,
        }

        private static readonly EntityDAL<AnswerSheetDetail> details = new EntityDAL<AnswerSheetDetail>();
        private static readonly EntityDAL<JudgeDetail> judges = new EntityDAL<JudgeDetail>();

        /// <summary>答题带试题（内容解到 tempDir）与参考答案</summary>
        private static List<AnswerSheetDetail> WithProblems(List<AnswerSheetDetail> list, string tempDir)
        {
            // Each detail loads its problem one at a time, unpacking the content into tempDir, and
            // takes the reference answer from it.
            foreach (var d in list)
            {
                Problem p;
                new ProblemBLL().RetrieveDetail(d.ProblemID.Value, out p, tempDir);
                d.ProblemInfo = p;
                d.ObjectProbAnswer = p.Answer;
            }
            return list;
        }

        /// <summary>答卷中的主观题</summary>
        public void Retrive(int sheetId, Enum_JudgeMode mode, ref DataList<AnswerSheetDetail> list, string tempDir, int start)
        {
            // Returns only the sheet's subjective details, in ProblemIndex order.
            list = DataList.FromList(WithProblems(details.Retrieve(new { AnswerSheetID = sheetId, IsObject = false }, null, "\"ProblemIndex\""), tempDir));
        }

        public void RetrieveOnProfessional(List<AnswerDetail> ids, ref DataList<AnswerSheetDetail> list, string tempDir)
        {
            list = DataList.FromList(WithProblems(details.Retrieve(new { Id_IN = ids.Select(x => x.ID).ToArray() }), tempDir));
        }

        public void Retrive(int id, out AnswerSheetDetail detail)
        {
            detail = details.Retrieve(id);
        }

        private void Save(JudgeDetail d)
        {
            d.JudgerID = CurrentUserId;
            d.JudgeTime = DateTime.Now;
            // The problem id is read from the stored detail, so the caller only has to supply
            // AnswerSheetDetailID, Score and JudgeTimes.
            d.ProbID = details.Retrieve(d.AnswerSheetDetailID.Value).ProblemID;
            judges.Create(d);
        }

        /// <summary>定分，主观题都有分时答卷批阅完毕</summary>
        internal static void SetScore(int detailId, double score)
        {
            details.Update(new AnswerSheetDetail { Id = detailId, Score = score });
            var sheetId = details.Retrieve(detailId).AnswerSheetID.Value;
            // Counts the sheet's subjective details that still have no score. Zero marks the sheet
            // Judged; any other count sets or keeps it at Judging.
            var done = details.Count(new { AnswerSheetID = sheetId, IsObject = false, Score_IsNull = true }) == 0;
            new EntityDAL<AnswerSheet>().Update(new AnswerSheet { Id = sheetId, PaperJudgeState = done ? Enum_PaperJudgeState.Judged : Enum_PaperJudgeState.Judging });
        }

        /// <summary>整份批阅：一次评分即定分，答卷的得分随之更新</summary>
        public void Judge(JudgeDetail d)
        {
            d.JudgeTimes = Enum_JudgeTimes.FIRSTTIME;
            Save(d);
            SetScore(d.AnswerSheetDetailID.Value, d.Score.Value);
            // Recomputes the sheet totals right away. The per-item path does not recompute totals
            // here.
            new AnswerSheetBLL(CurrentUserId).CalculateSheetScore(details.Retrieve(d.AnswerSheetDetailID.Value).AnswerSheetID.Value);
        }

        /// <summary>分题批阅：两次评分相差不超过考试的争议比例时取平均定分，否则等待专家终评；专家的评分即定分</summary>
        public void JudgeOnProfessional_New0830(JudgeDetail d)
        {
            Save(d);
            var id = d.AnswerSheetDetailID.Value;
            // A third scoring comes from an expert and is final.
            if (d.JudgeTimes == Enum_JudgeTimes.THIRDTIME)
            {
                SetScore(id, d.Score.Value);
                return;
            }
            // The order of the two scores does not matter, since only their difference and their
            // mean are used.
            var scores = judges.Retrieve(new { AnswerSheetDetailID = id, JudgeTimes_IN = new[] { Enum_JudgeTimes.FIRSTTIME, Enum_JudgeTimes.SECONDTIME } }).Select(x => x.Score.Value).ToList();
            // With only one scoring so far, the detail waits for the second.
            if (scores.Count < 2) return;
            var detail = details.Retrieve(id);
            var sheet = new EntityDAL<AnswerSheet>().Retrieve(detail.AnswerSheetID.Value);
            var rate = new EntityDAL<Exams>().Retrieve(sheet.ExamID.Value).ThreSholdRate ?? 0;
            // The allowed gap is the exam's rate times the item's full score. Example: rate 0.2 on
            // a 10-point item allows a gap of 2, so scores 6 and 8 settle at 7, while 5 and 8 go
            // to the expert queue. A missing rate counts as 0, so any difference goes to the
            // expert.
            if (Math.Abs(scores[0] - scores[1]) > rate * (detail.ProblemScore ?? 0)) ProfessionalTaskData.Add(sheet.ExamID.Value, id);
            else SetScore(id, (scores[0] + scores[1]) / 2);
        }

        /// <summary>考试中客观题、主观题的总数与已评数（缺考的答卷不计）</summary>
        public Dictionary<staticsScope, int> Retrieve(int examId)
        {
            // Only sheets whose ExamState is OnExamination or later are counted.
            var ids = new EntityDAL<AnswerSheet>().Retrieve(new { ExamID = examId, ExamState_GE = Enum_ExamState.OnExamination }).Select(x => x.Id.Value).ToArray();
            var list = details.Retrieve(new { AnswerSheetID_IN = ids });
            return new Dictionary<staticsScope, int>
            {
                { staticsScope.AutoTotal, list.Count(x => x.IsObject == true) }, { staticsScope.AutoDone, list.Count(x => x.IsObject == true && x.Score.HasValue) },
                { staticsScope.ManualTotal, list.Count(x => x.IsObject != true) }, { staticsScope.ManualDone, list.Count(x => x.IsObject != true && x.Score.HasValue) },
            };
        }

        /// <summary>考试中该题型一题的最高分值</summary>
        public double GetMRQFullScore(int examId, int problemTypeId)
        {
            var ids = new EntityDAL<AnswerSheet>().Retrieve(new { ExamID = examId }).Select(x => x.Id.Value).ToArray();
            // DefaultIfEmpty makes the result 0 when the exam has no detail of that type, instead
            // of Max throwing.
            return details.Retrieve(new { AnswerSheetID_IN = ids, ProblemTypeID = problemTypeId }).Select(x => x.ProblemScore ?? 0).DefaultIfEmpty(0).Max();
        }

        public bool TheExamJudgeCompleted(int examId)
        {
            return JudgeExamBLL.SubjectDetails(JudgeExamBLL.JudgeSheets(examId)).All(x => x.Score.HasValue);
        }

        public void Update(Exams exam)
        {
            new EntityDAL<Exams>().Update(exam);
        }

        private static List<AnswerSheetDetail> Objectives(int examId)
        {
            var ids = new EntityDAL<AnswerSheet>().Retrieve(new { ExamID = examId, ExamState = Enum_ExamState.Submitted }).Select(x => x.Id.Value).ToArray();
            return details.Retrieve(new { AnswerSheetID_IN = ids, IsObject = true });
        }

        /// <summary>评还没有分的客观题：与标准答案一致得满分</summary>
        public void JudgeObjectieves(int examId)
        {
            // Only unscored objective details of submitted sheets are judged, so a rerun leaves
            // earlier scores alone. ReJudgeObject clears them first when a full rescore is wanted.
            var list = Objectives(examId).Where(x => !x.Score.HasValue).ToList();
            // Problems are fetched once for all distinct ids and then looked up by id inside the
            // loop.
            var problems = new EntityDAL<Problem>().Retrieve(new { Id_IN = list.Select(x => x.ProblemID.Value).Distinct().ToArray() }).ToDictionary(p => p.Id.Value);
            foreach (var d in list)
            {
                var right = AnswerSheetBLL.Right(d, problems[d.ProblemID.Value]);
                // Scoring is all or nothing: a right answer gets the detail's ProblemScore, and
                // anything else gets 0.
                details.Update(new AnswerSheetDetail { Id = d.Id, Score = right ? d.ProblemScore : 0 });
            }
        }

        /// <summary>未作答的主观题记零分</summary>
        public void SetZeroScoreOnNoAnswer(int examId)
        {
            // Unanswered means there is neither objective answer text nor a subjective answer.
            // Scores go through SetScore so the sheet states are updated too.
            foreach (var d in JudgeExamBLL.SubjectDetails(JudgeExamBLL.JudgeSheets(examId)).Where(x => !JudgeExamBLL.Answered(x) && !x.Score.HasValue))
                SetScore(d.Id.Value, 0);
        }

        /// <summary>清除客观题的分数，以便重新评分</summary>
        public void ReJudgeObject(int examId)
        {
            // One statement sets the score to null for every objective detail of the submitted
            // sheets. The id array is bound as @p0.
            DBHelper.Execute("UPDATE \"AnswerSheetDetail\" SET \"Score\" = NULL WHERE \"Id\" = ANY(@p0)", Objectives(examId).Select(x => x.Id.Value).ToArray());
        }
    }
}

/*
 * Query side of ScoreBLL: pages of ended exams, pages of answer sheets narrowed by the sheet
 * filter and tagged with score levels and sub-score pass flags, and Excel exports built on that
 * same sheet query. All sheet reads go through the shared sheets field. The exports reuse the
 * paged Retrieve through All, with page size 0 and page 1. ExportCertificate then keeps only
 * sheets that meet the exam's pass score and are not marked as cheating.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using DataAdapter;

namespace BELDARIO.Exam.BLL
{
    /// <summary>成绩查询：结束的考试、答卷及其等级、单科合格，导出成绩与合格证</summary>
    public partial class ScoreBLL
    {
        /// <summary>
        /// AssignTime sorts sheets by Id. TestNumberASC sorts by test card number, with Id as the
        /// tie-break.
        /// </summary>
        public enum Enum_Sort { AssignTime, TestNumberASC }

        /// <summary>
        /// Shared by every query and export of ScoreBLL in this class.
        /// </summary>
        private readonly EntityDAL<AnswerSheet> sheets = new EntityDAL<AnswerSheet>();

        /// <summary>在 filter.ExamEndTime 之前结束的考试一页，未批阅的批阅状态为 None</summary>
        public void Retrieve(Filter_Exam filter, int pageSize, int pageNum, ExamBLL.SortOrder order, out DataList<Exams> list, string fields)
        {
            int count;
            // Selects exams ending at or before filter.ExamEndTime. ByExamName sorts by name,
            // ascending. ByExamStartTime sorts by start time, newest first. Any other order falls
            // back to end time, newest first.
            var rows = new EntityDAL<Exams>().Retrieve(new { ExamEndTime_LE = filter.ExamEndTime }, null, pageSize, pageNum, out count,
                order == ExamBLL.SortOrder.ByExamName ? "\"ExamName\"" : order == ExamBLL.SortOrder.ByExamStartTime ? "\"ExamStartTime\" DESC" : "\"ExamEndTime\" DESC");
            // Exams that have not been judged get None, so rows on this page never carry a null
            // JudgeState.
            rows.ForEach(x => x.JudgeState = x.JudgeState ?? Enum_ExamJudgeState.None);
            list = new DataList<Exams> { count = count };
            list.data.rows = rows;
        }

        public void Retrieve(Filter_AnswerSheet filter, int pageSize, int pageNum, Enum_Sort sort, out DataList<AnswerSheet> list)
        {
            int count;
            // An end-time filter becomes the id list of exams ended by then. Without one,
            // ExamID_IN stays null; if no exam has ended, it is an empty array instead.
            var ended = filter.ExamEndTime_LE.HasValue ? new EntityDAL<Exams>().Retrieve(new { ExamEndTime_LE = filter.ExamEndTime_LE }).Select(x => x.Id.Value).ToArray() : null;
            var rows = sheets.Retrieve(new
            {
                Id_IN = filter.Ids == null ? null : filter.Ids.ToArray(),
                filter.ExamID,
                ExamID_IN = ended,
                filter.UserID,
                filter.UserID_NE,
                UserID_IsNull = filter.UserId_IsNull,
                filter.ExamState_GE,
                ClassID_IN = filter.StudentClass == null ? null : filter.StudentClass.ToArray(),
            }, new { StudentName_MM = filter.StudentName }, pageSize, pageNum, out count, sort == Enum_Sort.TestNumberASC ? "\"TestCardNum\", \"Id\"" : "\"Id\"");
            // Levels and sub-score flags are computed for the returned page only.
            WithLevels(rows);
            list = new DataList<AnswerSheet> { count = count };
            list.data.rows = rows;
        }

        /// <summary>各答卷的成绩等级（统计的优秀、良好、及格分数线）与最新一次导入的单科成绩是否合格</summary>
        private static void WithLevels(List<AnswerSheet> rows)
        {
            // The three lines are rates, fractions of the paper score, and are read once per call.
            double excellent = ScoreStaticsBLL.Line(SystemSettingsBLL.Enum_Key.ThresholdValueForExcellent), well = ScoreStaticsBLL.Line(SystemSettingsBLL.Enum_Key.ThresholdValueForWell), fail = ScoreStaticsBLL.Line(SystemSettingsBLL.Enum_Key.ThresholdValueForFail);
            // One query fetches the sub-scores for every sheet on the page; sheets without an ID
            // card number are skipped.
            var subs = new SubScoreBLL().RetrieveStudentByIDCards(rows.Select(x => x.IDCardNumber).Where(x => x != null)).ToList();
            foreach (var s in rows)
            {
                // The rate is the score over the paper score, with 100 as full marks when
                // PaperScore is missing or zero. Example: 72 out of 120 gives 0.6, which is Pass
                // if the fail line is 0.6 and the well line is higher.
                var rate = TakenSheets.Score(s) / (s.PaperScore > 0 ? s.PaperScore.Value : 100);
                s.ScoreLevel = rate >= excellent ? Enum_ScoreLevels.Excellent : rate >= well ? Enum_ScoreLevels.Good : rate >= fail ? Enum_ScoreLevels.Pass : Enum_ScoreLevels.Fail;
                // The same ID card can have several imports; the one with the highest Id wins.
                // With no import, SubPassed keeps its stored value.
                var sub = subs.Where(x => x.IdCardNumber == s.IDCardNumber).OrderByDescending(x => x.Id).FirstOrDefault();
                s.SubPassed = sub == null ? s.SubPassed : sub.Passed;
            }
        }

        /// <summary>参加考试的班级</summary>
        public void GetClassesFromExamSession(int examId, out List<Classe> list)
        {
            // Distinct class ids of every sheet in the exam. No exam-state filter is applied, so
            // classes of absent students are included.
            var ids = sheets.Retrieve(new { ExamID = examId }).Where(x => x.ClassID.HasValue).Select(x => x.ClassID.Value).Distinct().ToArray();
            list = new EntityDAL<Classe>().Retrieve(new { Id_IN = ids });
        }

        private List<AnswerSheet> All(Filter_AnswerSheet filter)
        {
            DataList<AnswerSheet> list;
            Retrieve(filter, 0, 1, Enum_Sort.TestNumberASC, out list);
            return list.data.rows;
        }

        public void ExportScores(int examId, Filter_AnswerSheet filter, out List<AnswerSheet> list, string folder, out string fullFileName)
        {
            list = All(filter);
            // The level column shows 缺考 for sheets that never reached OnExamination; otherwise it
            // shows the description of the level set by WithLevels.
            fullFileName = ExportExcel.Write(Path.Combine(folder, examId + "_成绩.xlsx"), new[] { "准考证号", "姓名", "班级", "客观题", "主观题", "总分", "等级" },
                list.Select(x => new[] { x.TestCardNum, x.StudentName, x.ClassName, x.ObjectiveScore.ToString(), x.SubjectiveScore.ToString(), x.TotalScore.ToString(), x.ExamState < Enum_ExamState.OnExamination ? "缺考" : EnumDescription.ToDescription(x.ScoreLevel) }));
        }

        /// <summary>合格证名单：成绩达到考试及格线且未舞弊的考生</summary>
        public void ExportCertificate(Filter_AnswerSheet filter, out List<AnswerSheet> list, string folder, out string fullFileName)
        {
            // filter.ExamID must be set, since its Value is read directly.
            var exam = new EntityDAL<Exams>().Retrieve(filter.ExamID.Value);
            // TotalScore falls back to ObjectiveScore when it is null, and a missing pass score
            // counts as 0. The centre's student state overrides the sheet's own state when set. A
            // sheet with no score at all compares false and is left out.
            list = All(filter).Where(x => (x.TotalScore ?? x.ObjectiveScore) >= (exam.PassScore ?? 0) && (x.CenterStudentState ?? x.StudentState) != Enum_StudentState.Cheating).ToList();
            fullFileName = ExportExcel.Write(Path.Combine(folder, exam.Id + "_合格证.xlsx"), new[] { "准考证号", "姓名", "身份证号", "考试", "成绩" },
                list.Select(x => new[] { x.TestCardNum, x.StudentName, x.IDCardNumber, exam.ExamName, (x.TotalScore ?? x.ObjectiveScore).ToString() }));
        }

        /// <summary>一份答卷及其各题（题型、是否客观题、分值、得分；未阅为 null）</summary>
        public void RetriveDetails(int answerSheetId, int pageSize, int pageNum, out DataList<AnswerSheetDetail> list, out AnswerSheet sheet, string tempPath)
        {
            int count;
            sheet = sheets.Retrieve(answerSheetId);
            list = new DataList<AnswerSheetDetail>();
            // Details are sorted by ProblemIndex. The sheet is read separately, so the caller gets
            // its header as well.
            list.data.rows = new EntityDAL<AnswerSheetDetail>().Retrieve(new { AnswerSheetID = answerSheetId }, null, pageSize, pageNum, out count, "\"ProblemIndex\"");
            list.count = count;
        }
    }
}

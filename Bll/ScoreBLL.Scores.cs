/*
 * Imports sub-scores from a spreadsheet and holds assorted lookups on sub-scores, registration
 * configs, answer sheets and exam students, plus ExamBLL's score-table export. The import parses
 * every row before creating any, so a bad row stops it with nothing written. The export narrows
 * exam students by company and by an organisation together with its direct child groups. It then
 * looks up each student's newest answer sheet and checks it against the exam's pass score, reading
 * each exam only once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;

namespace BELDARIO.Exam.BLL
{
    /// <summary>单科成绩导入：表格各行为 身份证号、姓名、成绩、及格分（ExportSubScoreTemplate 的模板）</summary>
    public partial class ScoreBLL
    {
        public void ImportSubScore(int examId, string path)
        {
            // The file extension picks the reader format, ignoring case. An extension that is not
            // in Enum_SpreadSheetExtension makes Enum.Parse throw.
            var ext = (Enum_SpreadSheetExtension)System.Enum.Parse(typeof(Enum_SpreadSheetExtension), Path.GetExtension(path).TrimStart('.'), true);
            var rows = ExportExcel.Read(path, ext, System.Text.Encoding.UTF8);
            var scores = rows.Select((r, i) =>
            {
                double score, pass;
                // Index i is reported as row i + 2, so the first data row is reported as row 2.
                // Short rows fail here too, before r[2] or r[3] is read.
                if (r.Length < 4 || !double.TryParse(r[2], out score) || !double.TryParse(r[3], out pass))
                    throw new Exception("第" + (i + 2) + "行的成绩或及格分不是数字");
                // Passed is score >= pass, so 60 against a pass score of 60 passes.
                return new SubScore { ExamID = examId, IdCardNumber = r[0], RealName = r[1], Score = score, PassScore = pass, Passed = score >= pass };
            }).ToList();
            var dal = new EntityDAL<SubScore>();
            // Rows are inserted one by one and never merged with earlier imports for the same ID
            // card. Readers such as WithLevels take the one with the highest Id.
            foreach (var s in scores) dal.Create(s);
        }

        public void ImportTheoryScore(int examId, string path)
        {
            // Theory scores use the same file format and table as sub-scores.
            ImportSubScore(examId, path);
        }
    }

    public class SubScoreBLL : BLL_Root
    {
        public IEnumerable<SubScore> RetrieveStudentByIDCards(IEnumerable<string> idCards)
        {
            return new EntityDAL<SubScore>().Retrieve(new { IdCardNumber = idCards.ToArray() });
        }
    }

    public partial class ExamRegisterConfigBLL
    {
        public IEnumerable<ExamRegisterConfig> Retrieve(Filter_ExamRegisterConfig filter)
        {
            return new EntityDAL<ExamRegisterConfig>().Retrieve(filter);
        }

        public void Create(int examId, string examName, bool registerIsOpen)
        {
            new EntityDAL<ExamRegisterConfig>().Create(new ExamRegisterConfig { ExamID = examId, RegisterIsOpen = registerIsOpen });
        }

        public void Update(ExamRegisterConfig config)
        {
            new EntityDAL<ExamRegisterConfig>().Update(config);
        }
    }

    public partial class AnswerSheetBLL
    {
        /// <summary>机构（及其下属学校）考生的答卷；startRow 从 1 开始</summary>
        public IEnumerable<AnswerSheet> RetrieveByExamIdAndOrgId(int examId, int orgId, int startRow, int count, out int total)
        {
            // The organisation plus its direct child groups; groups further down are not included.
            var schools = new EntityDAL<ComGroup>().Retrieve(new { Parent_ID = orgId }).Select(x => x.Id.Value).Concat(new[] { orgId }).ToArray();
            var cards = new EntityDAL<ExamStudent>().Retrieve(new { ExamID = examId, SchoolID = schools }).Select(x => x.TestCardNum).ToArray();
            // Converts a 1-based start row into a page number: startRow 21 with count 10 gives (20
            // / 10) + 1 = page 3.
            return dal.Retrieve(new { ExamID = examId, TestCardNum = cards }, null, count, (startRow - 1) / count + 1, out total);
        }

        public AnswerSheet RetrieveByExamIdAndUserId(int examId, int userId)
        {
            // Newest sheet first, so a retake returns the latest sheet.
            return dal.Retrieve(new { ExamID = examId, UserID = userId }, null, "\"Id\" DESC").FirstOrDefault();
        }

        /// <summary>当前用户在考试中的答卷</summary>
        public List<int> GetSheetsID(int examId)
        {
            // Filters on CurrentUserId rather than a parameter.
            return dal.Retrieve(new { ExamID = examId, UserID = CurrentUserId }).Select(x => x.Id.Value).ToList();
        }
    }

    public partial class ExamStudentBLL
    {
        public IEnumerable<ExamStudent> RetrieveStudentByExamIdAndUserId(int examId, IEnumerable<int> userIds)
        {
            return dal.Retrieve(new { ExamID = examId, UserID = userIds.ToArray() });
        }

        /// <summary>准考证号对应的考生，重号时取最新的</summary>
        public ExamStudent RetrieveStudentByTestCardName(string testCardNo)
        {
            return dal.Retrieve(new { TestCardNum = testCardNo }, null, "\"Id\" DESC").FirstOrDefault();
        }
    }

    public partial class ExamBLL
    {
        /// <summary>考试（allExams 时为所有考试）中机构或单位考生的成绩表；withScores 为否时是单科成绩导入模板；withPassState 时加合格一栏。返回文件路径</summary>
        public string ExportExamScore(int examId, int? orgId, int? companyId, bool withScores, bool allExams, string title, bool withPassState)
        {
            // With allExams no exam filter is applied, and examId only names the file.
            var students = new EntityDAL<ExamStudent>().Retrieve(allExams ? null : new { ExamID = examId }).AsEnumerable();
            // The company and organisation filters run in memory after the read. When both are
            // given, both apply.
            if (companyId.HasValue) students = students.Where(x => x.SchoolID == companyId);
            if (orgId.HasValue)
            {
                // Ids are kept nullable to match SchoolID, so a student with a null SchoolID never
                // matches.
                var schools = new EntityDAL<ComGroup>().Retrieve(new { Parent_ID = orgId }).Select(x => x.Id).Concat(new int?[] { orgId }).ToList();
                students = students.Where(x => schools.Contains(x.SchoolID));
            }
            var sheets = new EntityDAL<AnswerSheet>();
            var exams = new Dictionary<int, Exams>();
            var rows = students.Select(s =>
            {
                // Template rows put StudentNum under the 身份证号 header and leave the score and
                // pass-score columns blank to be filled in.
                if (!withScores) return new[] { s.StudentNum, s.RealName, "", "" };
                // Each exam is cached on first use, because with allExams the students can span
                // several exams.
                if (!exams.ContainsKey(s.ExamID.Value)) exams[s.ExamID.Value] = dal.Retrieve(s.ExamID.Value);
                // Takes the student's latest sheet for that exam; no sheet, or no objective score,
                // shows 缺考.
                var sheet = sheets.Retrieve(new { ExamID = s.ExamID, UserID = s.UserID }, null, "\"Id\" DESC").FirstOrDefault();
                var score = sheet == null ? null : sheet.ObjectiveScore;
                var row = new List<string> { s.TestCardNum, s.RealName, s.StudentNum, s.SchoolName, score == null ? "缺考" : score.ToString() };
                // A missing score compares false and shows 不合格. Example: 58 against a pass score
                // of 60 is 不合格.
                if (withPassState) row.Add(score >= (exams[s.ExamID.Value].PassScore ?? 0) ? "合格" : "不合格");
                return row.ToArray();
            }).ToList();
            // The header is cut to 5 columns when the pass column is off, so it matches the row
            // length.
            var header = withScores ? new[] { "准考证号", "姓名", "身份证号", "学校", "成绩", "合格" }.Take(withPassState ? 6 : 5).ToArray() : new[] { "身份证号", "姓名", "成绩", "及格分" };
            return ExportExcel.Write(Path.Combine(GlobleVariable.TempPath, examId + "_" + title + ".xlsx"), header, rows);
        }
    }
}

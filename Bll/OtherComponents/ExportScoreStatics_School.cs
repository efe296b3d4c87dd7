/*
 * Builds an exam's quality-analysis report as a .docx file. ScoreStaticsBLL supplies the
 * statistics, which are written as summary lines, a knowledge-point table and one line per
 * frequently missed problem. When no statistics come back, the document holds a single no-data
 * line. In both cases the file at docxPath is created or overwritten.
 */
using System.Collections.Generic;
using System.IO;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using NPOI.XWPF.UserModel;

namespace BELDARIO.Exam.BLL.OtherComponents
{
    /// <summary>考试质量分析报告（Word .docx）：成绩概况、各分数段、知识点得分率与错得多的试题</summary>
    public class ExportScoreStatics
    {
        public static void Export(int examId, string docxPath)
        {
            ScoreStatistics s = null;
            List<float> scores = null;
            List<string> types = null;
            var dir = Path.GetDirectoryName(docxPath);
            // The target folder is created before anything is written into it.
            Directory.CreateDirectory(dir);
            var doc = new XWPFDocument();
            if (new ScoreStaticsBLL(0).Retrieve(new Filter_ResultStatistics { examID = examId }, ref s, ref scores, ref types, dir, dir, ScoreStaticsBLL.GeneratePicOptions.None) == Enum.Enum_Result.Success)
            {
                doc.CreateParagraph().CreateRun().SetText(s.ExamName + " 质量分析");
                // A missing absence rate, average or variance prints as 0; the absence rate uses a
                // two-decimal percent format.
                foreach (var line in new[] { "试卷分值：" + s.PaperScore, "应考人数：" + s.ShouldArriveStudents, "实考人数：" + s.ActualArriveStudents, "缺考率：" + (s.RateOfAbsent ?? 0).ToString("P2"),
                    "平均分：" + (s.AverageScore ?? 0).ToString("F2"), "方差：" + (s.VarianceOfClass ?? 0).ToString("F2"), "最高分：" + s.MaxScore, "最低分：" + s.MinScore })
                    doc.CreateParagraph().CreateRun().SetText(line);
                // The table starts with one header row, and each knowledge point appends a row of
                // four cells.
                var table = doc.CreateTable(1, 4);
                var head = new[] { "知识点", "总分", "平均分", "得分率" };
                for (int i = 0; i < 4; i++) table.GetRow(0).GetCell(i).SetText(head[i]);
                foreach (KpRate kp in s.KnowledgePointOfRate)
                {
                    var row = table.CreateRow();
                    var cells = new[] { kp.KpName, kp.TotalScore.ToString("F2"), kp.AverageScore.ToString("F2"), kp.Rate.ToString("P2") };
                    // Null names become empty cells.
                    for (int i = 0; i < 4; i++) row.GetCell(i).SetText(cells[i] ?? "");
                }
                foreach (var err in s.ErrorDetails)
                    doc.CreateParagraph().CreateRun().SetText("第" + err.ProbID + "题（" + err.KpName + "）答错 " + err.ErrorCount + " 人，得分率 " + err.TotalDifficulty.ToString("P2"));
            }
            else doc.CreateParagraph().CreateRun().SetText("该考试无统计数据");
            using (var fs = File.Create(docxPath)) doc.Write(fs);
        }
    }

    /// <summary>学校一侧（ExportScoreStaticsFile.aspx）导出的同一份报告</summary>
    public class ExportScoreStatics_School : ExportScoreStatics { }
}

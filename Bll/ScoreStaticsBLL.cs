/*
 * Builds score statistics and charts for one exam. Retrieve reads the exam and its sheets,
 * narrowed by class and, through exam students, by school. Sheets at OnExamination or later count
 * as sat. From their scores it derives counts, average, variance, absence rate, knowledge-point
 * rates via KpRates, the ten most often wrong problems, and four score bands. Optional JPEG charts
 * are drawn through Draw, which owns the Graphics and Font and passes them to each chart's
 * painting callback; MathX draws a normal curve fitted to the scores.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;

namespace BELDARIO.Exam.BLL
{
    /// <summary>成绩统计：应考、实考、缺考，平均分、方差、最高最低分，各分数段，知识点得分率，错得多的试题，统计图</summary>
    public class ScoreStaticsBLL : BLL_Root
    {
        /// <summary>
        /// Flags, so options combine: Pie | Bar draws both charts.
        /// </summary>
        [Flags]
        public enum GeneratePicOptions { None = 0, Pie = 1, Bar = 2, StdRateGraph = 4, BrokenGraph = 8 }

        public ScoreStaticsBLL(int userId) { CurrentUserId = userId; }
        public ScoreStaticsBLL(int userId, bool checkRight) : this(userId) { }

        /// <summary>统计的分数线（得分率），没有设置时为默认值</summary>
        internal static double Line(SystemSettingsBLL.Enum_Key key)
        {
            // Reads the value from the settings, or from SystemSettingsBLL.Defaults when none is
            // set.
            return Convert.ToDouble(SystemSettingsBLL.GetVolatileValue(key, true) ?? SystemSettingsBLL.Defaults[key]);
        }

        public Enum_Result Retrieve(Filter_ResultStatistics filter, ref ScoreStatistics statistics, ref List<float> scores, ref List<string> problemTypeNames, string picDir, string tempDir, GeneratePicOptions options)
        {
            var exam = new EntityDAL<Exams>().Retrieve(filter.examID);
            var students = new EntityDAL<ExamStudent>().Retrieve(new { ExamID = filter.examID, filter.SchoolID });
            var all = new EntityDAL<AnswerSheet>().Retrieve(new { ExamID = filter.examID, filter.ClassID });
            // School filtering runs in memory, keeping sheets whose UserID belongs to one of that
            // school's exam students.
            if (filter.SchoolID.HasValue) all = all.Where(x => students.Any(s => s.UserID == x.UserID)).ToList();
            // Returning here when there are no sheets keeps the absence rate from dividing by
            // zero.
            if (all.Count == 0) return Enum_Result.EmptyRecord;
            var sheets = all.Where(x => x.ExamState >= Enum_ExamState.OnExamination).ToList();
            var got = sheets.Select(TakenSheets.Score).ToList();
            scores = got.Select(x => (float)x).ToList();
            // PaperScore is reported only when all sheets share one value. Mixed papers give -1,
            // and the bands and charts then use 100 as full marks.
            var paperScores = all.Select(x => x.PaperScore ?? 0).Distinct().ToList();
            int paperScore = paperScores.Count == 1 ? (int)paperScores[0] : -1;
            // The average is 0 when nobody sat; Max, Min and variance are guarded the same way.
            var average = got.Count == 0 ? 0 : got.Average();
            // Problem details are read only for sheets that were sat.
            var details = new EntityDAL<AnswerSheetDetail>().Retrieve(new { AnswerSheetID_IN = sheets.Select(x => x.Id.Value).ToArray() });
            var kps = new EntityDAL<KP>();
            // Absence rate is (all − sat) / all: 40 sheets with 36 sat gives 0.1. Variance divides
            // by the number of sat sheets, not by that number minus one.
            statistics = new ScoreStatistics
            {
                ExamName = exam.ExamName,
                ExamSolution = exam.ExamMode.ToDescription(),
                PaperScore = paperScore,
                ExamStartTime = exam.ExamStartTime,
                ExamEndTime = exam.ExamEndTime,
                ExamSessionTimeSpan = exam.ExamTime.HasValue ? TimeSpan.FromMinutes(exam.ExamTime.Value) : (TimeSpan?)null,
                PaperType = exam.PaperType,
                ShouldArriveStudents = all.Count,
                ActualArriveStudents = sheets.Count,
                ActiveHandInStudents = sheets.Count(x => x.IsManulSubmit == true),
                AutoHandInStudents = sheets.Count(x => x.IsManulSubmit != true),
                MaxScore = got.Count == 0 ? 0 : got.Max(),
                MinScore = got.Count == 0 ? 0 : got.Min(),
                AverageScore = average,
                VarianceOfClass = got.Count == 0 ? 0 : got.Average(x => (x - average) * (x - average)),
                RateOfAbsent = (double)(all.Count - sheets.Count) / all.Count,
                AbsentStudentUserID = all.Except(sheets).Where(x => x.UserID.HasValue).Select(x => x.UserID.Value).ToList(),
                KnowledgePointOfRate = KpRates(details, sheets.Count),
            };
            var problems = new ProblemBLL(CurrentUserId);
            // An answer counts as wrong when its score is below the problem's full score, missing
            // scores being 0, so partial credit counts as wrong. The ten problems with the most
            // wrong answers are kept, and each one loads its problem details and knowledge-point
            // names separately.
            statistics.ErrorDetails = details.GroupBy(x => x.ProblemID.Value).Select(g => new { g, wrong = g.Count(x => (x.Score ?? 0) < (x.ProblemScore ?? 0)) }).Where(x => x.wrong > 0)
                .OrderByDescending(x => x.wrong).Take(10).Select(x =>
                {
                    Problem p;
                    problems.RetrieveDetail(x.g.Key, out p, tempDir);
                    var rate = TakenSheets.Rate(x.g);
                    return new ErrDetail { ProbID = x.g.Key, ProbInfo = p, KpName = string.Join(",", ProblemBLL.KPIdsOf(p).Select(k => (kps.Retrieve(k) ?? new KP()).KPName)), ErrorCount = x.wrong, CurrentDifficulty = 1 - rate, TotalDifficulty = rate, ExpectedDifficulty = p.Difficulty ?? 0 };
                }).ToList();
            var full = paperScore > 0 ? paperScore : 100;
            // The lines are rates, scaled here to marks. With full marks of 120 and an excellent
            // line of 0.85, excellent starts at 102.
            double excellent = Line(SystemSettingsBLL.Enum_Key.ThresholdValueForExcellent) * full, well = Line(SystemSettingsBLL.Enum_Key.ThresholdValueForWell) * full, fail = Line(SystemSettingsBLL.Enum_Key.ThresholdValueForFail) * full;
            // The bands do not overlap, so their counts add up to the number of sat sheets.
            var bands = new Dictionary<string, double>
            {
                { "优秀", got.Count(x => x >= excellent) },
                { "良好", got.Count(x => x >= well && x < excellent) },
                { "一般", got.Count(x => x >= fail && x < well) },
                { "不及格", got.Count(x => x < fail) },
            };
            Func<Image, string, string> save = (image, name) =>
            {
                // File names carry exam, class and school, so different filters write different
                // files; a null id leaves its segment empty.
                var path = Path.Combine(picDir, filter.examID + "_" + filter.ClassID + "_" + filter.SchoolID + "_" + name + ".jpg");
                image.Save(path, ImageFormat.Jpeg);
                return path;
            };
            if ((options & GeneratePicOptions.Pie) != 0) statistics.PieGraphFilePath = save(GetPieGraph(495, 280, bands, 100, "WenQuanYi Zen Hei"), "pie");
            if ((options & GeneratePicOptions.Bar) != 0) statistics.BarGraphFilePath = save(GetBarGraph(450, 280, "WenQuanYi Zen Hei", bands, 120), "bar");
            if ((options & GeneratePicOptions.BrokenGraph) != 0) statistics.BrokenGraphFilePath = save(GetBrokenLineGraph(800, 480, scores, full, exam.ExamName, "WenQuanYi Zen Hei", 30, 8), "broken");
            // MathX throws when every score is equal.
            if ((options & GeneratePicOptions.StdRateGraph) != 0) statistics.StandardDistributionGraphFilePath = save(new MathX(got).GetGaussianDistributionGraph(800, 480, full, "WenQuanYi Zen Hei"), "std");
            return Enum_Result.Success;
        }

        /// <summary>各知识点的每人总分、平均得分与得分率（sheets 份答卷的各题）</summary>
        internal static List<KpRate> KpRates(List<AnswerSheetDetail> details, int sheets)
        {
            // Each problem's full and earned totals over all sheets are credited to every
            // knowledge point the problem carries, then summed per point. TotalScore and
            // AverageScore divide by the sheet count to give per-person figures. Rate divides
            // earned marks by full marks, with the 1e-9 floor guarding against zero full marks.
            // Example: two 5-mark problems on one point and 10 sheets give 100 full and 70 earned,
            // so total 10, average 7 and rate 0.7.
            var kps = new EntityDAL<KP>();
            var problems = new EntityDAL<Problem>();
            return details.GroupBy(d => d.ProblemID.Value)
                .SelectMany(g => ProblemBLL.KPIdsOf(problems.Retrieve(g.Key) ?? new Problem()).Select(k => new { k, total = g.Sum(x => x.ProblemScore ?? 0), got = g.Sum(x => x.Score ?? 0) }))
                .GroupBy(x => x.k).Select(g => new KpRate
                {
                    KpId = g.Key,
                    KpName = (kps.Retrieve(g.Key) ?? new KP()).KPName,
                    TotalScore = g.Sum(x => x.total) / sheets,
                    AverageScore = g.Sum(x => x.got) / sheets,
                    Rate = g.Sum(x => x.got) / Math.Max(g.Sum(x => x.total), 1e-9),
                }).ToList();
        }

        /// <summary>各分数段人数的折线图：横轴把 0..totalScore 分为 segments 段</summary>
        public Bitmap GetBrokenLineGraph(int width, int height, List<float> scores, int totalScore, string title, string font, int margin, int segments)
        {
            var counts = new int[segments];
            // A score goes into bucket s × segments / total, truncated and clamped to
            // 0..segments−1, so a full score lands in the last bucket. Example: total 100 with 8
            // segments puts 37 into bucket 2, and 100 gives 8, clamped to 7.
            foreach (var s in scores) counts[Math.Min(segments - 1, Math.Max(0, (int)(s * segments / Math.Max(totalScore, 1))))]++;
            // The floor of 1 keeps an empty chart from dividing by zero.
            var max = Math.Max(1, counts.Max());
            return Draw(width, height, title, font, (g, f) =>
            {
                // Points sit at bucket centres. Heights scale to height − 3·margin, so the highest
                // point stops 2·margin from the top.
                var points = counts.Select((c, i) => new PointF(margin + (i + 0.5f) * (width - 2 * margin) / segments, height - margin - (float)c * (height - 3 * margin) / max)).ToArray();
                if (points.Length > 1) g.DrawLines(Pens.Blue, points);
                for (int i = 0; i < segments; i++)
                    g.DrawString(totalScore * i / segments + "-" + totalScore * (i + 1) / segments + ":" + counts[i], f, Brushes.Black, points[i].X - margin / 2, height - margin);
            });
        }

        public Image GetBarGraph(int width, int height, string font, Dictionary<string, double> data, int barWidth)
        {
            // The floor of 1 keeps empty or all-zero data from dividing by zero.
            var max = Math.Max(1, data.Values.DefaultIfEmpty(0).Max());
            // Each bar gets an equal slot, capped at barWidth. Bars are inset 10 pixels on each
            // side of their slot.
            var w = Math.Min(barWidth, width / Math.Max(1, data.Count));
            return Draw(width, height, "", font, (g, f) =>
            {
                int i = 0;
                foreach (var d in data)
                {
                    // Bar height scales to height − 60, leaving room below for the labels.
                    var h = (float)(d.Value * (height - 60) / max);
                    g.FillRectangle(Brushes.SteelBlue, i * w + 10, height - 30 - h, w - 20, h);
                    g.DrawString(d.Key + " " + d.Value, f, Brushes.Black, i++ * w + 10, height - 25);
                }
            });
        }

        public Image GetPieGraph(int width, int height, Dictionary<string, double> data, int diameter, string font)
        {
            // A zero total gives zero sweeps and 0% labels rather than dividing by zero.
            var total = data.Values.Sum();
            var colors = new[] { Brushes.SteelBlue, Brushes.Orange, Brushes.SeaGreen, Brushes.IndianRed, Brushes.Gray };
            return Draw(width, height, "", font, (g, f) =>
            {
                float start = 0;
                int i = 0;
                foreach (var d in data)
                {
                    var sweep = total == 0 ? 0 : (float)(360 * d.Value / total);
                    // The pie is a square of side height − 20 at the left, with the legend to its
                    // right. Colours repeat after five slices.
                    g.FillPie(colors[i % colors.Length], 10, 10, height - 20, height - 20, start, sweep);
                    g.FillRectangle(colors[i % colors.Length], height + 10, 20 + i * 25, 15, 15);
                    g.DrawString(d.Key + " " + (total == 0 ? 0 : d.Value / total).ToString("P0"), f, Brushes.Black, height + 30, 20 + i++ * 25);
                    start += sweep;
                }
            });
        }

        /// <summary>
        /// The returned bitmap belongs to the caller. The Graphics and Font are disposed once paint
        /// returns, so callbacks must not keep them.
        /// </summary>
        internal static Bitmap Draw(int width, int height, string title, string font, Action<Graphics, Font> paint)
        {
            var image = new Bitmap(width, height);
            using (var g = Graphics.FromImage(image))
            using (var f = new Font(font, 9))
            {
                g.Clear(Color.White);
                g.DrawString(title ?? "", f, Brushes.Black, 10, 5);
                paint(g, f);
            }
            return image;
        }
    }

    /// <summary>成绩的正态分布</summary>
    public class MathX
    {
        private readonly List<double> values;

        /// <summary>
        /// The list is stored as given, not copied.
        /// </summary>
        public MathX(List<double> values) { this.values = values; }

        /// <summary>以成绩的平均分与标准差画出 0..totalScore 上的正态分布曲线</summary>
        public Bitmap GetGaussianDistributionGraph(int width, int height, int totalScore, string font)
        {
            // Population standard deviation. An empty list makes Average throw.
            var mean = values.Average();
            var sd = Math.Sqrt(values.Average(x => (x - mean) * (x - mean)));
            if (sd == 0) throw new ArithmeticException("成绩没有差异，无法画出正态分布");
            Func<double, double> pdf = x => Math.Exp(-(x - mean) * (x - mean) / (2 * sd * sd)) / (sd * Math.Sqrt(2 * Math.PI));
            // The curve is divided by its value at the mean, so its peak reaches the top. It is
            // sampled at 101 points across 0..totalScore.
            var peak = pdf(mean);
            return ScoreStaticsBLL.Draw(width, height, "平均分 " + mean.ToString("F1") + " 标准差 " + sd.ToString("F1"), font, (g, f) =>
                g.DrawLines(Pens.Blue, Enumerable.Range(0, 101).Select(i => new PointF(20 + i * (width - 40) / 100f, height - 20 - (float)(pdf(totalScore * i / 100.0) / peak) * (height - 50))).ToArray()));
        }
    }

    public partial class ExamSessionBLL
    {
        /// <summary>参加考试的班级（带年级名与学校名）</summary>
        public void RetriveClassesByExamId(int examId, ref List<Classe> classes)
        {
            List<Classe> list;
            // Classes come from the exam's sheets. School names are then filled from ComGroup,
            // left null for classes without a SchoolID.
            new ScoreBLL(CurrentUserId).GetClassesFromExamSession(examId, out list);
            var schools = new EntityDAL<ComGroup>();
            list.ForEach(c => c.SchoolName = c.SchoolID.HasValue ? (schools.Retrieve(c.SchoolID.Value) ?? new ComGroup()).Name : null);
            classes = list;
        }
    }

    public partial class ExamStudentBLL
    {
        /// <summary>考生所在的各学校</summary>
        public Dictionary<int, string> RetrieveSchoolID(int examId)
        {
            var schools = new EntityDAL<ComGroup>();
            // Each distinct school is looked up once and named from its ComGroup.
            return dal.Retrieve(new { ExamID = examId }).Where(x => x.SchoolID.HasValue).Select(x => x.SchoolID.Value).Distinct()
                .ToDictionary(x => x, x => (schools.Retrieve(x) ?? new ComGroup()).Name);
        }
    }

    public partial class StudentUserBLL
    {
        /// <summary>这些学生（及当前班级）的一页</summary>
        public void Retrieve(Filter_StudentUsers filter, int limit, int page, out DataAdapter.DataList<StudentUser> list)
        {
            // The page is filtered by Ids and current class, and each row is then completed by
            // Fill.
            list = Page(dal, new { Id_IN = filter.Ids == null ? null : filter.Ids.ToArray(), filter.ClassID_Cur }, null, limit, page);
            list.data.rows.ForEach(x => Fill(x));
        }
    }
}

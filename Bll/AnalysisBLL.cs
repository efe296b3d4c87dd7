/*
 * Builds exam statistics from answer sheets whose state is at least OnExamination, that is, sheets
 * of candidates who actually sat the exam. TakenSheets gathers those sheets, optionally limited to
 * one school through the candidates' ExamStudent rows. It picks each sheet's score and computes
 * score rates and ten-band distributions. The BLL classes then group these figures per paper, per
 * school, per problem and per knowledge point. Everything is recomputed in memory on each call,
 * and each group's paper, school or problem entity is fetched one at a time, falling back to an
 * empty entity when it is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;

namespace BELDARIO.Exam.BLL
{
    /// <summary>考试分析所用：参加了考试的答卷及其得分</summary>
    internal static class TakenSheets
    {
        /// <summary>参加了考试的答卷；schoolId 有值时只取该校考生的</summary>
        internal static List<AnswerSheet> Of(int examId, int? schoolId)
        {
            var sheets = new EntityDAL<AnswerSheet>().Retrieve(new { ExamID = examId, ExamState_GE = Enum_ExamState.OnExamination });
            if (!schoolId.HasValue) return sheets;
            // The school filter works through user ids: the set holds the UserIDs of the exam's
            // candidates registered at that school, and sheets whose UserID is not in it are
            // dropped.
            var users = new HashSet<int?>(new EntityDAL<ExamStudent>().Retrieve(new { ExamID = examId, SchoolID = schoolId }).Select(x => x.UserID));
            return sheets.Where(x => users.Contains(x.UserID)).ToList();
        }

        internal static double Score(AnswerSheet x)
        {
            // Uses the total score once it exists, otherwise the objective score alone, otherwise
            // 0.
            return x.TotalScore ?? x.ObjectiveScore ?? 0;
        }

        /// <summary>答题的得分率：得分之和比满分之和</summary>
        internal static double Rate(IEnumerable<AnswerSheetDetail> details)
        {
            // The divisor never drops below 1e-9, so problems with no full marks give 0 instead of
            // dividing by zero. For example, scores 3 and 5 on problems worth 4 and 10 give 8/14,
            // about 0.571.
            return details.Sum(d => d.Score ?? 0) / Math.Max(details.Sum(d => d.ProblemScore ?? 0), 1e-9);
        }

        /// <summary>得分占满分 0-10%、10-20% … 90-100% 的人数</summary>
        internal static List<int> Distribution(IEnumerable<AnswerSheet> sheets)
        {
            var counts = new int[10];
            // The band is floor(score*10/full), clamped to 0..9. A full or higher score lands in
            // band 9 and a negative one in band 0. Full is the sheet's PaperScore, or 100 when
            // that is unset or not positive. For example, 73 out of 120 gives 6.08, which is band
            // 6.
            foreach (var x in sheets) counts[Math.Min(9, Math.Max(0, (int)(Score(x) * 10 / (x.PaperScore > 0 ? x.PaperScore.Value : 100))))]++;
            return counts.ToList();
        }
    }

    /// <summary>考试所用各试卷的难度</summary>
    public class ExamPaperBLL : BLL_Root
    {
        public IEnumerable<ExamPaper> RetrieveExamPapersByExamId(int examId)
        {
            var papers = new EntityDAL<Paper>();
            // Sheets are grouped by their own PaperID; sheets with a null PaperID form one group
            // described by an empty Paper.
            return TakenSheets.Of(examId, null).GroupBy(x => x.PaperID).Select(g =>
            {
                var paper = (g.Key.HasValue ? papers.Retrieve(g.Key.Value) : null) ?? new Paper();
                // Full marks come from the highest PaperScore recorded on the group's sheets, then
                // from the paper itself, then 0.
                var full = g.Max(x => x.PaperScore) ?? paper.PaperScore ?? 0;
                var average = g.Average(TakenSheets.Score);
                return new ExamPaper
                {
                    PaperID = g.Key, PaperName = paper.PaperName ?? g.First().PaperName, PaperScore = full, StudentsCount = g.Count(),
                    Avarage = average, MaxScore = g.Max(TakenSheets.Score), MinScore = g.Min(TakenSheets.Score),
                    Difficulty = full > 0 ? 1 - average / full : (double?)null, ExpectedDifficulty = paper.Difficulty,
                };
            }).ToList();
        }
    }

    /// <summary>各学校的成绩统计与名次</summary>
    public class SchoolExamScoreInfoBLL : BLL_Root
    {
        /// <summary>考试中各学校（考生所在学校）的成绩，按平均分排名，名次相同者平均分相同</summary>
        private static List<SchoolExamScoreInfo> Schools(int examId)
        {
            var exam = new EntityDAL<Exams>().Retrieve(examId) ?? new Exams();
            // Maps each candidate to a single school. A user with several ExamStudent rows takes
            // the first row's school, and a null UserID becomes key 0 here and in the lookups
            // below.
            var schoolOf = new EntityDAL<ExamStudent>().Retrieve(new { ExamID = examId, SchoolID_IsNull = false }).GroupBy(x => x.UserID).ToDictionary(g => g.Key ?? 0, g => g.First().SchoolID.Value);
            var groups = new EntityDAL<ComGroup>();
            var list = TakenSheets.Of(examId, null).Where(x => schoolOf.ContainsKey(x.UserID ?? 0)).GroupBy(x => schoolOf[x.UserID ?? 0]).Select(g =>
            {
                var scores = g.Select(TakenSheets.Score).ToList();
                var average = scores.Average();
                // Population variance: the squared deviations are averaged over all scores, not
                // divided by count minus one.
                var variance = scores.Average(x => (x - average) * (x - average));
                var school = groups.Retrieve(g.Key) ?? new ComGroup();
                return new SchoolExamScoreInfo
                {
                    SchoolId = g.Key, SchoolName = school.Name, AreaCode = school.AreaCode, ExamName = exam.ExamName, StudentsCount = scores.Count,
                    Avarage = average, MaxScore = scores.Max(), MinScore = scores.Min(), Variance = variance, StandardDeviation = Math.Sqrt(variance),
                    ScoreDistribution_int = TakenSheets.Distribution(g),
                };
            }).OrderByDescending(x => x.Avarage).ToList();
            // Rank is 1 plus the number of schools with a strictly higher average. Ties share a
            // rank and the next rank is skipped, so averages 90, 85, 85, 80 rank 1, 2, 2, 4.
            list.ForEach(x => x.Rank = 1 + list.Count(y => y.Avarage > x.Avarage));
            return list;
        }

        /// <summary>各学校的成绩；areaCode 不空时只取该区县的学校</summary>
        public IEnumerable<SchoolExamScoreInfo> RetrieveByExamId(int examId, string areaCode)
        {
            // Ranks are assigned over every school before the area filter runs, so a filtered list
            // keeps the overall ranks.
            return Schools(examId).Where(x => string.IsNullOrEmpty(areaCode) || x.AreaCode == areaCode).ToList();
        }

        /// <summary>按名次的一页（pageIndex 从 1 开始），total 为学校总数</summary>
        public IEnumerable<SchoolExamScoreInfo> RetrieveByExamId(int examId, string areaCode, int pageIndex, int pageSize, out int total)
        {
            var list = RetrieveByExamId(examId, areaCode).ToList();
            total = list.Count;
            // A pageIndex below 1 is treated as 1; for example, page 3 with size 10 skips 20
            // schools.
            return list.Skip((Math.Max(pageIndex, 1) - 1) * pageSize).Take(pageSize).ToList();
        }

        /// <summary>该用户管理的学校中名次最前的 top 所</summary>
        public IEnumerable<SchoolExamScoreInfo> RetrieveTopBySchoolAdminUserID(int examId, int userId, int top)
        {
            var managed = new ComGroupBLL().GetManagingGroupOfUserID(userId).Select(x => x.Id).ToList();
            // Schools() is already sorted by average descending, so Take(top) yields the
            // best-placed schools among those the user manages.
            return Schools(examId).Where(x => managed.Contains(x.SchoolId)).Take(top).ToList();
        }

        /// <summary>一所学校各分数段的人数</summary>
        public SchoolExamScoreInfo RetrieveScoreDistribution(int examId, int schoolId)
        {
            return new SchoolExamScoreInfo { SchoolId = schoolId, SchoolName = (new EntityDAL<ComGroup>().Retrieve(schoolId) ?? new ComGroup()).Name, ScoreDistribution_int = TakenSheets.Distribution(TakenSheets.Of(examId, schoolId)) };
        }

        /// <summary>全考试各分数段的人数</summary>
        public IEnumerable<int> RetrieveScoreDistribution(int examId)
        {
            return TakenSheets.Distribution(TakenSheets.Of(examId, null));
        }
    }

    /// <summary>考试中各题的得分率</summary>
    public class ExamProblemsBLL : BLL_Root
    {
        public enum OrderBy { Score }

        /// <summary>考试（schoolId 有值时一所学校）各题的得分率；kpId 大于 0 时只取该知识点的题；按得分率排序（hardestFirst 时得分率低的在前），取前 top 道</summary>
        public IEnumerable<ExamProblems> RetrieveExamProblems(int examId, int kpId, int? schoolId, int top, OrderBy orderBy, bool hardestFirst)
        {
            var problems = new EntityDAL<Problem>();
            // All details of the taken sheets are loaded with a single IN query; details without a
            // problem id are ignored.
            var list = new EntityDAL<AnswerSheetDetail>().Retrieve(new { AnswerSheetID_IN = TakenSheets.Of(examId, schoolId).Select(x => x.Id.Value).ToArray() })
                .Where(x => x.ProblemID.HasValue).GroupBy(x => x.ProblemID.Value)
                .Select(g => new { g, p = problems.Retrieve(g.Key) ?? new Problem() })
                .Where(x => kpId <= 0 || ProblemBLL.KPIdsOf(x.p).Contains(kpId))
                .Select(x => new ExamProblems
                {
                    ProblemID = x.g.Key, ProblemContent = x.p.ProContentText ?? "", ProblemScore = x.g.Max(d => d.ProblemScore), AnswerCount = x.g.Count(),
                    AvarageScore = x.g.Average(d => d.Score ?? 0), ScoreRate = TakenSheets.Rate(x.g),
                });
            // With hardestFirst the lowest score rate comes first, otherwise the highest; top then
            // cuts the sorted list.
            return (hardestFirst ? list.OrderBy(x => x.ScoreRate) : list.OrderByDescending(x => x.ScoreRate)).Take(top).ToList();
        }
    }

    /// <summary>考试各知识点（考试范围）的得分</summary>
    public class ExamKPBLL : BLL_Root
    {
        /// <summary>schoolId 为 null 时是全考试的</summary>
        public IEnumerable<ExamKP> RetreieveByExamIdAndSchoolId(int examId, int? schoolId)
        {
            var sheets = TakenSheets.Of(examId, schoolId);
            var details = new EntityDAL<AnswerSheetDetail>().Retrieve(new { AnswerSheetID_IN = sheets.Select(x => x.Id.Value).ToArray() }).Where(x => x.ProblemID.HasValue).ToList();
            // The number of taken sheets is passed along with the details, so per-point averages
            // are taken over all candidates who sat, including those who left a point's problems
            // unanswered.
            return ScoreStaticsBLL.KpRates(details, sheets.Count)
                .Select(x => new ExamKP { KPID = x.KpId, KPName = x.KpName, KPTotoalScore = x.TotalScore, KPAvarageScore = x.AverageScore, KPScoreRate = x.Rate }).ToList();
        }
    }
}

/*
 * Plain row types for per-school score spread, school rankings and a generic id-and-name pair.
 * They carry values between the analysis code and its callers and contain no logic.
 */
namespace DataAdapter
{
    /// <summary>学校成绩的离散程度（paperAnalysis.GetSchoolStandardDeviation 的行）</summary>
    public class SchoolStandardDeviation
    {
        /// <summary>
        /// Avarage is used as written wherever these rows are mapped or serialized.
        /// </summary>
        public double Avarage { get; set; }
        public string ExamName { get; set; }
        public string SchoolName { get; set; }
        public double StandardDeviation { get; set; }
        public int StudentsCount { get; set; }
        public double Variance { get; set; }
    }

    /// <summary>学校名次（paperAnalysis.GetSchoolRank 的行）</summary>
    public class SchoolRank
    {
        public double Avarage { get; set; }
        public string SchoolName { get; set; }
        public double MaxScore { get; set; }
        public double MinScore { get; set; }
        /// <summary>
        /// Rank is an integer position set by whoever fills the row. Nothing here derives it from
        /// the scores.
        /// </summary>
        public int Rank { get; set; }
    }

    public class IdAndName
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}

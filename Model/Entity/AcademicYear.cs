/*
 * Academic year record holding its start year, a name and whether it is the current year.
 */
namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>学年：StartYear 年9月1日开始</summary>
    public class AcademicYear
    {
        public int? Id { get; set; }
        public int? StartYear { get; set; }
        public string Name { get; set; }
        public bool? IsCurrent { get; set; }
    }
}

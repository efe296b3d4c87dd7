/*
 * Registration-page additions to the school, group and exam-student filters, merged with their
 * other partial parts.
 */
using System.Collections.Generic;

namespace BELDARIO.Exam.Model.Filter
{
    public partial class Filter_ComGroup
    {
        public bool? StatusIsNull { get; set; }
        public IEnumerable<int> Ids_NotIn { get; set; }
        public List<int> Parent_IDs { get; set; }
    }

    public partial class Filter_School
    {
        /// <summary>
        /// _NE on Id becomes IS DISTINCT FROM, which excludes one school by its Id.
        /// </summary>
        public int? Id_NE { get; set; }
        public string Name { get; set; }
    }

    public partial class Filter_ExamStudent
    {
        /// <summary>考生所在单位的上级</summary>
        public int? SchoolParentId { get; set; }
    }

    public class Filter_ExamCenter
    {
        public int? ExamId { get; set; }
        /// <summary>考点（ComGroup）的上级</summary>
        public int? SchoolParentId { get; set; }
    }
}

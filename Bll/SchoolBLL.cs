/*
 * Reads schools, campuses, grades, exam centres and system settings. A School row shares its Id
 * with a ComGroup row, and the school's display name is taken from that group, both for single
 * lookups and for every row of a page. Grade lookups return the grade's Id as its code together
 * with its school. Difficulty values are graded against two thresholds read from the settings
 * table, each with its own built-in fallback.
 */
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using DataAdapter;

namespace BELDARIO.Exam.BLL
{
    /// <summary>学校：ComGroup 的详细信息，名称取自其组织</summary>
    public partial class SchoolBLL : BLL_Root
    {
        public School Retrieve(int id)
        {
            // The school and its group are read by the same id. The name is set only when both
            // exist, so a school without a group keeps the Name its row held, and a missing school
            // returns null.
            var school = new EntityDAL<School>().Retrieve(id);
            var group = new EntityDAL<ComGroup>().Retrieve(id);
            if (school != null && group != null) school.Name = group.Name;
            return school;
        }

        /// <summary>全部学校的（Id，代码，名称）</summary>
        public List<System.Tuple<int, string, string>> GetSchoolID_Code_Name()
        {
            return new EntityDAL<ComGroup>().Retrieve(new { Group_Flag = BELDARIO.Exam.Enum.Enum_GroupFlags.学校 }).ConvertAll(g => System.Tuple.Create(g.Id.Value, g.Code, g.Name));
        }

        public void Retrieve(Filter_School filter, int limit, int page, out DataList<School> list)
        {
            // Only filter.ID narrows the page. Each school on the page then costs one more group
            // lookup to fill its Name, and a school with no group keeps its own Name.
            list = Page(new EntityDAL<School>(), new { Id = filter.ID }, null, limit, page);
            var groups = new EntityDAL<ComGroup>();
            foreach (var school in list.data.rows)
            {
                var group = groups.Retrieve(school.Id.Value);
                if (group != null) school.Name = group.Name;
            }
        }
    }

    public class ComCampusBaseInfoBLL : EntityBLL<ComCampusBaseInfo>
    {
        public void Retrieve(Filter_ComCampusBaseInfo filter, out List<ComCampusBaseInfo> list)
        {
            list = dal.Retrieve(filter);
        }
    }

    public class GradeBLL : EntityBLL<Grade>
    {
        public void Retrieve(Filter_Grade filter, out List<Grade> list)
        {
            list = dal.Retrieve(filter);
        }

        public GradeBLL() { }

        public GradeBLL(int currentUserId)
        {
            CurrentUserId = currentUserId;
        }

        /// <summary>年级的代码（即其Id，班级按它归属年级）与所在学校</summary>
        public int GetGradeCode(int gradeId, out int schoolId)
        {
            var grade = dal.Retrieve(gradeId);
            // A grade with no SchoolID reports schoolId 0.
            schoolId = grade.SchoolID.GetValueOrDefault();
            return grade.Id.Value;
        }
    }

    public partial class ExamCenterBLL : BLL_Root
    {
        public IEnumerable<ExamCenter> RetrieveAll()
        {
            return new EntityDAL<ExamCenter>().Retrieve(null);
        }
    }

    public static partial class SystemSettingsBLL
    {
        /// <summary>产品名称（系统设置 ProductName）</summary>
        public static string GetProductName()
        {
            var setting = new EntityDAL<SystemSetting>().Retrieve(new { Name = "ProductName" }).FirstOrDefault();
            // A missing ProductName setting gives an empty string rather than null.
            return setting == null ? "" : setting.Value;
        }

        /// <summary>难度值对应的难度等级：低于系统设置 EasyLevel（缺省 0.4）为容易，低于 NormalLevel（缺省 0.7）为一般，其余为困难</summary>
        public static System.Enum GetDegreeEnum(double difficulty)
        {
            // Both thresholds come from one query, and each missing key falls back on its own.
            // Example: with only EasyLevel stored, as 0.3, a difficulty of 0.35 is not below 0.3
            // but is below the default 0.7, so it is 一般.
            var settings = new EntityDAL<SystemSetting>().Retrieve(new { Name_IN = new[] { "EasyLevel", "NormalLevel" } }).ToDictionary(x => x.Name, x => double.Parse(x.Value));
            if (difficulty < (settings.ContainsKey("EasyLevel") ? settings["EasyLevel"] : 0.4)) return Enum_HardDegree.容易;
            if (difficulty < (settings.ContainsKey("NormalLevel") ? settings["NormalLevel"] : 0.7)) return Enum_HardDegree.一般;
            return Enum_HardDegree.困难;
        }
    }
}

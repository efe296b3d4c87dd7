/*
 * Manages organisation units and schools stored in ComGroup, their per-type detail rows that share
 * the group's Id, and the links that make users managers of groups. The hierarchy is kept in Path,
 * a chain of ancestor Ids such as >0>1>5>, built from the parent on create and on update. Trees
 * are shown by sorting on Path length. Deleting a group removes its manager links and detail rows
 * before the group row.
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
    /// <summary>组织机构（单位、学校）及其管理员</summary>
    public partial class ComGroupBLL : BLL_Root
    {
        public enum Enum_GetDescendantWay
        {
            AreaCode,
            WhenNotExistThenRecursionToParent,
        }

        private readonly EntityDAL<ComGroup> dal = new EntityDAL<ComGroup>();
        private readonly EntityDAL<ComGroupManager> managers = new EntityDAL<ComGroupManager>();

        /// <summary>按代码（学校管理员的登录名即学校代码）取组织</summary>
        public ComGroup Retrieve(string code)
        {
            return dal.Retrieve(new { Code = code }).FirstOrDefault();
        }

        public ComGroup Retrieve(int id)
        {
            return dal.Retrieve(id);
        }

        public void Retrieve(int id, out ComGroup group)
        {
            group = dal.Retrieve(id);
        }

        /// <summary>组织及其详细信息（与组织同一个 Id）</summary>
        public void Retrieve<T>(int id, out ComGroup<T> group) where T : class, new()
        {
            // group stays null when the Id is unknown. Otherwise the shared columns are copied and
            // Detail is read from T's table under the same Id.
            group = null;
            var g = dal.Retrieve(id);
            if (g == null) return;
            group = new ComGroup<T> { Id = g.Id, Parent_ID = g.Parent_ID, Name = g.Name, Code = g.Code, Path = g.Path, AreaCode = g.AreaCode, GovernAreaCode = g.GovernAreaCode, Group_Flag = g.Group_Flag, Detail = new EntityDAL<T>().Retrieve(id) };
        }

        /// <summary>树形显示用：全部组织，上级在前</summary>
        public static IOrderedEnumerable<ComGroup> GetTreeviewData()
        {
            // A shorter Path means fewer ancestors, so sorting on its length puts every parent
            // before its children; a null Path counts as length 0.
            return new EntityDAL<ComGroup>().Retrieve(null).OrderBy(x => (x.Path ?? "").Length).ThenBy(x => x.Id);
        }

        /// <summary>本校的名称</summary>
        public void RetrieveSchoolName(out string name)
        {
            // Takes the first group flagged as a school, or an empty name if there is none.
            var school = dal.Retrieve(new { Group_Flag = Enum_GroupFlags.学校 }).FirstOrDefault();
            name = school == null ? "" : school.Name;
        }

        public void UpdateSchoolName(string name)
        {
            var school = dal.Retrieve(new { Group_Flag = Enum_GroupFlags.学校 }).FirstOrDefault();
            // When no school group exists, school is null and this line throws
            // NullReferenceException.
            dal.Update(new ComGroup { Id = school.Id, Name = name });
        }

        public void GetDescendant(int rootId, out List<ComGroup> list)
        {
            // Only direct children are returned, not deeper descendants.
            list = dal.Retrieve(new { Parent_ID = rootId });
        }

        public void Retrieve(Filter_ComGroup filter, int limit, int page, out DataList<ComGroup> list)
        {
            // Exact-match fields go in the first object and Name_MM in the second, paged by
            // BLL_Root.Page.
            list = Page(dal, new { filter.AreaCode, filter.Parent_ID, filter.Group_Flag }, new { filter.Name_MM }, limit, page);
        }

        /// <summary>way 为 AreaCode 时取该地区代码下的组织</summary>
        public void Retrieve(Filter_ComGroup filter, int limit, int page, out DataList<ComGroup> list, Enum_GetDescendantWay way, bool includeSchools, bool includeDescendants)
        {
            Retrieve(filter, limit, page, out list);
        }

        public Enum_Result SetManagerOfGroup(int userId, int[] groupIds)
        {
            // Replaces the user's links: all existing links are deleted, then one link is created
            // per distinct group Id. An empty array leaves the user with none.
            managers.Delete(new { UserID = userId });
            foreach (var g in groupIds.Distinct()) managers.Create(new ComGroupManager { UserID = userId, GroupID = g });
            return Enum_Result.成功;
        }

        public Enum_Result SetManagerForGroup(int groupId, int[] userIds)
        {
            // Same replacement from the group's side: the old links go, and each distinct user is
            // linked once.
            managers.Delete(new { GroupID = groupId });
            foreach (var u in userIds.Distinct()) managers.Create(new ComGroupManager { UserID = u, GroupID = groupId });
            return Enum_Result.成功;
        }

        public void GetAllManagerOfGroup(int groupId, out int[] userIds)
        {
            userIds = managers.Retrieve(new { GroupID = groupId }).Select(x => x.UserID.Value).ToArray();
        }

        /// <summary>该用户管理的组织（学校）</summary>
        public List<ComGroup> GetManagingGroupOfUserID(int userId)
        {
            // Two queries: the user's manager links first, then the groups whose Id appears among
            // them.
            return dal.Retrieve(new { Id_IN = managers.Retrieve(new { UserID = userId }).Select(x => x.GroupID.Value).ToArray() });
        }

        private string PathOf(int? parentId)
        {
            var parent = parentId.HasValue ? dal.Retrieve(parentId.Value) : null;
            // A child's Path is the parent's Path plus the parent's Id: a root or unknown parent
            // gives >0>, and a child of group 5 whose Path is >0> gets >0>5>.
            return (parent == null ? ">0>" : parent.Path + parent.Id + ">");
        }

        public Enum_Result Create<T>(ComGroup<T> group, out int id) where T : class, new()
        {
            group.Path = PathOf(group.Parent_ID);
            // The new group Id is passed along with the detail, so both rows share it.
            id = dal.Create(group);
            new EntityDAL<T>().Create(group.Detail, id);
            return Enum_Result.成功;
        }

        public Enum_Result Update<T>(ComGroup<T> group) where T : class, new()
        {
            // Path is recomputed only when a parent is given.
            if (group.Parent_ID.HasValue) group.Path = PathOf(group.Parent_ID);
            if (dal.Update(group) == 0) return Enum_Result.失败;
            var detail = new EntityDAL<T>();
            // A missing detail row is created. Otherwise the detail's Id property is set by
            // reflection to the group's Id before updating, so T needs a property named Id.
            if (detail.Retrieve(group.Id.Value) == null)
                detail.Create(group.Detail, group.Id.Value);
            else
            {
                typeof(T).GetProperty("Id").SetValue(group.Detail, group.Id, null);
                detail.Update(group.Detail);
            }
            return Enum_Result.成功;
        }

        /// <summary>删除组织；checkChildren 为真时有下级组织的不删除</summary>
        public Enum_Result Delete(int id, bool checkChildren)
        {
            // With checkChildren false the group is deleted even when children exist, and the
            // children keep their Parent_ID. Manager links, School rows and ComOrganization rows
            // with this Id are removed first, and the result reflects only whether the group row
            // was deleted.
            if (checkChildren && dal.Count(new { Parent_ID = id }) > 0) return Enum_Result.失败;
            managers.Delete(new { GroupID = id });
            new EntityDAL<School>().Delete(id);
            new EntityDAL<ComOrganization>().Delete(id);
            return dal.Delete(id) > 0 ? Enum_Result.成功 : Enum_Result.失败;
        }
    }
}

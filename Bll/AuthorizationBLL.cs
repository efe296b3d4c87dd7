/*
 * Answers permission questions from role bindings. A user's roles come from UserRoleRangeBindInfos
 * rows, each role lists operation ids, and the user holds an operation when any of those roles
 * lists it. Save stores bindings per range, while GetOperations gathers operations from every
 * range of the user. RoleInfosBLL maintains the roles and fills in operation names from the
 * Description attributes read by EnumDescription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using DataAdapter;

namespace BELDARIO.Exam.BLL
{
    public static class AuthorizationBLL
    {
        /// <summary>用户的某个角色包含该操作时为真</summary>
        public static bool Authenticate(Enum_AllOperaion operation, int userId, Enum_PurviewScope scope = default(Enum_PurviewScope))
        {
            // The operation's numeric value is looked up among the operations of all the user's
            // roles.
            return UserRoleRangeBindInfosBLL.GetOperations(userId).Contains((int)operation);
        }
    }

    public class UserRoleRangeBindInfosBLL : BLL_Root
    {
        private static readonly EntityDAL<UserRoleRangeBindInfos> dal = new EntityDAL<UserRoleRangeBindInfos>();

        public static IEnumerable<int> GetRoleIDs(int userId)
        {
            return dal.Retrieve(new { UserID = userId }).Select(x => x.RoleID.Value).Distinct().ToList();
        }

        internal static HashSet<int> GetOperations(int userId)
        {
            var roleIds = GetRoleIDs(userId).ToArray();
            // A user without roles gets an empty set without querying RoleInfos.
            if (roleIds.Length == 0) return new HashSet<int>();
            return new HashSet<int>(new EntityDAL<RoleInfos>().Retrieve(new { Id_IN = roleIds }).SelectMany(r => r.OperationIDs ?? new List<int>()));
        }

        /// <summary>当前用户的权限码：按 Enum_AllOperaion 的数值顺序，每个操作一位，有权限为“1”</summary>
        public string GetPermisionCode(bool allOperations)
        {
            var granted = GetOperations(CurrentUserId);
            // The code has one character per distinct value of Enum_AllOperaion, so aliases count
            // once. For example, values 1, 2 and 5 with only 5 granted give "001".
            return string.Concat(System.Enum.GetValues(typeof(Enum_AllOperaion)).Cast<int>().Distinct().OrderBy(x => x).Select(x => granted.Contains(x) ? '1' : '0'));
        }

        /// <summary>用户的角色包含操作 op 时为真；throwIfDenied 为真时没有权限则抛出说明该权限的异常</summary>
        public bool CheckSpecialPermisionOfUser(int userId, Enum_Operations op, bool throwIfDenied = false)
        {
            if (GetOperations(userId).Contains((int)op)) return true;
            // The message names the Enum_AllOperaion member with the same numeric value as op.
            if (throwIfDenied) throw new Model.UnauthorizedException("没有权限：" + ((Enum_AllOperaion)op).ToDescription());
            return false;
        }

        public UserRoleRangeBindInfosBLL() { }

        public UserRoleRangeBindInfosBLL(int currentUserId)
        {
            CurrentUserId = currentUserId;
        }

        /// <summary>any 为真时拥有其中任一操作即为真，否则须拥有全部</summary>
        public bool CheckSpecialPermisionOfUser(int userId, Enum_Operations[] ops, bool any)
        {
            var granted = GetOperations(userId);
            // An empty ops array gives false when any is true and true when any is false.
            return any ? ops.Any(x => granted.Contains((int)x)) : ops.All(x => granted.Contains((int)x));
        }

        /// <summary>当前用户是否拥有操作 op</summary>
        public bool CheckSpecialPermisionOfUser(Enum_Operations op)
        {
            return CheckSpecialPermisionOfUser(CurrentUserId, op, false);
        }

        /// <summary>用角色 roleIds 替换用户在 rangeId 范围内的角色</summary>
        public void Save(int userId, List<int> roleIds, int rangeId)
        {
            // Only the user's bindings in rangeId are replaced, and duplicate role ids are bound
            // once.
            dal.Delete(new { UserID = userId, RangeID = rangeId });
            foreach (var roleId in roleIds.Distinct())
                dal.Create(new UserRoleRangeBindInfos { UserID = userId, RoleID = roleId, RangeID = rangeId });
        }
    }

    public class RoleInfosBLL : BLL_Root
    {
        private readonly EntityDAL<RoleInfos> dal = new EntityDAL<RoleInfos>();

        private static RoleInfos WithNames(RoleInfos role)
        {
            var names = EnumDescription.GetEnumInfo(typeof(Enum_AllOperaion)).ToDictionary(x => x.Value, x => x.Description);
            // Operation ids that are not defined in Enum_AllOperaion are dropped from the names.
            role.OperationNames = (role.OperationIDs ?? new List<int>()).Where(names.ContainsKey).Select(x => names[x]).ToList();
            return role;
        }

        public List<RoleInfos> GetList()
        {
            return dal.Retrieve(null).ConvertAll(WithNames);
        }

        public DataList<RoleInfos> Retrieve(Filter_RoleInfos filter, int limit, int page)
        {
            var list = Page(dal, filter, null, limit, page);
            list.data.rows.ForEach(x => WithNames(x));
            return list;
        }

        public void Create(RoleInfos role)
        {
            if (role.RoleType == null) role.RoleType = Enum_RoleType.学校自定义;
            dal.Create(role);
        }

        public void Update(RoleInfos role)
        {
            dal.Update(role);
        }

        /// <summary>删除角色；仍有用户使用的角色不能删除</summary>
        public void Delete(int[] ids)
        {
            // The usage check covers all the ids together: if any one of them is bound, none are
            // deleted.
            if (new EntityDAL<UserRoleRangeBindInfos>().Count(new { RoleID_IN = ids }) > 0) throw new ApplicationException("角色正在使用，不能删除");
            dal.Delete(ids);
        }
    }

    public class EnumInfo
    {
        public int Value { get; set; }
        public string Description { get; set; }
        public object EnumValue { get; set; }
    }

    public static class EnumDescription
    {
        /// <summary>枚举类型中名为 name 的成员的说明</summary>
        public static string GetDescription(Type enumType, string name)
        {
            return ((System.Enum)System.Enum.Parse(enumType, name)).ToDescription();
        }

        /// <summary>枚举值的说明（[Description]，没有则为名称）</summary>
        public static string ToDescription(this System.Enum value)
        {
            if (value == null) return "";
            // 别名共用一个值：取带说明的那一个
            var d = value.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).Where(f => f.GetValue(null).Equals(value))
                .Select(f => (DescriptionAttribute)Attribute.GetCustomAttribute(f, typeof(DescriptionAttribute))).FirstOrDefault(x => x != null);
            return d == null ? value.ToString() : d.Description;
        }

        /// <summary>枚举的值与说明（[Description]，没有则为名称）</summary>
        public static List<EnumInfo> GetEnumInfo(Type enumType)
        {
            return enumType.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).Select(f =>
            {
                var d = (DescriptionAttribute)Attribute.GetCustomAttribute(f, typeof(DescriptionAttribute));
                var value = f.GetValue(null);
                // Value is the numeric value, while EnumValue keeps the boxed enum member itself.
                return new EnumInfo { Value = Convert.ToInt32(value), Description = d == null ? f.Name : d.Description, EnumValue = value };
            }).ToList();
        }
    }
}

/*
 * Business logic for user accounts, covering login, password changes, paged and filtered queries,
 * create and update with uniqueness checks, and logical or physical deletion. Nearly every method
 * goes through the single EntityDAL<UserInfo> field. The static ChangePassword creates its own.
 * Login checks the stored user row first and then ReLoginManager.OnlineUsers, to find a second
 * session by the same account or in the same browser. When recordOnline is set, Login registers
 * the new session in that list, and RetrieveAllOnlineStatus and DeleteStatuByUserID work on the
 * same list. Results are reported mostly as Enum_Result values, and ApplicationException is thrown
 * when the current or target user row is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.BLL.OtherComponents;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using DataAdapter;
using UserInfo = BELDARIO.Exam.Model.Entity.UserInfo;

namespace BELDARIO.Exam.BLL
{
    public partial class UserBLL : BLL_Root
    {
        /// <summary>
        /// Created per UserBLL instance and shared by all instance methods.
        /// </summary>
        private readonly EntityDAL<UserInfo> dal = new EntityDAL<UserInfo>();

        /// <summary>
        /// 登录：依次检查用户、密码（MD5）、锁定、登录IP、产品授权，以及该账户或该浏览器是否已在别处登录；
        /// restore 为真时接管已有的登录
        /// </summary>
        public Enum_Result Login(string name, string password, out UserInfo user, string ip, out string loginBrowserID, out string loginIP,
            string rootPath, string browserID, bool restore, bool recordOnline)
        {
            // The out parameters must be set before any return. They stay empty unless an existing
            // session blocks the login.
            loginBrowserID = "";
            loginIP = "";
            // Takes the first row whose UserName matches. No row ends the login with 用户不存在.
            user = dal.Retrieve(new { UserName = name }).FirstOrDefault();
            if (user == null) return Enum_Result.用户不存在;
            // The stored value and the passed value are compared as plain strings, so the caller
            // must pass the password in the same form it is stored in.
            if (user.Password != password) return Enum_Result.密码错误;
            // A null Active_Flag becomes the enum's default value, so such a user passes only if
            // 正常 is that default.
            if (user.Active_Flag.GetValueOrDefault() != Enum_ActiveFlag.正常) return Enum_Result.账户锁定;
            if (!string.IsNullOrWhiteSpace(user.LimitIP) && !user.LimitIP.Split(';').Select(x => x.Trim()).Contains(ip))
            {
                // 考点服务器从外地登录中心（CenterService.Login 的 local 为 false）
                if (!recordOnline) throw new LoginLocationWrongException("该账户不允许在 " + ip + " 登录");
                // When the session is to be recorded, the refusal is returned as a result code
                // instead of thrown.
                return Enum_Result.禁止登录;
            }
            // Checked only when NeedCheckProductAuthorization is set. A dongle that is not
            // attached under rootPath yields 加密不成功.
            if (NeedCheckProductAuthorization && !Dongle.ProductDongle.IsAttached(rootPath)) return Enum_Result.加密不成功;

            // Id.Value throws if the stored row has no Id.
            int userId = user.Id.Value;
            var same = ReLoginManager.OnlineUsers.FirstOrDefault(x => x.UserID == userId);
            // The same account is already online. If that session has a different IP or browser
            // and restore is false, its IP and browser are handed back and the login stops. A
            // session matching on both IP and browser counts as the same client and falls through.
            if (same != null && (same.IP != ip || same.BrowserID != browserID) && !restore)
            {
                loginIP = same.IP;
                loginBrowserID = same.BrowserID;
                return Enum_Result.用户已经登陆;
            }
            // Looks for a different account already online from this exact IP and browser pair.
            // With restore, that user is logged out so this one takes the browser. Otherwise its
            // location is reported back through the out parameters.
            var other = ReLoginManager.OnlineUsers.FirstOrDefault(x => x.UserID != userId && x.IP == ip && x.BrowserID == browserID);
            if (other != null)
            {
                if (!restore)
                {
                    loginIP = other.IP;
                    loginBrowserID = other.BrowserID;
                    return Enum_Result.浏览器已经登陆;
                }
                ReLoginManager.Logout(other.UserID);
            }
            // Only recording callers add the session to the online list. A non-recording login
            // passes all the checks without touching the list.
            if (recordOnline)
                ReLoginManager.UpdateStatu(new OnlineUser { UserID = user.Id.Value, UserType = UserType.User, IP = ip, BrowserID = browserID });
            return Enum_Result.成功;
        }

        /// <summary>把用户的各项复制到学生、教师等派生的实体上</summary>
        internal static void CopyTo(UserInfo from, UserInfo to)
        {
            // Every public property of UserInfo is copied, Id and Password included. On a derived
            // target, only the UserInfo part is overwritten, and the derived type's own properties
            // keep their values.
            foreach (var p in typeof(UserInfo).GetProperties()) p.SetValue(to, p.GetValue(from, null), null);
        }

        /// <summary>
        /// Loads the row for CurrentUserId and throws 用户不存在 when none exists.
        /// </summary>
        private UserInfo Current()
        {
            var user = dal.Retrieve(CurrentUserId);
            if (user == null) throw new ApplicationException("用户不存在");
            return user;
        }

        private static void ChangePassword(UserInfo user, string oldPassword, string newPassword)
        {
            // The old password is compared in stored form, the same way Login compares.
            if (user.Password != oldPassword) throw new ApplicationException("原密码错误");
            // The entity passed to Update carries only Id and the new Password.
            new EntityDAL<UserInfo>().Update(new UserInfo { Id = user.Id, Password = newPassword });
        }

        public void ChangePassword(string oldPassword, string newPassword)
        {
            ChangePassword(Current(), oldPassword, newPassword);
        }

        /// <summary>单位/公司管理员的会话Id是其单位Id：改该单位管理员账户的密码</summary>
        public void ChangeOrgAdminPassword(string oldPassword, string newPassword)
        {
            // Matches a row whose Group_ID equals the current session id and whose Type is
            // OrgnizationAdmin or CompanyAdmin. If several rows match, the first one is used.
            var user = dal.Retrieve(new { Group_ID = CurrentUserId, Type_IN = new[] { Enum_UserType.OrgnizationAdmin, Enum_UserType.CompanyAdmin } }).FirstOrDefault();
            if (user == null) throw new ApplicationException("用户不存在");
            ChangePassword(user, oldPassword, newPassword);
        }

        public void ResetPassword(int id, string password)
        {
            // A zero affected-row count is treated as a missing user and thrown as 用户不存在.
            if (dal.Update(new UserInfo { Id = id, Password = password }) == 0) throw new ApplicationException("用户不存在");
        }

        public bool CheckPassword(string password)
        {
            // Throws through Current() when the session's user row no longer exists.
            return Current().Password == password;
        }

        /// <summary>withDeleted 为假时不含已（逻辑）删除的用户</summary>
        public void Retrieve(Filter_UserInfo filter, int limit, int page, out DataList<UserInfo> list, Filter_UserInfo fuzzy, bool withDeleted)
        {
            // Every public property of the filter becomes an exact-match entry keyed by its name,
            // null values included. The not-deleted condition is then written under
            // Active_Flag_NE, replacing any entry with that key.
            var exact = Framework.EntityProperties.GetPropertiesFromType(typeof(Filter_UserInfo)).ToDictionary(p => p.Name, p => p.GetValue(filter, null));
            if (!withDeleted) exact["Active_Flag_NE"] = Enum_ActiveFlag.已删除;
            list = Page(dal, exact, fuzzy, limit, page);
        }

        /// <summary>按Id取用户；fields 为要取的字段，null 为全部</summary>
        public Enum_Result Retrieve(int id, out UserInfo info, string[] fields = null)
        {
            // Unrequested fields are nulled after loading. Returns 失败 when no row has this id.
            info = Only(dal.Retrieve(id), fields);
            return info == null ? Enum_Result.失败 : Enum_Result.成功;
        }

        /// <summary>
        /// Nulls, on the same object it returns, every UserInfo property except Id whose name is
        /// not in fields. For example, fields {"UserName"} leaves only Id and UserName set. With
        /// null fields or a null user, the object is returned unchanged.
        /// </summary>
        private static UserInfo Only(UserInfo info, string[] fields)
        {
            if (info != null && fields != null)
                foreach (var p in typeof(UserInfo).GetProperties().Where(p => p.Name != "Id" && !fields.Contains(p.Name)))
                    p.SetValue(info, null, null);
            return info;
        }

        /// <summary>用户名、人员号不能与他人重复</summary>
        private Enum_Result CheckConflict(UserInfo info)
        {
            // Id_NE excludes the row itself, so saving a user without changing its name does not
            // count as a conflict. A null UserName skips the name check, and an empty PersonNumber
            // skips the number check.
            if (info.UserName != null && dal.Count(new { UserName = info.UserName, Id_NE = info.Id }) > 0) return Enum_Result.用户名冲突;
            if (!string.IsNullOrEmpty(info.PersonNumber) && dal.Count(new { PersonNumber = info.PersonNumber, Id_NE = info.Id }) > 0) return Enum_Result.人员号冲突;
            return Enum_Result.成功;
        }

        public Enum_Result Create(UserInfo info, out int id)
        {
            id = 0;
            var result = CheckConflict(info);
            if (result != Enum_Result.成功) return result;
            // id stays 0 on a conflict. Otherwise it is the value returned by dal.Create.
            id = dal.Create(info);
            return Enum_Result.成功;
        }

        public Enum_Result Update(UserInfo info, out int id)
        {
            // id echoes the incoming Id, or 0 when that is null, even if the update then fails.
            id = info.Id.GetValueOrDefault();
            var result = CheckConflict(info);
            if (result != Enum_Result.成功) return result;
            // Returns 失败 when no row was updated, for example when the Id does not exist.
            return dal.Update(info) > 0 ? Enum_Result.成功 : Enum_Result.失败;
        }

        /// <summary>按Id更新非空的字段</summary>
        public Enum_Result Update(UserInfo info)
        {
            // Unlike the two-parameter Update, no uniqueness check is made here.
            return dal.Update(info) > 0 ? Enum_Result.成功 : Enum_Result.失败;
        }

        /// <summary>logical 为真时标记为已删除，否则从数据库中删除</summary>
        public Enum_Result DeleteUserLogical(int[] ids, bool logical)
        {
            // Logical deletion sends one update per id that sets Active_Flag to 已删除, which the
            // listing Retrieve methods then exclude. Physical deletion passes the whole array in
            // one call. Always returns 成功, whatever rows were affected.
            if (logical)
                foreach (var id in ids) dal.Update(new UserInfo { Id = id, Active_Flag = Enum_ActiveFlag.已删除 });
            else
                dal.Delete(ids);
            return Enum_Result.成功;
        }

        /// <summary>用户管理的组织机构</summary>
        public void GetControldAreas(int userId, out List<ComGroup> list)
        {
            // Makes two queries. The user's ComGroupManager rows give the group ids, and then the
            // groups are loaded by Id_IN. With no managed groups, the second query is skipped and
            // an empty list is returned. GroupID.Value throws on a manager row without a group id.
            var ids = new EntityDAL<ComGroupManager>().Retrieve(new { UserID = userId }).Select(x => x.GroupID.Value).ToArray();
            list = ids.Length == 0 ? new List<ComGroup>() : new EntityDAL<ComGroup>().Retrieve(new { Id_IN = ids });
        }

        public void RetrieveAllOnlineStatus(out List<OnlineUser> list)
        {
            // Returns a new List holding the online entries present at the moment of the call.
            list = ReLoginManager.OnlineUsers.ToList();
        }

        public void DeleteStatuByUserID(int userId)
        {
            // This is the same logout Login uses when restore displaces another user from a
            // browser.
            ReLoginManager.Logout(userId);
        }

        /// <summary>未删除的用户，按单位、类型，除去 Ids_NE 中的；fields 为要取的字段</summary>
        public void Retrieve(Filter_UserInfo filter, out List<UserInfo> list, string[] fields)
        {
            // The database filter uses only Group_ID, Group_ID_IsNull, Type and the not-deleted
            // flag. Ids_NE is then applied in memory, and a null Ids_NE excludes nothing. Each
            // remaining user is trimmed to fields by Only.
            list = dal.Retrieve(new { filter.Group_ID, filter.Group_ID_IsNull, filter.Type, Active_Flag_NE = Enum_ActiveFlag.已删除 })
                .Where(u => filter.Ids_NE == null || !filter.Ids_NE.Contains(u.Id.Value)).Select(u => Only(u, fields)).ToList();
        }
    }
}

/*
 * Holds admin-side business objects: log paging and clearing, classroom paging, the allowed-IP
 * rules and notices. Log and classroom reuse an inherited dal and the Page helper. The IP list is
 * validated as a whole before the stored rules are replaced. Notices keep a single "new" entry by
 * resetting every Label before an insert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using DataAdapter;

namespace BELDARIO.Exam.BLL
{
    /// <summary>系统日志</summary>
    public class UserLogBLL : EntityBLL<Log>
    {
        /// <summary>一页日志：filter 的条件全部满足，anyOf 的条件满足其一</summary>
        public void Retrieve(Filter_Log filter, int limit, int page, out DataList<Log> list, Filter_Log anyOf)
        {
            list = Page(dal, filter, anyOf, limit, page);
        }

        public Log RetrieveLogById(int id)
        {
            return dal.Retrieve(id);
        }

        /// <summary>清空日志</summary>
        public Enum_Result Delete()
        {
            // A null condition removes every log row, and the method always reports success.
            dal.Delete((object)null);
            return Enum_Result.成功;
        }
    }

    /// <summary>考点的考场</summary>
    public partial class ClassRoomBLL : EntityBLL<ClassRoom>
    {
        public void Retrive(Filter_ClassRoom filter, int limit, int page, out DataList<ClassRoom> list)
        {
            // Passes no any-of conditions, so only the filter applies.
            list = Page(dal, filter, null, limit, page);
        }
    }

    /// <summary>允许的IP：每行一个IP，段可为 *，或“起始IP-结束IP”</summary>
    public class CustomIpBaseBLL : BLL_Root
    {
        private readonly EntityDAL<CustomIpBase> dal = new EntityDAL<CustomIpBase>();

        public void RetrieveAll(out string[] lines)
        {
            lines = dal.Retrieve(null).Select(x => x.IP).ToArray();
        }

        private static bool IsIp(string s)
        {
            var parts = s.Split('.');
            byte b;
            return parts.Length == 4 && parts.All(p => p == "*" || byte.TryParse(p, out b) && b.ToString() == p);
        }

        /// <summary>用这些行替换全部规则（空行略过）；有一行不是规则时什么都不改</summary>
        public void UpdateAll(string[] lines)
        {
            var rules = lines.Select(x => x.Trim()).Where(x => x != "").ToList();
            foreach (var rule in rules)
            {
                var ends = rule.Split('-');
                IPAddress ip;
                if (ends.Length > 2 || !ends.All(IsIp) || ends.Length == 2 && !ends.All(e => IPAddress.TryParse(e, out ip)))
                    throw new ApplicationException("IP规则格式不正确：" + rule);
            }
            // Every rule is checked before the delete, so one bad line leaves the old rules
            // intact.
            dal.Delete((object)null);
            foreach (var rule in rules) dal.Create(new CustomIpBase { IP = rule });
        }
    }

    /// <summary>公告：最新的一条 Label 为 0（“新”），置顶的排在前面</summary>
    public static class NoticeBLL
    {
        private static readonly EntityDAL<Notice> dal = new EntityDAL<Notice>();
        /// <summary>
        /// Pinned notices come first, newest pin first, and unpinned ones with a null TopTime go
        /// last. Creation time and then Id break ties.
        /// </summary>
        private const string Order = "\"TopTime\" DESC NULLS LAST, \"CreateTime\" DESC, \"Id\" DESC";

        public static void Save(Notice notice)
        {
            // Every existing notice is marked old before the insert, so only the new one has Label
            // 0.
            DBHelper.Execute("UPDATE \"Notice\" SET \"Label\" = 1");
            notice.CreateTime = DateTime.Now;
            notice.Label = 0;
            dal.Create(notice);
        }

        public static Notice GetLatestNotice()
        {
            // Takes page 1 of size 1 ordered only by creation time, so pinning does not affect
            // which notice is latest.
            return dal.Retrieve(null, null, 1, 1, out int count, "\"CreateTime\" DESC, \"Id\" DESC").FirstOrDefault();
        }

        public static IEnumerable<Notice> GetNotice(int page, int limit, out int total)
        {
            return dal.Retrieve(null, null, limit, page, out total, Order);
        }

        public static Notice GetNotice(int id)
        {
            return dal.Retrieve(id);
        }

        public static void Delete(int[] ids)
        {
            dal.Delete(ids);
        }

        public static void Top(int[] ids)
        {
            // Sets TopTime to now, so the most recently pinned notice sorts first. Ids are matched
            // with ANY, so an empty array updates nothing.
            DBHelper.Execute("UPDATE \"Notice\" SET \"TopTime\" = @p0 WHERE \"Id\" = ANY(@p1)", DateTime.Now, ids);
        }
    }
}

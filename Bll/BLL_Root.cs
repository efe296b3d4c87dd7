/*
 * Base for business classes. It carries the acting user id that member methods work for and a
 * paging helper that turns a DAL page and its total count into a DataList; BLL_Root<T> adds a
 * GetInstance property.
 */
using BELDARIO.Exam.DAL;
using DataAdapter;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 业务类的基类：CurrentUserId 为当前会话用户
    /// </summary>
    public abstract class BLL_Root
    {
        public int CurrentUserId { get; set; }

        /// <summary>是否需要检查产品授权（加密狗）</summary>
        public static bool NeedCheckProductAuthorization { get; set; }

        /// <summary>一页数据：exact 的条件全部满足，fuzzy 的条件满足其一</summary>
        protected static DataList<T> Page<T>(EntityDAL<T> dal, object exact, object fuzzy, int limit, int page) where T : class, new()
        {
            int count;
            var list = new DataList<T>();
            // rows holds only the requested page, while count receives the number of all matching
            // rows.
            list.data.rows = dal.Retrieve(exact, fuzzy, limit, page, out count);
            list.count = count;
            return list;
        }
    }
}

namespace BELDARIO.Exam.BLL
{
    /// <summary>可用 GetInstance 取得一个实例的业务类</summary>
    public abstract class BLL_Root<T> : BLL_Root where T : BLL_Root<T>, new()
    {
        public static T GetInstance
        {
            // Each read returns a new instance whose CurrentUserId is 0 until it is set.
            get { return new T(); }
        }
    }
}

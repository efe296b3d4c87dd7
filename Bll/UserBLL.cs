using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;

namespace BELDARIO.Exam.BLL
{
    public class UserBLL : BLL_Root
    {
        private readonly EntityDAL<UserInfo> dal = new EntityDAL<UserInfo>();

        /// <summary>按Id更新非空的字段</summary>
        public Enum_Result Update(UserInfo info)
        {
            return dal.Update(info) > 0 ? Enum_Result.成功 : Enum_Result.失败;
        }
    }
}

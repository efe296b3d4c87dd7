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
    }
}

using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Model.Entity;

namespace BELDARIO.Exam.BLL
{
    /// <summary>组卷方案</summary>
    public partial class PaperParamBLL : BLL_Root
    {
        public PaperParamBLL(int currentUserId)
        {
            CurrentUserId = currentUserId;
        }

        public void RetrieveBrief(int id, out PaperParamBasic param)
        {
            param = new EntityDAL<PaperParamBasic>().Retrieve(id);
        }
    }
}

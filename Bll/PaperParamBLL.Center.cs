using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using DataAdapter;

namespace BELDARIO.Exam.BLL
{
    /// <summary>Center.asmx GetPaperParamList 所用的方案列表（组卷方案的其余部分见 PaperParamBLL.cs）</summary>
    public partial class PaperParamBLL
    {
        public enum SortOrder { CreatedTime }

        public PaperParamBLL() { }

        public void RetrieveBrief(Filter_PaperParam filter, int pageSize, int pageIndex, SortOrder order, out DataList<PaperParamBasic> list, bool withDetails)
        {
            int count;
            list = new DataList<PaperParamBasic>();
            list.data.rows = new EntityDAL<PaperParamBasic>().Retrieve(new { filter.State }, null, pageSize, pageIndex, out count, "\"CreatedTime\" DESC");
            list.count = count;
        }
    }
}

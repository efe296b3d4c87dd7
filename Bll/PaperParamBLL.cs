/*
 * Stores exam-generation schemes as PaperParamBasic rows whose ParamConfig holds the serialized
 * JSON of a Professional, Normal or Quick config, and PaperParam<T> wraps a row with its config
 * typed as T. Create and Update derive the scheme type and, when no score is given, the score
 * total from the config. Both refuse a name that another scheme already uses. PaperBLL.CreatePaper
 * reads these rows and calls AddUsedTimes after generating papers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using DataAdapter;

namespace BELDARIO.Exam.BLL
{
    /// <summary>组卷方案</summary>
    public partial class PaperParamBLL : BLL_Root
    {
        /// <summary>
        /// CreatedTime is an alias of CreatedTimeDesc.
        /// </summary>
        public enum SortOrder { IDAsc, CreatedTimeDesc, CreatedTime = CreatedTimeDesc, Desc }

        private readonly EntityDAL<PaperParamBasic> dal = new EntityDAL<PaperParamBasic>();

        public PaperParamBLL() { }

        public PaperParamBLL(int currentUserId)
        {
            CurrentUserId = currentUserId;
        }

        public void RetrieveBrief(int id, out PaperParamBasic param)
        {
            param = dal.Retrieve(id);
        }

        /// <summary>按状态、类型、名称关键字分页；ownOnly 为真时只取当前用户建的</summary>
        public void RetrieveBrief(Filter_PaperParam f, int pageSize, int pageIndex, SortOrder order, out DataList<PaperParamBasic> list, bool ownOnly = false)
        {
            int count;
            list = new DataList<PaperParamBasic>();
            // IDAsc sorts by Id ascending. Every other value, Desc included, sorts newest first
            // with Id as tiebreaker.
            list.data.rows = dal.Retrieve(new { f.State, f.ParamType, AuthorID = ownOnly ? CurrentUserId : (int?)null }, new { Name_MM = f.SolutionNameKeyWords },
                pageSize, pageIndex, out count, order == SortOrder.IDAsc ? "\"Id\"" : "\"CreatedTime\" DESC, \"Id\" DESC");
            list.count = count;
        }

        /// <summary>方案及其参数（T 为方案类型的参数类）</summary>
        public void RetrieveDetail<T>(int id, out DataList<PaperParam<T>> list) where T : new()
        {
            list = DataList.FromList(dal.Retrieve(new { Id = id }).ConvertAll(x => new PaperParam<T>(x)));
        }

        private static Enum_PaperParamType TypeOf(object config)
        {
            // Any config that is neither Professional nor Normal, null included, is recorded as
            // Quick.
            return config is PaperParam_Professional ? Enum_PaperParamType.Professional : config is PaperParam_Normal ? Enum_PaperParamType.Normal : Enum_PaperParamType.Quick;
        }

        /// <summary>各题型题数乘分值之和</summary>
        private static int Total(object config)
        {
            var normal = config as PaperParam_Normal;
            // For Normal, 2 easy, 3 general and 1 hard at 5 points give 30. Other types multiply
            // ProblemsCount by Value per type.
            if (normal != null) return normal.ProblemTypeAndDifficulty.Sum(x => (x.EasyProblemCount + x.GeneralProblemCount + x.HardProblemsCount) * x.Value);
            var pro = config as PaperParam_Professional;
            return (pro != null ? pro.ProblemTypeAndValue : ((PaperParam_Quick)config).ProblemTypeAndValue).Sum(x => x.ProblemsCount * x.Value);
        }

        private PaperParamBasic ToRow<T>(PaperParam<T> p) where T : new()
        {
            return new PaperParamBasic
            {
                Id = p.Id, Name = p.Name, ParamType = TypeOf(p.PaperParamConfigObj), UseWrongRatePriority = p.UseWrongRatePriority, IsVague = p.IsVague,
                PaperScore = p.PaperScore ?? Total(p.PaperParamConfigObj), ParamConfig = new JavaScriptSerializer().Serialize(p.PaperParamConfigObj)
            };
        }

        private bool NameTaken(string name, int? id)
        {
            // Id_NE excludes the scheme itself when it is renamed, so keeping its own name is not
            // a clash.
            return dal.Count(new { Name = name, Id_NE = id }) > 0;
        }

        /// <summary>新建方案，作者为当前用户；重名时为 RepeatProcess</summary>
        public Enum_Result Create<T>(PaperParam<T> p, out int id) where T : new()
        {
            id = 0;
            if (NameTaken(p.Name, null)) return Enum_Result.RepeatProcess;
            var row = ToRow(p);
            // The client's Id is dropped so the database assigns one. Author, time, usage count
            // and state are set here rather than taken from the input.
            row.Id = null;
            row.AuthorID = CurrentUserId;
            row.AuthorName = ProblemBLL.NameOf(CurrentUserId);
            row.CreatedTime = DateTime.Now;
            row.UsedTimes = 0;
            row.State = Enum_State.Using;
            id = dal.Create(row);
            return Enum_Result.Success;
        }

        /// <summary>改方案的名称与参数；重名时为 RepeatProcess</summary>
        public Enum_Result Update<T>(PaperParam<T> p, out int id) where T : new()
        {
            id = p.Id.Value;
            if (NameTaken(p.Name, p.Id)) return Enum_Result.RepeatProcess;
            // Fail means the update reported zero rows.
            return dal.Update(ToRow(p)) == 0 ? Enum_Result.Fail : Enum_Result.Success;
        }

        public void Delete(int id)
        {
            dal.Delete(id);
        }

        public int GetCreaterID(int id)
        {
            return dal.Retrieve(id).AuthorID ?? 0;
        }

        /// <summary>方案又生成了 count 套试卷</summary>
        internal void AddUsedTimes(PaperParamBasic param, int count)
        {
            // count is added to the UsedTimes held in the given object, with null as 0: 3 earlier
            // uses plus 2 new papers stores 5.
            dal.Update(new PaperParamBasic { Id = param.Id, UsedTimes = (param.UsedTimes ?? 0) + count });
        }
    }
}

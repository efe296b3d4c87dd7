/*
 * Handles reference data: the knowledge-point tree, problem types, extension property categories,
 * a user's personal problem library, import records and one student-answer lookup. Each knowledge
 * point keeps two paths, FullPath of ids and FullPathWithName of names, each starting at the root
 * ("0" or the root label) and comma-joined down to the node itself. Create builds the paths after
 * the insert, Update rewrites them for the node and every descendant, and Delete refuses nodes
 * still in use. The whole tree can also be exported as an Excel workbook.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using DataAdapter;
using NPOI.HSSF.UserModel;

namespace BELDARIO.Exam.BLL
{
    public static class SubjectInfoBLL
    {
        public static object GetAllSubjects()
        {
            return new EntityDAL<SubjectInfo>().Retrieve(null);
        }
    }

    /// <summary>知识点树</summary>
    public class KPBLL : BLL_Root
    {
        private readonly EntityDAL<KP> dal = new EntityDAL<KP>();

        public KPBLL() { }
        public KPBLL(int userId) { CurrentUserId = userId; }

        public void RetrieveAllKPNodes(int subjectId, out DataList<KP> nodes)
        {
            nodes = DataList.FromList(dal.Retrieve(new { SubjectID = subjectId }));
        }

        public void RetrieveAllKPNodes(out DataList<KP> nodes)
        {
            nodes = DataList.FromList(dal.Retrieve(null));
        }

        public IEnumerable<KP> RetrieveAllKPNodes()
        {
            return dal.Retrieve(null);
        }

        public void RetrieveDetail(int id, ref KP kp)
        {
            kp = dal.Retrieve(id);
        }

        /// <summary>
        /// Id_NE excludes the node itself, so keeping a node's current name is not a clash; when
        /// creating, id is null and every same-named sibling counts.
        /// </summary>
        private bool SiblingHasName(int parentId, string name, int? id)
        {
            return dal.Count(new { ParentKPID = parentId, KPName = name, Id_NE = id }) > 0;
        }

        /// <summary>新增知识点；路径为上级的路径加上自己</summary>
        public void Create(KP kp, out int newId)
        {
            // A missing parent means the root, stored as 0.
            kp.ParentKPID = kp.ParentKPID ?? 0;
            if (SiblingHasName(kp.ParentKPID.Value, kp.KPName, null)) throw new ApplicationException("已经存在相同名称的知识点");
            var parent = dal.Retrieve(kp.ParentKPID.Value);
            // A child always takes its parent's subject; a root node keeps the subject supplied by
            // the caller.
            if (parent != null) kp.SubjectID = parent.SubjectID;
            newId = dal.Create(kp);
            // The path ends with the new id, which is only known after the insert, hence the
            // second write. Example: parent FullPath "0,3" and new id 7 give "0,3,7"; with no
            // parent the path is "0,7".
            dal.Update(new KP { Id = newId, FullPath = (parent == null ? "0" : parent.FullPath) + "," + newId, FullPathWithName = (parent == null ? "根知识点" : parent.FullPathWithName) + "," + kp.KPName });
        }

        /// <summary>改名、改编码或移动；下级的路径随之改变</summary>
        public Enum_Result Update(KP kp)
        {
            var old = dal.Retrieve(kp.Id.Value);
            if (old == null) return Enum_Result.Fail;
            // Null fields in kp mean the old parent or name is kept.
            var parentId = kp.ParentKPID ?? old.ParentKPID.Value;
            var name = kp.KPName ?? old.KPName;
            // RepeatProcess reports a sibling with the same name under the target parent.
            if (SiblingHasName(parentId, name, old.Id)) return Enum_Result.RepeatProcess;
            var parent = dal.Retrieve(parentId);
            // Moving a node under itself or one of its descendants would form a cycle. Example:
            // node 3 with target parent path "0,3,5" gives ",0,3,5,", which contains ",3,", so the
            // move is forbidden. The surrounding commas stop 3 from matching 13 or 31.
            if (parent != null && ("," + parent.FullPath + ",").Contains("," + old.Id + ",")) return Enum_Result.OperationForbidden;
            var path = (parent == null ? "0" : parent.FullPath) + "," + old.Id;
            var pathName = (parent == null ? "根知识点" : parent.FullPathWithName) + "," + name;
            dal.Update(new KP { Id = old.Id, KPCode = kp.KPCode, KPName = name, ParentKPID = parentId, FullPath = path, FullPathWithName = pathName });
            // Descendants are the nodes whose FullPath starts with the old path plus a comma, and
            // that prefix is swapped for the new path. Example: old "0,3", new "0,8,3" and child
            // "0,3,5,9" give "0,8,3,5,9". Name paths are rebased the same way, using the length of
            // the old name path. The StartsWith test re-checks what FullPath_MM returned.
            foreach (var child in dal.Retrieve(new { FullPath_MM = old.FullPath + "," }).Where(x => x.FullPath.StartsWith(old.FullPath + ",")))
                dal.Update(new KP { Id = child.Id, FullPath = path + child.FullPath.Substring(old.FullPath.Length), FullPathWithName = pathName + child.FullPathWithName.Substring(old.FullPathWithName.Length) });
            return Enum_Result.Succeed;
        }

        /// <summary>删除知识点；有下级或有试题的不能删除</summary>
        public void Delete(int kpId)
        {
            // Both checks must pass before the row is removed; children and problems are never
            // deleted along with it.
            if (dal.Count(new { ParentKPID = kpId }) > 0) throw new ApplicationException("该知识点有下级知识点，不能删除");
            if (ProblemBLL.IdsInKPs(new[] { kpId }).Any()) throw new ApplicationException("该知识点下有试题，不能删除");
            dal.Delete(kpId);
        }

        /// <summary>知识点树导出为 Excel（编码、名称、上级Id、Id 路径、名称路径）</summary>
        public MemoryStream ExportKPTreeToExcel()
        {
            var book = new HSSFWorkbook();
            var sheet = book.CreateSheet("知识点");
            // The header comes first, then all nodes sorted by name path, so each node follows its
            // ancestors and siblings stay grouped.
            var rows = new[] { new[] { "编码", "名称", "上级", "路径", "名称路径" } }
                .Concat(dal.Retrieve(null).OrderBy(x => x.FullPathWithName).Select(x => new[] { x.KPCode, x.KPName, x.ParentKPID.ToString(), x.FullPath, x.FullPathWithName })).ToList();
            for (int i = 0; i < rows.Count; i++)
            {
                var row = sheet.CreateRow(i);
                for (int j = 0; j < rows[i].Length; j++) row.CreateCell(j).SetCellValue(rows[i][j]);
            }
            var ms = new MemoryStream();
            book.Write(ms);
            // The stream is returned where writing ended and is not rewound.
            return ms;
        }
    }

    public class ProblemTypeBLL : BLL_Root<ProblemTypeBLL>
    {
        private readonly EntityDAL<ProblemType> dal = new EntityDAL<ProblemType>();

        public ProblemTypeBLL() { }
        public ProblemTypeBLL(int userId) { CurrentUserId = userId; }

        public ProblemType RetrieveById(int id)
        {
            return dal.Retrieve(id);
        }

        public void RetrieveAll(out DataList<ProblemType> list)
        {
            list = DataList.FromList(dal.Retrieve(null));
        }

        public IEnumerable<ProblemType> RetrieveAll()
        {
            return dal.Retrieve(null);
        }
    }

    /// <summary>试题扩展属性的类别（名称不重复）</summary>
    public class ProblemExtendPropertyTypeBLL : BLL_Root
    {
        private readonly EntityDAL<ProblemExtendPropertyType> dal = new EntityDAL<ProblemExtendPropertyType>();

        public object RetrieveAllTypes()
        {
            return dal.Retrieve(null);
        }

        public DataList<ProblemExtendPropertyType> RetrieveAllTypes(int pageIndex, int pageSize)
        {
            return Page(dal, null, null, pageSize, pageIndex);
        }

        private void CheckName(ProblemExtendPropertyType t)
        {
            // Id_NE = t.Id ignores the type itself on update; with no Id, every type of the same
            // name blocks the create.
            if (dal.Count(new { ExtendPropertyName = t.ExtendPropertyName, Id_NE = t.Id }) > 0) throw new ApplicationException("已经存在同名的扩展属性");
        }

        public void CreateType(ProblemExtendPropertyType t)
        {
            CheckName(t);
            dal.Create(t);
        }

        public void UpdateType(ProblemExtendPropertyType t)
        {
            CheckName(t);
            dal.Update(t);
        }

        public void DeleteType(int id)
        {
            // Property values of this type are deleted before the type itself.
            new EntityDAL<ProblemExtendProperties>().Delete(new { ExtendPropertyTypeId = id });
            dal.Delete(id);
        }
    }

    /// <summary>当前用户的个人题库</summary>
    public class PersonalProblemLibBLL : BLL_Root
    {
        private readonly EntityDAL<PersonalProblemLib> dal = new EntityDAL<PersonalProblemLib>();

        public PersonalProblemLibBLL() { }
        public PersonalProblemLibBLL(int userId) { CurrentUserId = userId; }

        public void AddProblemToLib(int problemId, Enum_PersonalProblemLibCategory category)
        {
            AddProblemToLib(new List<int> { problemId }, category);
        }

        /// <summary>已在该类别中的试题略过</summary>
        public void AddProblemToLib(List<int> problemIds, Enum_PersonalProblemLibCategory category)
        {
            // Repeated ids in the list and pairs already in this category are skipped, so each
            // user, problem and category combination appears once; a problem may still sit in
            // several categories.
            foreach (var id in problemIds.Distinct())
                if (dal.Count(new { UserID = CurrentUserId, ProblemID = id, Category = category }) == 0)
                    dal.Create(new PersonalProblemLib { UserID = CurrentUserId, ProblemID = id, Category = category });
        }

        /// <summary>从当前用户的题库中移除这些试题</summary>
        public void RemoveFromLib(int[] ids)
        {
            // Only the current user's rows are removed.
            dal.Delete(new { UserID = CurrentUserId, ProblemID_IN = ids });
        }
    }

    public static class ImportProblemsBLL
    {
        public static ImportProblem RetrieveByImportInfoIdAndProblemId(int importInfoId, int problemId)
        {
            return new EntityDAL<ImportProblem>().Retrieve(new { ImportInfoID = importInfoId, ProblemId = problemId }).FirstOrDefault();
        }
    }

    public static class ImportInfoBLL
    {
        public static void Close(int importInfoId)
        {
            new EntityDAL<ImportInfo>().Update(new ImportInfo { Id = importInfoId, Closed = true });
        }
    }

    /// <summary>答卷</summary>
    public partial class ScoreBLL : BLL_Root
    {
        public ScoreBLL(int userId) { CurrentUserId = userId; }

        /// <summary>一题的学生答案：文字答案在 output，上传的答案文件在 answer（及其类型、文件名）；未答时都为 null</summary>
        public void GetStudentAnswer(int answerSheetDetailId, ref string output, out byte[] answer, out string contentType, out string fileName)
        {
            // A missing detail yields an empty entity, so every output comes back null instead of
            // throwing.
            var detail = new EntityDAL<AnswerSheetDetail>().Retrieve(answerSheetDetailId) ?? new AnswerSheetDetail();
            output = detail.StudentObjectAnswer;
            answer = detail.StudentSubjectAnswer;
            contentType = detail.StudentSubjectFileType;
            fileName = detail.StudentSubjectFileName;
        }
    }
}

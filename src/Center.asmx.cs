/*
 * Exposes exam-administration operations as session-enabled web methods that answer in JSON. Each
 * method is a thin adapter: it checks the logged-in UserState, calls business-layer services
 * obtained through Service<T>.Load() or constructed directly, and maps the results into light view
 * models, trees or DataList pages. The area and school trees share one convention. An id of 0
 * stands for Config.DefaultAreaCode, a six-digit id is an area code and any other id is an
 * organisation id. A six-digit code ending in 00 is expanded into its own schools plus its
 * sub-areas. The candidate import started by ImportExaminee is tracked through one WebCache entry
 * that GetExamPreview polls and clears, while the chart endpoints at the end serialize with
 * Json.NET and write straight to the response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Caching;
using System.Web.Services;
using DataAdapter;
using BELDARIO.Exam.BLL;
using System.IO;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.Model.BizModel;
using BELDARIO.Exam.Enum;
using Newtonsoft.Json;
using Web.Model;

namespace Web
{
    /// <summary>
    /// Center 的摘要说明
    /// </summary>
    [WebService(Namespace = "http://exam.beldario.example/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.None)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.Web.Script.Services.ScriptService]
    public class Center : System.Web.Services.WebService
    {
        /// <summary>
        /// WebCache key where ImportExaminee stores the import tracker and from which
        /// GetExamPreview reads and removes it; there is one key for all exams, so a newer import
        /// replaces the tracker of an older one.
        /// </summary>
        const string IMPORT_STUDENTS_RESULT = "importStudnetsResult";
        /// <summary>
        /// Both package folders are mapped in field initializers, which run when the service object
        /// is constructed for a request, so HttpContext.Current must exist at that moment; exam
        /// packages are exported and deleted in the first folder, result packages are imported from
        /// the second.
        /// </summary>
        string examPackageDir = HttpContext.Current.Server.MapPath("~/packages/exam");
        string resultPackageDir = HttpContext.Current.Server.MapPath("~/packages/result");

        const string STUDENTS_CACHE = "GetStudentTree";


        /// <summary>
        /// Starts importing exam candidates from an uploaded spreadsheet into exam exid, reading
        /// text with the system default encoding and using ~/temp as scratch space. The business
        /// call returns an ImportStudentsResult tracker exposing IsCompleted and DonePercent, which
        /// GetExamPreview later reads. The response only confirms that the request was accepted,
        /// and its data is always 0 because count is never changed. Any exception is reported
        /// through msg with ok left false.
        /// </summary>
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public BasicResult<int> ImportExaminee(int exid, Stream file, Enum_SpreadSheetExtension ext)
        {
            if (!UserState.IsValid)
                return new BasicResult<int> { msg = BasicResult.LoginTimeout.msg, resCode = BasicResult.LoginTimeout.resCode };
            try
            {
                int count = 0;
                string tempPath = HttpContext.Current.Server.MapPath("~/temp");
                StudentUserBLL.ImportStudentsResult result = Service<StudentUserBLL>.Load().ImportCenterStudentAsync(file, ext, Encoding.Default, exid, tempPath);
                // Storing the tracker before returning is what lets later preview calls report
                // progress; it overwrites any tracker left by a previous import, whatever exam
                // that was for.
                WebCache.Set(IMPORT_STUDENTS_RESULT, result);

                return new BasicResult<int>
                {
                    data = count,
                    ok = true,
                    msg = "导入请求成功！\n系统正在后台导入考生!"
                };
            }
            catch (Exception e)
            {
                return new BasicResult<int>
                {
                    msg = e.Message
                };
            }
        }

        /// <summary>
        /// Removes the given exam-student ids from exam exid and echoes the number of ids sent in
        /// data; the figure reflects the request, not how many rows the business layer removed, and
        /// exceptions are not caught here.
        /// </summary>
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public BasicResult DeleteExaminee(int exid, int[] ids)
        {
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;
            Service<ExamStudentBLL>.Load().DeleteExamStudents(exid, ids);

            return new BasicResult<object>
            {
                data = ids.Length,
                ok = true
            };
        }
        /// <summary>
        /// Removes every candidate of exam exid that belongs to schoolId through the two-int
        /// overload of DeleteExamStudents; a failure comes back as a message with ok false.
        /// </summary>
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public BasicResult ClearExaminee(int exid, int schoolId)
        {
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;
            try
            {
                Service<ExamStudentBLL>.Load().DeleteExamStudents(exid, schoolId);
                return BasicResult.OK;
            }
            catch (Exception ex)
            {
                return new BasicResult<int>
                {
                    msg = ex.Message
                };
            }
        }

        /// <summary>
        /// Builds one level of the area/school tree for the candidate page and annotates the nodes
        /// with candidate counts. The root always gets "(n)", even for zero, while a child with no
        /// candidates gets an empty extra. A caller without a valid session or without the
        /// EXAM_STUDENT permission receives an empty TreeNode instead of an error object.
        /// </summary>
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public TreeNode GetSchoolTree(int exid, int id)
        {
            if (!UserState.IsValid || !AuthorizationBLL.Authenticate(Enum_AllOperaion.EXAM_STUDENT, UserState.ID, Enum_PurviewScope.None))
                return new TreeNode();
            ExamStudentBLL bll = Service<ExamStudentBLL>.Load();
            TreeNode node = _GetSchoolTree(exid, id, false);
            string areaCode = id.ToString();
            // Mirrors the normalisation inside _GetSchoolTree so the root count is taken for the
            // same area code the tree was built from.
            if (areaCode == "0")
                areaCode = Config.DefaultAreaCode;
            // The count overload is chosen by string length: six characters means an area code
            // counted by code, anything else is treated as an organisation id; e.g. id 0 with a
            // six-digit default code is counted by that code.
            node.extra = "(" + (areaCode.Length == 6 ? bll.RetrieveExamStudentsCount(exid, areaCode) : bll.RetrieveExamStudentsCount(exid, id)) + ")";
            node.items.ForEach(x =>
                            {
                                // Children mix schools, which carry organisation ids, and
                                // sub-areas, which carry numeric area codes, so each child is
                                // counted with the overload that matches its id length.
                                var count = x.id.ToString().Length == 6 ? bll.RetrieveExamStudentsCount(exid, x.id.ToString()) : bll.RetrieveExamStudentsCount(exid, x.id);
                                x.extra = count == 0 ? "" : "(" + count + ")";                                
                            });
            return node;
        }

        /// <summary>
        /// 获取考点下拉树结构
        /// </summary>
        /// <param name="id">区域编码</param>
        /// <returns>下拉树节点列表</returns>
        private TreeNode _GetSchoolTree(int exid, int id, bool noschool)
        {
            // Resolves id to an area code string, with 0 meaning the configured default. A
            // six-digit code ending in 00 is a parent region: its own schools become leaf
            // children, and each sub-area from BaseCodeBLL.GetArea becomes a child labelled with
            // the number of schools found for it. Any other code yields just the schools of that
            // area, with the school count on the root. Every Retrieve asks for page 1 with
            // int.MaxValue rows, so all matches come back in one page.
            string areaCode = id.ToString();
            string extra = "";
            if (areaCode == "0")
                areaCode = Config.DefaultAreaCode;
            var children = new List<TreeNode>();
            ComGroupBLL comgroupBll = Service<ComGroupBLL>.Load();

            var filter = new Filter_ComGroup();
            filter.Group_Flag = Enum_GroupFlags.School;
            DataList<ComGroup> outData = null;
            // For example 123400 takes this branch, while 123456 or an id of any other length
            // takes the else branch.
            if (areaCode.Length == 6 && areaCode.EndsWith("00"))
            {
                filter.AreaCode = areaCode;
                comgroupBll.Retrieve(filter, int.MaxValue, 1, out outData,
                                     ComGroupBLL.Enum_GetDescendantWay.WhenNotExistThenRecursionToParent, false,
                                     false);

                // Schools registered directly under the region are added first, as leaves keyed by
                // their organisation id.
                outData.data.rows.ForEach(x =>
                {
                    children.Add(new TreeNode
                    {
                        id = x.Id.Value,
                        text = x.Name.Trim(),
                        leaf = true,
                    });
                });
                // The same filter object and the captured outData variable are reused for every
                // sub-area, so each iteration reads outData.count right after its own Retrieve;
                // after the loop outData holds only the last sub-area's result.
                BaseCodeBLL.GetArea(int.Parse(areaCode)).ForEach(x =>
                {
                    filter.AreaCode = x.Code;
                    comgroupBll.Retrieve(filter, int.MaxValue, 1, out outData,
                                     ComGroupBLL.Enum_GetDescendantWay.WhenNotExistThenRecursionToParent, false,
                                     false);
                    // Sub-area nodes use the parsed area code as id, which is how callers later
                    // recognise them by their six-digit length; noschool decides whether they are
                    // leaves or expandable.
                    children.Add(new TreeNode
                    {
                        id = int.Parse(x.Code),
                        text = x.Name.Trim(),
                        leaf = noschool,
                        extra = outData.count==0?"":"("+outData.count+")"
                    });
                });
            }
            else
            {
                filter.AreaCode = areaCode;
                comgroupBll.Retrieve(filter, int.MaxValue, 1, out outData,
                                     ComGroupBLL.Enum_GetDescendantWay.WhenNotExistThenRecursionToParent, false,
                                     false);

                outData.data.rows.ForEach(x =>
                {
                    children.Add(new TreeNode
                    {
                        id = x.Id.Value,
                        text = x.Name.Trim(),
                        leaf = true
                    });
                });
                // The root extra is set only in this branch; a parent-region root keeps an empty
                // extra and the public callers add their own counts.
                if (outData.count > 0)
                    extra = "(" + outData.count + ")";
            }
            // The root keeps the caller's id, possibly 0, while its caption comes from the
            // resolved code; it is marked expanded so the first level is shown at once.
            return new TreeNode { id = id, text = GetAreaName(int.Parse(areaCode)), items = children, expanded = true, extra = extra };
        }

        /// <summary>
        /// 获取考试机构树
        /// </summary>
        /// <param name="id">地域编码</param>
        /// <param name="exid">考试ID</param>
        /// <param name="noschool">最后一级是机构部门还是单位</param>
        /// <returns>下拉树节点列表</returns>
        private TreeNode _GetExSchoolTree(int id, int exid, bool noschool)
        {
            // Same region logic as _GetSchoolTree, but it lists the exam centres registered for
            // exam exid instead of all schools. For a parent region it takes centres from
            // RetrieveExamCenters with a last argument of false, adds every sub-area as an
            // expandable node and rewrites id to the resolved code. Otherwise it takes centres
            // with a last argument of true and keeps id as received.
            string areaCode = id.ToString();
            if (areaCode == "0")
                areaCode = Config.DefaultAreaCode;
            var children = new List<TreeNode>();
            //总部则返回下级节点
            DataList<ExSchool> outTable;
            if (areaCode.Length == 6 && areaCode.EndsWith("00"))
            {
                var bll = Service<ExamBLL>.Load();
                bll.RetrieveExamCenters(exid, int.MaxValue, 1, out outTable, areaCode, false);
                outTable.data.rows.ForEach(x =>
                    children.Add(new TreeNode { id = x.id, text = x.name, leaf = true }));
                BaseCodeBLL.GetArea(int.Parse(areaCode)).ForEach(x =>
                    children.Add(new TreeNode { id = int.Parse(x.Code), text = x.Name.Trim(), leaf = false }));

                // Rewriting id gives the root of a parent region its real code, so GetBinderTree
                // can query counts with node.id even when the client sent 0.
                id = int.Parse(areaCode);
            }
            else
            {
                var bll = Service<ExamBLL>.Load();
                bll.RetrieveExamCenters(exid, int.MaxValue, 1, out outTable, areaCode, true);
                outTable.data.rows.ForEach(x =>
                    children.Add(new TreeNode { id = x.id, text = x.name, leaf = true }));
            }
            return new TreeNode { id = id, text = GetAreaName(int.Parse(areaCode)), items = children, expanded = true };
        }

        /// <summary>
        /// Looks up an area's display name by code and trims it; an unknown code gives an empty
        /// caption instead of an exception.
        /// </summary>
        private string GetAreaName(int code)
        {
            var item = BaseCodeBLL.GetAreaItem(code.ToString());

            return item != null ? item.Name.Trim() : "";
        }

        /// <summary>
        /// Tree used when binding candidates to exam centres, where each count reads
        /// "(unbound|total)". The first figure comes from ExamBLL.RetrieveSchoolUnBindStudentsCount
        /// and the second from the exam-student count. The root uses the exam-wide unbound count
        /// with the area total. Children with no candidates get an empty extra and skip the unbound
        /// query.
        /// </summary>
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object GetStudentTree(int id, int exid)
        {

            string areaCode = id.ToString();
            if (areaCode == "0")
                areaCode = Config.DefaultAreaCode;

            var examStudentBLL = Service<ExamStudentBLL>.Load();
            var examBLL = Service<ExamBLL>.Load();
            TreeNode node = _GetSchoolTree(exid, id, false);
            node.extra = "(" + examBLL.RetrieveSchoolUnBindStudentsCount(exid) + "|"
                + examStudentBLL.RetrieveExamStudentsCount(exid, areaCode) + ")";
            node.items.ForEach(x => 
                {
                    var count = x.id.ToString().Length == 6 ? examStudentBLL.RetrieveExamStudentsCount(exid, x.id.ToString()) : examStudentBLL.RetrieveExamStudentsCount(exid, x.id);
                    x.extra = "";
                    // Example: a school with 30 candidates of whom 12 are unbound shows "(12|30)",
                    // and a sub-area with 0 candidates shows nothing.
                    if (count > 0) 
                    {
                        x.extra = "(" + (x.id.ToString().Length == 6 ? examBLL.RetrieveSchoolUnBindStudentsCount(exid, x.id.ToString()) : examBLL.RetrieveSchoolUnBindStudentsCount(exid, x.id)) + "|" + count + ")";
                    }
                });
            return node.ToEntity();
        }

        /// <summary>
        /// Exam-centre tree for exam exid. The centre count of the resolved area is appended to the
        /// root caption, and each child gets "(n)" in extra when its lookup returns centres.
        /// Children whose count is zero are then dropped from the list. A child whose id does not
        /// end in 0000 is forced to be a leaf.
        /// </summary>
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object GetExSchoolTree(int exid, int id, bool noschool, bool flag = true)
        {
            string areaCode = id.ToString();
            if (areaCode == "0")
                areaCode = Config.DefaultAreaCode;

            TreeNode node = _GetExSchoolTree(id, exid, noschool);

            var ecBll = Service<ExamCenterBLL>.Load();
            var count = ecBll.RetrieveExamCentersCountByAreaCode(exid, areaCode);
            node.text += "(" + count + ")";
            node.items.ForEach(x =>
            {
                count = ecBll.RetrieveExamCentersCountByAreaCode(exid, x.id.ToString());
                if (count > 0)
                    x.extra = "(" + count + ")";
                // For example a child code 120000 stays expandable while 123400 becomes a leaf, as
                // does any centre id not ending in 0000.
                if (!x.id.ToString().EndsWith("0000"))
                    x.leaf = true;
            });

            // This filter relies on the loop above having set extra only when the count was
            // positive, so every child whose lookup returned zero disappears from the response.
            node.items = node.items.Where(item => !string.IsNullOrWhiteSpace(item.extra)).ToList();

            return node.ToEntity();
        }

        /// <summary>
        /// Binding overview tree, built with noschool true. For the root and for each child that
        /// has exam centres, extra shows "(bound/centres)". The first figure is
        /// RetrieveExamCenterBindedStudentsCount and the second is the number of centres under that
        /// code. Nodes without centres are kept but carry no extra.
        /// </summary>
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object GetBinderTree(int exid, int id)
        {
            string areaCode = id.ToString();
            if (areaCode == "0")
                areaCode = Config.DefaultAreaCode;

            var examBll = Service<ExamBLL>.Load();
            var cbBll = Service<ExamCenterBLL>.Load();
            TreeNode node = _GetExSchoolTree(id, exid, true);

            // node.id is used here instead of areaCode because _GetExSchoolTree already replaced
            // it with the resolved code for parent regions; in the other branch it is the id as
            // received.
            int count = cbBll.RetrieveExamCentersCountByAreaCode(exid, node.id.ToString());
            if (count > 0)
            {
                node.extra = "(" + examBll.RetrieveExamCenterBindedStudentsCount(exid, node.id.ToString())
                    + "/" + count + ")";
            }
            node.items.ForEach(x => 
            {
                count = cbBll.RetrieveExamCentersCountByAreaCode(exid, x.id.ToString());
                 if (count > 0)
                 {
                     x.extra = "(" + examBll.RetrieveExamCenterBindedStudentsCount(exid, x.id.ToString()) 
                         + "/" + count + ")";
                 }
            });
            return node.ToEntity();
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object GetRoomsetTree(int exid, int id)
        {
            // Returns the plain school tree with no counts added, as a TreeNode rather than
            // through ToEntity.
            return _GetSchoolTree(exid, id, false);
        }


        /// <summary>
        /// Lists schools of area id that can become exam centres and are not yet centres of exam
        /// exid. The tree's direct children are first intersected with the candidate id list, which
        /// also drops sub-area nodes unless their code appears in it. The ids already added to the
        /// exam are then removed before each node is converted.
        /// </summary>
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object GetUnusedSchool(int id, int exid)  //返回某区域未被添加为考场的学校
        {
            //获取目前所有可作为考场的出来
            ExamCenterBLL ecBll = new ExamCenterBLL();
            var unExamcenterIds = ecBll.RetrieveAllCanBeExamcenterSchoolIdsByAreaCode(id.ToString());
            var nodes = _GetSchoolTree(exid, id, false).items.FindAll(item=>unExamcenterIds.Contains(item.id));

            List<int> examCenterSchoolsID;
            ecBll.RetrieveAddedExamCenterIDs(exid, out examCenterSchoolsID);

            return nodes.FindAll(x => !examCenterSchoolsID.Contains(x.id)).ConvertAll(x => x.ToEntity());
        }

        /// <summary>
        /// Returns one page of an exam's candidates for a single school, each with a photo URL when
        /// an image named after the student number exists. A six-digit schoolId is an area code
        /// under the tree convention, and for it the empty res list is returned. Callers without a
        /// session or the EXAM_STUDENT permission get an empty list.
        /// </summary>
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public DataList GetStudents(int pagesize, int pageindex, int schoolId, string query, int exid, int area)
        {
            if (!UserState.IsValid || !AuthorizationBLL.Authenticate(Enum_AllOperaion.EXAM_STUDENT, UserState.ID, Enum_PurviewScope.None))
                return DataList.EmptyList.ToEntity<object>();
            DataList<ExStudent> res = new DataList<ExStudent>();
            if (schoolId.ToString().Length != 6)
            {
                DataList<ExamStudent> outTable = new DataList<ExamStudent>();

                var filter = new Filter_ExamStudent
                {
                    ExamID = exid,
                    SchoolID = schoolId
                };
                int count = 0;
                // count is filled by reference with the total number of matches so the client can
                // page, while list holds only the requested page.
                var list = Service<ExamStudentBLL>.Load().Retrieve(filter, pagesize, pageindex, ref count, null);

                outTable.data.rows = list;
                outTable.count = count;
                
                string picDir = Server.MapPath("~/examStudentsPics");

                return outTable.ConvertTo(x =>
                            {
                                var entity = new ExStudent();
                                entity.id = x.Id.Value;
                                entity.kaohao = x.TestCardNum;
                                entity.name = x.RealName;
                                entity.uname = x.StudentNum;
                                // The photo check touches the file system once per row; e.g. exam
                                // 5 and student number S1 look for picDir/5/S1.jpg and yield
                                // /examStudentsPics/5/S1.jpg, otherwise an empty string.
                                entity.pic = File.Exists(picDir + "/" + exid + "/" + x.StudentNum + ".jpg")
                                                 ? "/examStudentsPics/" + exid + "/" + x.StudentNum + ".jpg"
                                                 : "";
                                return entity;
                            }).ToEntity<ExStudent>();
            }

            return res.ToEntity<ExStudent>();
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object GetClassList(int schoolId)
        {
            #region
            // Maps the classes of schoolId to a dictionary from class id string to class name;
            // without a valid session the dictionary is returned empty. Dictionary.Add throws on a
            // repeated key, so class ids are expected to be unique.
            var res = new Dictionary<string, string>();
            if (UserState.IsValid)
            {
                List<Classe> data;
                Service<CClassBLL>.Load().Retrieve(new Filter_Class() { SchoolID = schoolId }, out data);
                data.ForEach(x =>
                {
                    res.Add(x.Id.Value.ToString(), x.ClassName);
                });
            }
            return res;
            #endregion
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public DataList GetExRoomList(int schoolId)
        {
            // Delegates to SystemMgr.GetRoomList with page 1 and a page size of 9999, which in
            // practice returns all rooms of the school.
            if (!UserState.IsValid)
                return DataList.EmptyList;
            return new SystemMgr().GetRoomList(1, 9999, schoolId);
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public DataList GetExSchoolList(int exid, string area, int? pagesize, int? pageindex)
        {
            // Pages the exam centres of exam exid in area; omitted paging arguments mean
            // everything on one page, with int.MaxValue rows and page 1.
            if (!UserState.IsValid)
                return DataList.EmptyList;
            if (pagesize == null)
                pagesize = int.MaxValue;
            if (pageindex == null)
                pageindex = 1;
            DataList<ExSchool> outData;
            Service<ExamBLL>.Load().RetrieveExamCenters(exid, pagesize.Value, pageindex.Value, out outData, area, true);
            return outData.ToEntity<ExSchool>();
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object CreateExSchool(ExamCenter entity)
        {
            // Creates an exam centre and returns its new id in data; ok is true only when
            // CreateExamCenter reports Success, and an exception is turned into msg.
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;
            try
            {
                var ecBll = Service<ExamCenterBLL>.Load();
                int eccId;
                var res = ecBll.CreateExamCenter(entity, out eccId);
                return new BasicResult<int>()
                {
                    ok = res == Enum_Result.Success,
                    data = eccId
                }.ToEntity();
            }
            catch (Exception ex)
            {
                return new BasicResult()
                {
                    msg = ex.Message
                }.ToEntity();
            }
        }
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object UpdateExSchool(ExamCenter entity)
        {
            // Updates an exam centre; ok reflects the Enum_Result returned by Update, and an
            // exception surfaces in msg with ok false.
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;
            var res = new BasicResult();
            try
            {
                var ecBll = Service<ExamCenterBLL>.Load();
                res.ok = ecBll.Update(entity) == Enum_Result.Success;
            }
            catch (Exception ex)
            {
                res.msg = ex.Message;
            }
            return res.ToEntity();
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public BasicResult DeleteExschool(int[] ids)
        {
            // Deletes the exam centres one at a time; an exception stops the loop, so later ids
            // are not attempted. data echoes the number of ids requested.
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;
            var ecBll = Service<ExamCenterBLL>.Load();
            foreach (int id in ids)
            {
                ecBll.DeleteExamCenter(id);
            }
            return new BasicResult<int>()
            {
                data = ids.Length,
                ok = true
            };
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object AutoBind(int exid)
        {
            // Runs the business layer's automatic binding for exam exid and reports only whether
            // it returned Success.
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;

            var ecBll = Service<ExamBLL>.Load();

            var res = ecBll.AutoBind(exid);

            return new BasicResult()
            {
                ok = res == Enum_Result.Success
            }.ToEntity();
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public DataList GetBinderList(int area, int exid, int pagesize, int pageindex)
        {
            // Lists every exam centre of exam exid in area together with the schools bound to it;
            // count is the full number of centres returned by GetExamCenters. Each row carries
            // fixed placeholder strings for account, admin and password, plus the number of rooms
            // and the summed computer count. msg carries the exam's total of unbound candidates.
            if (!UserState.IsValid)
                return DataList.EmptyList;

            var examBll = Service<ExamBLL>.Load();

            var examcenters = examBll.GetExamCenters(exid, area + "", null);
            DataList<ExSchool> res = new DataList<ExSchool>();
            res.count = examcenters.Count;
            examcenters.ForEach(x =>
            {
                List<object> binder = new List<object>();
                // Each bound school becomes an anonymous {name, count, schoolid} entry that tells
                // the client how many of its candidates go to this centre.
                x.ExamSchools.ForEach(k =>
                {
                    binder.Add(
                            new
                            {
                                name = k.SchoolName,
                                count = k.StudentsCount,
                                schoolid = k.SchoolID
                            }
                        );
                });
                // computersCount reads ComputerCount.Value for every room, so each room of a
                // listed centre must have a computer count or Nullable.Value throws and the whole
                // request fails.
                res.data.rows.Add(new ExSchool
                {
                    account = "--",
                    admin = "--",
                    code = x.Code,
                    id = x.ID,
                    name = x.Name,
                    password = "**",
                    rooms = x.ExamRooms.Count,
                    binder = binder,
                    schoolId = x.ExamCenterSchoolID,
                    computersCount = x.ExamRooms.Sum(room => room.ComputerCount.Value)
                });
            });
            // msg is reused as a side channel for the exam-wide unbound count, which the client
            // reads next to the rows.
            int unBindStuCount = examBll.RetrieveSchoolUnBindStudentsCount(exid);

            res.msg = unBindStuCount;

            return res;
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object BindToSchool(int exid, int ecid, Dictionary<string, int> binder)
        {
            // Binds schools to exam centre ecid for exam exid. binder maps a school id, sent as a
            // JSON object key and therefore a string, to the number of its candidates assigned
            // there. For example {"101": 40, "102": 15} becomes two ExamSchool entries. A
            // non-numeric key makes int.Parse throw, and that exception is not caught here.
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;

            var ebsCollection = new List<BigExam.ExamSchool>();

            foreach (string item in binder.Keys)
            {
                ebsCollection.Add(new BigExam.ExamSchool
                {
                    SchoolID = int.Parse(item),
                    StudentsCount = binder[item]
                });
            }
            var ec = new BigExam.ExamCenter
            {
                ID = ecid,
                ExamSchools = ebsCollection
            };

            var cebs = Service<ExamBLL>.Load();

            var res = cebs.AddExamCenterBind(exid, ec);

            return new BasicResult()
            {
                ok = res == Enum_Result.Success
            };
        }

        /// <summary>
        /// 分页获取未分配的考生
        /// </summary>
        /// <param name="area">地区</param>
        /// <param name="exid">考试</param>
        /// <returns>数据表</returns>
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public DataList GetUnbindExaminee(int exid, int area)
        {
            // Returns the whole result of RetrieveSchoolBindInfo for the exam in one list; no
            // paging arguments are passed to the business layer.
            if (!UserState.IsValid)
                return DataList.EmptyList;

            var cebs = Service<ExamBLL>.Load();

            DataList<ExBindInfo> outTable;
            cebs.RetrieveSchoolBindInfo(exid, out outTable);

            return outTable.ToEntity<ExBindInfo>();
        }

        [WebMethod(enableSession: true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public DataList GetExamList(int pageindex, int pagesize, int exType, int order, int paperType, int status, string skey)
        {
            // Pages the exams the caller may manage, filtered by mode, paper type, state and name.
            // A user who fails the special-permission check on DEVICE_MAINTAIN, EXAM_SET_ANY and
            // EXAM_EDIT_ANY is refused with an empty list unless their type is ForceTeacher. A
            // holder of EXAM_EDIT_ANY who is not ForceTeacher counts as exam admin, which sets
            // showSetAdmin on every row, not just on exams they created.
            if (!UserState.IsValid)
                return DataList.EmptyList;

            var isForceLoginAccount = false;
            var isExamAdmin = false;
            var userRangeBindInfoBLL = new UserRoleRangeBindInfosBLL(UserState.ID);
            if (!(userRangeBindInfoBLL.CheckSpecialPermisionOfUser(UserState.ID, new[] { Enum_Operations.DEVICE_MAINTAIN,
                                                                   Enum_Operations.EXAM_SET_ANY,
                                                                   Enum_Operations.EXAM_EDIT_ANY }, true)))
            {
                if (UserState.Type != Enum_UserType.ForceTeacher.ToString())
                {
                    //没有维护设备和编辑删除任意考试的权限
                    return DataList.EmptyList;
                }
            }
            if (userRangeBindInfoBLL.CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.EXAM_EDIT_ANY, false))
            {
                if (UserState.Type != Enum_UserType.ForceTeacher.ToString())
                    isExamAdmin = true;
            }

            var bll = new ExamBLL(UserState.ID);

            //可访问的考试才显示出来
            var ids = bll.RetrieveCanManageExamIdsByUserId(UserState.ID);

            var filter = new Filter_Exam();
            // Filters are opt-in: exType and paperType apply when positive and status when zero or
            // more, so the client sends 0 or -1 to mean any. A blank skey adds no name filter, but
            // skey must not be null because it is trimmed first.
            if (exType > 0)
            {
                filter.ExamMode = (Enum_ExamMode)exType;
            }
            if (paperType > 0)
            {
                filter.PaperType = (Enum_PaperType)paperType;
            }
            if (status >= 0)
            {
                filter.ExamState = (Enum_ExamState)status;
            }
            if (skey.Trim().Length > 0)
            {
                filter.ExamNameLike = skey;
            }
            // The accessible exam ids are always applied, so the other filters can only narrow
            // that set.
            filter.IDs = ids.ToList();
            DataList<Exams> list;
            bll.RetrieveBrief(filter, pagesize, pageindex, (ExamBLL.SortOrder)order, out list, false, isForceLoginAccount);
            DataList<ExListItem> res = new DataList<ExListItem>();

            res.count = list.count;
            // Dates are shown as yyyy-MM-dd and enum values through ToDescription; the Value
            // accesses expect these fields to be filled for every exam.
            list.data.rows.ForEach(x =>
                res.data.rows.Add(new ExListItem
                {
                    id = x.Id.Value,
                    name = x.ExamName,
                    creator = x.CreaterName,
                    end = x.ExamEndTime.Value.ToString("yyyy-MM-dd"),
                    exType = x.ExamMode.Value.ToDescription(),
                    paperType = x.PaperType.Value.ToDescription(),
                    start = x.ExamStartTime.Value.ToString("yyyy-MM-dd"),
                    status = x.ExamState.Value.ToDescription(),
                    studentCount = x.StudentCount.GetValueOrDefault(0),
                    showSetAdmin = x.CreaterID.Value == UserState.ID || isExamAdmin
                }));

            return res.ToEntity<ExListItem>();
        }

        /// <summary>
        /// 获取考试的预览
        /// </summary>
        /// <param name="exid">考试ID</param>
        /// <returns>预览内容文本</returns>
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object GetExamPreview(int exid)
        {
            // Builds the preview summary of an exam from RetrieveBigExamDetail and, while a
            // candidate import is still running, appends its progress to the student count.
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;

            BigExam bigExam;

            var bll = Service<ExamBLL>.Load();
            bll.RetrieveBigExamDetail(exid, out bigExam);

            var res = new BasicResult<object>() { ok = true };
            string addition = "";
            object importResult = WebCache.Get(IMPORT_STUDENTS_RESULT);
            // Polls the shared import tracker. Once it reports completion the cache entry is
            // removed, so later previews show the plain count. Until then the count carries a
            // suffix with DonePercent, e.g. "250(已导入40%)". The entry is not tied to exid, so the
            // suffix appears on whichever exam is previewed.
            if (importResult != null)
            {
                var result = (StudentUserBLL.ImportStudentsResult)importResult;
                if (result.IsCompleted)
                {
                    WebCache.Remove(IMPORT_STUDENTS_RESULT);
                }
                else
                {
                    addition = "(已导入" + result.DonePercent + "%)";
                }
            }
            // started carries ExamTime, the same value GetBaseinfo sends as length, not a
            // timestamp; arrange falls back to OneExamCenter_OneExamRoom when unset.
            res.data = new { name = bigExam.ExamName, start = bigExam.ExamStartTime.Value.ToString("yyyy-MM-dd"), end = bigExam.ExamEndTime.Value.ToString("yyyy-MM-dd"), schemeType = bigExam.PaperType.Value.ToDescription(), centerCount = bigExam.ExamCenters.Count, studentCount = bigExam.StudentCount.Value.ToString() + addition, status = bigExam.ExamState.Value.ToDescription(), started = bigExam.ExamTime.Value, arrange = bigExam.ArrangeMentMode.GetValueOrDefault(Enum_ArrangeMentMode.OneExamCenter_OneExamRoom) };
            return res.ToEntity();
        }

        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object GetBaseinfo(int exid)
        {
            // Loads an exam's editable base settings into ExBaseinfo, and registration counts as
            // open when no register configuration exists. schemeName is SolutionName for
            // SingleSolution and the comma-joined paper names for any other type. schemeId is the
            // papers collection for UniPaper and the PaperSolution number as text otherwise.
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.EXAM_STUDENT, UserState.ID, Enum_PurviewScope.None))
                return BasicResult.AccessDeny.ToEntity();

            var bll = Service<ExamBLL>.Load();
            Exams exam;
            bll.RetrieveDetails(exid, out exam);
            var registerConfigBll = Service<ExamRegisterConfigBLL>.Load();
            var registerConfig = registerConfigBll.Retrieve(exid);

            var info = new ExBaseinfo
            {
                id = exam.Id.Value,
                name = exam.ExamName,
                registerIsOpen = registerConfig != null ? registerConfig.RegisterIsOpen.GetValueOrDefault() : true,
                randomArrange = exam.RandomArrange.GetValueOrDefault(), //乱序
                start = exam.ExamStartTime.Value.ToString("yyyy-MM-dd"),
                end = exam.ExamEndTime.Value.ToString("yyyy-MM-dd"),
                handin = exam.MinTime.Value,
                late = exam.LatestEnterTime.Value,
                length = exam.ExamTime.Value,
                schemeType = (Int16)exam.PaperType.Value,
                schemeName = exam.PaperType.Value == Enum_PaperType.SingleSolution ? exam.SolutionName : string.Join(",", exam.UniPaper.PaperNames.ToArray()),
                description = exam.ExamNote,
                arrange = (int)exam.ArrangeMentMode.GetValueOrDefault(Enum_ArrangeMentMode.OneExamCenter_OneExamRoom),
                attachment = exam.DescriptionFileName,
                loginType = (int)exam.LoginType.Value,
                position = (int)exam.Position.Value,
                currency = (int)exam.Currency.Value,
            };
            if (exam.PaperType.Value == Enum_PaperType.UniPaper)
            {
                // A missing IsRandomOrder is reported as false.
                info.disorder = exam.UniPaper.IsRandomOrder.HasValue ? exam.UniPaper.IsRandomOrder.Value : false;
                info.schemeId = exam.UniPaper.PapersCollection;
            }
            else
            {
                info.schemeId = exam.PaperSolution.Value.ToString();
            }

            return new BasicResult<object>()
            {
                ok = true,
                data = info.ToEntity()
            };
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object SaveBaseinfo(ExBaseinfo entity)
        {
            // Creates or updates an exam's base settings and requires EXAM_SET_ANY. An id of 0
            // means create, and the id assigned by CreateBasicInfo is returned so the client can
            // continue editing that exam. Parse errors in the dates or the scheme id are not
            // caught and propagate out of the web method.
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout.ToEntity();
            if (!Service<UserRoleRangeBindInfosBLL>.Load().CheckSpecialPermisionOfUser(Enum_Operations.EXAM_SET_ANY))
                return BasicResult.AccessDeny.ToEntity();
            // The end date gets 23:59:59 appended so the exam stays open through its whole last
            // day, while start is parsed as given. Integer form values are cast straight to their
            // enums without a range check.
            var item = new Exams
            {
                ExamName = entity.name,
                ExamStartTime = DateTime.Parse(entity.start),
                ExamEndTime = DateTime.Parse(entity.end + " 23:59:59"),
                MinTime = entity.handin,
                LatestEnterTime = entity.late,
                ExamTime = entity.length,
                PaperType = (Enum_PaperType)entity.schemeType,
                ExamNote = entity.description,
                ArrangeMentMode = (Enum_ArrangeMentMode)entity.arrange,
                DescriptionFileName = entity.attachment,
                LoginType = (Enum_LoginType)entity.loginType,
                Currency = (Enum_Currency)entity.currency,
                Position = (Enum_Position)entity.position,
                RandomArrange = entity.randomArrange
            };
            // UniPaper exams keep their paper list as the raw schemeId string; every other type
            // needs schemeId to be an integer solution id.
            if ((Enum_PaperType)entity.schemeType == Enum_PaperType.UniPaper)
            {
                item.UniPaper = new UniPaper { IsRandomOrder = entity.disorder, PapersCollection = entity.schemeId };
            }
            else
            {
                item.PaperSolution = int.Parse(entity.schemeId);
                item.SolutionName = entity.schemeName;
            }

            int id = entity.id;
            if (id == 0)
            {
                id = Service<ExamBLL>.Load().CreateBasicInfo(item, entity.registerIsOpen);
            }
            else
            {
                item.Id = id;
                Service<ExamBLL>.Load().UpdateBasicInfo(item, entity.registerIsOpen);
            }

            return new BasicResult<int> { ok = true, data = id }.ToEntity();
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public DataList GetPaperParamList(int type, int pageindex, int pagesize)
        {
            // Returns a page of selectable paper sources. Type 2 lists normal-state paper
            // parameter sets sorted by creation time, and type 1 lists normal-state papers. Any
            // other type gives an empty list with count 0.
            if (!UserState.IsValid)
                return DataList.EmptyList;
            var res = new DataList<object>();
            if (type == 2)
            {
                DataList<PaperParamBasic> list;
                Service<PaperParamBLL>.Load().RetrieveBrief(new Filter_PaperParam() { State = Enum_State.Normal }, pagesize, pageindex, PaperParamBLL.SortOrder.CreatedTime, out list, false);
                res.count = list.count;
                list.data.rows.ForEach(x =>
                    res.data.rows.Add(new { id = x.Id.Value, name = x.Name, type = x.ParamType.Value.ToDescription(), date = x.CreatedTime.Value.ToString("yyyy-MM-dd"), person = x.AuthorName }));
            }
            if (type == 1)
            {
                DataList<Paper> list;
                Service<PaperBLL>.Load().Retrieve(new Filter_Paper() { State = Enum_State.Normal }, pagesize, pageindex, out list, false);
                res.count = list.count;
                list.data.rows.ForEach(x =>
                    res.data.rows.Add(new { id = x.Id.Value, name = x.PaperName, type = x.PaperType.Value.ToDescription(), date = x.CreatedTime.Value.ToString("yyyy-MM-dd"), person = x.Author }));
            }
            return res;
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object DeleteExam(int exid)
        {
            // Deletes the exam and reports whether ExamBLL.Delete returned Success.
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;

            var bll = Service<ExamBLL>.Load();
            var res = bll.Delete(exid);

            return new BasicResult()
            {
                ok = res == Enum_Result.Success
            }.ToEntity();
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public DataList GetExTimeset(int exid)
        {
            // Lists the session time slots of an exam. msg carries a two-element array: the exam
            // length, and a message comparing the minimum number of slots from
            // RetrieveMinSessionCount with the number already set. Rows show the long date of each
            // start plus full timestamps for start and end.
            if (!UserState.IsValid)
                return DataList.EmptyList;

            var bll = Service<ExamBLL>.Load();

            DataList<SessionTime> times;
            bll.RetrieveSessionTime(exid, out times);

            Exams exam;
            bll.RetrieveDetails(exid, out exam);

            times.msg = new object[] { exam.ExamTime.Value, string.Format("最少需设置 {0} 个场次时间段，已设定 {1} 个。", bll.RetrieveMinSessionCount(exid), times.count) };

            return times.ConvertTo(x =>
                new ExTimeset
                {
                    date = x.StartTime.Value.ToLongDateString(),
                    end = x.EndTime.Value.ToString("yyyy-MM-dd HH:mm:ss"),
                    id = x.Id.Value,
                    start = x.StartTime.Value.ToString("yyyy-MM-dd HH:mm:ss")
                });
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object SaveExTimeset(int exid, ExTimeset timeset)
        {
            // Adds one session slot. The client sends the date and the start and end times
            // separately, and each time is joined to the date with a space before parsing, e.g.
            // the date followed by "08:30". Parsing happens before the try, so a malformed value
            // propagates instead of becoming msg.
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;

            var entity = new SessionTime
            {
                EndTime = DateTime.Parse(timeset.date + " " + timeset.end),
                ExamID = exid,
                StartTime = DateTime.Parse(timeset.date + " " + timeset.start)
            };

            try
            {
                Service<ExamBLL>.Load().CreateBigExam_SessionTime(entity, true);
                return BasicResult.OK.ToEntity();
            }
            catch (Exception ex)
            {
                return new BasicResult() { ok = false, msg = ex.Message };
            }
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object DeleteExTimeset(int etid)
        {
            // Removes a session slot by id; an exception becomes msg with ok false.
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;

            try
            {
                Service<ExamBLL>.Load().RemoveSessionTime(etid);
                return BasicResult.OK.ToEntity();
            }
            catch (Exception ex)
            {
                return new BasicResult() { ok = false, msg = ex.Message };
            }
        }
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object QuickAddTimeSet(int exid, ExTimeset timeset)
        {
            // Asks the business layer to generate session slots from a first start time and a gap
            // in minutes. Unlike SaveExTimeset, parsing happens inside the try, so bad input is
            // reported through msg. For example, an interval of "15" is passed as 15 minutes.
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;
            var result = new BasicResult();
            try
            {
                var bll = Service<ExamBLL>.Load();
                int internal_minutes = int.Parse(timeset.interval);
                DateTime startSessionTime = DateTime.Parse(timeset.date + " " + timeset.start);

                bll.AutoCrateSessionTime(exid, startSessionTime, internal_minutes);

                result.ok = true;
            }
            catch (Exception ex)
            {
                result.ok = false;
                result.msg = ex.Message;
            }
            return result.ToEntity();
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public DataList GetExRoomset(int exid, int schoolId, int pagesize, int pageindex)
        {
            // Pages student information rows of exam exid for the exam centre whose id arrives as
            // schoolId.
            if (!UserState.IsValid)
                return DataList.EmptyList;

            DataList<ExRoomset> list;
            Service<ExamBLL>.Load().RetrieveStudentInfoByExamCenterID(exid, schoolId, pagesize, pageindex, out list);

            return list.ToEntity<ExRoomset>();
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public DataList GetSchoolset(int exid, int schoolId, int pagesize, int pageindex)
        {
            // Same row shape as GetExRoomset, but rows are selected by the candidates' own school
            // through RetrieveStudentInfoByBigExamIDAndSchoolID.
            if (!UserState.IsValid)
                return DataList.EmptyList;

            DataList<ExRoomset> list;
            Service<ExamBLL>.Load().RetrieveStudentInfoByBigExamIDAndSchoolID(exid, schoolId, pagesize, pageindex, out list);

            return list.ToEntity<ExRoomset>();
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public DataList GetScheduleList(int schoolId, int pagesize, int pageindex)
        {
            // Pages the sessions of the exam centre whose id arrives as schoolId, formatting date
            // and times with the server culture's short patterns.
            if (!UserState.IsValid)
                return DataList.EmptyList;
            DataList<ExamSession> list;
            Service<ExamBLL>.Load().RetrieveExamSessionsByExamCenterID(schoolId, pagesize, pageindex, out list);
            return list.ConvertTo(x => new ExSchedule()
            {
                id = x.Id.Value,
                count = x.StudentCount.Value,
                date = x.StartTime.Value.ToShortDateString(),
                end = x.EndTime.Value.ToShortTimeString(),
                room = x.RoomName.ToString(),
                start = x.StartTime.Value.ToShortTimeString(),
            }).ToEntity<ExSchedule>();
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public BasicResult ChangeExState(int exid)
        {
            // Asks ChangeExamState to move the exam to its next state and returns the resulting
            // state in data; on an exception data stays Default and msg carries the error.
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;
            string msg = "";
            bool ok = false;
            Enum_ExamState stateAfterChange = Enum_ExamState.Default;
            try
            {
                ok = Service<ExamBLL>.Load().ChangeExamState(exid, ref stateAfterChange) == Enum_Result.Success;
            }
            catch (Exception ex)
            {
                ok = false;
                msg = ex.Message;
            }
            return new BasicResult<Enum_ExamState>() { ok = ok, data = stateAfterChange, msg = msg };
        }


        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object AutoArrangeStudents(int exid)
        {
            // Runs automatic student arrangement. On success the reported state is set locally to
            // WaitingForExam rather than read back from the exam, and on failure it stays Default.
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;
            string msg = "";
            bool ok;
            var stateAfterChange = Enum_ExamState.Default;
            try
            {
                Service<ExamBLL>.Load().AutoArrangeStudents(exid);
                stateAfterChange = Enum_ExamState.WaitingForExam;
                ok = true;
            }
            catch (Exception ex)
            {
                ok = false;
                msg = ex.Message;
            }
            return new BasicResult<Enum_ExamState>() { ok = ok, data = stateAfterChange, msg = msg }.ToEntity();
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public DataList GetDataList(int exid, int pagesize, int pageindex, string areaCode, int schoolId, int transState, int openState)
        {
            // Pages the exam package list with room details. Sentinel inputs: schoolId 0 and
            // areaCode "0" mean no filter, and transState applies only when positive. openState 0
            // filters unopened packages, 1 opened ones, and any other value leaves that filter
            // off. The packages root folder is passed along with the filters.
            if (!UserState.IsValid)
                return DataList.EmptyList;



            int? schoolIdFilter;
            schoolIdFilter = schoolId;
            if (schoolId == 0)
            {
                schoolIdFilter = null;
            }

            Enum_TransState? stateFilter;
            stateFilter = null;
            if (transState > 0)
            {
                stateFilter = (Enum_TransState)transState;
            }

            bool? openedFilter;
            openedFilter = null;
            if (openState == 0)
            {
                openedFilter = false;
            }
            else if (openState == 1)
            {
                openedFilter = true;
            }

            var packageDir = Server.MapPath("~/packages");
            areaCode = areaCode == "0" ? null : areaCode;
            DataList<ExamPackageList> list;

            Service<ExamBLL>.Load().RetrieveExamPackInfoWithRooms(exid, pagesize, pageindex, out list,
                                                                 packageDir, areaCode, schoolIdFilter, stateFilter, openedFilter);
            return list.ToEntity<ExamPackageList>();
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object DeletePackage(int packageID)
        {
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;

            // Deletes a generated exam package through PackageMgr on the exam package folder; the
            // second PackageMgr argument is an empty string in every use here.
            var res = new PackageMgr(examPackageDir, "").Delete(packageID);

            return new BasicResult()
            {
                ok = res == Enum_Result.Success
            }.ToEntity();
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object ReopenExamRoom(int examRoomId, bool changeMachine)
        {
            // Reopens an exam room through PackageMgr, forwarding changeMachine unchanged; any
            // exception becomes msg with ok false.
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;

            var ok = true;
            var msg = string.Empty;
            var pkgMgr = new PackageMgr(examPackageDir, "");
            try
            {
                pkgMgr.ReopenExamRoom(examRoomId, changeMachine);
            }
            catch (Exception ex)
            {
                ok = false;
                msg = ex.Message;
            }

            return new BasicResult()
            {
                ok = ok,
                msg = msg
            }.ToEntity();
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object SetPackageDownLoadTime(int exid, string openTime, string endTime)
        {
            // Stores the download window for exam packages; both times are parsed with
            // DateTime.Parse outside any try, so an unparsable string propagates.
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;

            var result = Service<ExamBLL>.Load().SetPackageDownloadTime(exid, DateTime.Parse(openTime), DateTime.Parse(endTime));

            return new BasicResult() { ok = result == Enum_Result.Success }.ToEntity();

        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object SetPackageUpLoadTime(int exid, string openTime, string endTime)
        {
            // Same as SetPackageDownLoadTime but stores the result upload window.
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;

            var result = Service<ExamBLL>.Load().SetPackageUploadTime(exid, DateTime.Parse(openTime), DateTime.Parse(endTime));
            return new BasicResult() { ok = result == Enum_Result.Success }.ToEntity();
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object GetPackageDownLoadTime(int exid, bool getDownloadTime)
        {
            // Returns the download window when getDownloadTime is true and the upload window
            // otherwise. Both ends are formatted to the minute, and isOpen tells whether now falls
            // inside the window. A missing open time yields empty strings and isOpen false.
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;

            Exams result;
            Service<ExamBLL>.Load().RetrieveDetails(exid, out result);
            BasicResult<OpenTime> b;
            if (getDownloadTime)
            {
                b = new BasicResult<OpenTime>()
                {
                    data = new OpenTime
                    {
                        startTime = result.PackageDownloadOpenTime == null ? "" : result.PackageDownloadOpenTime.Value.ToString("yyyy-MM-dd HH:mm"),
                        endTime = result.PackageDownloadCloseTime == null ? "" : result.PackageDownloadCloseTime.Value.ToString("yyyy-MM-dd HH:mm"),
                    }
                };
                if (result.PackageDownloadOpenTime == null)
                {
                    b.data.isOpen = false;
                }
                else
                {
                    // isOpen is computed from the minute-truncated strings rather than the stored
                    // values, so seconds are lost: a close time of 10:30:45 compares as 10:30:00,
                    // and the window already reads as closed at 10:30:10.
                    b.data.isOpen = DateTime.Parse(b.data.startTime) <= DateTime.Now &&
                      DateTime.Parse(b.data.endTime) >= DateTime.Now;
                }
            }
            else
            {
                b = new BasicResult<OpenTime>()
                {
                    data = new OpenTime
                    {
                        startTime = result.PackageUploadOpenTime == null ? "" : result.PackageUploadOpenTime.Value.ToString("yyyy-MM-dd HH:mm"),
                        endTime = result.PackageUploadCloseTime == null ? "" : result.PackageUploadCloseTime.Value.ToString("yyyy-MM-dd HH:mm"),
                    }
                };
                if (result.PackageUploadOpenTime == null)
                {
                    b.data.isOpen = false;
                }
                else
                {
                    b.data.isOpen = DateTime.Parse(b.data.startTime) <= DateTime.Now &&
                      DateTime.Parse(b.data.endTime) >= DateTime.Now;
                }
            }

            return b.ToEntity();

        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object GenerateRoomPackages(int exid, int roomId)
        {
            // Exports the exam package of a single room by passing a one-element room list to
            // ExportExamPackage.
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;
            var res = new BasicResult();
            try
            {
                new PackageMgr(examPackageDir, "").ExportExamPackage(exid, new List<int> { roomId });
                res.ok = true;
            }
            catch (Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }

            return res.ToEntity();
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object GenerateExamAllPackages(int exid)
        {
            // Exports packages for every room of the exam in one call; ok starts true and is
            // cleared only when an exception occurs.
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;

            var res = new BasicResult() { ok = true };
            try
            {
                new PackageMgr(examPackageDir, "").ExportExamPackage(exid);
            }
            catch (Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }

            return res.ToEntity();
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object ImportAllResltPackages(int exid)
        {
            // Imports all uploaded result packages of the exam from the result package folder,
            // reporting any exception through msg.
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;

            var res = new BasicResult() { ok = true };
            try
            {
                new PackageMgr(resultPackageDir, "").ImportExamResultPackage(exid);
            }
            catch (Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }

            return res.ToEntity();
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object ImportRoomPackage(int exid, int roomid)
        {
            // Imports the result package of one room from the result package folder.
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;

            var res = new BasicResult() { ok = true };
            try
            {
                new PackageMgr(resultPackageDir, "").ImportExamResultPackage(exid, roomid);
            }
            catch (Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }

            return res.ToEntity();
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object exportAdmins(int exid)
        {
            // Exports the exam-school administrators of exam exid into ~/temp and returns a
            // site-relative URL. The physical temp path is stripped from the first output path and
            // "/temp" is prefixed, so a file at <temp>\a.xls becomes "/temp\a.xls". This requires
            // the export to produce at least one file.
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;

            var filter = new Filter_BigAdmin() { AdminType = Enum_AdminType.EXAM_SCHOOL, ExamID = exid };

            var res = new BasicResult<object>() { ok = true };
            try
            {
                var infoBll = new TeacherUserBLL(UserState.ID);
                var tempDir = HttpContext.Current.Server.MapPath("~/temp");

                List<string> outs;

                infoBll.ExportInvigilationAndAdminTeacher(filter, tempDir, out outs);

                string file = "/temp" + outs[0].Replace(tempDir, "");

                res.data = new { Url = file };
            }
            catch (Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }
            return res.ToEntity();
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object exportAllExamInfo(int exid, bool needPassword = true)
        {
            // Exports the full centre, room, admin and candidate information of an exam to ~/temp
            // and returns its URL, built as in exportAdmins by stripping the physical temp path;
            // needPassword is forwarded.
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;

            var res = new BasicResult<object>() { ok = true };
            try
            {
                var infoBll = new ExamBLL(UserState.ID);
                var tempDir = HttpContext.Current.Server.MapPath("~/temp");

                // tid stays null for Teacher accounts and becomes the caller's id for every other
                // user type before it is passed to the export.
                int? tid = null;
                if (UserState.Type != Enum_UserType.Teacher.ToString())
                {
                    tid = UserState.ID;
                }

                var outs = infoBll.ExportAllExamCenterAllExamRoomAdminAndStudentsInfo(exid, tempDir, true, needPassword, tid);

                string file = "/temp" + outs.Replace(tempDir, "");

                res.data = new { Url = file };
            }
            catch (Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }
            return res.ToEntity();
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object exportAuditInfo(int exid)
        {
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;

            var res = new BasicResult<object>() { ok = true };
            try
            {
                var infoBll = new OrgStudentsAuditBLL();
                // OrgStudentsAuditBLL.Export returns a bare file name, which is expected to lie in
                // the site's /temp folder.
                string f = infoBll.Export(exid);
                string file = "/temp/" + f;

                res.data = new { Url = file };
            }
            catch (Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }
            return res.ToEntity();
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object SendExamInfo(int exid)
        {
            // Sends the exam-centre information of the exam using ~/temp as working folder; the
            // response carries only ok and msg.
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;

            var res = new BasicResult<object>() { ok = true };
            try
            {
                var infoBll = new ExamBLL(UserState.ID);
                var tempDir = HttpContext.Current.Server.MapPath("~/temp");
                infoBll.SendExamCenterInfos(exid, tempDir);

                res.ok = true;
            }
            catch (Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }
            return res.ToEntity();
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object SendStudentTestCards(int exid)
        {
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;

            var res = new BasicResult<object>() { ok = true };
            try
            {
                var infoBll = new ExamBLL(UserState.ID);
                // The second argument of SendStudentExamInfos is the CurrentUrl application
                // setting from configuration, not a folder.
                string tempDir = System.Configuration.ConfigurationManager.AppSettings["CurrentUrl"];

                infoBll.SendStudentExamInfos(exid, tempDir); //发送考生准考证

                res.ok = true;
            }
            catch (Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }
            return res.ToEntity();
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object ExportAllExamPassword(int exid)
        {
            // Exports the exam start passwords to ~/temp and returns the file URL, built the same
            // way as in exportAdmins.
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;

            var res = new BasicResult<object>() { ok = true };
            try
            {
                var infoBll = new ExamBLL(UserState.ID);

                var tempDir = HttpContext.Current.Server.MapPath("~/temp");

                string file1 = infoBll.ExportAllExamStartPassword(exid, tempDir, true, true);

                string file = "/temp" + file1.Replace(tempDir, "");

                res.data = new { Url = file };
            }
            catch (Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }
            return res.ToEntity();
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public DataList GetResultList(int pageindex, int pagesize)
        {
            // Returns an empty list whether or not the session is valid.
            if (!UserState.IsValid)
                return DataList.EmptyList;
            return DataList.EmptyList;
        }
        
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object GetOverViewInfo(int examId)
        {
            // Gathers an exam's dashboard counters from several business services, one query each.
            // They are returned as an anonymous object whose JSON property names are the local
            // variable names, so renaming a local changes what the client receives.
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;
            var answerSheetBll = new AnswerSheetBLL(UserState.ID);
            var packageBll = new PackageBLL();
            var examCenterCount = Service<ExamCenterBLL>.Load().RetrieveExamCenterCount(examId);
            var sessionCount = Service<ExamSessionBLL>.Load().RetrieveExamSessionCount(examId);
            var sessionTimeCount = Service<SessionTimeBLL>.Load().RetrieveSessionTimeCount(examId);
            var examRoomCount = Service<ExamRoomBLL>.Load().RetrieveExamRoomCount(examId);
            var examStudentCount = Service<ExamStudentBLL>.Load().RetrieveExamStudentCount(examId);
            var generated = packageBll.RetrieveGeneratedCount(examId);
            var downloadedCount = packageBll.RetrieveDownloadedCount(examId);
            var uploadedCount = packageBll.RetrieveUploadedCount(examId);
            var importedCount = packageBll.RetrieveImportedCount(examId);
            var absentCount = answerSheetBll.RetrieveAbsentCount(examId);
            var cheatCount = answerSheetBll.RetrieveCheatCount(examId);
            var manualCount = answerSheetBll.RetrieveManualSubmitCount(examId);
            var timeDelayCount = answerSheetBll.RetrieveTimeDelayCount(examId);
            var autoDelayCount = answerSheetBll.RetrieveAutoSubmitCount(examId);

            return new
            {
                examCenterCount,
                sessionCount,
                sessionTimeCount,
                examRoomCount,
                examStudentCount,
                generated,
                downloadedCount,
                uploadedCount,
                importedCount,
                absentCount,
                cheatCount,
                manualCount,
                autoDelayCount,
                timeDelayCount
            };
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public DataList GetStuExamInfo(int examId, int? examCenterId, int pagesize, int pageindex, string keyWords, int examState, int handInState)
        {
            if (!UserState.IsValid)
                return DataList.EmptyList;
            // Pages candidate exam records, and examCenterId -1 means all centres. examState 1
            // sets missState, 2 sets rightState, and any other value sets neither. handInState 1
            // filters unsubmitted, 2 submitted, and any other value leaves submission unfiltered.
            // expiredAnswer is always false.
            if (examCenterId == -1)
                examCenterId = null;
            bool expiredAnswer = false;
            bool missState = false;
            bool rightState = false;
            if (examState == 1)
            {
                missState = true;
            }
            else if (examState == 2)
            {
                rightState = true;
            }
            bool? submitState = null;
            if (handInState == 1)
            {
                submitState = false;
            }
            else if (handInState == 2)
            {
                submitState = true;
            }
            var bll = Service<ExamBLL>.Load();
            var res = bll.RetrieveStudentExamInfoByExamCenterID(examId, pagesize, pageindex, examCenterId, keyWords, expiredAnswer, rightState, submitState, missState);
            return res.ToEntity<StudentExamInfo>();
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object GetExamCenters(int examId)
        {
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;

            // Returns the exam's centres as id/name pairs, suitable for a dropdown.
            return Service<ExamCenterBLL>.Load().RetrieveExamCentersByExamID(examId).ConvertAll(item => new KeyValuePair<int, string>(item.Id.Value, item.Name));
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object SetCenterState(int answerSheetId, bool isCheat)
        {
            // Sets the cheat flag of one answer sheet through AnswerSheetBLL.SetCenterState and
            // answers with a small {ok, msg} object.
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;
            try
            {
            Service<AnswerSheetBLL>.Load().SetCenterState(answerSheetId, isCheat);
            return new { ok = true };
        }
            catch(Exception ex)
            {
                return new { ok = false,msg = ex.Message};
            }
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object GetExamLog(int examId, int userId)
        {
            // Returns the centre log of one candidate in one exam as formatted time, content and
            // operation type. On an exception the list stays empty and msg carries the error. An
            // invalid session gets an empty list rather than LoginTimeout.
            if (!UserState.IsValid)
                return DataList.EmptyList;

            var res = new DataList<ExamLog>();
            try
            {
                var bll = Service<CenterExamLogBLL>.Load();
                var centerLogs = bll.RetrieveStudentCenterExamLog(examId, userId);
                var loggs = new List<ExamLog>();
                foreach (var item in centerLogs)
                {
                    var log = new ExamLog()
                    {
                        time = item.OperateTime.Value.ToString("yyyy-MM-dd HH:mm:ss"),
                        content = item.OperationInfo,
                        type = item.OperationType.ToDescription(),
                    };
                    loggs.Add(log);
                }
                res.data.rows = loggs;
                res.count = loggs.Count;
            }
            catch(Exception ex)
            {
                res.msg = ex.Message;
            }
            return res.ToEntity<ExamLog>();
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object GetExamAdmins(int examId)
        {
            if (!UserState.IsValid)
                return DataList.EmptyList;
            // Lists the users bound to the exam as administrators, and the exam creator is marked
            // Disabled. The exam is loaded only when at least one binding exists; otherwise data
            // is an empty list.
            var result = new BasicResult<List<UserBrief>>();
            try
            {
                result.data = new List<UserBrief>();
                var admins = new ExamIdentityUserBindInfosBLL(UserState.ID).Retrieve(
                    new Filter_ExamIdentityUserBindInfos {ExamID = examId}, null);
                var userBll = new UserBLL();
                if (admins.Count > 0)
                {
                    var exam = new ExamBLL().Retrieve(examId, null);
                    userBll.Retrieve(admins.Select(item => item.UserID.Value).ToList(), null)
                        .ForEach(user => result.data.Add(new UserBrief()
                        {
                            Id = user.Id.Value,
                            Name = user.RealName,
                            Disabled = user.Id.Value == exam.CreaterID.Value
                        }));
                }
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
            }
            return result.ToEntity();
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object AuditOrgSubmit(int id, bool pass)
        {
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;
            // Records the central audit decision for one organisation submission, forwarding pass
            // as received.
            var res = new BasicResult<object>() { ok = true };
            try
            {
                var bll = new OrgSumitInfoBLL();
                bll.CenterAuditOrgSubmit(id, pass);

            }
            catch (Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }
            return res.ToEntity();
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object SetExamAdmins(string userIdsString, int examId)
        {
            if (!UserState.IsValid)
                return DataList.EmptyList;
            // Replaces the exam's adviser bindings with the comma-separated user ids and always
            // adds the exam creator. For example "3,7" on an exam created by user 5 resets the
            // bindings to 3, 7 and 5. An empty or malformed entry makes int.Parse throw, which is
            // caught and leaves ok false with the message.
            var res = new BasicResult();
            try
            {
                var identityBinder = new ExamIdentityUserBindInfosBLL(UserState.ID);
                var userIds = userIdsString.Split(',').ToList().ConvertAll(item => int.Parse(item));
                var examBll = new ExamBLL();
                var exam = examBll.Retrieve(examId, null);
                if (!userIds.Contains(exam.CreaterID.Value))
                    userIds.Add(exam.CreaterID.Value);
                identityBinder.Reset(userIds, examId, Enum_ExamIdentityType.Adviser);
                res.ok = true;
            }
            catch (Exception ex)
            {
                res.msg = ex.Message;
            }
            return res.ToEntity();
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object ExportStuExamInfo(int examId, int? examCenterId, bool onlyAbsent, string keyWords, int examState, int handInState)
        {
            if (!UserState.IsValid)
                return DataList.EmptyList;
            // Exports candidate exam records with the same filter mapping as GetStuExamInfo plus
            // onlyAbsent. The file goes to GlobleVariable.TempPath, and the path returned by
            // ExportStudentExamInfoByExamCenterID is sent back as data.
            var res = new BasicResult<string>();
            try
            {
                if (examCenterId == -1)
                    examCenterId = null;
                bool missState = false;
                bool rightState = false;
                if (examState == 1)
                {
                    missState = true;
                }
                else if (examState == 2)
                {
                    rightState = true;
                }
                bool? submitState = null;
                if (handInState == 1)
                {
                    submitState = false;
                }
                else if (handInState == 2)
                {
                    submitState = true;
                }
                var bll = Service<ExamBLL>.Load();
                var file = bll.ExportStudentExamInfoByExamCenterID(examId, GlobleVariable.TempPath, examCenterId, keyWords, onlyAbsent, rightState, submitState, missState);
                res.data = file;
                res.ok = true;
            }
            catch (Exception ex)
            {
                res.msg = ex.Message;
            }
            return res.ToEntity();
        }

        /// <summary>
        /// 获取学校上报状态信息
        /// </summary>
        /// <param name="exid">考试ID</param>
        /// <param name="payed">考试费是否已经支付</param>
        /// <param name="passed">审核是否通过</param>
        /// <returns>学校上报状态信息</returns>
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public DataList GetOrgSubmitInfo(int exid, bool? payed = null, int? passed = null)
        {
            // Combines each organisation submission with its passed-student total, fee status and
            // audit state, sorted by organisation name. Every row triggers separate lookups for
            // fees, the organisation name and registrations, so the cost grows with the number of
            // submissions.
            var bll = new OrgSumitInfoBLL();
            var registerBll = new RegisterExamCenterBindBLL();
            var examFeeBll = new ExamFeesBLL();
            var comgroupBll = new ComGroupBLL();
            IEnumerable<OrgSubmitInfo> list;
            if (passed != null)
            {
                list = bll.Retrieve(exid, null, (Enum_SubmitState)passed.Value);
            }
            else
            {
                list = bll.Retrieve(exid, null, null);
            }
            var dataList = new DataList<OrgSubmit>();
            // count is taken from the full submission list before the payed filter below, so it
            // can be larger than the number of rows returned.
            dataList.count = list.Count();
            dataList.data = new DataList<OrgSubmit>.DataTable
            {
                rows = (from item in list
                        let ef = examFeeBll.RetrieveByOrg(exid, item.OrgId.Value, null)
                        select new OrgSubmit
                        {
                            // For passed, an explicit audit state other than Agreed is sent as its
                            // enum value. Otherwise 5 marks the submission currently being sent, 4
                            // one waiting in SubmitToExamSystemQueue, and 0 anything else. payed
                            // is true only when the organisation has at least one fee record and
                            // all of them are paid.
                            id = item.Id.Value,
                            orgId = item.OrgId.Value,
                            orgName = comgroupBll.Retrieve(item.OrgId.Value).Name,
                            studentsCount =
                                registerBll.RetrieveByExamId(exid, item.OrgId.Value, Enum_StudentAudit.Passed).Sum(
                                    t => t.StudentsCount.GetValueOrDefault()),
                            payed = ef.Count() > 0 && ef.All(t => t.Payed.GetValueOrDefault()),
                            passed = item.CenterAudit.HasValue && item.CenterAudit.Value != Enum_SubmitState.Agreed
                                     ? (int)item.CenterAudit.Value
                                     : OrgSumitInfoBLL.CurrentOrgSubmitId == item.Id.Value ? 5 :
                                     OrgSumitInfoBLL.SubmitToExamSystemQueue.Contains(item.Id.Value) ?
                                     4 : 0
                        }).Where(t => (payed == null || t.payed == payed.GetValueOrDefault())).OrderBy(t => t.orgName).ToList()
            };
            dataList.msg = "";
            return dataList;
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public int GetOrgSubmitInfoToal(int exid)
        {
            // Totals passed-student registrations over all submissions of the exam, leaving out
            // those whose central audit is Error; submissions not yet audited are included.
            var bll = new OrgSumitInfoBLL();
            var registerBll = new RegisterExamCenterBindBLL();
            var examFeeBll = new ExamFeesBLL();
            var comgroupBll = new ComGroupBLL();
            var list = bll.Retrieve(exid, null, null);

            return list.Where(item => !item.CenterAudit.HasValue || item.CenterAudit.Value != Enum_SubmitState.Error)
                                         .Sum(item => registerBll.RetrieveByExamId(exid, item.OrgId.Value, Enum_StudentAudit.Passed).Sum(t => t.StudentsCount.GetValueOrDefault()));
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object BatchPassPayedOrgs(int exid)
        {
            // Approves in one call every Agreed submission whose organisation has at least one fee
            // record with all fees paid; organisations without fee records are skipped. ids is a
            // lazy query, evaluated when CenterAuditOrgSubmit enumerates it, so the fee lookups
            // run inside that call.
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;
            var bll = new OrgSumitInfoBLL();
            var registerBll = new RegisterExamCenterBindBLL();
            var examFeeBll = new ExamFeesBLL();
            var comgroupBll = new ComGroupBLL();
            var list = bll.Retrieve(exid, null, Enum_SubmitState.Agreed);
            var res = new BasicResult();
            try
            {
                var ids = list.Where(item =>
                {
                    var feeRet = examFeeBll.RetrieveByOrg(exid, item.OrgId.Value);
                    var isOK = false;
                    if (feeRet != null && feeRet.Count() > 0)
                    {
                        if (feeRet.All(t => t.Payed.GetValueOrDefault()))
                            isOK = true;
                    }
                    return isOK;
                })
                        .Select(item => item.Id.Value);
                new OrgSumitInfoBLL().CenterAuditOrgSubmit(ids, true);
                res.ok = true;
            }
            catch (Exception ex)
            {
                res.msg = ex.Message;
            }
            return res;

        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public DataList GetSubScoreSubmitInfo(int exid, int? state = 0)
        {
            // Reports sub-score import progress per parent organisation of the exam's schools,
            // using the distinct Parent_ID values as organisation ids. RetrieveSubScoreImport
            // fills importedCount and total for each organisation. state 1 keeps organisations
            // with nothing imported, 2 partly imported, 3 fully imported, and other values keep
            // all. count is recomputed after filtering.
            int examId = exid;
            var bll = new OrgSumitInfoBLL();
            var registerBll = new RegisterExamCenterBindBLL();
            var comgroupBll = new ComGroupBLL();
            var list = bll.Retrieve(examId, null, null);
            var examBll = new ExamBLL();
            var examSchoolIds = examBll.RetrieveSchoolIds(examId);
            var regList = comgroupBll.Retrieve(
                new Filter_ComGroup
                {
                    Ids = examSchoolIds.ToList()
                });
            var orgIds = regList.Select(
                item => item.Parent_ID.Value).Distinct();
            int importedCount = 0;
            int total = 0;
            var dataList = new DataList<OrgSubmit>();
            dataList.count = orgIds.Count();
            dataList.data = new DataList<OrgSubmit>.DataTable
            {
                rows = orgIds.Select(item =>
                        {
                            // importedCount and total are shared captured variables overwritten on
                            // each call; they are copied into the row immediately, which works
                            // because ToList runs the projection one organisation at a time.
                            examBll.RetrieveSubScoreImport(examId, item, ref importedCount, ref total);
                            var importState = string.Empty;
                            // Example: 0 of 40 reads as not imported, 25 of 40 as partly imported,
                            // and 40 of 40 as fully imported. An organisation with total 0 is
                            // labelled not imported, yet it also passes the state 3 filter because
                            // 0 equals 0.
                            if (importedCount == 0)
                            {
                                importState = "未导入";
                            }
                            else if (importedCount != total)
                            {
                                importState = "部分导入";
                            }
                            else
                            {
                                importState = "已导入";
                            }
                            return new OrgSubmit
                            {
                                orgId = item,
                                orgName = comgroupBll.Retrieve(item).Name,
                                importState = importState,
                                studentsCount = total,
                                importedCount = importedCount
                            };
                        }).OrderBy(t => t.orgName).ToList()
            };
            dataList.msg = "";
            if (state == 1)
                dataList.data.rows = dataList.data.rows.Where(item => item.importedCount == 0).ToList();
            else if (state == 2)
                dataList.data.rows = dataList.data.rows.Where(item => item.importedCount != 0 && item.importedCount < item.studentsCount).ToList();
            else if (state == 3)
                dataList.data.rows = dataList.data.rows.Where(item => item.importedCount == item.studentsCount).ToList();

            dataList.count = dataList.data.rows.Count;
            return dataList;
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public int GetSubScoreSubmitInfoTotal(int exid, int? state = 0)
        {
            // Adds up total from RetrieveSubScoreImport across the same parent organisations that
            // GetSubScoreSubmitInfo lists, returning the grand total as a plain int.
            var bll = new OrgSumitInfoBLL();
            var registerBll = new RegisterExamCenterBindBLL();
            var comgroupBll = new ComGroupBLL();
            var list = bll.Retrieve(exid, null, null);
            var examBll = new ExamBLL();
            var examSchoolIds = examBll.RetrieveSchoolIds(exid);
            var regList = comgroupBll.Retrieve(
                new Filter_ComGroup
                {
                    Ids = examSchoolIds.ToList()
                });
            var orgIds = regList.Select(
                item => item.Parent_ID.Value).Distinct().ToList();
            var alltotal = 0;
            int importedCount = 0, total = 0;
            orgIds.ForEach(item =>
            {
                examBll.RetrieveSubScoreImport(exid, item, ref importedCount, ref total);
                alltotal += total;
            });
            return alltotal;
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object GetExamTestCardState(int examId)
        {
            // Reports test-card generation progress. creating is true when the exam is in
            // TestCardCreated and the testcards/{examId} folder under GlobleVariable.RootPath
            // holds exactly one PDF per candidate. clickable is false exactly while the state is
            // TestCardCreated. A missing folder leaves creating false.
            var eBll = new ExamBLL();
            var exam = eBll.RetrieveExamById(examId);
            //判断该考试目录下的准考证数量是否和考生数量一致
            var pdfDir = GlobleVariable.RootPath + "/testcards/" + exam.Id.Value;
            bool examState = false;
            if (exam.ExamState == Enum_ExamState.TestCardCreated && Directory.Exists(pdfDir))
            {
                var filesCount = new DirectoryInfo(pdfDir).GetFiles("*.pdf").Count();
                examState = filesCount == exam.StudentCount.Value;
            }
            return new { creating = examState, clickable = (exam.ExamState == Enum_ExamState.TestCardCreated) ? false : true };
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public object CreateExamTestCard(int examId)
        {
            if (!UserState.IsValid)
                return BasicResult.LoginTimeout;
            var eBll = new ExamBLL();
            var exam = eBll.RetrieveExamById(examId);
            bool ok = false;
            string msg = string.Empty;
            // Test cards are generated with a base URL made from the CurrentUrl setting plus
            // /testCard.html?, which ends in a question mark so query parameters can follow.
            string testcardUrl = System.Configuration.ConfigurationManager.AppSettings["CurrentUrl"] + "/testCard.html?";
            try
            {
                eBll.CreateTestCards(exam, testcardUrl); //生成准考证
                ok = true;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
            return new { ok, msg};
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void GetExams()
        {
            // Writes every exam as {value, text, disabled} JSON straight to the response, newest
            // start time first, with exams under way disabled.
            var res = new ExamBLL().RetrieveAll()
                .OrderByDescending(item => item.ExamStartTime)
                .Select(item => new
                {
                    value = item.Id.Value,
                    text = item.ExamName,
                    disabled = item.ExamState == Enum_ExamState.UnderWay
                });

            Context.Response.ContentType = "application/json";
            Context.Response.Write(JsonConvert.SerializeObject(res));
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void GetAllExamInfo(int exid, int page, int pageSize)
        {
            // Per-company statistics for an exam, paged over companies and written as JSON
            // directly. While the exam is under way the companies are the exam's schools;
            // otherwise they come from the audit state records. Companies are ordered by parent
            // id, and page n takes pageSize items after skipping pageSize*(n-1), e.g. page 3 of
            // size 20 skips 40.
            int total;
            var exam = Service<ExamBLL>.Load().Retrieve(exid);
            var auditBll = Service<OrgStudentsAuditBLL>.Load();
            IEnumerable<int> schools;
            if (exam.ExamState == Enum_ExamState.UnderWay)
            {
                schools = Service<ExamBLL>.Load().RetrieveSchoolIds(exid);
            }
            else
            {
                schools = auditBll.RetrieveByState(exid).Select(item => item.SchoolId.Value);
            }
            var answerSheetBll = Service<AnswerSheetBLL>.Load();
            var comgroupBll = Service<ComGroupBLL>.Load();
            // companyCount looks up each company only to count them, so it equals the number of
            // school ids.
            var companyCount = schools.Select(item => comgroupBll.Retrieve(item)).Count();
            var companies = schools.Select(item => comgroupBll.Retrieve(item)).OrderBy(item => item.Parent_ID.Value).Skip(pageSize * (page - 1)).Take(pageSize);

            var examStudentBll = Service<ExamStudentBLL>.Load();
            var registerBlll = Service<RegisterBLL>.Load();
            var examStudents = examStudentBll.RetrieveStudentsByExamID(exid);
            var examStudentIdcardNos = examStudents.Select(t => t.StudentNum);
            // The projection is lazy and runs while Json.NET serializes the result, with one
            // answer-sheet query and one register query per company. actualAdmission counts sheets
            // with TotalScore of at least 60, admittedRegister those with SubPassed, and
            // realFraction those with both. registerNum is 0 while the exam is under way.
            var data = companies.Select(item =>
                {
                    var answersheets = answerSheetBll.RetrieveByExamIdAndCompanyId(exid, item.Id.Value, 1, int.MaxValue,
                                                                                   out total);
                    var registers = registerBlll.Retrieve(item.Id.Value, exid);
                    return new
                    {
                        city = comgroupBll.Retrieve(item.Parent_ID.Value).Name,
                        comanpy = item.Name,
                        registerNum = exam.ExamState == Enum_ExamState.UnderWay ? 0 : registers.Count(),
                        numberOfExamineesActual = registers.Count(t => examStudentIdcardNos.Contains(t.IDCard)),
                        actualAdmission = answersheets.Count(t => t.TotalScore.GetValueOrDefault() >= 60),
                        admittedRegister = answersheets.Count(t => t.SubPassed.GetValueOrDefault()),
                        realFraction = answersheets.Count(t => t.TotalScore.GetValueOrDefault() >= 60 && t.SubPassed.GetValueOrDefault())
                    };
                });
            var res = JsonConvert.SerializeObject(new { total = companyCount, list = data });
            Context.Response.ContentType = "application/json";
            Context.Response.Write(res);
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void AllCitiesStudentsOverview(int examId)
        {
            // Chart data of candidates per city, largest first. max falls back to 0 when there are
            // no cities because DefaultIfEmpty supplies a single zero.
            var examname = Service<ExamBLL>.Load().Retrieve(examId).ExamName;
            var cityStudents = Service<ExamBLL>.Load().GetAllCityStudents(examId).OrderByDescending(item => item.Count);

            var res = JsonConvert.SerializeObject(new
            {
                name = examname,
                data = cityStudents.Select(item => new
                {
                    name = item.CityName,
                    value = item.Count
                }),
                max = cityStudents.Select(t => t.Count).DefaultIfEmpty().Max()
            });
            Context.Response.ContentType = "application/json";
            Context.Response.Write(res);
        }
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void ExamCentersOpenOverview(int examId)
        {
            // Chart data of exam-centre openings per city. barRegions pairs a fixed origin name
            // with every city, while barData and pieData keep only cities with at least one
            // opening. maxCount is 0 when the list is empty.
            var examName = Service<ExamBLL>.Load().Retrieve(examId).ExamName;
            var data = Service<ExamBLL>.Load().GetExamCenterOpenStatus(examId);
            var barRegions = data.Select(item => new NameObj[]{
                    new NameObj { name = "北京" },
                    new NameObj { name = item.CityName }
                });
            var barData = data.Where(item => item.OpenCount > 0).Select(item => new NameObj[]{
                            new NameObj { name = "北京" },
                            new NameObj { name = item.CityName, value = item.OpenCount }
                        });
            var pieData = data.Where(item => item.OpenCount > 0).Select(item => new NameObj { name = item.CityName, value = item.OpenCount });

            var res = JsonConvert.SerializeObject(new
            {
                examName = examName,
                maxCount = data.Select(item => item.OpenCount).DefaultIfEmpty().Max(),
                barRegions = barRegions,
                barData = barData,
                pieData = pieData
            });
            Context.Response.ContentType = "application/json";
            Context.Response.Write(res);
        }
    }
}

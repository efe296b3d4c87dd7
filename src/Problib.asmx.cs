/*
 * Exposes the exam system's question bank as JSON script-service endpoints: the knowledge-point
 * tree, fixed papers, problems and their statistics, problem and paper imports, extended property
 * types, and the user's personal problem library. Almost every endpoint follows one pattern: build
 * a filter or entity from the request arguments, optionally run a permission check through
 * UserRoleRangeBindInfosBLL for the session user in UserState, call a business object obtained
 * with Service<T>.Load(), and wrap the outcome in a BasicResult or DataList. Exceptions are caught
 * and returned as ok=false with the exception message, so clients must read ok rather than rely on
 * HTTP errors. The import endpoints all resolve their files through the TempPath application
 * setting. Problem detail views all go through GetProblemEntityFromProblem, which turns stored ids
 * and byte content into display paths and HTML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Services;
using System.Web.Script.Serialization;
using System.Web.Script.Services;

using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.Enum;
using System.Configuration;
using System.IO;
using Web.Utility;
using DateTime = System.DateTime;
using DataAdapter;

namespace Web
{
    /// <summary>
    /// Problem 的摘要说明
    /// </summary>
    [WebService(Namespace = "http://exam.beldario.example/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.Web.Script.Services.ScriptService]
    public class Problib : System.Web.Services.WebService
    {
        /// <summary>
        /// 取得所有专业
        /// </summary>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]  
        public object GetAllSubjects()
        {
            // Uses a static call on SubjectInfoBLL instead of Service<T>.Load(), and returns the
            // business layer's object unchanged.
            return SubjectInfoBLL.GetAllSubjects();
        }

        

        /// <summary>
        /// Builds the whole knowledge-point tree for one subject as nested KpNode objects under a
        /// synthetic root. The nodes are loaded once, and createSubNodes then assembles the tree
        /// from that in-memory list.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object GetKpTree(int subjectId) { 
            DataList<KP> kpnodes;
            Service<KPBLL>.Load().RetrieveAllKPNodes(subjectId, out kpnodes);
            List<KP> all =kpnodes.data.rows;
            int rid = 0;
            // When the subject has no nodes, the root gets id -1 instead of 0. Top-level nodes are
            // matched by ParentKPID equal to the root id, so 0 is the parent value for top-level
            // nodes whenever nodes exist.
            if (kpnodes.count == 0)
            {
                rid = -1;
            }
            // The synthetic root uses path "0" and the root display name, matching the "0," and
            // root-name prefixes that createSubNodes strips from real nodes' paths. ToEntity
            // converts the finished tree for serialization.
            return (new KpNode { id = rid, text = "根目录", code = "root", items = createSubNodes(all, rid), path = "0",pathtext="根知识点" }).ToEntity();
        }

        /// <summary>
        /// Recursively collects the children of parentId from the flat list. Each level scans the
        /// entire list again, so the work grows with the number of nodes times the tree depth.
        /// Recursion ends at nodes that no entry names as parent. If the data contained a parent
        /// cycle, the recursion would never stop.
        /// </summary>
        private List<KpNode> createSubNodes(List<KP> all,int parentId) {
            var children = all.Where(x => x.ParentKPID == parentId);
            List<KpNode> ret = new List<KpNode>();
            foreach(var child in children){
                // The display text puts the code in parentheses before the name, for example code
                // A1 with name Algebra gives "(A1)Algebra". Substring(2) drops the leading "0," of
                // the id path, so "0,3,7" becomes "3,7". The name path loses its root-name prefix
                // in the same way. Every node needs a non-null Id and a FullPath of at least two
                // characters.
                ret.Add(new KpNode { id = child.Id.Value, text = "(" + child.KPCode + ")" + child.KPName, code = child.KPCode, items = createSubNodes(all, child.Id.Value) ,path = child.FullPath.Substring(2),pathtext=child.FullPathWithName.Replace("根知识点,","")});
            }
            return ret;
        }

        /// <summary>
        /// 取得所有知识点节点
        /// </summary>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList GetKpNodes()
        {
            // Returns every knowledge point as a flat list without the parent links, for clients
            // that only need id/name pairs.
            DataList<KP> tmp;
            Service<KPBLL>.Load().RetrieveAllKPNodes(out tmp);

            DataList<KpNode> res = new DataList<KpNode>()
            {
                count = tmp.count,
            };

            // Only the id and name are copied. code, path and items stay at their defaults, unlike
            // the nodes built by GetKpTree.
            tmp.data.rows.ForEach(x =>
                        {
                            res.data.rows.Add(
                                new KpNode
                                {
                                    id = x.Id.Value,
                                    text = x.KPName
                                });
                        });
            return res;
        }

        /// <summary>
        /// 更新知识点节点
        /// </summary>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult UpdateKpNode(KP kp)
        {
            // ok starts true so that the create branch reports success unless the permission check
            // or Create throws. The update branch resets it before it looks at the result.
            BasicResult<int> res = new BasicResult<int>() { ok = true };

            int newKpId;
            // An Id equal to 0 selects creation. A null Id does not compare equal to 0, so it
            // falls into the update branch.
            UserRoleRangeBindInfosBLL prib = new UserRoleRangeBindInfosBLL();
            //新增知识点
            if (kp.Id == 0)
            {
                try
                {
                    // The permission check runs inside the try block, so any exception it raises
                    // comes back as ok=false with its message instead of failing the request.
                    prib.CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.ModifyProblemProperties, true);
                    Service<KPBLL>.Load().Create(kp, out newKpId);
                    // The id that Create assigned is returned in data so the client can place the
                    // new node in the tree without reloading it.
                    res.data = newKpId;
                }
                catch (Exception ex)
                {
                    res.ok = false;
                    res.msg = ex.Message;
                }
            }
            else
            {
                try
                {
                    prib.CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.ModifyProblemProperties, true);
                    Enum_Result retValue = Service<KPBLL>.Load().Update(kp);
                    // ok is reset to false, so an Enum_Result value that the switch does not list
                    // comes back as a failure with no message.
                    res.ok = false;
                    switch (retValue)
                    {
                        case Enum_Result.Succeed:
                            res.ok = true;
                            // On success data carries the existing id, which gives the client the
                            // same response shape as creation.
                            res.data= kp.Id.Value;
                            break;
                        case Enum_Result.Fail:
                            res.msg = "修改失败";
                            break;
                        case Enum_Result.RepeatProcess:
                            res.msg = "已经存在相同名称的知识点";
                            break;
                        case Enum_Result.OperationForbidden:
                            res.msg = "没有权限";
                            break;
                    }

                }
                catch (Exception ex)
                {
                    res.ok = false;
                    res.msg = ex.Message;
                }
            }
            return res;
        }


        /// <summary>
        /// 删除知识点节点
        /// </summary>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult DeleteKpNode(int kpid)
        {
            BasicResult res = new BasicResult() { ok = true };
            try
            {
                UserRoleRangeBindInfosBLL prib = new UserRoleRangeBindInfosBLL();
                prib.CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.ModifyProblemProperties, true);
                Service<KPBLL>.Load().Delete(kpid);
                res.ok = true;
            }
            catch (Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }
            return res;
        }

        /// <summary>
        /// 查询固定试卷列表
        /// </summary>
        /// <param name="ph">标题关键字</param>
        /// <param name="pa">作者关键字</param>
        /// <param name="pt">创建时间_开始</param>
        /// <param name="pe">创建时间_结束</param>
        /// <param name="pagesize">每页记录数</param>
        /// <param name="pageindex">页索引</param>
        /// <param name="pns">id</param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList GetPaperList(string ph, string pa, string pt, string pe, int pagesize, int pageindex, string pns)
        {
            // ph and pa are compared with Equals on the instance, so the client must send empty
            // strings, not null, for unused keywords, or the call throws before the query runs.
            Filter_Paper fp = new Filter_Paper();

            //标题关键字
            if (!ph.Equals(""))
            {
                fp.TitleKeyWords = ph;
            }

            //作者关键字
            if (!pa.Equals(""))
            {
                fp.Author = pa;
            }

            //创建时间_开始，创建时间_结束
            if (!pt.Equals("") && !string.IsNullOrEmpty(pe))
            {
                // The range is applied only when both ends are given. Appending " 23:59:59" to pe
                // makes the end day inclusive: a pe that names a plain day becomes the last second
                // of that day, so papers created late that day still match.
                fp.CreateTimeRange = new Framework.Model.Range<DateTime>
                {
                    Min = DateTime.Parse(pt),
                    Max = DateTime.Parse(pe + " 23:59:59"),
                };
            }

            if (!string.IsNullOrEmpty(pns))
            {
                // pns carries a single paper id. A value that is not a whole number makes
                // int.Parse throw, and this method has no catch.
                fp.Id = int.Parse(pns);
            }

            DataList<Paper> list;
            // Only fixed papers are queried, newest first. pagesize and pageindex are passed
            // straight through.
            Service<PaperBLL>.Load().RetrieveFixedPaper(fp, pagesize, pageindex, out list, PaperBLL.SortOrder.CreateTimeDesc);

            // Each paper is reduced to id, name, author and creation date. ToShortDateString
            // formats the date in the server's current culture, and CreatedTime must be non-null.
            return list.ConvertTo(x =>
                new { id = x.Id.Value, name = x.PaperName, author = x.Author, time = x.CreatedTime.Value.ToShortDateString() }).ToEntity();
        }

        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList<Paper> GetPaperListByIds(string ids) {
            Filter_Paper fp = new Filter_Paper();
            DataList<Paper> list;
            Service<PaperBLL>.Load().RetrieveFixedPaper(fp,99999, 1, out list, PaperBLL.SortOrder.CreateTimeDesc);

            return null;
        }

        /// <summary>
        /// 查询未审核固定试卷列表
        /// </summary>
        /// <param name="pageindex">页索引</param>
        /// <param name="pagesize">每页记录数</param>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList GetUnAuditPaperList(int pageindex, int pagesize, string sk)
        {
            DataList<Paper> list;
            Filter_Paper fp = new Filter_Paper();
            // Retrieves fixed papers that are still waiting for audit with an empty filter, newest
            // first, paged by the given size and index.
            Service<PaperBLL>.Load().RetrieveUnAuditFixedPaper(fp, pagesize, pageindex, out list, PaperBLL.SortOrder.CreateTimeDesc);
            return list.ConvertTo(x =>
                new { name = x.PaperName, id = x.Id.Value, author = x.Author, time = x.CreatedTime.Value.ToShortDateString() });
        }

        /// <summary>
        /// 获取信息
        /// </summary>
        /// <param name="paperId"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public Paper GetPaperInfo(int paperId)
        {
            // Any failure while loading the paper is swallowed, and the client receives null
            // instead of an error message.
            try
            {
                Paper paper;

                Service<PaperBLL>.Load().RetrieveDetails(paperId, out paper);

                return paper;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList GetPaperQuestions(int paperId)
        {
            Service<PaperBLL>.Load().ToString();
            return null;
        }

        /// <summary>
        /// 更新试卷信息
        /// </summary>
        /// <param name="paper"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object UpdatePaper(Paper paper)
        {
            // ok starts false and becomes true only after both the PaperManage permission check
            // and UpdateProperty return without an exception.
            BasicResult res = new BasicResult() { ok = false };
            try
            {
                UserRoleRangeBindInfosBLL prib = new UserRoleRangeBindInfosBLL();
                prib.CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.PaperManage, true);
                Service<PaperBLL>.Load().UpdateProperty(paper);

                res.ok = true;
            }
            catch (Exception ex)
            {
                res.msg = ex.Message;
            }
            return res.ToEntity();
        }

        /// <summary>
        /// 删除固定试卷
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object DeletePaper(int[] ids)
        {
            BasicResult res = new BasicResult() { ok = true };
            try
            {
                UserRoleRangeBindInfosBLL prib = new UserRoleRangeBindInfosBLL();
                prib.CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.PaperManage, true);
                // Papers are deleted one at a time. If one deletion throws, the earlier ones stay
                // deleted while the result reports failure.
                foreach (var id in ids)
                    Service<PaperBLL>.Load().Delete(id);
            }
            catch (System.Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }
            return res.ToEntity();
        }

        /// <summary>
        /// 审核固定试卷
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="pass"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object AuditPaper(int[] ids, bool pass)
        {
            // The ProblemAudit permission is checked once for the whole batch, and all ids go to
            // AuditFixedPaper in one call with the same pass decision.
            BasicResult res = new BasicResult();
            try
            {
                
                UserRoleRangeBindInfosBLL prib = new UserRoleRangeBindInfosBLL();
                prib.CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.ProblemAudit, true);
                Service<PaperBLL>.Load().AuditFixedPaper(ids, pass);
                res.ok = true;
            }
            catch (System.Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }
            return res.ToEntity();
        }

        
        /// <summary>
        /// Returns problem counts with each row's share of the total, either per problem type
        /// ("ptype") or per knowledge point ("kpnode"). Any other type value returns
        /// DataList.EmptyList.
        /// </summary>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList GetCounter(string type)
        {
            switch (type)
            {
                case "ptype":
                    DataList<ProblemTypeCount> counts;
                    Service<ProblemBLL>.Load().RetrieveProblemCountInType(out counts, null);
                    // The total is held as a double so that the later division is floating point
                    // rather than integer division.
                    double all = counts.data.rows.Sum(x => x.ProblemsCount);
                    // The rate is a percentage rounded to three decimals. For example, a type with
                    // 25 problems out of 80 gives 100*25/80.0 = 31.25.
                    return DataList.FromList(counts.data.rows, x => new
                    {
                        name = x.ProblemTypeName,
                        count = x.ProblemsCount,
                        rate = Math.Round((100 * x.ProblemsCount / all), 3)
                    }); ;
                case "kpnode":
                    DataList<KPTypeProblemCount> counts2;
                    Service<ProblemBLL>.Load().RetrieveProblemCountInKP(out counts2);
                    // For knowledge points, the total is the sum over every knowledge point of its
                    // per-type counts. The same variable all from the "ptype" branch is reused.
                    all = counts2.data.rows.Sum(x => x.ProblemTypeCountList.Sum(y => y.ProblemsCount));
                    return DataList.FromList(counts2.data.rows, x =>
                    {
                        // A knowledge point's own count is the sum of its per-type counts. With 10
                        // and 6 problems out of a total of 64, this gives c = 16 and a rate of 25.
                        int c = x.ProblemTypeCountList.Sum(y => y.ProblemsCount);
                        return new { name = x.KPName, count = c, rate = Math.Round((100 * c / all), 3) };
                    });
            }
            return DataList.EmptyList;
        }

        /// <summary>
        /// 查询试题信息
        /// </summary>
        /// <param name="kpid"></param>
        /// <param name="type"></param>
        /// <param name="diff"></param>
        /// <param name="sk"></param>
        /// <param name="pagesize"></param>
        /// <param name="pageindex"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList GetProblemList(int kpid, int type, int diff, string sk, int pagesize, int pageindex)
        {
            // Callers without a valid session get null instead of an empty list.
            if (!UserState.IsValid)
                return null;

            // KpId is always set, even when kpid is 0. GetLibProblemList sets it only for positive
            // ids.
            Filter_Problem fp = new Filter_Problem();
            //知识点Id
            fp.KpId = kpid;

            //试题类型
            if (type > -1 )
            {
                fp.ProblemType = type;
            }

            //试题难度
            if (diff > 0)
            {
                // type -1 and diff 0 or lower mean no filter. Any positive diff is cast to
                // Enum_HardDegree without a range check.
                fp.Difficulty = (Enum_HardDegree)diff;
            }

            //关键字
            if (!sk.Equals(""))
            {
                fp.ProblemKeywords = sk;
            }

            DataList<Problem> list;

            Service<ProblemBLL>
                .Load()
                .Retrieve(fp, pagesize, pageindex, out list);

            var result = new DataList<ProblemInfo>
            {
                count = list.count,
            };

            list.data.rows.ForEach(x =>
            {
                if (!string.IsNullOrEmpty(x.ProContentText))
                {
                    // The plain-text content is shortened to 55 characters by Ellipsis for the
                    // list view. This changes the entity that was loaded, not stored data.
                    x.ProContentText = Utility.String.Ellipsis(x.ProContentText, 55);
                }
                var probTemp = new ProblemInfo(x);
                // The stored difficulty is mapped by SystemSettingsBLL.GetDegreeEnum to a degree
                // enum, and that enum's description becomes the label. Difficulty must be
                // non-null.
                probTemp.difficultyText = EnumDescription.ToDescription(SystemSettingsBLL.GetDegreeEnum(x.Difficulty.Value));
                result.data.rows.Add(probTemp);
            });

            return result.ToEntity();
        }

        /// <summary>
        /// Loads problems for a comma-separated id list, unpaged, and shortens their content like
        /// the other list endpoints.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]

        public DataList GetProblemListByIds(string ids)
        {

            Filter_Problem fp = new Filter_Problem();
            // Every piece must parse as an integer, so a trailing comma or a doubled comma yields
            // an empty piece that int.Parse rejects. Unlike GetProblemsDetailByIds, this method
            // does not trim commas first.
            fp.ProblemIds = Utility.List.ToList(ids.Split(',') , x => int.Parse(x));
            DataList<Problem> list;

            Service<ProblemBLL>
                .Load()
                .Retrieve(fp, out list);

            var result = new DataList<ProblemInfo>
            {
                count = list.count,
            };

            list.data.rows.ForEach(x =>
            {
                x.ProContentText = Utility.String.Ellipsis(x.ProContentText, 55);
                result.data.rows.Add(new ProblemInfo(x));
            });

            return result.ToEntity();
        }

        /// <summary>
        /// 用于试题组卷预览
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList GetProblemsDetailByIds(string ids)
        {
            // Preview input may start or end with a comma. Each end is stripped once. ids must
            // hold at least one character after trimming, because ids[0] is read at once.
            ids = ids.Trim();
            if(ids[0] == ',')
                ids = ids.Substring(1);
            if (ids[ids.Length - 1] == ',')
                ids = ids.RemoveLastComma();

           

            // After trimming, " ,4,9, " becomes "4,9" and parses to [4, 9]. Inner empty pieces
            // such as "4,,9" still make int.Parse throw.
            List<int> problemIds = Utility.List.ToList(ids.Split(','),x=>int.Parse(x));



            DataList<Problem> list ;
            // RetrieveDetail loads the full problems for the whole id array in one call.
            Service<ProblemBLL>.Load().RetrieveDetail(problemIds.ToArray(), out list);

            //排序
            list.data.rows = list.data.rows.OrderBy(tmp => tmp.ProbTypeID).ThenBy(tmp => tmp.Id).ToList();

            // The rows are ordered by problem type and then by id, so the preview groups questions
            // by type whatever order the ids arrived in. Each row is converted with clean set to
            // true.
            return list.ConvertTo<Problem, ProblemEntity>(item => GetProblemEntityFromProblem(item, true));
        }

        /// <summary>
        /// Lists problems in a given audit state across all knowledge points, with an optional
        /// keyword and paging.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList GetProblemListByState(Enum_State state,string sk,int pageindex,int pagesize) {
            Filter_Problem fp = new Filter_Problem();
            // Writing the comparison as "".Equals(sk) lets a null sk pass through, and
            // ProblemKeywords is then set to null.
            if (!"".Equals(sk)) {
                fp.ProblemKeywords = sk;
            }
            // KpId 0 is set explicitly for this query.
            fp.KpId = 0;

            DataList<Problem> list;

            Service<ProblemBLL>
                .Load()
                .Retrieve(fp, pagesize, pageindex, out list,state);

            var result = new DataList<ProblemInfo>
            {
                count = list.count,
            };

            list.data.rows.ForEach(x =>
            {
                x.ProContentText = Utility.String.Ellipsis(x.ProContentText, 55);
                // The author is added because this listing is used to review problems by state,
                // and ProblemInfo's constructor does not fill it here.
                result.data.rows.Add(new ProblemInfo(x){author = x.Author});
            });

            return result.ToEntity();
        }

        /// <summary>
        /// 取得试题更新错误信息
        /// </summary>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object GetImportedProblems()
        {
            // Reports the result of the last problem import read from the TempPath folder and,
            // when existing problems were modified, lists them with their change types.
            BasicResult<DataAdapter.ImportResult> res = new BasicResult<DataAdapter.ImportResult>();
            try
            {

                // A null result means there is nothing to report. data then stays null while ok is
                // still true.
                var result = Service<ProblemBLL>.Load().RetrieveImportedProblems(Server.MapPath(ConfigurationManager.AppSettings["TempPath"]));
                if (result != null)
                {
                    res.data = new DataAdapter.ImportResult { ImportInfo = result.ImportInfo };
                    //如果是修改，有更改过的试题
                    if (result.ImportInfo.Result == Enum_ImportResult.SucceedAndModified && result.Problems != null)
                    {
                        // Problem entities are built only when the import both succeeded and
                        // modified problems and the problem list is present. For other outcomes
                        // only ImportInfo is returned.
                        List<ProblemEntity> problems = result.Problems.ToList().ConvertAll(item =>
                        {
                            ProblemEntity row = GetProblemEntityFromProblem(item, true);

                            // Each changed problem needs a matching ImportProblem record for this
                            // import. A missing record fails the whole call through the catch
                            // below.
                            ImportProblem ip = ImportProblemsBLL.RetrieveByImportInfoIdAndProblemId(result.ImportInfo.Id.Value, item.Id.Value);

                            row.ImprotChangeType = ip.ChangeType;
                            return row;
                        });
                        res.data.Problems = problems;
                    }
                }
                res.ok = true;
            }
            catch (Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }
            return res;
        }
     
        /// <summary>
        /// Loads one problem with its content resolved against the TempPath folder and tags it with
        /// its change type from the given import.
        /// </summary>
        [WebMethod(EnableSession=true)]
        [ScriptMethod(ResponseFormat=ResponseFormat.Json)]
        public object GetImportProblem(int importInfoId,int problemId) {
            Problem problem;
            BasicResult<ProblemEntity> res = new BasicResult<ProblemEntity>() { ok = true };
            try
            {
                Service<ProblemBLL>.Load().RetrieveDetail(problemId, out problem, Server.MapPath(ConfigurationManager.AppSettings["TempPath"]));
                var entity = GetProblemEntityFromProblem(problem, true);

                ImportProblem ip = ImportProblemsBLL.RetrieveByImportInfoIdAndProblemId(importInfoId, problemId);

                entity.ImprotChangeType = ip.ChangeType;
                res.data = entity;

            }
            catch (Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }
            return res.ToEntity();
        }

        /// <summary>
        /// 试题更新确定,将所有修改过的题的版本+1
        /// </summary>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object EnsureImportedProblems()
        {
            // ok reports only that the call did not throw. The business layer's own boolean
            // outcome is passed back separately in data.
            BasicResult<bool> res = new BasicResult<bool>();
            try
            {
                var ok = Service<ProblemBLL>.Load().EnSureImportProblems();
                res.ok = true;
                res.data = ok;
            }
            catch (Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }
            return res;
        }


        /// <summary>
        /// 取消试题更新
        /// </summary>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object CancelImportedProblems(int importInfoId)
        {
            BasicResult res = new BasicResult();
            try
            {
                // null is passed instead of an id list, whereas CancelImportedProblemsByIds passes
                // a one-element array to target a single problem.
                Service<ProblemBLL>.Load().CancelImportProblems(importInfoId, null);
                res.ok = true;
            }
            catch (Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }
            return res;
        }

        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object CancelImportedProblemsByIds(int importInfoId, int problemId)
        {
            BasicResult res = new BasicResult();
            try
            {
                Service<ProblemBLL>.Load().CancelImportProblems(importInfoId, new int[] { problemId });
                res.ok = true;
            }
            catch (Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }
            return res;
        }


        /// <summary>
        /// 关闭导入信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object CloseImportInfo(int id)
        {
            BasicResult res = new BasicResult();
            try
            {
                // Closes the import record directly through the static ImportInfoBLL, with no
                // permission check of its own.
                ImportInfoBLL.Close(id);
                res.ok = true;
            }
            catch (Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }
            return res;       
        }

        /// <summary>
        /// 分析试题文件
        /// type 0:更新   1:插入
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object AnalyzeProbFile(string filePath,int type)
        {
            BasicResult res = new BasicResult();
            // The client sends the file path URL-encoded, so it is decoded before it is combined
            // with the temp folder.
            filePath = Server.UrlDecode(filePath);
            // type 1 selects insertion. Every other value, not just 0, selects update, and each
            // mode checks its own import permission.
            bool update = type == 1 ? false : true;
            try
            {
                
                UserRoleRangeBindInfosBLL prib = new UserRoleRangeBindInfosBLL();
                if (update)
                {
                    prib.CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.ImportProblemsToUpdate,true);
                }
                else 
                {
                    prib.CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.ImportProblemsToInsert, true);
                    
                }

               

                string tempFolder = Server.MapPath(ConfigurationManager.AppSettings["TempPath"]);
                // The relative path is appended to the mapped temp folder and then checked with
                // IsInFolder. A path that resolves outside the folder is refused before any file
                // is read.
                string importFile = tempFolder + "/" + filePath;
                if (!IsInFolder(tempFolder, importFile))
                    throw new ApplicationException("文件路径无效");

                // The import receives the site root, the checked file, the caller's IP from the
                // session and the update flag.
                Service<ProblemBLL>.Load().ImportProblems(
                    Server.MapPath("~/"),
                    importFile, 
                    UserState.IP,
                    update);
                res.ok = true;

            }
            catch (Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }
            return res;
        }


        /// <summary>
        /// Returns whether path resolves to a location strictly inside baseFolder. Both paths are
        /// made absolute, which resolves ".." segments. The root gets exactly one trailing
        /// separator, so a sibling such as "Temp2" is not taken as inside "Temp". For example, with
        /// base "D:\site\Temp" and path "D:\site\Temp\..\web.config", the full path
        /// "D:\site\web.config" does not start with "D:\site\Temp\" and the result is false.
        /// </summary>
        private static bool IsInFolder(string baseFolder, string path)
        {
            string root = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // The prefix test ignores case, in line with Windows paths. The base folder itself
            // does not match, because the root always ends with a separator.
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// type 1 reads the problem import history and any other value reads the paper import
        /// history, each capped at maxLogNum entries.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat=ResponseFormat.Json)]
        public object GetImportLog(int type,int maxLogNum)
        {
            DataList<Logs> logs = new DataList<Logs>();
            try
            {
                DataList<Log> importHistory;
                if (type == 1)
                {
                    importHistory = Service<ProblemBLL>.Load().RetrieveImportHistory(maxLogNum);
                }
                else
                {
                    importHistory = Service<PaperBLL>.Load().RetrieveImportHistory(maxLogNum);
                }

                // The rows list is replaced before it is filled, so each Log is wrapped into a
                // Logs entry on a new list.
                logs.data.rows = new List<Logs>();
                importHistory.data.rows.ForEach(log => {
                    logs.data.rows.Add(new Logs(log));
                });

                logs.count = importHistory.count;
            }
            catch (Exception ex) {
                // On failure the message is placed on the list itself and the rows and count stay
                // empty. This endpoint does not use BasicResult.
                logs.msg = ex.Message;
            }
         return logs;
        }


        /// <summary>
        /// Returns a problem with its content passed through String.Clean with clean set to true.
        /// GetProblemWithStyle below passes false.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object GetProblem(int problemId)
        {
           return GetProblemDetail(problemId, true);
        }

        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object GetProblemWithStyle(int problemId)
        {
            return GetProblemDetail(problemId, false);
        }

        /// <summary>
        /// Loads a problem with its content resolved against the TempPath folder and wraps the
        /// converted entity with ok=true. There is no catch here, so callers such as
        /// ReplacePaperProblem provide their own.
        /// </summary>
        private BasicResult<ProblemEntity> GetProblemDetail(int problemId, bool clean)
        {
            Problem problem;
            Service<ProblemBLL>.Load().RetrieveDetail(problemId, out problem, Server.MapPath(ConfigurationManager.AppSettings["TempPath"]));

            var entity = GetProblemEntityFromProblem(problem, clean);

            return new BasicResult<ProblemEntity> { ok = true, data = entity };
        }

        /// <summary>
        /// Turns a stored Problem into the ProblemEntity sent to clients. It expands the
        /// knowledge-point ids into id paths and name paths, decodes the byte content to HTML,
        /// defaults nullable statistics to 0, and flags subjective questions. One knowledge point
        /// is looked up for each id, and the problem type is looked up once per call.
        /// </summary>
        private ProblemEntity GetProblemEntityFromProblem(Problem problem, bool clean)
        {
            // Both builders start with a comma and each found path adds a trailing comma.
            // Trim(',') at the end removes both outer commas.
            StringBuilder kpIdPaths = new StringBuilder(",");
            StringBuilder kpNamePaths = new StringBuilder(",");
            var kpBll = Service<KPBLL>.Load();

            //用，分割的知识点Id组成的字符串转为用，分割的知识点路径
            problem.KPIDs.Trim(',', ';').Split(',', ';').ToList().ForEach(x =>
             {
                 // KPIDs may use commas or semicolons and may have separators at either end. Empty
                 // pieces between doubled separators are skipped.
                 if (x.Equals("")) return;
                 KP kp = null;
                 kpBll.RetrieveDetail(int.Parse(x), ref kp);
                 if (kp != null)
                 {
                    //路径中，去掉[0,]
                    kpIdPaths.Append(kp.FullPath.Substring(2) + ",");
                    //路径名称中，去掉[根知识点,]
                    kpNamePaths.Append(kp.FullPathWithName.Replace("根知识点,","") + ",");
                 }
                 else
                 {
                     // The unknown marker is appended without a trailing comma, so it runs
                     // straight into the next path in the joined string.
                     kpIdPaths.Append("知识点未知");
                     kpNamePaths.Append("知识点未知");
                 }
             });
            // The path strings join every knowledge point's path with the same comma used inside a
            // path. For FullPaths "0,1,3" and "0,2,9", kpath becomes "1,3,2,9".
            ProblemEntity e = new ProblemEntity(problem)
            {
                //试题的知识点Id转为知识点路径
                kpath = kpIdPaths.ToString().Trim(','),

                //试题知识点路径名称
                kfullpath = kpNamePaths.ToString().Trim(','),

                content = HTMLHelper.FixImageSrc(Web.Utility.String.Clean(Encoding.Default.GetString(problem.ProContent), clean)),

                used = problem.UsedCount,

                exposal = problem.ExposalDate == null ? "" : problem.ExposalDate.Value.ToShortDateString(),

                //审核信息
                audit = new
                {
                    auditor = problem.Auditor,
                    auditTime = problem.AuditTime == null ? "" : problem.AuditTime.Value.ToShortDateString(),
                    state = problem.State == null ? (int)Enum_State.NotAudited : (int)problem.State
                },
                generated = problem.GenerateTimes == null ? 0 : problem.GenerateTimes,
                filedCount = problem.FiledCount == null ? 0 : problem.FiledCount.Value,

                //简答题标记
                isSubject = Service<ProblemTypeBLL>.Load().RetrieveById(problem.ProbTypeID.Value).DefaultJudgeType.Value == Enum_JudgeType.SubjectiveQuestionJudgeType,

                right = problem.RightCount == null ? 0 : problem.RightCount.Value,
                wrong = problem.WrongCount == null ? 0 : problem.WrongCount.Value,
            };

            // Judging standard and detail are optional and are decoded only when present. Main
            // content is always decoded, so ProContent must be non-null.
            if (problem.JudgeStandard != null)
            {
                e.judgeStandard = HTMLHelper.FixImageSrc(Web.Utility.String.Clean(Encoding.Default.GetString(problem.JudgeStandard), clean));
            }

            if (problem.ProDetail != null)
            {
                e.proDetail = HTMLHelper.FixImageSrc(Web.Utility.String.Clean(Encoding.Default.GetString(problem.ProDetail), clean));
            }
            return e;
        }

        /// <summary>
        /// Counts problems per type over the whole bank and converts each row into a
        /// ProblemTypeAndCount.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList GetTypesAndCount()
        {
            DataList<ProblemTypeCount> counters;
            Service<ProblemBLL>
                .Load()
                .RetrieveProblemCountInType(out counters);

            return counters.ConvertTo(x => new ProblemTypeAndCount(x)).ToEntity();
        }

        /// <summary>
        /// 获取所选知识点集合下的试题类型及其数量
        /// </summary>
        /// <param name="kpIds">知识点Id集</param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList GetTypesAndCountInKPs(int[] kpIds)
        {
            // Restricts the per-type counts to the chosen knowledge points by passing kpIds to
            // RetrieveProblemCountInType.
            DataList<ProblemTypeCount> counters = new DataList<ProblemTypeCount>();
            Service<ProblemBLL>
                .Load()
                .RetrieveProblemCountInType(out counters,kpIds);

            return counters.ConvertTo(x => new ProblemTypeAndCount(x)).ToEntity();
        }

        /// <summary>
        /// Returns one row per knowledge point, whose detail holds one [typeId, typeName, count]
        /// array per problem type.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList GetProblemCountInKP()
        {
            DataList<KPTypeProblemCount> counters;
            Service<ProblemBLL>
                .Load()
                .RetrieveProblemCountInKP(out counters);

            var res = new DataList<object>
            {
                count = counters.count
            };

            counters.data.rows.ForEach(entity =>
   {
       //临时变量--统计数据

       List<object[]> list = new List<object[]>();
       entity.ProblemTypeCountList.ForEach(x =>
       {
           // For example, a knowledge point with 4 single-choice and 2 essay problems gets a
           // detail of two triples, each holding a type's id, name and count.
           list.Add(new object[]{
                x.ProblemTypeID,
                x.ProblemTypeName,
                x.ProblemsCount
            });
       });

       res.data.rows.Add(new ProblemKPAndCountWithType
       {
           id = entity.KPID,
           detail = list.ToArray(),
           name = entity.KPName
       });
   });

            return res.ToEntity();
        }

        /// <summary>
        /// 获取所选知识点集合下的试题类型（带难度分布）及所有试题数量
        /// </summary>
        /// <param name="kpids"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList GetTypesAndDifficultCount(int[] kpids)
        {
            // Each row becomes a five-element array: type id, type name, and the easy, general and
            // hard problem counts for the given knowledge points.
            var list = DataList.FromList(
                ProblemBLL.GetProbCountWithProbTypeAndDiffByKPIds
                (kpids.ToList()));

            return list.ConvertTo(x =>
            new object[]{
                x.ProblemTypeID,
                x.ProblemTypeName,
                x.EasyProblemsCount,
                x.GeneralProblemsCount,
                x.HardProblemsCount
            });
        }

        /// <summary>
        /// 删除试题
        /// </summary>
        /// <param name="problemIds"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object DeleteProblems(int[] problemIds)
        {
            // A caller without a valid session gets ok=false with no message. This early return
            // sends the raw BasicResult without ToEntity.
            BasicResult res = new BasicResult { ok = false };
            if (!UserState.IsValid)
                return res;

            try
            {
                UserRoleRangeBindInfosBLL prib = new UserRoleRangeBindInfosBLL();
                prib.CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.DeleteProblems, true);
                Service<ProblemBLL>
                    .Load()
                    .Delete(problemIds);
                
                res.ok = true;
            }
            catch (Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }
            return res.ToEntity();
        }

        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object DeleteAllUnAuditProblems()
        {
            BasicResult res = new BasicResult { ok = false };
            if (!UserState.IsValid)
                return res;

            try
            {
                UserRoleRangeBindInfosBLL prib = new UserRoleRangeBindInfosBLL();

                prib.CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.DeleteProblems, true);

                Service<ProblemBLL>
                    .Load()
                    .DeleteAllUnAuditProblems();

                res.ok = true;
            }
            catch (Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }
            return res.ToEntity();
        }

        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object UpdateProblem(ProblemInfo problem)
        {
            int ret;
            BasicResult res = new BasicResult { ok = false };

            if (!UserState.IsValid)
                return res;

            // Only the knowledge-point ids and the difficulty are copied onto a new Problem built
            // from the id. Update therefore receives just those two fields from the client.
            Problem prob = new Problem(problem.id)
            {
                KPIDs = problem.kpids,
                Difficulty = problem.difficulty,
            };

            try
            {
                UserRoleRangeBindInfosBLL prib = new UserRoleRangeBindInfosBLL();
                prib.CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.ProblemUpdate, true);
                Service<ProblemBLL>
                    .Load()
                    .Update(prob, out ret);
                res.ok = true;
            }
            catch (Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }
            return res.ToEntity();
        }

        /// <summary>
        /// 审核试题
        /// </summary>
        /// <param name="probIds"></param>
        /// <param name="pass"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object AuditProblem(int[] probIds, bool pass)
        {
            // The ProblemAudit permission covers the whole batch. All ids are audited in one
            // AuditProbs call with the same pass decision.
            BasicResult res = new BasicResult { ok = false };
            if (!UserState.IsValid)
                return res;

            try
            {
                UserRoleRangeBindInfosBLL prib = new UserRoleRangeBindInfosBLL();
                prib.CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.ProblemAudit, true);

                Service<ProblemBLL>
                    .Load()
                    .AuditProbs(probIds, pass);
                res.ok = true;
            }
            catch (Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }
            return res.ToEntity();
        }

        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object EditProbs()
        {
            return (new BasicResult<object>()).ToEntity();
        }

        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object AuditAllProbs(bool pass)
        {
            // Audits every pending problem at once with a single pass decision, after the same
            // session and ProblemAudit checks as AuditProblem.
            BasicResult res = new BasicResult { ok = false };
            if (!UserState.IsValid)
                return res;

            try
            {
                UserRoleRangeBindInfosBLL prib = new UserRoleRangeBindInfosBLL();
                prib.CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.ProblemAudit, true);

                Service<ProblemBLL>
                    .Load()
                    .AuditAllProbs(pass);
                
                res.ok = true;
            }
            catch (Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }
            return res.ToEntity();
        }

        /// <summary>
        /// 删除试题类型
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult DeleteType(int typeId)
        {
            // Always returns ok=false with a message that the operation is not offered, whatever
            // typeId is.
            return new BasicResult { ok = false, msg = "未提供此功能." };
        }

        /// <summary>
        /// 查询所有问题类型
        /// </summary>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList GetTypeList()
        {
            DataList<ProblemType> list;
            Service<ProblemTypeBLL>
                .Load()
                .RetrieveAll(out list);

            // Each stored problem type is wrapped in a ProbType for the client, and the total
            // count is kept.
            var res = new DataList<ProbType>
            {
                count = list.count,
            };

            foreach (var problemType in list.data.rows)
            {
                res.data.rows.Add(new ProbType(problemType));
            }

            return res.ToEntity();
        }

        /// <summary>
        /// 更新问题类型信息
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult UpdateType(ProbType type)
        {
            // Like DeleteType, this always refuses with ok=false and does not look at the
            // argument.
            return new BasicResult { ok = false, msg = "未提供此功能." };
        }

        /// <summary>
        /// 试卷题目替换
        /// </summary>
        /// <param name="paperId"></param>
        /// <param name="index"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object ReplacePaperProblem(int paperId,int index,int id) 
        {
            try
            {
                UserRoleRangeBindInfosBLL prib = new UserRoleRangeBindInfosBLL();
                // The check is called with false so that it returns a result instead of throwing.
                // The creator lookup runs only when the user lacks FixedPaperAdmin, and only when
                // both tests fail is the change refused.
                if (!prib.CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.FixedPaperAdmin, false)
                    && Service<PaperBLL>.Load().GetCreaterID(paperId) != UserState.ID)
                    throw new ApplicationException("您没有修改该套试卷的权限");
            
                // paperId is passed by ref, so ChangeProb can hand back a different paper id. The
                // value after the call is the one reported to the client.
                Service<PaperBLL>.Load().ChangeProb(ref paperId, new PaperBLL.ProblemChangeContainer { ProblemIndex = index, NewProblemId = id });
                var ret= GetProblemDetail(id, true);
                // On success msg carries the current paper id, and data carries the new problem's
                // details with clean set to true.
                ret.msg = paperId.ToString();
                return ret;
            }
            catch(Exception ex)
            {
                // The error result goes through ToEntity, while the success result above is
                // returned as the BasicResult itself.
                return (new BasicResult {ok=false, msg=ex.Message}).ToEntity();
            }
        }

        /// <summary>
        /// 取得试题更新错误信息
        /// </summary>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object GetImportedPaper()
        {
            // data is created up front, so the client always gets an ImportPaperResult object even
            // when no imported paper is waiting.
            var res = new BasicResult<ImportPaperResult>()
            {
                data = new ImportPaperResult()
            };
            try
            {
                Paper paper;
                DataList<Problem> problems;
                ImportInfo importInfo;
                Service<PaperBLL>
                    .Load()
                    .RetrieveImportedPapers(out paper,out problems,out importInfo);
                
                // Problems are converted only when a paper came back. The import info is copied
                // independently and can appear without a paper.
                if(paper!=null)
                {
                    res.data.paper = paper;
                    res.data.Problems = problems.data.rows.ConvertAll(
                        prob=>GetProblemEntityFromProblem(prob, true));                    
                }
                if (importInfo != null)
                {
                    res.data.ImportInfo = importInfo;
                }
                res.ok = true;
            }
            catch (Exception ex)
            {
                res.msg = ex.Message;
                res.ok = false;
            }
            return res.ToEntity();
        }

        /// <summary>
        /// 试卷删除某题
        /// </summary>
        /// <param name="paperId"></param>
        /// <param name="probId"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object DelPaperProblem(int paperId, int probId)
        {
            var res = new BasicResult();
            try
            {
                UserRoleRangeBindInfosBLL prib = new UserRoleRangeBindInfosBLL();
                prib.CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.FixedPaperAdmin, true);
                
                Service<PaperBLL>
                    .Load()
                    .DeletePaperProblem(paperId, probId);
                // As in ReplacePaperProblem, msg carries the paper id on success. Only the
                // FixedPaperAdmin permission is accepted here.
                res.msg = paperId.ToString();
                res.ok = true;
                return res;
            }
            catch (Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }
            return res;
        }

        /// <summary>
        /// 试卷更新确定
        /// </summary>
        /// <param name="paperName"></param>
        /// <param name="discrimination"></param>
        /// <param name="difficulty"></param>
        /// <param name="author"></param>
        /// <param name="scores"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object EnsureImportedPaper(string paperName,double discrimination,double difficulty,string author,string scores)
        {
            var res = new BasicResult();
            try
            {
                // The paper's name, author, difficulty, discrimination and score string go to
                // EnsureImportedPapers without any parsing here.
                Service<PaperBLL>.Load().EnsureImportedPapers(paperName,discrimination,difficulty,author,scores);
                res.ok = true;
            }
            catch (Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }
            return res;
        }

        /// <summary>
        /// 取消试卷更新
        /// </summary>
        /// <param name="importInfoId"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object CancelImportedPaper(int importInfoId)
        {
            var res = new BasicResult();
            try
            {
                Service<PaperBLL>.Load().CancelImportedPapers(importInfoId);
                res.ok = true;
            }
            catch (Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }
            return res;
        }


        /// <summary>
        /// 在线组卷方法，提交组卷参数
        /// </summary>
        /// <param name="scores"></param>
        /// <param name="paperName"></param>
        /// <param name="difficulty"></param>
        /// <param name="discrimination"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object CreatePaper(string scores, string paperName, double difficulty, double discrimination)
        {
            var res = new BasicResult();
            try
            {
                UserRoleRangeBindInfosBLL prib = new UserRoleRangeBindInfosBLL();
                prib.CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.PaperCreate, true);

                // scores has the form "key:score,key:score". For example, "1:2.5,3:10" gives {1 →
                // 2.5, 3 → 10}. A repeated key makes Dictionary.Add throw, and a piece without a
                // colon makes s2[1] throw. Both end as ok=false.
                var dic = new Dictionary<int, double>();
                foreach (var s in scores.Split(','))
                {
                    var s2 = s.Split(':');
                    // int.Parse and double.Parse use the server's current culture, so the decimal
                    // separator in scores must match it.
                    dic.Add(int.Parse(s2[0]), double.Parse(s2[1]));
                }
                Service<PaperBLL>.Load().CreatePaper(paperName, dic, difficulty, discrimination);
                res.ok = true;
            }
            catch (Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }
            return res;
        }
        /// <summary>
        /// 获取全部扩展属性
        /// </summary>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object GetAllExtendType()
        {
            // Returns all extended property types inside an anonymous object under the exts
            // member.
            return new { exts = Service<ProblemExtendPropertyTypeBLL>.Load().RetrieveAllTypes() };
        }

        /// <summary>
        /// 获取全部扩展属性
        /// </summary>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList<ProblemExtendPropertyType> GetAllExtendTypes(int pageindex, int pagesize)
        {
            // The paged variant returns the business layer's DataList directly, with no permission
            // check or error wrapping.
            return Service<ProblemExtendPropertyTypeBLL>.Load().RetrieveAllTypes(pageindex,pagesize);
        }

        /// <summary>
        /// 创建扩展属性
        /// </summary>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object CreateExtendType(string name, string description)
        {
            var res = new BasicResult();
            try
            {
                UserRoleRangeBindInfosBLL prib = new UserRoleRangeBindInfosBLL();
                prib.CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.ModifyProblemProperties, true);

                // A new type carries only a name and a description. Its id is left for CreateType
                // to assign.
                var prop = new ProblemExtendPropertyType
                {
                    ExtendPropertyName = name,
                    Description = description
                };
                Service<ProblemExtendPropertyTypeBLL>.Load().CreateType(prop);
                res.ok = true;
            }
            catch (Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }
            return res.ToEntity();
        }
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object UpateExtendType(int id, string name, string description)
        {
            var res = new BasicResult();
            try
            {
                UserRoleRangeBindInfosBLL prib = new UserRoleRangeBindInfosBLL();
                prib.CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.ModifyProblemProperties, true);

                // The update sends the id with the new name and description, after the same
                // ModifyProblemProperties check used for creation.
                var prop = new ProblemExtendPropertyType
                {
                    Id = id,
                    ExtendPropertyName = name,
                    Description = description
                };
                Service<ProblemExtendPropertyTypeBLL>.Load().UpdateType(prop);
                res.ok = true;
            }
            catch (Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }
            return res.ToEntity();
        }

        /// <summary>
        /// 删除扩展属性
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object DeleteExtendType(int id)
        {
            var res = new BasicResult();
            try
            {
                UserRoleRangeBindInfosBLL prib = new UserRoleRangeBindInfosBLL();
                prib.CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.ModifyProblemProperties, true);
                // Deletion by id needs the same ModifyProblemProperties permission as creation and
                // update.
                Service<ProblemExtendPropertyTypeBLL>.Load().DeleteType(id);
                res.ok = true;
            }
            catch (Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }
            return res.ToEntity();
        }

        /// <summary>
        /// 添加到个人常见试题库
        /// </summary>
        /// <param name="probId"></param>
        /// <param name="category">1:常考试题，2：已做过试题</param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object AddToLib(int probId,int category)
        {
            var res = new BasicResult();
            try
            {
                Enum_PersonalProblemLibCategory newCat;
                // A category equal to CommonProblem selects that category. Every other value,
                // including unknown ones, selects DonedProblem.
                if (category == (int)Enum_PersonalProblemLibCategory.CommonProblem)
                    newCat = Enum_PersonalProblemLibCategory.CommonProblem;
                else
                    newCat = Enum_PersonalProblemLibCategory.DonedProblem;
                Service<PersonalProblemLibBLL>.Load().AddProblemToLib(probId, newCat);
                res.ok = true;
                // Success returns from inside the try. The return after the catch is reached only
                // on failure.
                return res;
            }
            catch (Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }
            return res;
        }

        /// <summary>
        /// 从个人题库移除
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object RemoveFromLib(int[] ids)
        {
            var res = new BasicResult();
            try
            {                                
                // Removes the listed personal library entries in one call, with no permission
                // check here.
                Service<PersonalProblemLibBLL>.Load().RemoveFromLib(ids);
                res.ok = true;
                return res;
            }
            catch (Exception ex)
            {
                res.ok = false;
                res.msg = ex.Message;
            }
            return res;
        }

        /// <summary>
        /// 查询个人题库试题信息
        /// </summary>
        /// <param name="kpid"></param>
        /// <param name="type"></param>
        /// <param name="diff"></param>
        /// <param name="sk"></param>
        /// <param name="category"></param>
        /// <param name="pagesize"></param>
        /// <param name="pageindex"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList GetLibProblemList(int kpid, int type, int diff, string sk,int category, int pagesize, int pageindex)
        {
            if (!UserState.IsValid)
                return null;

            // Unlike GetProblemList, kpid is applied only when positive, so 0 or a negative value
            // searches all knowledge points.
            Filter_Problem fp = new Filter_Problem();
            //知识点Id
            if(kpid>0)
                fp.KpId = kpid;

            //试题类型
            if (type > -1)
            {
                fp.ProblemType = type;
            }

            //试题难度
            if (diff > 0)
            {
                fp.Difficulty = (Enum_HardDegree)diff;
            }

            //关键字
            if (!sk.Equals(""))
            {
                fp.ProblemKeywords = sk;
            }

            Enum_PersonalProblemLibCategory? ct;
            // A category of -1 passes null, and any other value is cast to
            // Enum_PersonalProblemLibCategory without a range check.
            if (category != -1)
            {
                ct = (Enum_PersonalProblemLibCategory)category;
            }
            else
            {
                ct = null;
            }

            DataList<Problem> list;

            // The personal library query is limited to audited problems. The two false flags and
            // the category are passed to Retrieve as given.
            Service<ProblemBLL>
                .Load()
                .Retrieve(fp, pagesize, pageindex, out list, Enum_State.Audited, false,false,ct);

            var result = new DataList<ProblemInfo>
            {
                count = list.count,
            };

            list.data.rows.ForEach(x =>
            {
                if (!string.IsNullOrEmpty(x.ProContentText))
                {
                    x.ProContentText = Utility.String.Ellipsis(x.ProContentText, 55);
                }
                var probTemp = new ProblemInfo(x);
                probTemp.difficultyText = EnumDescription.ToDescription(SystemSettingsBLL.GetDegreeEnum(x.Difficulty.Value));
                result.data.rows.Add(probTemp);
            });

            return result.ToEntity();
        }

       
    }
}

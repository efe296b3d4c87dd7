/*
 * Exposes JSON script web methods that list, load, save and delete exam-paper generation schemes
 * and papers, and that generate and export papers. Each method loads its business object through
 * Service<T>.Load(), checks the session user's operation permissions through
 * UserRoleRangeBindInfosBLL and, for edits and deletes, may compare the record's creator ID with
 * UserState.ID. Scheme settings travel in three shapes chosen by scheme type. GetScheme flattens a
 * stored config into positional arrays, and the matching UpdateScheme_* method rebuilds the config
 * from arrays in the same order, so both directions must keep the same index layout. Most methods
 * report failure through a BasicResult with ok and msg rather than by throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Script.Services;
using System.Web.Services;
using DataAdapter;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.BLL.WordProcess;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using SchemeData = DataAdapter.SchemeData;
using SchemeInfo = DataAdapter.SchemeInfo;
using SchemeItem = DataAdapter.SchemeItem;

namespace Web
{
    /// <summary>
    /// Scheme 的摘要说明
    /// </summary>
    [WebService(Namespace = "http://exam.example/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.Web.Script.Services.ScriptService]
    public class Scheme : System.Web.Services.WebService
    {
        public Scheme()
        {
        }

        /// <summary>
        /// Returns one page of papers as PaperItem rows; WebMethod(true) turns on session state,
        /// which UserState needs.
        /// </summary>
        [WebMethod(true), ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList GetPaperList(string type, string keyword, int pagesize, int pageindex)
        {
            // Only papers in the Using state are listed, whatever the other arguments are.
            var filter = new Filter_Paper() { State = Enum_State.Using };
            if (!"".Equals(type))//若传入空值则检索全部数据
            {
                // A null type passes the empty-string test, and Convert.ToInt32 turns a null
                // string into 0, so null filters on enum value 0. A non-numeric string throws
                // FormatException, which this method does not catch.
                filter.PaperType = (Enum_UniPaperType)Convert.ToInt32(type);
            }
            // A null keyword also passes this test and is stored as null.
            if (!"".Equals(keyword))
            {
                filter.TitleKeyWords = keyword;
            }

            // The last argument to Retrieve is true unless the user holds at least one of the
            // delete, update or create paper operations; the third argument true is passed through
            // to the permission check unchanged.
            var all = true;
            if (Service<UserRoleRangeBindInfosBLL>.Load().CheckSpecialPermisionOfUser(UserState.ID, new[] { Enum_Operations.DelUniPaper, Enum_Operations.UpdateUniPaper, Enum_Operations.CreateUniPaper }, true))
            {
                all = false;
            }

            DataList<Paper> list;
            Service<PaperBLL>.Load().Retrieve(filter, pagesize, pageindex, out list, all);
            // Projects each Paper into the client row shape. The type goes out as both its enum
            // description text and its integer value. A missing use count becomes 0 and a missing
            // creator ID becomes -1. Id.Value and CreatedTime.Value throw if either is null.
            return list.ConvertTo<Paper, PaperItem>(x => new PaperItem()
            {
                id = x.Id.Value,
                name = x.PaperName,
                type = new { txt = ((System.Enum)x.PaperType).ToDescription(), val = (int)x.PaperType },
                creator = x.Author,
                time = x.CreatedTime.Value.ToString("yyyy-MM-dd HH:mm"),
                used = x.UsedTimes.HasValue ? x.UsedTimes.Value : 0,
                createrId = x.CreaterID??-1
                
            });
        }

        /// <summary>
        /// Same paging and filter flow as GetPaperList, but for schemes through
        /// PaperParamBLL.RetrieveBrief, newest first because of SortOrder.Desc.
        /// </summary>
        [WebMethod(true), ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList GetSchemeList(string type, string keyword, int pagesize, int pageindex)
        {
            var filter = new Filter_PaperParam() { State = Enum_State.Using };
            if (!"".Equals(type))//若传入空值则检索全部数据
            {
                // As in GetPaperList, a null type becomes 0 and a non-numeric type throws.
                filter.ParamType = (Enum_PaperParamType)Convert.ToInt32(type);
            }
            if (!"".Equals(keyword))
            {
                filter.SolutionNameKeyWords = keyword;
            }
            // The flag passed to RetrieveBrief is cleared when the user holds any of the add,
            // delete or update scheme operations.
            var all = true;
            if (Service<UserRoleRangeBindInfosBLL>.Load().CheckSpecialPermisionOfUser(UserState.ID, new[] { Enum_Operations.AddPaperPlan, Enum_Operations.DelPaperPlan, Enum_Operations.UpdatePaperPlan }, true))
            {
                all = false;
            }

            DataList<PaperParamBasic> list;
            Service<PaperParamBLL>.Load().RetrieveBrief(filter, pagesize, pageindex, PaperParamBLL.SortOrder.Desc, out list, all);
            // Builds SchemeItem rows. A null or empty author name becomes an empty string. Unlike
            // GetPaperList, AuthorID.Value and ParamType.Value throw when null instead of falling
            // back to a default.
            return list.ConvertTo<PaperParamBasic, SchemeItem>(x => new SchemeItem()
            {
                id = x.Id.Value,
                name = x.Name,
                type = new { txt = x.ParamType.Value.ToDescription(), val = (int)x.ParamType.Value },
                creator = string.IsNullOrEmpty(x.AuthorName) ? "" : x.AuthorName,
                time = x.CreatedTime.Value.ToString("yyyy-MM-dd HH:mm"),
                used = x.UsedTimes.HasValue ? x.UsedTimes.Value : 0,
                createrId = x.AuthorID.Value
            });
        }

        /// <summary>
        /// Deletes a scheme, paper or uni record chosen by the type string, and turns any
        /// exception, whether from a permission test or from the BLL, into ok = false with its
        /// message.
        /// </summary>
        [WebMethod(true), ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult DeleteItem(string type, int id)
        {
            var result = new BasicResult() { ok = true };
            try
            {
                var urrbibll = Service<UserRoleRangeBindInfosBLL>.Load();
                switch (type)
                {
                    // Scheme deletion is allowed to holders of DelPaperPlan or to the scheme's
                    // creator; the permission is tested first, so GetCreaterID is only called when
                    // that test fails.
                    case "param":
                        if (urrbibll.CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.DelPaperPlan) ||
                            Service<PaperParamBLL>.Load().GetCreaterID(id) == UserState.ID)
                        {
                            Service<PaperParamBLL>.Load().Delete(id);
                        }
                        else
                        {
                            throw new Exception("没有管理组卷方案的权限");
                        }
                        break;
                    // Paper deletion follows the same rule, with DelUniPaper or being the paper's
                    // creator.
                    case "paper":
                        if (urrbibll.CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.DelUniPaper) || Service<PaperBLL>.Load().GetCreaterID(id) == UserState.ID)
                        {
                            Service<PaperBLL>.Load().Delete(id);
                        }
                        else
                        {
                            throw new Exception("没有管理试卷的权限");
                        }
                        break;
                    // Here only DelUniPaper allows the delete; the creator ID is not consulted.
                    case "uni":
                        if (urrbibll.CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.DelUniPaper))
                        {
                            Service<UniPaperSolutionBLL>.Load().DeleteById(id);
                        }
                        else
                        {
                            throw new Exception("没有管理试卷的权限");
                        }
                        break;
                    // Any other type string throws, so the caller gets ok = false with the fixed
                    // message.
                    default:
                        throw new Exception("fuck");
                }
            }
            catch (Exception e)
            {
                result.ok = false;
                result.msg = e.Message;
            }
            return result;
        }

        /// <summary>
        /// Loads one scheme and returns its header plus type-specific settings packed into arrays,
        /// the same layouts the UpdateScheme_* methods read back.
        /// </summary>
        [WebMethod(EnableSession = true), ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object GetScheme(int id)
        {
            var paperParamBLL = Service<PaperParamBLL>.Load();
            PaperParamBasic baseinfo;
            // The brief record supplies ID, name and type; ParamType.Value throws if the type is
            // null.
            paperParamBLL.RetrieveBrief(id, out baseinfo);
            var typecode = -1;//1:Professional,2:Normal,3:Quick
            SchemeData data = null;
            // A type outside the three cases leaves typecode at -1 and data null, and the result
            // still reports ok = true.
            switch (baseinfo.ParamType.Value)
            {
                case Enum_PaperParamType.Quick:
                    typecode = 3;

                    #region//试卷快速生成
                    DataList<PaperParam<PaperParam_Quick>> rlist_q;
                    paperParamBLL.RetrieveDetail(id, out rlist_q);
                    // First() throws if RetrieveDetail found no row for this ID; the same holds in
                    // the other two branches.
                    var param_q = rlist_q.data.rows.First();
                    var config_q = param_q.PaperParamConfigObj;
                    var o_q = new List<int[]>();//题型数量分值
                    // Each typeRange entry is [problem type ID, problem count, value], the order
                    // UpdateScheme_QUICK reads as x[0], x[1], x[2].
                    config_q.ProblemTypeAndValue.ForEach(x => o_q.Add(new[] { x.ProblemTypeID, x.ProblemsCount, x.Value }));
                    data = new SchemeData_QUICK()
                    {
                        wrong = param_q.UseWrongRatePriority,
                        vague = param_q.IsVague.GetValueOrDefault(false),
                        score = param_q.PaperScore.GetValueOrDefault(0),
                        difficulty = new[] { config_q.DifficultyProportion.Easy, config_q.DifficultyProportion.General, config_q.DifficultyProportion.Hard },
                        kpids = config_q.KPs.ToArray(), typeRange = o_q.ToArray()
                    };
                    break;
                    #endregion
                case Enum_PaperParamType.Professional:
                    typecode = 1;
                    #region//试卷专家模式
                    DataList<PaperParam<PaperParam_Professional>> rlist_p;
                    paperParamBLL.RetrieveDetail(id, out rlist_p);
                    var param_p = rlist_p.data.rows.First();
                    var config_p = param_p.PaperParamConfigObj;
                    var diff_p = new[] { config_p.DifficultyProportion.Easy, config_p.DifficultyProportion.General, config_p.DifficultyProportion.Hard };
                    var kpRange = new List<object>();
                    var typeRange = new List<object>();
                    // Entries are object arrays so that both lists share one element type.
                    // typeRange is [type ID, count, value], and kpRange is [KP ID, problem type
                    // IDs, percentage], where the middle slot holds whatever ProblemTypeId is.
                    config_p.ProblemTypeAndValue.ForEach(x => typeRange.Add(new object[] { x.ProblemTypeID, x.ProblemsCount, x.Value }));
                    config_p.KPAndProblemTypeRange.ForEach(x => kpRange.Add(new object[] { x.KPId, x.ProblemTypeId, x.Percentage }));
                    data = new SchemeData_PRO()
                    {
                        accuracy = config_p.Accuracy,
                        kppriority = config_p.IsKPPriority,
                        difficulty = diff_p,
                        kpRange = kpRange.ToArray(),
                        typeRange = typeRange.ToArray(),
                        wrong = param_p.UseWrongRatePriority,
                    };

                    break;
                #endregion
                case Enum_PaperParamType.Normal:
                    typecode = 2;

                    #region//试卷正常模式
                    DataList<PaperParam<PaperParam_Normal>> rlist_n;
                    paperParamBLL.RetrieveDetail(id, out rlist_n);
                    var param_n = rlist_n.data.rows.First();
                    var config_n = param_n.PaperParamConfigObj;
                    var typeRange_n = new List<int[]>();
                    // Each entry is [problem type ID, easy count, general count, hard count,
                    // value]; UpdateScheme_NORMAL reads indexes 0 to 4 in this order.
                    config_n.ProblemTypeAndDifficulty.ForEach(x =>
                        typeRange_n.Add(new[]
                        {x.ProblemTypeId, x.EasyProblemCount, x.GeneralProblemCount, x.HardProblemsCount, x.Value}));
                     data = new SchemeData_NORMAL ()
                    {
                        kpids = config_n.KPs.ToArray(),
                        typeRange = typeRange_n.ToArray(),
                        wrong = param_n.UseWrongRatePriority

                    };
                    break;
                    #endregion
            }
            // The typed result is converted with ToEntity before being returned as object.
            return new BasicResult<SchemeInfo>()
            {
                ok = true,
                data = new SchemeInfo()
                {
                    id = baseinfo.Id.Value,
                    name = baseinfo.Name,
                    type = typecode,
                    data = data
                }
            }.ToEntity();
        }

        /// <summary>
        /// Creates a professional scheme when param.id is 0 or less and updates that scheme
        /// otherwise, returning the stored ID in result.data.
        /// </summary>
        [WebMethod(EnableSession = true), ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult UpdateScheme_PRO(SchemeInfo param, SchemeData_PRO data)
        {
            // An invalid session returns the shared LoginTimeout result before any permission
            // check runs.
            if (!UserState.IsValid)
            {
                return BasicResult.LoginTimeout;
            }
            var result = new BasicResult<int>();
            try
            {
                var urrbll = Service<UserRoleRangeBindInfosBLL>.Load();
                // Editing an existing scheme needs DelPaperPlan or being its creator; new schemes
                // skip this test.
                if (param.id > 0)
                {
                    if (!urrbll.CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.DelPaperPlan) &&
                        Service<PaperParamBLL>.Load().GetCreaterID(param.id) != UserState.ID)
                    {
                        throw new Exception("没有管理组卷方案的权限");
                    }
                }
                // Every save also needs AddPaperPlan or DelPaperPlan, so a creator holding neither
                // is still refused.
                if (!urrbll.CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.AddPaperPlan) && !urrbll.CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.DelPaperPlan))
                {
                    throw new Exception("没有创建或管理组卷方案的权限");
                }

                result.ok = true;
            }
            catch (Exception e)
            {
                result.ok = false;
                result.msg = e.Message;
            }
            // The mapping below sits outside any try block, so a malformed array such as a short
            // difficulty array or a non-integer element throws out of the web method instead of
            // producing ok = false.
            if (result.ok)
            {
                var paperParamBLL = Service<PaperParamBLL>.Load();
                var m = new PaperParam<PaperParam_Professional>();
                m.Name = param.name;
                m.PaperParamConfigObj.Accuracy = data.accuracy;
                // difficulty must hold at least three numbers, read as Easy, General and Hard.
                m.PaperParamConfigObj.DifficultyProportion = new DifficultyProportion() { Easy = data.difficulty[0], General = data.difficulty[1], Hard = data.difficulty[2] };
                var kprange = new List<PaperParam_Professional.CKPAndProblemTypeRange>();
                ((IList)data.kpRange).Cast<object>().ToList().ForEach(x =>
                {
                    // Each kpRange element is read as a list. For example [5, [1, 2], 30] becomes
                    // KPId 5, ProblemTypeId [1, 2] and Percentage 30. The (int) casts need boxed
                    // integers, so a number that deserializes as another numeric type throws
                    // InvalidCastException.
                    var o = x as IList;
                    var ptids = o[1] as IList;
                    var ptlist = new List<int>();
                    for (var i = 0; i < ptids.Count; i++)
                    {
                        ptlist.Add((int)ptids[i]);
                    }
                    kprange.Add(new PaperParam_Professional.CKPAndProblemTypeRange() { KPId = (int)o[0], Percentage = (int)o[2], ProblemTypeId = ptlist });
                });
                m.PaperParamConfigObj.KPAndProblemTypeRange = kprange;
                var typerange = new List<ProblemTypeAndValue>();
                ((IList)data.typeRange).Cast<object>().ToList().ForEach(x =>
                {
                    // Each typeRange element [type ID, count, value] maps to ProblemTypeID,
                    // ProblemsCount and Value in that order.
                    var o = x as IList;
                    typerange.Add(new ProblemTypeAndValue() { ProblemTypeID = (int)o[0], ProblemsCount = (int)o[1], Value = (int)o[2] });
                });
                m.PaperParamConfigObj.ProblemTypeAndValue = typerange;
                m.PaperParamConfigObj.IsKPPriority = data.kppriority;
                // The ID decides between Update and Create below; a value of 0 or less means
                // create.
                m.Id = param.id;
                m.UseWrongRatePriority = data.wrong;
                int out_id;
                // Reset so that a Create or Update returning anything other than Success reports
                // ok = false with no message; only Success sets ok back to true.
                result.ok = false;
                if (param.id > 0)
                {
                    try
                    {
                        // Exceptions from the BLL are caught here and returned as ok = false with
                        // the message.
                        if (paperParamBLL.Update(m, out out_id) == Enum_Result.Success)
                        {
                            result.data = out_id;
                            result.ok = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        result.ok = false;
                        result.msg = ex.Message;
                    }
                    
                }
                else
                {
                    try
                    {
                        if (paperParamBLL.Create(m, out out_id) == Enum_Result.Success)
                        {
                            result.data = out_id;
                            result.ok = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        result.ok = false;
                        result.msg = ex.Message;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Same permission, validation and create-or-update flow as UpdateScheme_PRO, for the
        /// normal scheme shape.
        /// </summary>
        [WebMethod(EnableSession = true), ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult UpdateScheme_NORMAL(SchemeInfo param, SchemeData_NORMAL data)
        {
            if (!UserState.IsValid)
            {
                return BasicResult.LoginTimeout;
            }
            var result = new BasicResult<int>();
            try
            {
                var urrbll = Service<UserRoleRangeBindInfosBLL>.Load();
                if (param.id > 0)
                {
                    if (!urrbll.CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.DelPaperPlan) &&
                        Service<PaperParamBLL>.Load().GetCreaterID(param.id) != UserState.ID)
                    {
                        throw new Exception("没有管理组卷方案的权限");
                    }
                }
                if (!urrbll.CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.AddPaperPlan) && !urrbll.CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.DelPaperPlan))
                {
                    throw new Exception("没有创建或管理组卷方案的权限");
                }

                result.ok = true;
            }
            catch (Exception e)
            {
                result.ok = false;
                result.msg = e.Message;
            }
            if (result.ok)
            {
                var paperParamBLL = Service<PaperParamBLL>.Load();
                var m = new PaperParam<PaperParam_Normal>();
                m.Name = param.name;
                m.Id = param.id;
                m.UseWrongRatePriority = data.wrong;
                // kpids is copied into the KP list; a null kpids throws ArgumentNullException from
                // ToList, outside any try.
                m.PaperParamConfigObj.KPs = data.kpids.ToList();
                m.PaperParamConfigObj.ProblemTypeAndDifficulty = new List<ProblemTypeAndDifficulty>();
                // Each typeRange row must have five integers: [type ID, easy count, general count,
                // hard count, value]. For example [2, 3, 4, 1, 5] gives type 2 with 3 easy, 4
                // general and 1 hard problems, and value 5.
                data.typeRange.ToList().ForEach(x => m.PaperParamConfigObj.ProblemTypeAndDifficulty.Add(new ProblemTypeAndDifficulty() { ProblemTypeId = x[0], EasyProblemCount = x[1], GeneralProblemCount = x[2], HardProblemsCount = x[3], Value = x[4] }));
                int out_id;
                // As in UpdateScheme_PRO, only a Success result from the BLL sets ok back to true.
                result.ok = false;
                if (param.id > 0)
                {
                    try
                    {
                        if (paperParamBLL.Update(m, out out_id) == Enum_Result.Success)
                        {
                            result.data = out_id;
                            result.ok = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        result.ok = false;
                        result.msg = ex.Message;
                    }

                }
                else
                {
                    try
                    {
                        if (paperParamBLL.Create(m, out out_id) == Enum_Result.Success)
                        {
                            result.data = out_id;
                            result.ok = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        result.ok = false;
                        result.msg = ex.Message;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Same permission, validation and create-or-update flow as UpdateScheme_PRO, for the quick
        /// scheme shape, which also carries the vague flag and a paper score.
        /// </summary>
        [WebMethod(EnableSession = true), ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult UpdateScheme_QUICK(SchemeInfo param, SchemeData_QUICK data)
        {
            if (!UserState.IsValid)
            {
                return BasicResult.LoginTimeout;
            }
            var result = new BasicResult<int>();
            try
            {
                var urrbll = Service<UserRoleRangeBindInfosBLL>.Load();
                if (param.id > 0)
                {
                    if (!urrbll.CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.DelPaperPlan) &&
                        Service<PaperParamBLL>.Load().GetCreaterID(param.id) != UserState.ID)
                    {
                        throw new Exception("没有管理组卷方案的权限");
                    }
                }
                if (!urrbll.CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.AddPaperPlan) && !urrbll.CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.DelPaperPlan))
                {
                    throw new Exception("没有创建或管理组卷方案的权限");
                }

                result.ok = true;
            }
            catch (Exception e)
            {
                result.ok = false;
                result.msg = e.Message;
            }
            if (result.ok)
            {
                var paperParamBLL = Service<PaperParamBLL>.Load();
                var m = new PaperParam<PaperParam_Quick>();
                m.Name = param.name;
                m.Id = param.id;
                m.UseWrongRatePriority = data.wrong;
                m.IsVague = data.vague;
                m.PaperScore = data.score;
                // Reads difficulty as [Easy, General, Hard]; fewer than three elements throws
                // outside any try.
                m.PaperParamConfigObj.DifficultyProportion = new DifficultyProportion() { Easy = data.difficulty[0], General = data.difficulty[1], Hard = data.difficulty[2] };
                m.PaperParamConfigObj.KPs = data.kpids.ToList();
                m.PaperParamConfigObj.ProblemTypeAndValue = new List<ProblemTypeAndValue>();
                // Each typeRange row is [type ID, count, value], mirroring what GetScheme writes
                // for quick schemes.
                data.typeRange.ToList().ForEach(x => m.PaperParamConfigObj.ProblemTypeAndValue.Add(new ProblemTypeAndValue() { ProblemTypeID = x[0], ProblemsCount = x[1], Value = x[2] }));
                int out_id;
                // Reset for the same reason as in the other save methods.
                result.ok = false;
                if (param.id > 0)
                {
                    try
                    {
                        if (paperParamBLL.Update(m, out out_id) == Enum_Result.Success)
                        {
                            result.data = out_id;
                            result.ok = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        result.ok = false;
                        result.msg = ex.Message;
                    }

                }
                else
                {
                    try
                    {
                        if (paperParamBLL.Create(m, out out_id) == Enum_Result.Success)
                        {
                            result.data = out_id;
                            result.ok = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        result.ok = false;
                        result.msg = ex.Message;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Generates papers from the scheme paramId through PaperBLL.CreatePaper, passing the name
        /// and count; the created IDs are collected in outID but not returned.
        /// </summary>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult CreatePaper(string name, int paramId, int count)
        {
            var result = new BasicResult();
            try
            {
                var urrbll = Service<UserRoleRangeBindInfosBLL>.Load();
                var outID = new List<int>();
                // Needs CreateUniPaper or DelUniPaper; this overload takes no user ID argument.
                if (urrbll.CheckSpecialPermisionOfUser(Enum_Operations.CreateUniPaper) || urrbll.CheckSpecialPermisionOfUser(Enum_Operations.DelUniPaper))
                {
                    Service<PaperBLL>.Load().CreatePaper(paramId, name, count, out outID);
                    result.ok = true;
                }
                else
                {
                    throw new Exception("没有创建试卷的权限");
                }

            }
            catch (Exception e)
            {
                // On failure only msg is set; ok keeps the value BasicResult starts with.
                result.msg = e.Message;
            }
            return result;
        }

        /// <summary>
        /// Writes a paper as a Word document, but only into the configured temp directory; unlike
        /// the other methods it returns nothing and lets exceptions reach the caller.
        /// </summary>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public void DownloadPaper(int paperId, WordFormat format, PrintStyle style, string path, string fileName)
        {
            var paperBLL = Service<PaperBLL>.Load();
            // If fileName is rooted, Path.Combine returns it alone, so the check below has to test
            // finalPath as well as path.
            var finalPath = Path.Combine(path, fileName);
            //只写在临时目录中
            var tempDir = Path.GetFullPath(Server.MapPath(System.Configuration.ConfigurationManager.AppSettings["TempPath"])).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            // GetFullPath resolves ".." segments before comparing. Appending a separator to both
            // sides makes the prefix match whole folder names: with tempDir "D:\app\temp\", a path
            // of "D:\app\temp2" becomes "D:\app\temp2\" and is rejected.
            if (!(Path.GetFullPath(path) + Path.DirectorySeparatorChar).StartsWith(tempDir) || !Path.GetFullPath(finalPath).StartsWith(tempDir))
            {
                // The rejection is thrown before the try block, directly to the caller.
                throw new Exception("路径不在临时目录中");
            }
            try
            {
                // finalPath is passed by ref, so ConvertToWord can change it; path and the empty
                // string are passed as separate arguments.
                paperBLL.ConvertToWord(paperId, ref finalPath, path, "", format, style);
            }
            catch (Exception ex)
            {
                // Any conversion error goes on to the caller; no BasicResult is produced here.
                throw ex;
            }
        }
    }
}

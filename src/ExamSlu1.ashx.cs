/*
 * Answers AJAX-style requests for the exam paper screens. The method request value picks one
 * helper, which loads data through the business-layer classes for the logged-in user and returns a
 * JSON fragment: either a quoted message string or an object. ProcessRequest wraps that fragment
 * as {"result":...}. Every helper builds its text by string concatenation and passes free text
 * through JsonText so quotes and control characters cannot break the literal. List helpers share
 * one pattern: append each row followed by a comma, trim the last comma, close the array and add a
 * page count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using DataAdapter;


namespace Web
{
    /// <summary>
    /// IRequiresSessionState makes ASP.NET load session state before ProcessRequest runs.
    /// </summary>
    public class ExamSlu1 : IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/json";

            // An unknown or missing method leaves this empty, so the body becomes {"result":} with
            // nothing after the colon.
            string result = "";

            if (UserState.IsValid)
            {

                string method = context.Request["method"];

                switch (method)
                {

                    case "delete": //删除
                        result = Delete(context.Request["id"]);
                        break;
                    case "show"://展示

                        // Convert.ToInt32 turns a missing id into 0 rather than throwing; a
                        // non-numeric one throws FormatException, which nothing here catches.
                        result = ShowInfo(context.Request["papertype"], Convert.ToInt32(context.Request["id"]));

                        break;
                    case "showPaperParamList"://展示组卷参数列表
                        result = ShowPaperParamList(Convert.ToInt32(context.Request["pageNum"]), Convert.ToInt32(context.Request["rowsPerPage"]));
                        break;
                    case "createPaper":
                        result = CreatePaper(context.Request["name"], Convert.ToInt32(context.Request["sluId"]), Convert.ToInt32(context.Request["papersCount"]));
                        break;
                    case "showPapers":
                        Enum_UniPaperType? uniPaperType = null;
                        int type = Convert.ToInt32(context.Request["type"]);
                        // A type of -1 means no filter: uniPaperType stays null and ShowPapers
                        // lists papers of every type. Any other number is cast to the enum without
                        // a range check, so 2 becomes whatever member has value 2.
                        if (type != -1)
                        {
                            uniPaperType = (Enum_UniPaperType)type;
                        }
                        result = ShowPapers(Convert.ToInt32(context.Request["pageNum"]), Convert.ToInt32(context.Request["rowsPerPage"]), uniPaperType);
                        break;
                    case "showPaper":
                        result = ShowPaperInfo(Convert.ToInt32(context.Request["id"]));
                        break;
                    default:
                        break;

                }
            }
            else
            {
                // The message carries its own quotes so it stays a valid JSON string value inside
                // the wrapper.
                result = "\"登录已失效\"";
            }
			
			
			
			// Every path ends here, so each reply is one object whose result holds either a
			// message string or the object a helper built.
			context.Response.Write("{\"result\":" + result + "}");
			
			
			
        }

        /// <summary>
        /// Builds one paper's details as a JSON object. The name goes through Ellipsis with 55
        /// before escaping, and case-study papers also get the name and id of their parameter set.
        /// </summary>
        private string ShowPaperInfo(int id)
        {
            Paper paper;

            (new PaperBLL(UserState.ID)).RetrieveDetails(id, out paper);

            string result = "\"name\":\"" + JsonText(Web.Utility.String.Ellipsis(paper.PaperName, 55)) + "\",";

            result += "\"CreatedTime\":\"" + paper.CreatedTime + "\",";
            result += "\"UsedTimes\":\"" + paper.UsedTimes + "\",";
            result += "\"AuthorName\":\"" + JsonText(paper.Author) + "\",";
            result += "\"AuthorName\":\"" + JsonText(paper.Author) + "\",";
            result += "\"PaperType\":\"" + EnumDescription.ToDescription(paper.PaperType) + "\",";
            result += "\"PaperScore\":\"" + paper.PaperScore + "\"";


            // PaperParamID.Value throws InvalidOperationException if the paper has no parameter
            // set id, and nothing in this method catches it.
            if (paper.PaperType == Enum_UniPaperType.caseStudy)
            {

                PaperParamBasic paramInfo;
                (new PaperParamBLL(UserState.ID)).RetrieveBrief(paper.PaperParamID.Value, out paramInfo);
                result += ",\"PaperParamSluName\":\"" + JsonText(paramInfo.Name) + "\"";

                result += ",\"PaperParamSluId\":\"" + paramInfo.Id + "\"";
            }

            result = "{" + result + "}";
            return result;
        }

        /// <summary>
        /// 生成试卷查看列表
        /// </summary>
        /// <param name="curPageNum">当前页码数</param>
        /// <param name="rowsPerPage">每页条数</param>
        /// <param name="uniPaperType">所需查看的试卷类型，如果为空则查看所有类型</param>
        /// <returns></returns>
        private string ShowPapers(int curPageNum, int rowsPerPage,
            Enum_UniPaperType? uniPaperType)
        {
            string result = "\"papersList\":[";


            PaperBLL paperBLL = new PaperBLL(UserState.ID);

            DataList<Paper> paperList;

            // Only papers in the Normal state are listed, one page at a time; rowsPerPage and
            // curPageNum go straight to Retrieve.
            Filter_Paper filter = new Filter_Paper();
            filter.PaperType = uniPaperType;
            filter.State = Enum_State.Normal;
            paperBLL.Retrieve(filter, rowsPerPage, curPageNum, out paperList);
            foreach (var item in paperList.data.rows)
            {
                result += "{\"id\":\"" + item.Id.Value + "\","
                    + "\"name\":\"" + JsonText(Web.Utility.String.Ellipsis(item.PaperName, 55)) + "\","
                     + "\"paperType\":\"" + EnumDescription.ToDescription(item.PaperType) + "\","
                      + "\"author\":\"" + JsonText(item.Author) + "\",";

                result += "\"PaperScore\":\"" + item.PaperScore + "\",";
                result += "\"createdTime\":\"" + item.CreatedTime + "\"},";


 
            }
            // With no rows the text still ends in '[', so only the closing bracket is added;
            // otherwise the comma after the last row is dropped first.
            if (result[result.Length - 1] == ',')
            {
                result = result.Remove(result.Length - 1) + "]";
            }
            else
            {
                result = result + "]";
            }


            // This is the ceiling of count over rowsPerPage in integer math: 25 rows at 10 per
            // page gives 2 + 1 = 3 pages, and 20 rows gives 2 + 0 = 2. A rowsPerPage of 0 throws
            // DivideByZeroException.
            result += ",\"totalpages\":\"" + (paperList.count / rowsPerPage + (paperList.count % rowsPerPage == 0 ? 0 : 1)) + "\"";



            result = "{" + result + "}";
            return result;



        }

        /// <summary>
        /// 试卷生成方法
        /// </summary>
        /// <param name="paperName">试卷名称</param>
        /// <param name="paperParamId">组卷参数ID</param>
        /// <param name="papersCount">生成试卷数量</param>
        /// <returns></returns>
        private string CreatePaper(string paperName, int paperParamId, int papersCount)
        {

            string result = "\"创建成功\"";

            PaperBLL paperBLL = new PaperBLL(UserState.ID);

            try
            {

                UserRoleRangeBindInfosBLL powerBLL = new UserRoleRangeBindInfosBLL();
                // The permission check runs before any paper is made. Any exception from it or
                // from CreatePaper lands in the catch and becomes a failure message instead of
                // propagating.
                powerBLL.CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.createSludocument, true);

                List<int> PaperIds;
                paperBLL.CreatePaper(paperParamId, paperName, papersCount, out PaperIds);


            }
            catch (Exception e)
            {
                result = "\"创建失败！失败原因：" + JsonText(e.Message) + "\"";
            }

            return result;


        }

        /// <summary>
        /// The id prefix picks what to delete: "paperParam_del_12" deletes parameter set 12 and
        /// "paper_del_12" deletes paper 12. Anything else goes to the solution layer after
        /// "uni_del_" is removed, so that remainder must be a plain number.
        /// </summary>
        private string Delete(string id)
        {
            string result = "\"删除成功\"";

            // Every failure, including a null id or a number that will not parse, is caught below
            // and reported as a failure message.
            try
            {



                if (id.StartsWith("paperParam_del_"))
                {

                    PaperParamBLL paramBLL = new PaperParamBLL(UserState.ID);
                    paramBLL.Delete(Convert.ToInt32(id.Replace("paperParam_del_", "")));
                    return result;
                }
                if (id.StartsWith("paper_del_"))
                {

                    PaperBLL paperBLL = new PaperBLL(UserState.ID);
                    paperBLL.Delete(Convert.ToInt32(id.Replace("paper_del_", "")));
                    return result;
                }


                UniPaperSolutionBLL paperSlu = new UniPaperSolutionBLL(UserState.ID);

                paperSlu.DeleteById(Convert.ToInt32(id.Replace("uni_del_", "")));
            }
            catch (Exception e)
            {
                result = "\"删除失败！失败原因：" + JsonText(e.Message) + "\"";
            }

            return result;
        }


        /// <summary>
        /// 展现需要查看的方案信息
        /// </summary>
        /// <param name="paperType">试卷生成方案类型指定值</param>
        /// <param name="id">试卷生成方案ID</param>
        /// <returns></returns>
        private string ShowInfo(string paperType, int id)
        {

            // Builds the details of one parameter set as a JSON object: common fields first, then
            // fields that depend on its ParamType.
            string result = "";

            // All problem types and all KP nodes are loaded up front so ids in the configuration
            // can be turned into names. Each lookup uses First, which throws
            // InvalidOperationException if an id has no match, and nothing here catches it.
            ProblemTypeBLL problemTypeBLL = new ProblemTypeBLL(UserState.ID);

            DataList<ProblemType> probTypeList;
            problemTypeBLL.RetrieveAll(out probTypeList);

            DataList<KP> kpList;
            new KPBLL().RetrieveAllKPNodes(out kpList);


            PaperParamBasic paramInfo;
            PaperParamBLL ppBLL = new PaperParamBLL(UserState.ID);

            ppBLL.RetrieveBrief(id, out paramInfo);

            result += "\"Id\":\"" + paramInfo.Id + "\",";

            result += "\"AuthorName\":\"" + JsonText(paramInfo.AuthorName) + "\",";
            result += "\"CreatedTime\":\"" + paramInfo.CreatedTime + "\",";
            result += "\"PaperScore\":\"" + paramInfo.PaperScore + "\",";
            result += "\"ParamDesciption\":\"" + JsonText(paramInfo.ParamDesciption) + "\",";
            result += "\"SolutionName\":\"" + JsonText(paramInfo.Name) + "\",";

            // ParamType.Value.ToString() gives the enum member's name, which GetDescription uses
            // to find the text shown. A null ParamType throws here, before any branch is chosen.
            result += "\"ParamType\":\"" + EnumDescription.GetDescription(typeof(Enum_PaperParamType), paramInfo.ParamType.Value.ToString()) + "\",";
            result += "\"UsedTimes\":\"" + paramInfo.UsedTimes + "\",";
            //专业型
            if (paramInfo.ParamType == Enum_PaperParamType.ProfessionalType)
            {
                PaperParam<PaperParam_Professional> ppSolution = new PaperParam<PaperParam_Professional>(paramInfo);

                result += "\"Accuracy\":\"" + ppSolution.PaperParamConfigObj.Accuracy + "\",";


                // probtypeCountValue is one string holding one HTML line per problem type, not an
                // array.
                result += "\"probtypeCountValue\":\"";
                ppSolution.PaperParamConfigObj.ProblemTypeAndValue.ForEach(ptv =>
                {
                    // These names go into HTML shown on the page, so they are HTML-encoded first
                    // and then JSON-escaped. The separators are literal &nbsp; and <br/> markup.
                    result += JsonText(HttpUtility.HtmlEncode(probTypeList.data.rows.First(probType => probType.Id == ptv.ProblemTypeID).Name)) + ":&nbsp;&nbsp;共" + ptv.ProblemsCount + "题&nbsp;&nbsp;每题" + ptv.Value + "分<br/>";
                });


                result += "\",\"kpAndProbType\":[";

                ppSolution.PaperParamConfigObj.KPAndProblemTypeRange.ForEach(kpProbType =>
                {

                    result += "{\"kpName\":\"" + JsonText(kpList.data.rows.First(kp => kp.Id == kpProbType.KPId).KPName) + "\",";

                    result += "\"protypes\":\"";
                    kpProbType.ProblemTypeId.ForEach(probId =>
                    {
                        result += JsonText(probTypeList.data.rows.First(probType => probType.Id == probId).Name) + "、";
                    });

                    // Drops the separator after the last name, so "A、B、" becomes "A、B". With no
                    // problem types the last character is the opening quote and nothing is
                    // removed.
                    if (result[result.Length - 1] == '、')
                    {
                        result = result.Remove(result.Length - 1);
                    }

                    result += "\",\"penctg\":\"";
                    result += kpProbType.Percentage + "%\"},";

                });


                // The array closes with a trailing comma because the three difficulty fields
                // follow.
                if (result[result.Length - 1] == ',')
                {
                    result = result.Remove(result.Length - 1) + "],";
                }
                else
                {
                    result = result + "],";
                }

                // Professional difficulty shares get a % suffix here, while the quick type below
                // sends the bare numbers.
                result += "\"Hard\":\"" + ppSolution.PaperParamConfigObj.DifficultyProportion.Hard + "%\",";
                result += "\"General\":\"" + ppSolution.PaperParamConfigObj.DifficultyProportion.General + "%\",";
                result += "\"Easy\":\"" + ppSolution.PaperParamConfigObj.DifficultyProportion.Easy + "%\"";


            }
            //常规型
            else if (paramInfo.ParamType == Enum_PaperParamType.NormalType)
            {
                PaperParam<PaperParam_Normal> ppSolution = new PaperParam<PaperParam_Normal>(paramInfo);

                result += "\"kps\":\"";
                ppSolution.PaperParamConfigObj.KPs.ForEach(kp =>
                {
                    result += JsonText(HttpUtility.HtmlEncode(kpList.data.rows.First(item => item.Id == kp).KPName)) + "<br />";
                });

                result += "\",\"problmeTypeAndDiff\":[";

                ppSolution.PaperParamConfigObj.ProblemTypeAndDifficulty.ForEach(item =>
                {
                    result += "{\"probTypeName\":\"" + JsonText(probTypeList.data.rows.First(probType => probType.Id == item.ProblemTypeId).Name) + "\",";
                    result += "\"hard\":\"" + item.HardProblemsCount + "\",";
                    result += "\"general\":\"" + item.GeneralProblemCount + "\",";
                    result += "\"easy\":\"" + item.EasyProblemCount + "\",";
                    // value reads as count × points: 2 hard, 3 general and 1 easy at 5 points each
                    // gives "6 × 5'".
                    result += "\"value\":\"" + (item.HardProblemsCount + item.GeneralProblemCount + item.EasyProblemCount).ToString() + " × " + item.Value + "'\"},";
                });

                if (result[result.Length - 1] == ',')
                {
                    result = result.Remove(result.Length - 1) + "]";
                }
                else
                {
                    result = result + "]";
                }

            }//速成型
            else
            {
                // Any ParamType other than the two above is read as the quick configuration.
                PaperParam<PaperParam_Quick> ppSolution = new PaperParam<PaperParam_Quick>(paramInfo);
                result += "\"kps\":\"";
                ppSolution.PaperParamConfigObj.KPs.ForEach(kp =>
                {
                    result += JsonText(HttpUtility.HtmlEncode(kpList.data.rows.First(item => item.Id == kp).KPName)) + "<br />";
                });


                result += "\",\"hard\":\"" + ppSolution.PaperParamConfigObj.DifficultyProportion.Hard + "\","
                    + "\"general\":\"" + ppSolution.PaperParamConfigObj.DifficultyProportion.General + "\","
                    + "\"easy\":\"" + ppSolution.PaperParamConfigObj.DifficultyProportion.Easy + "\",";

                result += "\"probType\":[";

                ppSolution.PaperParamConfigObj.ProblemTypeAndValue.ForEach(item =>
                {
                    result += "{\"probTypeName\":\"" + JsonText(probTypeList.data.rows.First(probType => probType.Id == item.ProblemTypeID).Name) + "\",";
                    // total is points times count, so 4 points × 5 problems gives 20.
                    result += "\"value\":\"" + item.Value + "\",\"count\":\"" + item.ProblemsCount + "\",\"total\":\"" + (item.Value * item.ProblemsCount).ToString() + "\"},";
                });

                if (result[result.Length - 1] == ',')
                {
                    result = result.Remove(result.Length - 1) + "]";
                }
                else
                {
                    result = result + "]";
                }


            }



            result = "{" + result + "}";
            return result;
        }



        /// <summary>
        /// Lists parameter sets in the Normal state, newest first, one page at a time, with the
        /// same comma trimming and page-count arithmetic as ShowPapers. Unlike the other helpers,
        /// it builds PaperParamBLL without the user's id.
        /// </summary>
        private string ShowPaperParamList(int pageNum, int rowsPerPage)
        {

            string result = "\"paramList\":[";
            PaperParamBLL paperParamBLL = new PaperParamBLL();

            Filter_PaperParam filter = new Filter_PaperParam();
            filter.State = Enum_State.Normal;
            DataList<PaperParamBasic> dataList;
            paperParamBLL.RetrieveBrief(filter, rowsPerPage, pageNum, PaperParamBLL.SortOrder.CreatedTimeDesc, out dataList);
            dataList.data.rows.ForEach(param =>
            {
                result += "{\"id\":\"" + param.Id + "\",";
                result += "\"name\":\"" + JsonText(param.Name) + "\",";
                result += "\"type\":\"" + EnumDescription.GetDescription(typeof(Enum_PaperParamType), param.ParamType.ToString()) + "\",";
                result += "\"createdTime\":\"" + param.CreatedTime + "\",";
                result += "\"authorName\":\"" + JsonText(param.AuthorName) + "\"},";
            });


            if (result[result.Length - 1] == ',')
            {
                result = result.Remove(result.Length - 1) + "]";
            }
            else
            {
                result = result + "]";
            }



            result += ",\"totalpages\":\"" + (dataList.count / rowsPerPage + (dataList.count % rowsPerPage == 0 ? 0 : 1)) + "\"";



            result = "{" + result + "}";


            return result;


        }

        /// <summary>
        /// HttpUtility.JavaScriptStringEncode escapes quotes, backslashes and control characters
        /// without adding surrounding quotes, so callers write those themselves; null comes back as
        /// an empty string.
        /// </summary>
        private static string JsonText(string value)
        {
            return HttpUtility.JavaScriptStringEncode(value);
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler for each request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}

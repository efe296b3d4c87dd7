/*
 * Returns, as JSON, every problem of a paper with its HTML content and knowledge-point names, when
 * called with method=ShowAllProblems and a paperId. ProcessRequest sets the static directory to
 * the site's temp folder, and ShowAllProblems and GetHtml both read files from there. For each
 * paper entry, ShowAllProblems loads the problem, maps its comma-separated knowledge-point ids to
 * names from one load of all nodes, reads the problem's HTML through GetHtml, and builds a
 * ProblemEntity. An invalid session gets ok false with a message; an unknown method gets ok true
 * with no data.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.IO;
using System.Configuration;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.Enum;
using DataAdapter;
using Web.Utility;


namespace Web
{
    /// <summary>
    /// showPaperProbems 的摘要说明
    /// </summary>
    public class showPaperProbems : IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        /// <summary>
        /// Static, so all instances share it; every request sets it to the same mapped path before
        /// it is read.
        /// </summary>
        private static string directory; 

        public void ProcessRequest(HttpContext context)
        {
            directory = context.Server.MapPath("~/temp");
            context.Response.ContentType = "text/json";
            BasicResult<List<ProblemEntity>> resultBasic = new BasicResult<List<ProblemEntity>>();

            if (UserState.IsValid)
            {
                resultBasic.ok = true;
                string method = context.Request["method"];
                if (method == "ShowAllProblems")
                {
                    // A missing paperId becomes 0 through Convert.ToInt32.
                    resultBasic.data = ShowAllProblems(Convert.ToInt32(context.Request["paperId"]), context);
                }

            }
            else
            {
                resultBasic.ok = false;
                resultBasic.msg = "登录已失效";
            }

            context.Response.Write(JsonProvider.ToJsonString(resultBasic));
        }

        /// <summary>
        /// 显示本套卷子的全部试题
        /// </summary>
        /// <param name="paperId"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        private List<ProblemEntity> ShowAllProblems(int paperId, HttpContext context)
        {
            PaperBLL paperBll = new PaperBLL(UserState.ID);
            Problem problem;
            DataList<PaperDetails> paperProblemList;
            paperBll.RetrieveProblemsInPaper(paperId, out paperProblemList);
            ProblemBLL probBll = new ProblemBLL(UserState.ID);
            string htmlContent = "";
            KP kp;
            DataList<BELDARIO.Exam.Model.Entity.KP> kps;
            KPBLL kpBLL = new KPBLL(UserState.ID);
            // All knowledge-point nodes are loaded once and searched in memory for every problem.
            kpBLL.RetrieveAllKPNodes(out kps);
            string kpNames = "";
            string tempRootDirectory = context.Server.MapPath(ConfigurationManager.AppSettings["TempPath"]);
            List<ProblemEntity> problems = new List<ProblemEntity>();
            paperProblemList.data.rows.ForEach((paperProblem) =>
            {
                // kpNames is declared outside the lambda, so it is reset for each problem.
                kpNames = "";
                probBll.RetrieveDetail(paperProblem.ProblemId.Value, out problem, directory);
                // Empty entries are dropped, so "3,,7" gives ids 3 and 7. Ids with no matching
                // node are skipped, and a non-numeric id throws in Convert.ToInt32.
                string[] kpIds = problem.KPIDs.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < kpIds.Length; i++)
                {
                    string kpId = kpIds[i];
                    kp = kps.data.rows.Find(node => node.Id == Convert.ToInt32(kpId));
                    if (kp != null)
                    {
                        kpNames += kp.KPName + ",";
                    }
                }
                if (kpNames != "")
                {
                    // Removes the trailing comma, so "A,B," becomes "A,B".
                    kpNames = kpNames.Remove(kpNames.Length - 1);
                }
                // Gets "" when the file cannot be read, so the problem is still listed with empty
                // content.
                htmlContent = GetHtml(problem.ProblemFileName);
                ProblemEntity probEntity = new ProblemEntity();
                probEntity.id = (int)problem.Id;
                probEntity.innerindex = (int)paperProblem.InnerIndex;
                probEntity.content = htmlContent;
                probEntity.type = problem.ProbTypeName;
                probEntity.typeId = (int)problem.ProbTypeID;
                probEntity.difficulty = (double)problem.Difficulty;
                // The difficulty text is the description of the level that
                // SystemSettingsBLL.GetDegreeEnum picks for the numeric difficulty.
                probEntity.difficultyText = EnumDescription.ToDescription(SystemSettingsBLL.GetDegreeEnum((double)problem.Difficulty));
                probEntity.kpids = problem.KPIDs;
                probEntity.kpath = kpNames;
                problems.Add(probEntity);
            });
            return problems;
        }

        /// <summary>
        /// Reads the file with the system default encoding, then cleans it with
        /// Utility.String.Clean and HTMLHelper.FixImageSrc. On any error it returns whatever
        /// htmlContent held: "" if reading failed, or the raw text if cleaning failed. The finally
        /// block closes the reader in every case.
        /// </summary>
        private string GetHtml(string name)
        {
            StreamReader sr = null;
            string htmlContent = "";
            try
            {
                sr = new StreamReader(directory + "/" + name, Encoding.Default);
                htmlContent = sr.ReadToEnd();
                htmlContent = HTMLHelper.FixImageSrc(Utility.String.Clean(htmlContent, true));
                return htmlContent;
            }
            catch
            {
                return htmlContent;
            }
            finally
            {
                if (sr != null)
                    sr.Close();
            }
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}

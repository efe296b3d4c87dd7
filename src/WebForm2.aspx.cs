/*
 * Exports problems to Word files on disk, with one folder per chosen knowledge point, one
 * subfolder per chosen problem type, and numbered files of at most pageSize problems each.
 * Page_Load turns the comma-separated kpids and probTypeIds query values into id lists, where null
 * means all types or all root knowledge points. ExportWord walks every point and type and gathers
 * problem ids, either from the ids query value or from each knowledge point whose FullPath
 * contains the chosen id. It then hands each batch to ProblemImportTool.
 */
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Model.Entity;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

namespace Web
{
    public partial class WebForm2 : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            IEnumerable<string> kpIdStrs = string.IsNullOrEmpty(Request.QueryString["kpids"]) ? null : Request.QueryString["kpids"].Split(',');
            IEnumerable<string> probTypeIdStrs = string.IsNullOrEmpty(Request.QueryString["probTypeIds"]) ? null : Request.QueryString["probTypeIds"].Split(',');

            // Select is deferred, so a non-numeric id throws only when ExportWord first enumerates
            // the list, and the parse repeats on each enumeration.
            IEnumerable<int> kpIds = kpIdStrs == null ? null : kpIdStrs.Select(item => int.Parse(item));
            IEnumerable<int> probTypeIds = probTypeIdStrs == null ? null : probTypeIdStrs.Select(item => int.Parse(item));

            ExportWord(kpIds, probTypeIds);
            
        }

        private void ExportWord(IEnumerable<int> kpIds, IEnumerable<int> probTypeIds)
        {
            // Defaults to 50 problems per file; a value of 0 throws at the division below.
            int pageSize = Request.QueryString["pageSize"] != null ? Convert.ToInt32(Request.QueryString["pageSize"].ToString()) : 50;

            string wordPathPrefix = Server.MapPath("~/wordFiles/");
            // The mere presence of the debugger key, whatever its value, turns on logging for
            // batches that produced no .docx file.
            bool isDebugger = Request.QueryString["debugger"] != null;
            IEnumerable<ProblemType> types = new ProblemTypeBLL().RetrieveAll();
            if (probTypeIds == null)
            {
                probTypeIds = types.Select(item => item.Id.Value);
            }
            IEnumerable<KP> kps = new KPBLL().RetrieveAllKPNodes();//总的知识点树
            if (kpIds == null)
            {
                // Without kpids, every root point (ParentKPID 0) is exported.
                kpIds = kps.Where(item => item.ParentKPID == 0).Select(item => item.Id.Value);
            }

            var service = new ProblemBLL();
            List<int> pids = new List<int>();

            string conn = ConfigurationManager.ConnectionStrings["LocalDB"].ConnectionString;
            foreach (int kpId in kpIds)
            {
                // Appending a comma makes the id match whole elements only, including the last
                // one: id 5 matches ",5," but not ",15,".
                IEnumerable<KP> nodedKps = kps.Where(item => (item.FullPath + ",").Contains("," + kpId + ","));

                var curr = kps.FirstOrDefault(item => item.Id == kpId);
                // The point's name becomes the folder name for all of its exported types.
                string Version = curr.KPName;
                string diskFilePath = wordPathPrefix + Version;
                if (!Directory.Exists(diskFilePath))
                {
                    Directory.CreateDirectory(diskFilePath);
                }

                //生成word文件
                foreach (ProblemType t in types)
                {
                    if (probTypeIds.Contains(t.Id.Value))//忽略非选中答题方式中的题目
                    {
                        //各个子目录路径文件夹是否存在
                        if (!Directory.Exists(diskFilePath + "/" + t.Name))
                        {
                            Directory.CreateDirectory(diskFilePath + "/" + t.Name);
                        }

                        // Cleared for each type so that a batch never carries ids from another
                        // type; when ids is given, the same list is exported for every point and
                        // type.
                        pids.Clear();
                        //根据试卷业务里关联的题目生成
                        if (Request.QueryString["ids"] != null)
                        {
                            pids.AddRange(Request.QueryString["ids"].ToString().Split(',').Select(item => int.Parse(item)));
                        }
                        else
                        {
                            foreach (KP item in nodedKps)
                            {
                                pids.AddRange(service.RetrieveProblemIdsByKPIdAndProblemTypeId(item.Id.Value, t.Id.Value));
                            }
                        }
                        var tool = new ProblemImportTool(diskFilePath + "/" + t.Name, conn);
                        // With 120 ids and a pageSize of 50 this gives 2, so passes 0 to 2 export
                        // indexes 0–49, 50–99 and 100–119, the last toId being clamped from 149 to
                        // 119.
                        var batchSize = pids.Count() / pageSize;
                        for (int i = 0; i <= batchSize; i++)
                        {
                            int toId = ((i + 1) * pageSize) - 1;
                            if (toId >= pids.Count)
                            {
                                toId = pids.Count - 1;
                            }
                            // Stops once the start index is past the last id: with 100 ids at 50
                            // per page the third pass gets toId 99, which is below 100, and with
                            // no ids the first pass gets -1, which is below 0.
                            if (toId < i * pageSize)
                            {
                                break;
                            }

                            // Files are numbered from 1 within the type folder, e.g. Name1, Name2.
                            string tfile = diskFilePath + "/" + t.Name + "/" + t.Name + (i + 1);
                            List<int> tempids = pids.GetSubList(i * pageSize, toId);
                            tool.ExportProblemsToWord(tempids, tfile);
                            // Appends the batch's ids to log.txt in the type folder when the
                            // expected .docx file is missing.
                            if (isDebugger && !File.Exists(tfile + ".docx"))
                            {
                                using (StreamWriter sw = new StreamWriter(diskFilePath + "/" + t.Name + "/log.txt", true))
                                {
                                    sw.WriteLine(string.Join(",", tempids));
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}

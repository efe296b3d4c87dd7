/*
 * Imports batch grading scores for one exam from an uploaded spreadsheet. The file extension must
 * name an Enum_SpreadSheetExtension member. The upload is then saved under a timestamped temp name
 * and imported by a ScoreBLL bound to the current user's ID, and the reply is JSON with Success
 * and Msg.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using BELDARIO.Exam.BLL;
using Newtonsoft.Json;
namespace Web.Handlers
{
    /// <summary>
    /// 批量导入批阅数据
    /// </summary>
    public class SubScore : IHttpHandler, IRequiresSessionState
    {
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        public void ProcessRequest(HttpContext context)
        {
            // Request[...] looks in the query string, form, cookies and server variables, so exid
            // may arrive by either GET or POST.
            int exid = Int32.Parse(context.Request["exid"]);
            HttpPostedFile file = context.Request.Files["file"];
            string extension = file.FileName.ToLower().Split('.').Last();
            BELDARIO.Exam.Enum.Enum_SpreadSheetExtension spreadSheetExtension;
            // Matching ignores case, so 'CSV' and 'csv' both match the CSV member.
            if (!Enum.TryParse(extension, true, out spreadSheetExtension)) // 只存成导入能读的表格文件
            {
                context.Response.Write(JsonConvert.SerializeObject(new { Success = false, Msg = "不支持该文件类型（" + extension + "）" }));
                return;
            }

            string tempFilePath = HttpContext.Current.Server.MapPath("~/temp") + "\\" + DateTime.Now.ToString("yyMMddHHmmss.") + extension;
            file.SaveAs(tempFilePath);

            string msg = "";
            bool success = false;
            try
            {
                new ScoreBLL(UserState.ID).ImportSubScore(exid, tempFilePath);
                success = true;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
            string result = JsonConvert.SerializeObject(new { Success = success, Msg = msg });

            context.Response.Write(result);
        }
    }
}

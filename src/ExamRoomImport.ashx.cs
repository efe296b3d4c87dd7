/*
 * Receives an uploaded file of exam centres and rooms for one exam and stores it as a uniquely
 * named temp file. It then imports the file under the current user's organisation. The outcome
 * goes back as JSON, with ok set on success or msg carrying the exception text on failure.
 */
using System;
using System.IO;
using System.Web;
using System.Web.SessionState;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Model.Entity;

using DataAdapter;
using Newtonsoft.Json;

namespace Web
{
    /// <summary>
    /// ExamRoomImport 的摘要说明
    /// </summary>
    public class ExamRoomImport : IHttpHandler,IRequiresSessionState
    {

        public void ProcessRequest(HttpContext context)
        {
            int examId = int.Parse(context.Request.Form["examId"]);
            HttpPostedFile file =context.Request.Files["file"];
            string clientFileName = Path.GetFileName(file.FileName);
            // Keeps the extension together with its dot, e.g. '.xlsx' from 'rooms.xlsx', so the
            // temp copy has the same type.
            string extname=clientFileName.Substring(clientFileName.LastIndexOf('.'));
            // A timestamp plus a GUID keeps concurrent uploads from writing to the same temp file.
            string tempFileName = Path.Combine(Path.GetTempPath(), DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + Guid.NewGuid().ToString("N") + extname);
            //保存文件
            file.SaveAs(tempFileName);
            //获取当前组织机构
            ComGroup group;
            // The organisation's area code and id scope where the imported centres and rooms
            // belong.
            new ComGroupBLL().Retrieve(UserState.ID, out group);


            var responseResult = new BasicResult<string>();
            //导入
            try
            {
                new ExamRoomBLL().ImportExamCentersAndRooms(examId, group.AreaCode, group.Id.Value, tempFileName);
                responseResult.ok = true;
            }
            catch (Exception excep)
            {
                responseResult.msg = excep.Message;
            }
            // Import errors are caught above, so a failed import still answers with this JSON
            // body.
            context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(responseResult));
        }

        /// <summary>
        /// False makes ASP.NET create a new handler instance for each request.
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

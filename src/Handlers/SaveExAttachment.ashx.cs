/*
 * Stores a file an examinee submits during the exam. The answer upload's stream, content type and
 * name go to SubmitFile together with the index form value, and the returned result is written
 * back serialized as JSON.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.Script.Serialization;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.BLL;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using DataAdapter;

namespace Web.Handlers
{
    /// <summary>
    /// 考生保存附件
    /// </summary>
    public class SaveExAttachment : IHttpHandler, IRequiresSessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            HttpPostedFile file = context.Request.Files["answer"];
            context.Response.Write(new JavaScriptSerializer().Serialize(new Exam().SubmitFile(Convert.ToInt32(context.Request.Form["index"]), file.InputStream, file.ContentType, file.FileName)));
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

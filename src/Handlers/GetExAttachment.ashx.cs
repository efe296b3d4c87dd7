/*
 * Streams an exam attachment as a download, looked up by the index query value. With arxd=true it
 * fetches the file the examinee submitted during the exam; otherwise it fetches the attachment
 * data.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.Script.Serialization;
using System.Text;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.BLL;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using DataAdapter;

namespace Web.Handlers
{
    /// <summary>
    /// 答题界面获取附件接口
    /// </summary>
    public class GetExAttachment : IHttpHandler, IRequiresSessionState
    {

        public void ProcessRequest(HttpContext context)
        {
            // Convert.ToInt32 turns a missing index into 0 and throws on non-numeric text.
            int index = Convert.ToInt32(context.Request.QueryString["index"]);
            BasicResult<byte[]> fileData;
            //是否下载考试时提交的附件
            if ("true".Equals(context.Request.QueryString["arxd"]))
                fileData = new Exam().GetSubmittedAttachment(index);
            else
                fileData = new Exam().GetAttachData(index);

            if (fileData.ok)
            {
                context.Response.Clear();
                context.Response.AddHeader("Content-Type", "application/octet-stream");
                // On success msg carries the file name, URL-encoded as UTF-8 so non-ASCII names
                // survive in the header.
                context.Response.AddHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(fileData.msg, Encoding.UTF8));
                context.Response.BinaryWrite(fileData.data);
                context.Response.Flush();
            }
            // End runs whether or not the lookup succeeded, so a failed lookup returns an empty
            // response.
            context.Response.End();
            
           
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

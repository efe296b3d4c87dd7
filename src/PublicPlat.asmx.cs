/*
 * Serves JSON for a public portal: pages of exams, notices, videos and manuals, plus single exam
 * and notice details. Each method writes the serialized result straight to the response with an
 * application/json content type instead of returning a value. WebMethod(true) turns on session
 * state for every call. List items share one shape: name, time as MM-dd, and value holding a link.
 * For exams and notices that link carries the record id, which is what GetExam and GetNote take.
 * Paging arguments are passed through to the business layer, or applied here for folder listings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Script.Serialization;
using System.Web.Script.Services;
using Newtonsoft.Json;
using BELDARIO.Exam.BLL;

using System;
using System.IO;

namespace Web
{
    /// <summary>
    /// PublicPlat 的摘要说明
    /// </summary>
    [WebService(Namespace = "http://exam.example/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.None)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.Web.Script.Services.ScriptService]
    public class PublicPlat : System.Web.Services.WebService
    {
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public void GetExamsBrief(int page,int pageSize)
        {
            DataAdapter.DataList<BELDARIO.Exam.Model.Entity.Exams> exams;
            // Only exams in the 报名中 or 考试结束 state are listed, in 考试前向后排 order, one page of
            // pageSize rows at a time.
            new ExamBLL(18).RetrieveBrief(new BELDARIO.Exam.Model.Filter.Filter_Exam
                {
                    ExamStates = new List<BELDARIO.Exam.Enum.Enum_ExamState> { BELDARIO.Exam.Enum.Enum_ExamState.报名中, BELDARIO.Exam.Enum.Enum_ExamState.考试结束 }
                }, pageSize, page, ExamBLL.SortOrder.考试前向后排, out exams);
            // Each row becomes its name, its start date as MM-dd and a detail link with the exam
            // id, so every listed exam needs an ExamStartTime.
            string json = JsonConvert.SerializeObject(exams.data.rows.Select(item => new { name = item.ExamName, time = item.ExamStartTime.Value.ToString("MM-dd"), value = "/examdetail.html?id=" + item.Id }));
            Context.Response.ContentType = "application/json";
            Context.Response.Write(json);
        }

        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public void GetNotes(int page, int pageSize)
        {
            int total=0;
            // A blank or whitespace title is shown as 公告; each item links to the notice page by
            // id.
            string json = JsonConvert.SerializeObject(NoticeBLL.GetNotice(page,pageSize,out total).Select(item => new { name = string.IsNullOrWhiteSpace(item.Title) ? "公告" : item.Title, time = item.CreateTime.Value.ToString("MM-dd"), value = "/notice.html?id=" + item.Id }));
            Context.Response.ContentType = "application/json";
            Context.Response.Write(json);
        }

        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public void GetExam(int id)
        {
             // Dates here use the full yyyy年MM月dd日 form, unlike the MM-dd used in the lists.
             var exam= Service<ExamBLL>.Load().RetrieveExamById(id);
             string json = JsonConvert.SerializeObject(new 
             { 
                 name = exam.ExamName, 
                 start = exam.ExamStartTime.Value.ToString("yyyy年MM月dd日"),
                 end = exam.ExamEndTime.Value.ToString("yyyy年MM月dd日") 
             
             });
             Context.Response.ContentType = "application/json";
             Context.Response.Write(json);
        }

        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public void GetNote(int id)
        {
            // Returns the title, the full content and the creation date as MM-dd for one notice.
            var notice=NoticeBLL.GetNotice(id);
            string json = JsonConvert.SerializeObject(new
            {
                title=notice.Title,
                content=notice.Content,
                time=notice.CreateTime.Value.ToString("MM-dd")
            });
            Context.Response.ContentType = "application/json";
            Context.Response.Write(json);
        }

        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public void GetVideos(int page,int pageSize)
        {
            // Files in ~/videos are ordered by last write time, newest first, and paged with a
            // 1-based page, so page 2 with pageSize 10 skips 10 and takes the next 10. The name
            // drops the extension, and time shows the creation time rather than the sort key.
            string json = JsonConvert.SerializeObject(new DirectoryInfo(Server.MapPath("~/videos")).GetFiles()
                .OrderByDescending(item => item.LastWriteTime).Skip((page - 1) * pageSize).Take(pageSize)
                .Select(item => new { name = item.Name.Substring(0, item.Name.LastIndexOf('.')), time = item.CreationTime.ToString("MM-dd"), value = "/videos/" + item.Name }));
            Context.Response.ContentType = "application/json";
            Context.Response.Write(json);
        }
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public void GetManuals(int page, int pageSize)
        {
            // Same paging and item shape as GetVideos, but over the ~/Manuals folder.
            string json = JsonConvert.SerializeObject(new DirectoryInfo(Server.MapPath("~/Manuals")).GetFiles()
                .OrderByDescending(item => item.LastWriteTime).Skip((page - 1) * pageSize).Take(pageSize)
                .Select(item => new { name = item.Name.Substring(0, item.Name.LastIndexOf('.')), time = item.CreationTime.ToString("MM-dd"), value = "/Manuals/" + item.Name }));
            Context.Response.ContentType = "application/json";
            Context.Response.Write(json);
        }
    }

}

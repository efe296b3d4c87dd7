/*
 * Renders a bar chart as a JPEG response. The chart data comes from a JSON dictionary in the
 * "data" query-string value that maps each label to a number. ScoreStatistics.TransferToObject
 * parses it, and ScoreStaticsBLL.GetBarGraph draws it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using BELDARIO.Exam.BLL;
using System.IO;
using BELDARIO.Exam.Model.Entity;
using System.Drawing.Imaging;

namespace Web
{
    /// <summary>
    /// StatisticsBarChart 的摘要说明
    /// </summary>
    public class StatisticsBarChart:IHttpHandler
    {
         /// <summary>
         /// Set anew on every request. IsReusable returns false, so ASP.NET gives each request its
         /// own handler instance and this field is not shared between requests.
         /// </summary>
         public Dictionary<string, double> data;

         public void ProcessRequest(HttpContext context)
         {
             ScoreStaticsBLL bll = new ScoreStaticsBLL(0, false);

             string statisticsDataJson = context.Request.QueryString["data"];//读取请求传递过来的json字符串
             ScoreStatistics ss = new ScoreStatistics();
             data = ss.TransferToObject<Dictionary<string, double>>(statisticsDataJson);
   
             MemoryStream Ms = new MemoryStream();//将统计图保存到内存流中
             // The image is saved to a memory stream first, so the whole JPEG can be sent with one
             // BinaryWrite after the content type is set.
             bll.GetBarGraph(450, 280, "宋体", data, 120).Save(Ms, ImageFormat.Jpeg);
             context.Response.ContentType = "image/jpeg";
             context.Response.BinaryWrite(Ms.ToArray());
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

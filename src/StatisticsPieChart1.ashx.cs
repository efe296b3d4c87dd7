/*
 * Turns the JSON dictionary in the "data" query-string value into label-to-number pairs.
 * ScoreStaticsBLL.GetPieGraph draws them, with fixed size and font arguments, and the result is
 * returned as a JPEG image.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Web
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using BELDARIO.Exam.BLL;
    using BELDARIO.Exam.Model.Entity;
    using System.IO;
    using System.Drawing.Imaging;

    /// <summary>
    /// StatisticsPieChart1 的摘要说明
    /// </summary>
    public class StatisticsPieChart1 : IHttpHandler
    {
    
        public void ProcessRequest(HttpContext context)
        {
            ScoreStaticsBLL bll = new ScoreStaticsBLL(0, false);

            // This empty dictionary is replaced straight away by the parsed result, so the chart
            // depends only on the query string.
            Dictionary<string, double> data = new Dictionary<string, double>();
            string statisticsDataJson = context.Request.QueryString["data"];//读取请求传递过来的json字符串
            ScoreStatistics ss = new ScoreStatistics();
            data = ss.TransferToObject<Dictionary<string, double>>(statisticsDataJson);
   
            MemoryStream Ms = new MemoryStream();//将统计图保存到内存流中
            // The JPEG is buffered in memory in full, then the content type is set and the bytes
            // are written in one call.
            bll.GetPieGraph(495, 280, data, 100, "宋体").Save(Ms, ImageFormat.Jpeg);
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

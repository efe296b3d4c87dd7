/*
 * Draws a chart of scores and returns it as an 800 by 480 JPEG. The score list arrives serialized
 * in session under GetBrokenLineGraph and is removed on first read. The total score and title come
 * from the query string. The system version decides between a broken line graph and a Gaussian
 * distribution graph.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace Web
{
    public class GetBrokenLineGraph : IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {

        public void ProcessRequest(HttpContext context)
        {
            ScoreStaticsBLL score = new ScoreStaticsBLL(0);

            List<float> lstScore = new List<float>();
            int totalScore = 100;
            string title = "";
            string strXml = Convert.ToString(context.Session["GetBrokenLineGraph"]);
            
            // Removing the entry means a repeated request finds no scores in session.
            context.Session.Remove("GetBrokenLineGraph");
            // A missing totalscore converts to 0, replacing the default of 100.
            totalScore = Convert.ToInt32(context.Request.QueryString["totalscore"]);
            title = context.Request.QueryString["title"];
            ScoreStatistics obj = new ScoreStatistics();
            lstScore = obj.TransferToObject<List<float>>(strXml);


            MemoryStream ms = new MemoryStream();
            Bitmap image = null;

            if (BELDARIO.Exam.BLL.SystemInfo.VersionType.dzjy == BELDARIO.Exam.BLL.SystemInfo.Version)
            {
                image = score.GetBrokenLineGraph(800, 480, lstScore, totalScore, title, "宋体", 30, 8);
            }
            else if (BELDARIO.Exam.BLL.SystemInfo.VersionType.beldario == BELDARIO.Exam.BLL.SystemInfo.Version)
            {
                try
                {
                    // Any drawing failure is swallowed and leaves image null.
                    image = new BELDARIO.Exam.BLL.MathX(lstScore.ConvertAll(x => Convert.ToDouble(x))).GetGaussianDistributionGraph(800, 480, totalScore, "宋体");
                }
                catch (Exception)
                {

                }
               
            }
            // image is null when neither version matches or the curve could not be drawn: no image is returned then.
            if (image == null) return;
            image.Save(ms, ImageFormat.Jpeg);
            context.Response.ContentType = "image/jpeg";
            context.Response.BinaryWrite(ms.ToArray());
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

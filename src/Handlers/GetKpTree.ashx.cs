/*
 * Returns the whole knowledge-point tree as an Excel download named KPTREE.xls, taking the
 * workbook bytes from the KP export's memory stream.
 */
using System.Linq;
using System.Web;
using System.Web.SessionState;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.BLL;
using DataAdapter;
using System.IO;
namespace Web.Handlers
{
    /// <summary>
    /// 获取知识点的树结构数据
    /// </summary>
    public class GetKpTree : IHttpHandler, IRequiresSessionState
    {

        public void ProcessRequest(HttpContext context)
        {

            MemoryStream ms = Service<KPBLL>.Load().ExportKPTreeToExcel();
            context.Response.Clear();
            context.Response.ContentType = "application/vnd.ms-excel";
            context.Response.AddHeader("Content-Disposition", "attachment; filename=" + "KPTREE" + ".xls");
            // ToArray copies the stream's full contents regardless of its current position, so the
            // stream need not be rewound first.
            context.Response.BinaryWrite(ms.ToArray());
            context.Response.Flush();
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

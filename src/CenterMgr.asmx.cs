using System.Web;
using System.Web.Services;
using System.Web.Script.Serialization;
using BELDARIO.Exam.Model.Entity;
using Web.Model;
using BELDARIO.Exam.BLL;
using Newtonsoft.Json;
using BELDARIO.Exam.Model.Filter;
using DataAdapter;

namespace Web
{
    /// <summary>
    ///CenterMgr 的摘要说明
    /// </summary>
    [WebService(Namespace = "http://exam.beldario.com.cn/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.Web.Script.Services.ScriptService]

    public class CenterMgr : System.Web.Services.WebService
    {
    }
}

/*
 * Returns, as JSON, the id and name of every exam matching a position and currency pair. The
 * integers are cast to the enums without a range check. The method writes to the response itself
 * rather than returning a value, and WebMethod(true) enables session state for the call.
 */
using System.Linq;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.BLL;
using System.Web;
using System.Web.Services;
using System.Web.Script.Serialization;
using System.Web.Script.Services;
using BELDARIO.Exam.Enum;
using Newtonsoft.Json;

namespace Web
{
    /// <summary>
    /// Register1 的摘要说明
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.Web.Script.Services.ScriptService]
    public class Register1 : System.Web.Services.WebService
    {
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public void GetExams(int position,int currency)
        {
            Enum_Currency currencyValue = (Enum_Currency)currency;
            Enum_Position positionValue = (Enum_Position)position;
            // Each exam becomes a flat value/name pair, and ToList runs the query before
            // serialization.
            string json = JsonConvert.SerializeObject(Service<ExamBLL>.Load().Retrieve(currencyValue, positionValue).Select(item => new { value = item.Id.Value, name = item.ExamName }).ToList());
            this.Context.Response.ContentType = "application/json";
            this.Context.Response.Write(json);
        }
    }

}

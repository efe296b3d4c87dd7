using System.Web;
using BELDARIO.Exam.Model.Entity;
using Framework.Model;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Condition;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.SS.Util;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.DDF;
using NPOI.HPSF;
using NPOI.XSSF.UserModel;
using System.Web.Security;
using Newtonsoft.Json.Converters;
using BELDARIO.Exam.Model.Query;
using System.ServiceModel.Channels;
using System.Web.UI;
using BELDARIO.Exam.BLL.Common;
using NPOI.POIFS.FileSystem;

namespace Web
{
    /// <summary>
    /// Page variants carried as fixed numeric codes; the numbers are compared as they stand, so
    /// changing one breaks any stored or passed value that uses it.
    /// </summary>
    public enum OrginalPageType
    {
        Normal = 300507,
        /// <summary>
        /// 年级长专用
        /// </summary>
        GLeader = 600801,
        Pro = 900104
    }
}

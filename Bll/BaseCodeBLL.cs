/*
 * Looks up BaseCode entries by code type and walks six-digit area codes one level down. The first
 * two digits pick a province and the first four a city, so children are found by prefix and
 * trailing zeros.
 */
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;

namespace BELDARIO.Exam.BLL
{
    /// <summary>国家标准代码表（BaseCode 表）；地区代码为六位行政区划代码</summary>
    public class BaseCodeBLL : BLL_Root
    {
        private static readonly EntityDAL<BaseCode> dal = new EntityDAL<BaseCode>();

        public static string GetCodeName(Enum_CodeType type, string code)
        {
            var item = dal.Retrieve(new { CodeType = type, Code = code }).FirstOrDefault();
            return item == null ? "" : item.Name;
        }

        /// <summary>下一级地区：0 为省级，省取其下的市，市取其下的区县</summary>
        public static List<BaseCode> GetArea(int parentCode)
        {
            var areas = dal.Retrieve(new { CodeType = Enum_CodeType.行政区划代码 }, null, "\"Code\"");
            // The parent is padded to six digits, so 0 becomes 000000.
            var parent = parentCode.ToString("000000");
            // Example: 0 gives every code ending in 0000; 110000 gives codes starting 11 and
            // ending 00, except 110000 itself; 110100 gives codes starting 1101, except 110100.
            if (parentCode == 0) return areas.Where(x => x.Code.EndsWith("0000")).ToList();
            if (parent.EndsWith("0000")) return areas.Where(x => x.Code.StartsWith(parent.Substring(0, 2)) && x.Code != parent && x.Code.EndsWith("00")).ToList();
            return areas.Where(x => x.Code.StartsWith(parent.Substring(0, 4)) && x.Code != parent).ToList();
        }

        public static BaseCode GetAreaItem(string code)
        {
            return dal.Retrieve(new { CodeType = Enum_CodeType.行政区划代码, Code = code }).FirstOrDefault();
        }

        public void Retrieve(Enum_CodeType type, out List<BaseCode> list)
        {
            list = dal.Retrieve(new { CodeType = type }, null, "\"Code\"");
        }
    }
}

/*
 * Extension helpers that turn objects and DataList results into name-to-value dictionaries, and
 * convert objects to and from JSON with DataContractJsonSerializer. The dictionary forms skip null
 * properties, and the TreeNode form recurses so that nested child lists become dictionaries too.
 */
using System;
using System.Collections.Generic;
using System.Linq; 
using System.Web;
using DataAdapter;

using System.Runtime.Serialization.Json;
using System.IO;
using System.Text;
using BELDARIO.Exam.Model;

namespace Web
{
    /// <summary>
    /// Summary description for Extends
    /// </summary>
    public static class Extends
    {
        /// <summary>
        /// 获取该实体内非空的属性-值
        /// </summary>
        /// <returns></returns>
        public static object ToEntity(this object o)
        {
            // The property list comes from Framework.EntityProperties for the runtime type; null
            // values are left out, so a null property is missing from the result rather than
            // stored as null.
            Dictionary<string, object> Dic = new Dictionary<string, object>();

            Framework.EntityProperties.GetPropertiesFromType(o.GetType()).ForEach(p =>
            {
                var val = p.GetValue(o, null);
                if (val != null)
                    Dic.Add(p.Name, val);
            });

            return Dic;
        }

        public static object ToEntity(this object o, Func<object, object> converter)
        {
            // Same as the plain form, but each non-null value passes through converter before it
            // is stored.
            Dictionary<string, object> Dic = new Dictionary<string, object>();
            Framework.EntityProperties.GetPropertiesFromType(o.GetType()).ForEach(p =>
            {
                var val = p.GetValue(o, null);
                if (val != null)
                    Dic.Add(p.Name, converter(val));
            });
            return Dic;
        }

        public static DataList<object> ToEntity<T>(this DataList<T> o) where T : class
        {
            // Only count and rows are carried over, and each row becomes a property dictionary.
            DataList<object> res = new DataList<object>();
            res.count = o.count;
            res.data.rows = o.data.rows.ConvertAll<object>(x => x.ToEntity());

            return res;
        }

        public static DataList<OUT> ConvertTo<IN, OUT>(this DataList<IN> o, Converter<IN, OUT> converter)
        {
            // Copies msg and count unchanged and maps every row with the supplied converter.
            DataList<OUT> res = new DataList<OUT>();
            res.msg = o.msg;
            res.count = o.count;
            res.data.rows = o.data.rows.ConvertAll(x => converter(x));
            return res;
        }

        public static object ToEntity(this TreeNode o)
        {
            // A value that is a List<TreeNode> becomes a list of dictionaries by calling this
            // method on each child, so the whole subtree converts; any other value passes through
            // unchanged.
            return o.ToEntity(x =>
            {
                if (!(x is List<TreeNode>)) return x;
                return ((List<TreeNode>)x).ConvertAll(y => y.ToEntity());
            });
        }

        /// <summary>
        /// 把对象字段转换成json字符串
        /// </summary>
        /// <returns></returns>
        public static string TransferToJson<T>(this T obj)
        {
            // Serializes by the runtime type rather than T, and decodes the bytes as UTF-8.
            DataContractJsonSerializer ser = new DataContractJsonSerializer(obj.GetType());
            using (MemoryStream ms = new MemoryStream())
            {
                ser.WriteObject(ms, obj);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        /// <summary>
        /// 把字符串转化为对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="jsonStr"></param>
        /// <returns></returns>
        public static T TransferToObject<T>(this string jsonStr)
        {
            // T needs a public parameterless constructor; for null or empty input this new
            // instance is returned instead of null.
            T model = Activator.CreateInstance<T>();
            if (!String.IsNullOrEmpty(jsonStr))
            {
                using (
                    MemoryStream data = new MemoryStream(Encoding.UTF8.GetBytes(jsonStr))
                    )
                {
                    return
                        (T)(new DataContractJsonSerializer(model.GetType()))
                            .ReadObject(data);
                }
            }
            else
            {
                return model;
            }
        }
    }
}

/*
 * List envelope with the shape {count, msg, data:{rows}}. The generic subclass creates data with
 * an empty rows list in its constructor, and the static FromList helpers then fill rows from a
 * list and set count to that list's size.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataAdapter
{
    /// <summary>列表结果：{count, msg, data:{rows:[...]}}</summary>
    public abstract class DataList
    {
        public int count { get; set; }
        public object msg { get; set; }

        /// <summary>空列表（未登录或无权限时返回）</summary>
        public static DataList<object> EmptyList { get { return new DataList<object>(); } }

        public static DataList<T> FromList<T>(List<T> list)
        {
            // count equals list.Count, and the same list instance becomes rows, so later changes
            // to it show in the result. list must not be null.
            var res = new DataList<T> { count = list.Count };
            res.data.rows = list;
            return res;
        }

        public static DataList<OUT> FromList<IN, OUT>(List<IN> list, Func<IN, OUT> converter)
        {
            var res = new DataList<OUT> { count = list.Count };
            // converter runs once per element, in order, and the whole list is converted eagerly
            // by ToList.
            res.data.rows = list.Select(converter).ToList();
            return res;
        }
    }

    public class DataList<T> : DataList
    {
        public class DataTable
        {
            public List<T> rows { get; set; }
        }

        public DataTable data { get; set; }

        public DataList()
        {
            // Ensures data and rows are non-null right after construction, which the FromList
            // helpers rely on when they assign rows.
            data = new DataTable { rows = new List<T>() };
        }
    }
}

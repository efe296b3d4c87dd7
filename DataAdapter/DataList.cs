using System.Collections.Generic;

namespace DataAdapter
{
    /// <summary>列表结果：{count, msg, data:{rows:[...]}}</summary>
    public abstract class DataList
    {
        public int count { get; set; }
        public string msg { get; set; }
    }

    public class DataList<T> : DataList
    {
        public class Data
        {
            public List<T> rows { get; set; }
        }

        public Data data { get; set; }

        public DataList()
        {
            data = new Data { rows = new List<T>() };
        }
    }
}

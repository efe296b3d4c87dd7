/*
 * Paper-assembly schemes. SchemeInfo carries a scheme's id, name, type and parameters, typed as
 * the empty base SchemeData. The three subclasses hold the quick, professional and normal
 * parameters. List rows for schemes and for generated papers share the SchemeItem shape.
 */
namespace DataAdapter
{
    /// <summary>组卷方案的参数（按类型为 SchemeData_PRO / _NORMAL / _QUICK）</summary>
    public class SchemeData
    {
    }

    /// <summary>组卷方案：type 1 专业、2 普通、3 快速</summary>
    public class SchemeInfo
    {
        public int id { get; set; }
        public string name { get; set; }
        public int type { get; set; }
        /// <summary>
        /// Declared as the empty base type, so code reading the parameters must cast to the
        /// subclass that matches type.
        /// </summary>
        public SchemeData data { get; set; }
    }

    /// <summary>组卷方案列表的一行</summary>
    public class SchemeItem
    {
        public int id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// type is an object here, unlike the int in SchemeInfo.
        /// </summary>
        public object type { get; set; }
        public string creator { get; set; }
        public string time { get; set; }
        public int used { get; set; }
        public int createrId { get; set; }
    }

    /// <summary>生成的试卷列表的一行</summary>
    public class PaperItem : SchemeItem
    {
    }

    /// <summary>快速组卷：difficulty [容易, 一般, 困难] 百分比，typeRange [[题型, 题数, 分值]]</summary>
    public class SchemeData_QUICK : SchemeData
    {
        public bool wrong { get; set; }
        public bool vague { get; set; }
        public int score { get; set; }
        /// <summary>
        /// For example, {30, 50, 20} would mean 30% easy, 50% medium and 20% hard. Nothing here
        /// checks that the values add up to 100.
        /// </summary>
        public int[] difficulty { get; set; }
        public int[] kpids { get; set; }
        /// <summary>
        /// Each inner array is [type, count, score]. For example, {{1, 10, 2}} asks for ten
        /// questions of type 1 worth 2 points each.
        /// </summary>
        public int[][] typeRange { get; set; }
    }

    /// <summary>专业组卷：kpRange [[知识点, [题型...], 百分比]]，typeRange [[题型, 题数, 分值]]</summary>
    public class SchemeData_PRO : SchemeData
    {
        public double accuracy { get; set; }
        public bool kppriority { get; set; }
        public int[] difficulty { get; set; }
        /// <summary>
        /// kpRange and typeRange are objects because kpRange rows mix numbers with a nested array
        /// of types.
        /// </summary>
        public object kpRange { get; set; }
        public object typeRange { get; set; }
        public bool wrong { get; set; }
    }

    /// <summary>普通组卷：typeRange [[题型, 容易, 一般, 困难, 分值]]</summary>
    public class SchemeData_NORMAL : SchemeData
    {
        public int[] kpids { get; set; }
        /// <summary>
        /// Each inner array has five entries, in the order the summary gives, ending with the
        /// score.
        /// </summary>
        public int[][] typeRange { get; set; }
        public bool wrong { get; set; }
    }
}

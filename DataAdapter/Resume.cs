/*
 * Plain records for a person's study and work history and for their school-roll entry.
 */
namespace DataAdapter
{
    /// <summary>学习简历</summary>
    public class ResumeStudy
    {
        public int id { get; set; }
        /// <summary>
        /// uid is nullable in both resume types but a plain int in Xueji.
        /// </summary>
        public int? uid { get; set; }
        /// <summary>
        /// start and end are strings, so any ordering of resume entries by them is textual unless
        /// parsed.
        /// </summary>
        public string start { get; set; }
        public string end { get; set; }
        public string attestor { get; set; }
        public string content { get; set; }
        /// <summary>
        /// degree, duty_plc and duty_tech are stored as ints.
        /// </summary>
        public int degree { get; set; }
        public string domain { get; set; }
        public string mark { get; set; }
        public string school { get; set; }
    }

    /// <summary>工作简历</summary>
    public class ResumeWork
    {
        public int id { get; set; }
        public int? uid { get; set; }
        public string start { get; set; }
        public string end { get; set; }
        public string attestor { get; set; }
        public string content { get; set; }
        public int duty_plc { get; set; }
        public int duty_tech { get; set; }
        public string mark { get; set; }
        public string company { get; set; }
    }

    /// <summary>学籍</summary>
    public class Xueji
    {
        public int id { get; set; }
        public int uid { get; set; }
        public string rn { get; set; }
        public string banji { get; set; }
        public string niji { get; set; }
        public string zym { get; set; }
        public string xslbm { get; set; }
        public string xsdqztm { get; set; }
        public string xz { get; set; }
    }
}

/*
 * Stores one system setting as a name with a string value, which callers must parse.
 */
namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>系统设置（名称-值）</summary>
    public class SystemSetting
    {
        public int? Id { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}

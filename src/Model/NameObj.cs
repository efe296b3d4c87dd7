/*
 * Name and value pair whose integer value may be null.
 */
namespace Web.Model
{
    public class NameObj
    {
        public string name { get; set; }
        public int? value { get; set; }
    }
}

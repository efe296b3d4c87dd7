/*
 * Generic bounds holding a minimum and a maximum of any type T.
 */
namespace Framework.Model
{
    /// <summary>取值范围 [Min, Max]</summary>
    public class Range<T>
    {
        public T Min { get; set; }
        public T Max { get; set; }
    }
}

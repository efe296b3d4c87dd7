/*
 * Grid payload pairing a record total with rows of type T.
 */
namespace Web.Model
{
    public class Grid<T>
    {
        public int total { get; set; }
        public T rows { get; set; }
    }
}

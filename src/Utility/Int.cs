/*
 * Parses an int and returns the given default when the text is null or not a valid integer.
 */
namespace Web.Utility
{
    public static class Int
    {
        public static int TryParse(string s, int defaultValue)
        {
            int value;
            if (!int.TryParse(s, out value))
            {
                return defaultValue;
            }
            return value;
        }
    }
}

/*
 * Prefixes every image source in cleaned HTML with a folder path, adding a trailing slash when it
 * is missing.
 */
namespace Web
{
    public static class ExtendMethod
    {
        public static string Clean(this string s, string filepath)
        {
            if (!filepath.EndsWith("/"))
            {
                filepath += "/";
            }
            return Web.Utility.String.Clean(s, true).Replace("<img src=\"", "<img src=\"" + filepath);
        }
    }
}

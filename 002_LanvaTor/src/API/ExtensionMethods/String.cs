/*
 * String extension helpers: one sends text through ColorParser, one breaks up "<" characters, and
 * one replaces only the first match of a substring.
 */
namespace LanvaTor.API.ExtensionMethods
{
    public static class String
    {
        public static string ParseColorCodes(this string str)
        {
            return ColorParser.ParseString(str);
        }

        public static string SanitizeString(this string str)
        {
            // Puts an empty "<b></b>" pair right after each "<", so whatever came after the
            // bracket no longer follows it directly.
            return str.Replace("<", "<<b></b>");
        }

        public static string ReplaceFirst(this string text, string search, string replace)
        {
            // An empty search string is found at index 0, so replace is then put in front of the
            // whole text.
            var pos = text.IndexOf(search);
            if (pos < 0)
            {
                return text;
            }

            // For example, "a-b-c".ReplaceFirst("-", "+") finds index 1 and returns "a+b-c"; the
            // later "-" is left alone.
            return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
        }
    }
}

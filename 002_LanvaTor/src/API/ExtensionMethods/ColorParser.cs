/*
 * Turns '&'-prefixed colour codes in a chat string into Unity rich-text colour tags in one pass,
 * with at most one tag open at a time, so the output never nests.
 */
using System.Text;

namespace LanvaTor.API.ExtensionMethods
{
    /// <summary>
    /// Turns chat colour codes into rich text: '&amp;' and a hex digit starts a colour of the
    /// 16-colour palette and "&amp;r" ends it; each colour ends the one before. Any other '&amp;' stays.
    /// </summary>
    public static class ColorParser
    {
        private const char codeChar = '&';
        private const char resetCode = 'r';
        private const string closeTag = "</color>";

        /// <summary>
        /// The index is the value of the hex digit: '0'–'9' give 0–9 and 'a'–'f' (either case) give
        /// 10–15.
        /// </summary>
        private static readonly string[] palette =
        {
            "#000000", "#0000AA", "#00AA00", "#00AAAA", "#AA0000", "#AA00AA", "#FFAA00", "#AAAAAA",
            "#555555", "#5555FF", "#55FF55", "#55FFFF", "#FF5555", "#FF55FF", "#FFFF55", "#FFFFFF"
        };

        public static string ParseString(string str)
        {
            var builder = new StringBuilder(str.Length);
            var open = false;
            for (var i = 0; i < str.Length; i++)
            {
                // A '&' as the last character has no code after it and is copied as it is.
                if (str[i] != codeChar || i + 1 == str.Length)
                {
                    builder.Append(str[i]);
                    continue;
                }

                var code = char.ToLowerInvariant(str[i + 1]);
                // Example: "&C" lowercases to 'c', giving index 12 and "#FF5555"; "&x" gives -1.
                var colorIndex = code >= '0' && code <= '9' ? code - '0' : code >= 'a' && code <= 'f' ? code - 'a' + 10 : -1;
                if (colorIndex >= 0 || code == resetCode)
                {
                    if (open)
                    {
                        builder.Append(closeTag);
                        open = false;
                    }
                    if (colorIndex >= 0)
                    {
                        builder.Append("<color=").Append(palette[colorIndex]).Append('>');
                        open = true;
                    }
                    // Skips the code character so it is not copied on the next pass.
                    i++;
                }
                else
                {
                    // For an unknown code only the '&' is copied here, and the next pass copies
                    // the following character, so "&x" stays "&x".
                    builder.Append(str[i]);
                }
            }

            // Closes a colour still open at the end: "&aHi" becomes "<color=#55FF55>Hi</color>".
            if (open)
            {
                builder.Append(closeTag);
            }
            return builder.ToString();
        }
    }
}

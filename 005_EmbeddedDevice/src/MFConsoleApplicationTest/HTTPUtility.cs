/*
 * Percent-encodes a string for use in a URL. ASCII letters, digits and the four characters - . _ ~
 * are copied unchanged. Every other char is converted to UTF-8, and each byte is written as '%'
 * followed by two uppercase hex digits from ByteToHex.
 */
namespace MFConsoleApplicationTest
{
    class HTTPUtility
    {
        public static string UrlEncode(string s)
        {
            if (s == null)
            {
                // A null input gives null. An empty string skips the loop and returns an empty
                // string.
                return null;
            }

            string encoded = string.Empty;

            // If a high surrogate has a following char, the body also increments i. The pair is
            // then converted to UTF-8 together, and its second char is not visited again.
            for (int i = 0; i < s.Length; i++)
            {
                // Each UTF-8 byte of the char is encoded. Example: '/' (0x2F) becomes "%2F", 'é'
                // becomes "%C3%A9".
                if (ShouldEncodeChar(s[i]))
                    foreach (byte b in System.Text.Encoding.UTF8.GetBytes(char.IsHighSurrogate(s[i]) && i + 1 < s.Length ? s.Substring(i++, 2) : s[i].ToString())) encoded += '%' + ByteToHex(b);
                else
                    encoded += s[i];
            }
            return encoded;
        }

        static bool ShouldEncodeChar(char c)
        {
            if ((c >= '0' && c <= '9'))
                return false;

            if (c >= 'A' && c <= 'Z')
                return false;

            if (c >= 'a' && c <= 'z')
                return false;

            switch (c)
            {
                case '-':
                case '.':
                case '_':
                case '~':
                    return false;

                default:
                    return true;
            }
        }
        public static string ByteToHex(byte b)
        {
            int low = (b & 0x0F);
            // The byte is split into two nibbles. For example, 0xC3 gives high 12 ('C') and low 3
            // ('3'), which makes "C3".
            int high = (b & 0xF0) >> 4;
            return new string(new char[] { "0123456789ABCDEF"[high], "0123456789ABCDEF"[low] });
        }
    }
}

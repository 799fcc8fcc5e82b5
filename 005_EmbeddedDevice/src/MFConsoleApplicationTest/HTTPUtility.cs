namespace MFConsoleApplicationTest
{
    class HTTPUtility
    {
        public static string UrlEncode(string s)
        {
            if (s == null)
            {
                return null;
            }

            string r = string.Empty;

            for (int i = 0; i < s.Length; i++)
            {
                // Each char is cast to byte, so only its low 8 bits are encoded; non-ASCII text is
                // not UTF-8 encoded. Example: '/' (0x2F) becomes "%2F".
                if (ShouldEncodeChar(s[i]))
                    r += '%' + ByteToHex((byte)s[i]);
                else
                    r += s[i];
            }
            return r;
        }

        /// <summary>
        /// Leaves only ASCII digits, letters and "-._~" unencoded; everything else, space included,
        /// becomes a percent escape.
        /// </summary>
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
        /// <summary>
        /// Always returns two uppercase hex digits, high nibble first. Example: 0x2F gives high 2
        /// and low F, so "2F".
        /// </summary>
        public static string ByteToHex(byte b)
        {
            int offset = (b & 0x0F);
            int offset2 = (b & 0xF0) >> 4;
            return new string(new char[] { "0123456789ABCDEF"[offset2], "0123456789ABCDEF"[offset] });
        }
    }
}

using System;

namespace EmbeddedDevice
{
    class HTTPUtility
    {
        /// <summary>
        /// Percent-encodes every character outside 0-9, A-Z, a-z and - . _ ~ , each UTF-8 byte of
        /// it.
        /// </summary>
        public static string UrlEncode(string s)
        {
            if (s == null)
                return null;

            string encoded = String.Empty;
            for (int i = 0; i < s.Length; ++i)
            {
                if (ShouldEncodeChar(s[i]))
                    foreach (byte b in System.Text.Encoding.UTF8.GetBytes(char.IsHighSurrogate(s[i]) && i + 1 < s.Length ? s.Substring(i++, 2) : s[i].ToString())) encoded += ('%') + ByteToHex(b);
                else
                    encoded += s[i];
            }

            return encoded;
        }

        private static bool ShouldEncodeChar(char c)
        {
            // non-safe && non-reserved character should be escaped
            // add unsafe characters "<" | ">" | """ | "#" | "%" | <"> | "{" | "}" | "|" | "\" | "^" | "[" | "]" | "`". 
            // add blank space - even in quotes, a blank space is still breaks the path.
            if (c >= '0' && c <= '9')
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
            }

            return true;
        }

        /// <summary>
        /// Two uppercase hex digits, high nibble first: 0x2F gives "2F", 10 gives "0A".
        /// </summary>
        public static string ByteToHex(byte b)
        {
            int low = b & 0xF;
            // int h 0 to 15 -> hex h
            int high = (b & 0xF0) >> 4;

            return new string(new char[2] { "0123456789ABCDEF"[high], "0123456789ABCDEF"[low] });
        }


    }
}

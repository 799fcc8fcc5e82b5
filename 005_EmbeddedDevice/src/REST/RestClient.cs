/*
 * Sends one HTTP GET or POST to a fixed URL and returns the response body as text. ParamsList
 * collects key and value pairs in order, and the ArrayList overload of CreateWebRequest encodes
 * them into a form string. The string overload puts that string in the query for GET or in the
 * body for POST. Failures are not thrown to the caller; they come back as an HttpResponse with
 * status InternalServerError and the exception message as Data.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using Microsoft.SPOT;

namespace REST
{
    class RestClient
    {
        string AddressUrl;

        public RestClient(string AddressUrl)
        {
            this.AddressUrl = AddressUrl;
        }

        /// <summary>
        /// Expects DictionaryEntry items, as ParamsList builds them. Only values are URL-encoded,
        /// not keys; for example, Q42 "&lt;" and Q43 "20.5" give "Q42=%3C&amp;Q43=20.5".
        /// </summary>
        public HttpResponse CreateWebRequest(ArrayList tbl, RequestMethod requestMethod)
        {
            String param = "";
            foreach (DictionaryEntry entry in tbl)
            {
                // Url must be encoded - this was the problem that server didn't return http reply because didn't succeeded in url decoding
                param += entry.Key + "=" + UrlEncoder.UrlEncode(entry.Value.ToString()) + "&";
            }
            // Drops the trailing ampersand; an empty list gives an empty string.
            if (param.Length > 0) param = param.Substring(0, param.Length - 1);

            return (CreateWebRequest(param, requestMethod));
        }

        public HttpResponse CreateWebRequest(String param, RequestMethod httpMethod = RequestMethod.GET)
        {

            String _url = AddressUrl;

            // For POST the string is not put in the URL; it is written to the body below.
            if (httpMethod == RequestMethod.GET && param != null && param != "")
                _url = _url + @"?" + param;

            // Prepare empty response
            String data = @"";
            // This value is replaced on both the success path and the failure path below.
            HttpResponse thisHttpResponse = new HttpResponse(HttpStatusCode.OK, @"");

            // Request instance
            WebRequest request = WebRequest.Create(_url);
            // WebRequest.Timeout is in milliseconds, so this waits 15 seconds.
            request.Timeout = 15000;    // this is TimeOut, after the time during which the response doesn't come we check how the client side reacts

            request.ContentType = @"application/x-www-form-urlencoded; charset=UTF-8";

            switch (httpMethod)
            {
                case RequestMethod.GET:
                    request.Method = "GET";
                    break;
                case RequestMethod.POST:
                    request.Method = "POST";
                    break;
            }

            try
            {
                // A POST with an empty string still sends a zero-length body, while a null string
                // sends none.
                if (httpMethod == RequestMethod.POST && param != null)
                {
                    byte[] postDataBytes = Encoding.UTF8.GetBytes(param);

                    // Set the content length property
                    request.ContentLength = postDataBytes.Length;

                    // Write the request to the Request Stream
                    using (Stream writeStream = request.GetRequestStream())
                    {
                        writeStream.Write(postDataBytes, 0, postDataBytes.Length);
                        writeStream.Close();
                    }
                }

                // Read Response 
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    try
                    {
                        using (Stream rs = response.GetResponseStream())
                        {
                            //chunked transfer is not supported
                            StreamReader sr = new StreamReader(rs);
                            StringBuilder output = new StringBuilder();

                            char[] buf = new char[1024];
                            // Reads in blocks of 1024 characters until Read returns 0, so the
                            // whole body is collected.
                            int c = sr.Read(buf, 0, buf.Length);
                            while (c > 0)
                            {
                                output.Append(new string(buf, 0, c));
                                c = sr.Read(buf, 0, buf.Length);
                            }

                            data = output.ToString();
                            sr.Close();
                            rs.Close();
                        }
                    }
                    catch (Exception e)
                    {
                        // The outer handler catches this, so a failed read also ends as
                        // InternalServerError, with this text prefixed to the message.
                        throw new WebException(@"No data from remote server: " + e.Message);
                    }
                }
                // The status is set to OK without reading the status code the server sent, and
                // whitespace is trimmed from both ends of the body.
                thisHttpResponse = new HttpResponse(HttpStatusCode.OK, data.Trim());
            }
            catch (Exception e)
            {
                // Timeouts, connection errors and read errors all end here.
                thisHttpResponse = new HttpResponse(HttpStatusCode.InternalServerError, e.Message);
            }

            return thisHttpResponse;
        }

        public enum RequestMethod
        {
            GET,
            POST
        }

        /// <summary>
        /// Keeps insertion order and allows duplicate keys, and each entry is sent.
        /// </summary>
        public class ParamsList
        {
            ArrayList tbl = new ArrayList();

            public ParamsList() { }
            public void Add(String key, String value)
            {
                tbl.Add(new DictionaryEntry(key, value));
            }

            public ArrayList GetParams()
            {
                return (tbl);
            }
        }

        public class HttpResponse
        {
            public HttpStatusCode Status;
            public String Data;

            public HttpResponse(HttpStatusCode Status, String Data)
            {
                this.Status = Status;
                this.Data = Data;
            }
        }

        public class UrlEncoder
        {
            /// <summary>
            /// Returns null for null. Each character outside letters, digits and - _ . ~ is
            /// replaced by its UTF-8 bytes, each written as %XX, so a space becomes %20 rather than
            /// +, and ° becomes %C2%B0.
            /// </summary>
            public static string UrlEncode(string s)
            {
                if (s == null)
                    return null;

                string encodedString = string.Empty;

                for (var i = 0; i < s.Length; i++)
                {
                    if (ShouldEncodeChar(s[i]))
                    {
                        var utf8Bytes = Encoding.UTF8.GetBytes(s[i].ToString());
                        foreach (var utf8Byte in utf8Bytes)
                            encodedString += '%' + ByteToHex(utf8Byte);
                    }
                    else
                        encodedString += s[i];
                }

                return encodedString;
            }

            private static bool ShouldEncodeChar(char c)
            {
                if (c >= '0' && c <= '9')
                    return false;
                if (c >= 'A' && c <= 'Z')
                    return false;
                if (c >= 'a' && c <= 'z')
                    return false;

                switch (c)
                {
                    case '-':
                    case '_':
                    case '.':
                    case '~':
                        return false;
                }
                return true;
            }

            public static string ByteToHex(byte b)
            {
                // The high nibble is written first. For example, 0x2F gives "2F".
                var low = b & 0x0F;
                var high = (b & 0xF0) >> 4;
                // Each nibble indexes the digit string, which gives uppercase hex.
                return new string(new[] { "0123456789ABCDEF"[high], "0123456789ABCDEF"[low] });
            }
        }

    }
}

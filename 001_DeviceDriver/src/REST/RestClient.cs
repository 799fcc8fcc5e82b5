/*
 * Sends one HTTP GET or POST request to a fixed address and returns the body text with a status.
 * Pairs collected in a ParamsList are joined into an encoded key=value string by the ArrayList
 * overload, which hands it to the string overload; that one puts it in the query for GET or in a
 * UTF-8 body for POST. Failures while sending or reading come back as a response that carries the
 * error message instead of throwing.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Collections;

namespace REST
{
    class RestClient
    {
        /// <summary>
        /// Keeps pairs in the order added; duplicate keys stay separate and are all sent.
        /// </summary>
        public class ParamsList
        {
            ArrayList tbl = new ArrayList();

            public ParamsList()
            {
            }

            public void Add(string key, string value)
            {
                tbl.Add(new System.Collections.DictionaryEntry(key, value));
            }
            public System.Collections.ArrayList GetParams()
            {
                return tbl;
            }
        }


        public class HttpResponse
        {
            public HttpStatusCode Status;
            public string Data;

            public HttpResponse(HttpStatusCode Status, string Data)
            {
                this.Status = Status;
                this.Data = Data;
            }
        }

        public enum RequestMethod
        {
            GET = 0,
            POST = 1
        }


        public class UrlEncoder
        {
            /// <summary>
            /// Null gives null and an empty string gives an empty string.
            /// </summary>
            public static string UrlEncode(string s)
            {
                if (s == null)
                    return null;

                string encoded = string.Empty;

                for (int i = 0; i < s.Length; ++i)
                {
                    // Only unreserved URI characters stay as they are; every other character is
                    // encoded byte by byte as UTF-8, so "é" becomes "%C3%A9". A surrogate pair is
                    // encoded as the one character it stands for.
                    if (ShouldEncodeChar(s[i]))
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(char.IsHighSurrogate(s[i]) && i + 1 < s.Length ? s.Substring(i++, 2) : s[i].ToString());

                        foreach (byte b in bytes)
                        {
                            encoded += '%' + ByteToHex(b);
                        }
                    }
                    else
                    {
                        encoded += s[i];
                    }
                }

                return encoded;
            }

            /// <summary>
            /// True for everything except digits, ASCII letters and - . _ ~, the unreserved set of
            /// RFC 3986, so a space becomes %20, not +.
            /// </summary>
            static bool ShouldEncodeChar(char c)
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
                    case '.':
                    case '_':
                    case '~':
                        return false;
                }

                return true;
            }

            public static string ByteToHex(byte b)
            {
                // Upper nibble first, then lower: 0xC3 gives "C3".
                return new string(new char[] { "0123456789ABCDEF"[(b & 0xF0) >> 4], "0123456789ABCDEF"[b & 0x0F] });
            }
        }



        private string AddressUrl;
        public RestClient(string AddressUrl)
        {
            this.AddressUrl = AddressUrl;
        }
        
        /// <summary>
        /// Keys are written as they are and only values are encoded: pairs Q42 "&lt;" and Q43
        /// "20.5" give "Q42=%3C&amp;Q43=20.5". The trailing &amp; is cut off, and an empty list
        /// gives an empty string.
        /// </summary>
        public HttpResponse CreateWebRequest(ArrayList tbl, RequestMethod requestMethod)
        {            
            string param = ""; //prevedeme z ArrayList->param

            foreach (DictionaryEntry item in tbl)
            {
                param += item.Key + "=" + UrlEncoder.UrlEncode(item.Value.ToString()) + "&";
            }
            if (param.Length > 0) param = param.Substring(0, param.Length - 1);
            return CreateWebRequest(param, requestMethod);
        }

        

        /// <summary>
        /// For GET a non-empty param goes after "?"; for POST it is sent as the UTF-8 request body.
        /// </summary>
        public HttpResponse CreateWebRequest(string param, RequestMethod httpMethod = RequestMethod.GET)
        {
            string uri = AddressUrl;

            if (httpMethod == RequestMethod.GET)
            {
                if (param != null && param != "") uri += "?" + param;
            }

            string data = "";
            HttpResponse response = new HttpResponse(HttpStatusCode.OK, "");

            WebRequest request = WebRequest.Create(uri);
            // Timeout is in milliseconds, so 15 seconds.
            request.Timeout = 15000; 
            request.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";

            switch (httpMethod) {
                case RequestMethod.GET:
                    request.Method = "GET";
                    break;
                case RequestMethod.POST:
                    request.Method = "POST";
                    break;
            }

            //POST request
            try
            {
                if (httpMethod == RequestMethod.POST && param != null)
                {
                    byte[] byteArray = Encoding.UTF8.GetBytes(param);
                                                              
                    request.ContentLength = byteArray.Length;
                    using (Stream dataStream = request.GetRequestStream())
                    {
                        dataStream.Write(byteArray, 0, byteArray.Length);
                        dataStream.Close();
                    }
                }
                
                // GetResponse throws a WebException for error statuses, so those reach the outer
                // catch.
                using (HttpWebResponse webResponse = (HttpWebResponse)request.GetResponse())
                {
                    try
                    {
                        using (Stream responseStream = webResponse.GetResponseStream())
                        {
                            StreamReader reader = new StreamReader(responseStream);
                            StringBuilder output = new StringBuilder();

                            char[] buffer = new char[1024];
                            var read = reader.Read(buffer, 0, buffer.Length);

                            while (read > 0)
                            {
                                output.Append(new string(buffer, 0, read));
                                read = reader.Read(buffer, 0, buffer.Length);
                            }
                            data = output.ToString();

                            reader.Close();
                            responseStream.Close();
                        }
                    }
                    catch (Exception e)
                    {
                        // Read failures become a WebException with this message, which the outer
                        // catch then turns into the returned error.
                        throw new WebException("No data from remote server: " + e.Message);
                    }
                }

                // The status is set here, not read from the server: OK whenever a body was read,
                // and the body is trimmed of surrounding whitespace.
                response = new HttpResponse(HttpStatusCode.OK, data.Trim());
            }
            catch (Exception ex)
            {
                // Any exception while sending or reading gives InternalServerError, with the
                // exception message as Data instead of body text.
                response = new HttpResponse(HttpStatusCode.InternalServerError, ex.Message);
            }

            return response;
        }

    }
}

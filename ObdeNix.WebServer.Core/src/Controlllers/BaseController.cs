/*
 * Builds one string-to-string map of request parameters from a JSON POST body and the query
 * string, with body values taking precedence over query values of the same name.
 */
using ObdeNix.Common.Base;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace ObdeNix.WebServer.Core.Controlllers
{
    public class BaseController
    {
        public Dictionary<string, string> GetRequestData(HttpListenerContext context)
        {
            Dictionary<string, string> requestData = new Dictionary<string, string>();
            if (context.Request.HttpMethod == "POST")
            {
                string reqPostBody;
                // The body is decoded with the request's own declared content encoding and read to
                // the end before any parsing.
                using (StreamReader reader = new StreamReader(context.Request.InputStream, context.Request.ContentEncoding))
                {
                    reqPostBody = reader.ReadToEnd();
                }

                if (!string.IsNullOrWhiteSpace(reqPostBody))
                {
                    // Only the media type before any ';' is compared, case-insensitively, so
                    // "application/json; charset=utf-8" matches; other content types leave the
                    // body unused.
                    if (context.Request.ContentType?.Split(';')[0].Trim().ToLower() == "application/json")
                    {
                        requestData = JsonConvert2.DeserializeObject<Dictionary<string, string>>(reqPostBody);
                    }
                }
            }

            foreach (var item in context.Request.QueryString.AllKeys)
            {
                // A query key already set from the body is skipped, so for "?id=1" with body
                // {"id":"2"} the result holds "2".
                if (!requestData.ContainsKey(item))
                {
                    requestData.Add(item, context.Request.QueryString[item]);
                }
            }
            return requestData;
        }
    }
}

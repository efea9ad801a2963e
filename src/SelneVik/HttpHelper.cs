/*
 * Sends one HTTP request described by an HttpItem and returns the reply body as text together with
 * its status code. GetHtml blocks the caller, while GetHtmlAsync runs the same private GetHtml on
 * a pool thread. CancelAsync aborts the request that GetHtmlAsync started most recently. Each
 * request is built in createRequest; GetHtml then writes any POST body, reads the reply (error
 * replies included), and decodes it in the item's charset, else the reply's own, else UTF-8.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace SelneVik
{
    /// <summary>
    /// One request: a GET, or a form POST when Postdata is set.
    /// </summary>
    public class HttpItem
    {
        public string URL { get; set; }
        public string Method { get; set; }
        public string Postdata { get; set; }
        /// <summary>
        /// Null reads the body in the reply's own encoding.
        /// </summary>
        public string Encoding { get; set; }
        /// <summary>
        /// Each entry is set through request.Headers, which throws for headers HttpWebRequest keeps
        /// as properties (Content-Type, User-Agent and the like), so those can't be passed here.
        /// </summary>
        public Dictionary<string, string> Header { get; set; }

        public static HttpItem getItem(string url, string charset = null, Dictionary<string, string> headers = null)
        {
            return new HttpItem { URL = url, Method = "GET", Encoding = charset, Header = headers };
        }

        public static HttpItem getPostItem(string url, string postData, string charset = null, Dictionary<string, string> headers = null)
        {
            return new HttpItem { URL = url, Method = "POST", Postdata = postData, Encoding = charset, Header = headers };
        }
    }

    public class HttpResult
    {
        public string Html { get; set; }
        /// <summary>
        /// 0 when no reply came at all.
        /// </summary>
        public HttpStatusCode StatusCode { get; set; }
    }

    public class HttpHelper
    {
        /// <summary>
        /// current is the request GetHtmlAsync started last, and cancelled is the one CancelAsync
        /// aborted. With two async requests running, CancelAsync reaches only the newer one.
        /// </summary>
        private HttpWebRequest current;
        private HttpWebRequest cancelled;

        public HttpResult GetHtml(HttpItem item)
        {
            return GetHtml(item, createRequest(item));
        }

        /// <summary>
        /// Runs on a pool thread. A request cancelled by CancelAsync never calls back.
        /// </summary>
        public void GetHtmlAsync(HttpItem item, Action<HttpResult> callback)
        {
            HttpWebRequest request = createRequest(item);
            current = request;
            ThreadPool.QueueUserWorkItem(state =>
            {
                HttpResult result = GetHtml(item, request);
                // An aborted request ends in a WebException with no response, so GetHtml returns
                // an empty result. This check drops that result instead of handing it to the
                // callback.
                if (request != cancelled && callback != null)
                {
                    callback(result);
                }
            });
        }

        public void CancelAsync()
        {
            HttpWebRequest request = current;
            if (request != null)
            {
                cancelled = request;
                request.Abort();
            }
        }

        private HttpWebRequest createRequest(HttpItem item)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(item.URL);
            request.Method = item.Method;
            if (item.Header != null)
            {
                foreach (var header in item.Header)
                {
                    request.Headers[header.Key] = header.Value;
                }
            }
            return request;
        }

        private HttpResult GetHtml(HttpItem item, HttpWebRequest request)
        {
            HttpResult result = new HttpResult { Html = "" };
            HttpWebResponse response = null;
            try
            {
                // The comparison is exact and case-sensitive: any other Method value, "post"
                // included, sends no body.
                if (item.Method == "POST")
                {
                    // The body is always UTF-8, whatever item.Encoding says. Encoding only decides
                    // how the reply is decoded.
                    byte[] body = System.Text.Encoding.UTF8.GetBytes(item.Postdata ?? "");
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = body.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                // A 4xx or 5xx reply arrives as a WebException that carries the response, so its
                // body and status are still returned. Timeouts, name failures and aborts carry
                // none and give Html "" with StatusCode 0. Exceptions other than WebException are
                // not caught.
                response = ex.Response as HttpWebResponse;
            }
            if (response == null)
            {
                return result;
            }
            using (response)
            using (MemoryStream body = new MemoryStream())
            {
                result.StatusCode = response.StatusCode;
                try
                {
                    // If the read fails partway, the bytes copied so far are still decoded.
                    response.GetResponseStream().CopyTo(body);
                }
                catch (Exception)
                {
                }
                // item.Encoding wins over the reply's charset. A null or empty name, or one
                // GetEncoding rejects with ArgumentException, leaves UTF-8.
                string charset = item.Encoding ?? response.CharacterSet;
                Encoding encoding = System.Text.Encoding.UTF8;
                try
                {
                    if (!string.IsNullOrEmpty(charset))
                    {
                        encoding = System.Text.Encoding.GetEncoding(charset);
                    }
                }
                catch (ArgumentException)
                {
                }
                result.Html = encoding.GetString(body.ToArray());
            }
            return result;
        }
    }
}

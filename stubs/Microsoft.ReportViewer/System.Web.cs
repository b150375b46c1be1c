// Stand-in for the System.Web HttpContext, HttpRequest and HttpResponse members ReportGenerator touches (a placeholder context only).
using System;
using System.IO;

namespace System.Web
{
    public class HttpContext
    {
        public HttpContext(HttpRequest request, HttpResponse response)
        {
            Request = request;
            Response = response;
        }

        public static HttpContext Current { get; set; }

        public HttpRequest Request { get; }

        public HttpResponse Response { get; }
    }

    public class HttpRequest
    {
        public HttpRequest(string filename, string url, string queryString)
        {
            FilePath = filename;
            Url = new Uri(url);
            QueryString = queryString;
        }

        public string FilePath { get; }

        public Uri Url { get; }

        public string QueryString { get; }
    }

    public class HttpResponse
    {
        public HttpResponse(TextWriter writer)
        {
            Output = writer;
        }

        public TextWriter Output { get; }
    }
}

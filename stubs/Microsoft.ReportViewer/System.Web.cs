// Stand-in for the System.Web HttpContext, HttpRequest and HttpResponse members ReportGenerator touches (a placeholder context only).
using System.IO;

namespace System.Web
{
    public class HttpContext
    {
        public HttpContext(HttpRequest request, HttpResponse response)
        {
        }

        public static HttpContext Current { get; set; }
    }

    public class HttpRequest
    {
        public HttpRequest(string filename, string url, string queryString)
        {
        }
    }

    public class HttpResponse
    {
        public HttpResponse(TextWriter writer)
        {
        }
    }
}

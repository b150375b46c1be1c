/*
 * Renders an embedded RDLC layout to PDF bytes through a local-mode ReportViewer. The caller's
 * parameters are passed through, and its collection is bound as the data source named DataSet1.
 * Any exception is logged and becomes an empty byte array, so an empty result is how callers see
 * failure.
 */
using CODE.Framework.Core.Utilities;
using Microsoft.Reporting.WebForms;
using System;
using System.Collections.Generic;
using System.Web;

namespace CalriRen.Services.Implementation.Reports
{
    public static class ReportGenerator
    {
        public static byte[] RenderReport<T>(string reportName, List<ReportParameter> reportParameters, IEnumerable<T> dataSet1)
        {
            try
            {
                // Outside a web request HttpContext.Current is null, so a placeholder context is
                // installed before the WebForms ReportViewer is created.
                if (HttpContext.Current == null)
                    HttpContext.Current = new HttpContext(new HttpRequest(null, "http://tempuri.org", null), new HttpResponse(null));
                var bytes = new byte[] { };
                using (var rv = new ReportViewer())
                {

                    rv.ProcessingMode = ProcessingMode.Local;
                    rv.Reset();
                    // The layout comes from an assembly resource, so reportName "Usage" resolves
                    // to CalriRen.Services.Implementation.Reports.Layouts.Usage.rdlc and must be
                    // embedded under exactly that name.
                    rv.LocalReport.ReportEmbeddedResource = "CalriRen.Services.Implementation.Reports.Layouts." + reportName + ".rdlc";

                    rv.LocalReport.EnableExternalImages = true;
                    rv.LocalReport.SetParameters(reportParameters);

                    rv.LocalReport.DataSources.Clear();
                    // The name DataSet1 has to match the dataset name declared inside the RDLC
                    // layout.
                    rv.LocalReport.DataSources.Add(new ReportDataSource("DataSet1", dataSet1));

                    // Fonts are not embedded in the produced PDF.
                    var deviceInfo = @"<DeviceInfo>
<EmbedFonts>None</EmbedFonts>
</DeviceInfo>";

                    string mimeType;
                    string encoding;
                    string extension;
                    string[] streams;
                    Warning[] warnings;

                    bytes = rv.LocalReport.Render("PDF", deviceInfo, out mimeType, out encoding, out extension, out streams, out warnings);

                    rv.LocalReport.ReleaseSandboxAppDomain();
                }
                return bytes;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log(ex, LogEventType.Error);
                return new byte[] { };
            }
        }
    }
}

// Stand-in for Microsoft.Reporting.WebForms (ReportViewer local mode): renders an embedded .rdlc layout's title, parameters and DataSet rows as a plain PDF.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Linq;

namespace Microsoft.Reporting.WebForms
{
    public enum ProcessingMode
    {
        Local
    }

    public class Warning
    {
    }

    public class ReportParameter
    {
        public ReportParameter(string name, string value)
        {
            Name = name;
            Values.Add(value);
        }

        public string Name { get; set; }

        public List<string> Values { get; } = new List<string>();
    }

    public class ReportDataSource
    {
        public ReportDataSource(string name, object dataSourceValue)
        {
            Name = name;
            Value = dataSourceValue;
        }

        public string Name { get; set; }

        public object Value { get; set; }
    }

    public class ReportViewer : IDisposable
    {
        public ProcessingMode ProcessingMode { get; set; }

        public LocalReport LocalReport { get; private set; } = new LocalReport();

        public void Reset() => LocalReport = new LocalReport();

        public void Dispose()
        {
        }
    }

    public class LocalReport
    {
        private string _embeddedResource;
        private Assembly _resourceAssembly;
        private readonly List<ReportParameter> _parameters = new List<ReportParameter>();

        /// <summary>Manifest resource name of the .rdlc layout, looked up in the assembly that sets it.</summary>
        public string ReportEmbeddedResource
        {
            get => _embeddedResource;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _embeddedResource = value;
                _resourceAssembly = Assembly.GetCallingAssembly();
            }
        }

        public bool EnableExternalImages { get; set; }

        public IList<ReportDataSource> DataSources { get; } = new List<ReportDataSource>();

        /// <summary>
        /// Each parameter replaces any earlier one of the same name, and a name the layout does not
        /// define is accepted; the real LocalReport throws when a parameter is not defined in the
        /// report.
        /// </summary>
        public void SetParameters(IEnumerable<ReportParameter> parameters)
        {
            foreach (var parameter in parameters ?? Enumerable.Empty<ReportParameter>())
            {
                _parameters.RemoveAll(p => p.Name == parameter.Name);
                _parameters.Add(parameter);
            }
        }

        /// <summary>
        /// This does nothing in this stub, while the real method releases the sandboxed application
        /// domain used for report expressions.
        /// </summary>
        public void ReleaseSandboxAppDomain()
        {
        }

        /// <summary>
        /// deviceInfo and EnableExternalImages are ignored, and streams and warnings always come
        /// back empty; the real LocalReport lays out the whole report definition, while this stub
        /// prints only the title, the parameter values and each DataSet's rows as plain text lines.
        /// </summary>
        public byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding, out string fileNameExtension, out string[] streams, out Warning[] warnings)
        {
            // Only PDF is accepted here; the real LocalReport also renders formats such as Excel,
            // Word and Image.
            if (!string.Equals(format, "PDF", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException($"Rendering format '{format}' is not supported; only PDF is.");
            var layout = LoadLayout();
            // Expressions are never evaluated here, unlike in the real report processor, so the
            // title is the first Textbox value that does not start with '=', or else the last
            // dot-separated part of the resource name.
            var title = layout.Descendants().Where(e => e.Name.LocalName == "Textbox")
                            .SelectMany(t => t.Descendants().Where(e => e.Name.LocalName == "Value"))
                            .Select(v => v.Value.Trim())
                            .FirstOrDefault(v => v.Length > 0 && !v.StartsWith("="))
                        ?? Path.GetFileNameWithoutExtension(_embeddedResource).Split('.').Last();

            var lines = new List<(string Text, bool Bold)> { (title, true), ("", false) };
            foreach (var parameter in _parameters)
                lines.Add(($"{parameter.Name}: {string.Join(", ", parameter.Values)}", false));
            foreach (var dataSet in layout.Descendants().Where(e => e.Name.LocalName == "DataSet"))
            {
                var name = (string)dataSet.Attribute("Name");
                var source = DataSources.FirstOrDefault(d => d.Name == name)
                             ?? throw new InvalidOperationException($"A data source instance has not been supplied for the data source '{name}'.");
                var fields = dataSet.Descendants().Where(e => e.Name.LocalName == "Field")
                    .Select(f => (Name: (string)f.Attribute("Name"), Data: f.Elements().FirstOrDefault(e => e.Name.LocalName == "DataField")?.Value ?? (string)f.Attribute("Name")))
                    .ToList();
                lines.Add(("", false));
                lines.Add((string.Join(" | ", fields.Select(f => f.Name)), true));
                foreach (var row in source.Value as IEnumerable ?? Array.Empty<object>())
                    lines.Add((string.Join(" | ", fields.Select(f => ReadField(row, f.Data))), false));
            }

            mimeType = "application/pdf";
            encoding = null;
            fileNameExtension = "pdf";
            streams = new string[0];
            warnings = new Warning[0];
            return SimplePdf.Write(lines);
        }

        private XDocument LoadLayout()
        {
            if (string.IsNullOrEmpty(_embeddedResource))
                throw new InvalidOperationException("The report definition for report 'Main Report' has not been specified.");
            var assembly = new[] { _resourceAssembly }.Concat(AppDomain.CurrentDomain.GetAssemblies())
                .FirstOrDefault(a => a != null && !a.IsDynamic && a.GetManifestResourceNames().Contains(_embeddedResource));
            if (assembly == null)
                throw new InvalidOperationException($"The report definition for report '{_embeddedResource}' has not been specified: no embedded resource of that name.");
            using (var stream = assembly.GetManifestResourceStream(_embeddedResource))
                return XDocument.Load(stream);
        }

        private static string ReadField(object row, string name)
        {
            var property = row?.GetType().GetProperties().FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
            return property?.GetValue(row)?.ToString() ?? string.Empty;
        }
    }

    /// <summary>Writes text lines as a PDF 1.4 document in Helvetica, Letter size, as many pages as needed.</summary>
    internal static class SimplePdf
    {
        private const int Wrap = 90, Top = 742, Bottom = 50, Left = 50;

        public static byte[] Write(IEnumerable<(string Text, bool Bold)> lines)
        {
            var pages = new List<StringBuilder>();
            StringBuilder page = null;
            var y = 0;
            foreach (var (text, bold) in lines.SelectMany(l => Split(l.Text).Select(t => (t, l.Bold))))
            {
                var size = bold ? 11 : 9;
                if (page == null || y - size < Bottom)
                {
                    page = new StringBuilder();
                    pages.Add(page);
                    y = Top;
                }
                page.Append($"BT /{(bold ? "F2" : "F1")} {size} Tf {Left} {y} Td ({Escape(text)}) Tj ET\n");
                y -= size + 4;
            }

            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                $"<< /Type /Pages /Kids [{string.Join(" ", pages.Select((p, i) => $"{5 + 2 * i} 0 R"))}] /Count {pages.Count} >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold /Encoding /WinAnsiEncoding >>"
            };
            for (var i = 0; i < pages.Count; i++)
            {
                objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 3 0 R /F2 4 0 R >> >> /Contents {6 + 2 * i} 0 R >>");
                var content = pages[i].ToString();
                objects.Add($"<< /Length {content.Length} >>\nstream\n{content}endstream");
            }

            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            var xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets)
                pdf.Append($"{offset:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        private static IEnumerable<string> Split(string text)
        {
            foreach (var line in (text ?? string.Empty).Replace("\r\n", "\n").Replace('\t', ' ').Split('\n', '\r'))
                for (var start = 0; start == 0 || start < line.Length; start += Wrap)
                    yield return line.Substring(start, Math.Min(Wrap, line.Length - start));
        }

        /// <summary>ASCII as is, Latin-1 letters as octal escapes (WinAnsi matches there), anything else as '?'.</summary>
        private static string Escape(string text)
        {
            var result = new StringBuilder();
            foreach (var c in text)
            {
                if (c == '(' || c == ')' || c == '\\') result.Append('\\').Append(c);
                else if (c >= 32 && c < 127) result.Append(c);
                else if (c >= 160 && c <= 255) result.Append('\\').Append(Convert.ToString(c, 8));
                else result.Append(c < 32 ? ' ' : '?');
            }
            return result.ToString();
        }
    }
}

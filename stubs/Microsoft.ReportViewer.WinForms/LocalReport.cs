// Stand-in for the ReportViewer library (Microsoft.Reporting.WinForms), written from its callers in this
// project. It renders no report layout: a local report holds its data sources and lays their rows out as
// plain text lines, which the viewer shows and prints and which Render draws onto one EMF image per page.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.Reporting.WinForms
{
    public enum ProcessingMode
    {
        Local,
        Remote
    }

    public enum PageCountMode
    {
        Estimate,
        Actual
    }

    /// <summary>
    /// A problem met while rendering; this renderer meets none.
    /// </summary>
    public sealed class Warning
    {
    }

    /// <summary>
    /// Gives the stream that one rendered page is written to.
    /// </summary>
    public delegate Stream CreateStreamCallback(string name, string extension, Encoding encoding, string mimeType, bool willSeek);

    /// <summary>
    /// The rows (Value, a list of objects) that the report's data set Name is filled with.
    /// </summary>
    public class ReportDataSource
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class ReportPageSettings
    {
        internal ReportPageSettings(PaperSize paperSize, Margins margins)
        {
            PaperSize = paperSize;
            Margins = margins;
        }

        /// <summary>In hundredths of an inch.</summary>
        public PaperSize PaperSize { get; }

        /// <summary>In hundredths of an inch.</summary>
        public Margins Margins { get; }
    }

    /// <summary>
    /// A report processed here from its data sources. Pages are US Letter with one-inch margins, holding
    /// one 12-point line of text per row.
    /// </summary>
    public class LocalReport
    {
        const float LinePoints = 12f;

        public string ReportEmbeddedResource { get; set; }

        public bool EnableExternalImages { get; set; }

        public Collection<ReportDataSource> DataSources { get; } = new Collection<ReportDataSource>();

        public ReportPageSettings GetDefaultPageSettings() =>
            new ReportPageSettings(new PaperSize("Letter", 850, 1100), new Margins(100, 100, 100, 100));

        /// <summary>
        /// Draws each page as an EMF image into a stream got from createStream, in page order. The format and
        /// device information are not read: every page is an image of the default page size.
        /// </summary>
        public void Render(string format, string deviceInfo, CreateStreamCallback createStream, out Warning[] warnings)
        {
            ReportPageSettings settings = GetDefaultPageSettings();
            var frame = new RectangleF(0, 0, settings.PaperSize.Width / 100f, settings.PaperSize.Height / 100f);
            List<List<string>> pages = Pages();
            using (var reference = new Bitmap(1, 1))
            using (Graphics referenceGraphics = Graphics.FromImage(reference))
            using (var font = new Font(FontFamily.GenericMonospace, 9f, GraphicsUnit.Point))
            {
                IntPtr hdc = referenceGraphics.GetHdc();
                try
                {
                    for (int i = 0; i < pages.Count; i++)
                    {
                        Stream stream = createStream("Page" + (i + 1), "emf", null, "image/x-emf", true);
                        using (var page = new Metafile(stream, hdc, frame, MetafileFrameUnit.Inch, EmfType.EmfPlusDual))
                        using (Graphics g = Graphics.FromImage(page))
                        {
                            g.PageUnit = GraphicsUnit.Point;
                            float y = settings.Margins.Top * 0.72f;
                            foreach (string line in pages[i])
                            {
                                g.DrawString(line, font, Brushes.Black, settings.Margins.Left * 0.72f, y);
                                y += LinePoints;
                            }
                        }
                    }
                }
                finally
                {
                    referenceGraphics.ReleaseHdc(hdc);
                }
            }
            warnings = new Warning[0];
        }

        /// <summary>
        /// The lines of the report split into pages; a report with no lines still has one (empty) page.
        /// </summary>
        internal List<List<string>> Pages()
        {
            ReportPageSettings settings = GetDefaultPageSettings();
            int height = settings.PaperSize.Height - settings.Margins.Top - settings.Margins.Bottom;
            int linesPerPage = Math.Max(1, (int)(height * 0.72f / LinePoints));
            List<string> lines = Lines();
            var pages = new List<List<string>>();
            for (int i = 0; i < lines.Count; i += linesPerPage)
                pages.Add(lines.Skip(i).Take(linesPerPage).ToList());
            if (pages.Count == 0)
                pages.Add(new List<string>());
            return pages;
        }

        /// <summary>
        /// For each data source: its name, a line of column names (the public properties of its first row),
        /// then one tab-separated line per row.
        /// </summary>
        List<string> Lines()
        {
            var lines = new List<string>();
            foreach (ReportDataSource source in DataSources)
            {
                lines.Add(source.Name);
                if (!(source.Value is IEnumerable rows))
                    continue;
                PropertyDescriptorCollection columns = null;
                foreach (object row in rows)
                {
                    if (columns == null)
                    {
                        columns = TypeDescriptor.GetProperties(row);
                        lines.Add(string.Join("\t", columns.Cast<PropertyDescriptor>().Select(c => c.Name)));
                    }
                    lines.Add(string.Join("\t", columns.Cast<PropertyDescriptor>().Select(c => Convert.ToString(c.GetValue(row)))));
                }
                lines.Add(string.Empty);
            }
            return lines;
        }
    }
}

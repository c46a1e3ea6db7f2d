/*
 * Prints an RDLC local report straight to a named printer, with no viewer shown. The
 * PrintToPrinter extension wraps a DirectPrint, whose constructor copies the report's default
 * paper size and margins. Execute renders the report into one in-memory EMF stream per page and
 * rewinds them, then Print replays each metafile onto a PrintDocument page in order. The streams
 * live only as long as the DirectPrint, and disposal closes them, so printing has to finish inside
 * the using block.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Text;
using EvraVex.Utils;
using Microsoft.Reporting.WinForms;

namespace EvraVex.ReportViewer
{
    public static class PrintRdlcReport
    {
        /// <summary>
        ///     Prints the local report directly to the printer with the given name.
        /// </summary>
        public static bool PrintToPrinter(this LocalReport report, string printerName)
        {
            // Any failure while rendering or printing, including the no-pages and missing-printer
            // exceptions thrown by Print, is written to the console and becomes a false result.
            try
            {
                using (var dp = new DirectPrint(report, printerName))
                    return dp.Execute();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            return false;
        }

        internal class DirectPrint : Disposable
        {
            private readonly PageSettings PageSettings;
            private readonly LocalReport Report;
            private readonly string PrinterName;

            private int CurrentPageIndex;

            private IList<Stream> PrintStreams;
            /// <summary>
            /// Set by the first PrintPage event, so it tells whether at least one page was printed.
            /// </summary>
            private bool Printed;
            private PaperSize PaperSize;
            private Margins Margins;

            internal bool Execute()
            {
                PaperSize = PageSettings.PaperSize;
                Margins = PageSettings.Margins;
                // The report's own page size and margins go back to the renderer as device info,
                // so the EMF pages match the paper the document is printed on.
                string deviceInfo =
                    $"<DeviceInfo><OutputFormat>EMF</OutputFormat><PageWidth>{ToInches(PaperSize.Width)}</PageWidth>" +
                    $"<PageHeight>{ToInches(PaperSize.Height)}</PageHeight>" +
                    $"<MarginTop>{ToInches(Margins.Top)}</MarginTop>" +
                    $"<MarginLeft>{ToInches(Margins.Left)}</MarginLeft>" +
                    $"<MarginRight>{ToInches(Margins.Right)}</MarginRight>" +
                    $"<MarginBottom>{ToInches(Margins.Bottom)}</MarginBottom></DeviceInfo>";

                PrintStreams = new List<Stream>();
                Report.Render(
                    "Image", deviceInfo,
                    delegate(string _,
                        string _,
                        Encoding _,
                        string _,
                        bool _)
                    {
                        Stream stream = new MemoryStream();
                        PrintStreams.Add(stream);
                        return stream;
                    },
                    out Warning[] _
                );
                // Rendering leaves each stream at its end; rewinding lets the Metafile constructor
                // read from the start.
                foreach (Stream stream in PrintStreams)
                    stream.Position = 0;

                bool result = Print();
                return result;
            }

            protected override void OnDispose(bool systemDisposing)
            {
                // dispose of anything we own
                if (PrintStreams != null)
                {
                    foreach (var stream in PrintStreams)
                        stream.Close();
                    PrintStreams = null;
                }
            }

            internal DirectPrint(LocalReport report, string printerName)
            {
                Report = report;
                PrinterName = printerName;

                PageSettings = new PageSettings();

                ReportPageSettings rps = report.GetDefaultPageSettings();
                PageSettings.PaperSize = rps.PaperSize;
                PageSettings.Margins = rps.Margins;
            }

            /// <summary>
            /// Converts hundredths of an inch, the unit System.Drawing uses for paper and margins,
            /// to an invariant-culture inch string: 850 becomes "8.5in" and 25 becomes "0.25in", so
            /// no comma decimal separator reaches the device info.
            /// </summary>
            private static string ToInches(int hundrethsOfInch)
            {
                double inches = hundrethsOfInch/100.0;
                return inches.ToString(CultureInfo.InvariantCulture) + "in";
            }

            private bool Print()
            {
                Printed = false;
                if (PrintStreams == null || PrintStreams.Count == 0)
                    throw new Exception("Error: no stream to print.");
                var printDoc = new PrintDocument
                {
                    PrinterSettings =
                    {
                        PrinterName = PrinterName
                    }
                };
                if (!printDoc.PrinterSettings.IsValid)
                    throw new Exception("Error: cannot find printer: " + PrinterName);
                printDoc.DefaultPageSettings.PaperSize = PaperSize;
                printDoc.DefaultPageSettings.Margins = Margins;

                CurrentPageIndex = 0;
                printDoc.PrintPage += delegate(
                    object _,
                    PrintPageEventArgs pageEventArgs)
                {
                    Printed = true;

                    Stream stream = PrintStreams[CurrentPageIndex];
                    stream.Position = 0;
                    using (var pageImage = new Metafile(stream))
                    {
                        // The graphics origin sits at the printer's hard margin, so shifting left
                        // and up by HardMarginX and HardMarginY places the image at the physical
                        // page corner; with a hard margin of 25, PageBounds.Left 0 gives -25.
                        Rectangle adj = new Rectangle(
                            pageEventArgs.PageBounds.Left - (int)pageEventArgs.PageSettings.HardMarginX,
                            pageEventArgs.PageBounds.Top - (int)pageEventArgs.PageSettings.HardMarginY,
                            pageEventArgs.PageBounds.Width,
                            pageEventArgs.PageBounds.Height);
                        pageEventArgs.Graphics.FillRectangle(Brushes.White, adj);
                        pageEventArgs.Graphics.DrawImage(pageImage, adj);
                    }
                    CurrentPageIndex++;
                    // With three streams, pages are drawn at index 0, 1 and 2, and the third call
                    // sets this to false.
                    pageEventArgs.HasMorePages = CurrentPageIndex < PrintStreams.Count;
                };

                // Print raises the PrintPage events before returning, so Printed already holds the
                // outcome.
                printDoc.Print();
                return Printed;
            }
        }
    }
}

/*
 * Renders a local RDLC report into in-memory EMF page images and sends them to a named printer
 * with no dialog. PrintToPrinter wraps a DirectPrint in a using block. Its constructor captures
 * the report's default paper size and margins. Execute renders every page into its own
 * MemoryStream and then calls Print, which replays those streams one page per PrintPage event.
 * Disposal closes the streams, and any exception along the way becomes a false result.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ViewModels.ReportViewer
{

    /// <summary>
    /// Prints a local RDLC report directly to a named printer without a print dialog,
    /// using the report's default page size and margins.
    /// </summary>
    public static class PrintRdlcReport
    {
        /// <summary>
        /// SilentPrint a report
        /// </summary>
        public static bool PrintToPrinter(this Microsoft.Reporting.WinForms.LocalReport report, string printerName)
        {
            // Any exception from rendering or printing, including an unknown printer or a report
            // with no pages, is written to the console, and the method returns false instead of
            // throwing.
            try
            {
                // The using block disposes the printer object, closing the page streams whether
                // Execute returns or throws.
                using (var direectPrint = new DirectPrint(report, printerName))
                    return direectPrint.Execute();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            return false;
        }


        /// <summary>
        /// Holds state shared by Execute, Print and the PrintPage handler. Execute must run first,
        /// because Print needs PrintStreams filled.
        /// </summary>
        internal class DirectPrint : Utils.ADisposable
        {
            readonly System.Drawing.Printing.PageSettings PageSettings;
            readonly Microsoft.Reporting.WinForms.LocalReport Report;
            readonly string PrinterName;
            /// <summary>
            /// Position in PrintStreams of the next page to draw; Print resets it to 0 before
            /// printing starts.
            /// </summary>
            int CurrentPageIndex;
            IList<Stream> PrintStreams;
            /// <summary>
            /// Becomes true once the PrintPage handler has run at least once, and Print returns it.
            /// </summary>
            bool Printed;
            System.Drawing.Printing.PaperSize PaperSize;
            System.Drawing.Printing.Margins Margins;


            internal bool Execute()
            {
                // These copies are used both for rendering and for the printer's page settings in
                // Print, so the two sizes agree.
                PaperSize = PageSettings.PaperSize;
                Margins = PageSettings.Margins;
                // PageSettings sizes are in hundredths of an inch, so each one goes through
                // ToInches; for example, a width of 850 becomes "8.5in".
                string deviceInfo =
                    "<DeviceInfo>" + 
                        "<OutputFormat>EMF</OutputFormat>" +
                        "<PageWidth>"  + ToInches(PaperSize.Width) + "</PageWidth>" +
                        "<PageHeight>" + ToInches(PaperSize.Height) + "</PageHeight>" +
                        "<MarginTop>"  + ToInches(Margins.Top) + "</MarginTop>" +
                        "<MarginLeft>" + ToInches(Margins.Left) + "</MarginLeft>" +
                        "<MarginRight>" + ToInches(Margins.Right) + "</MarginRight>" +
                        "<MarginBottom>" + ToInches(Margins.Bottom) + "</MarginBottom>" +
                    "</DeviceInfo>";

                PrintStreams = new List<Stream>();
                // The renderer calls this callback for each stream it needs. Each call gets a new
                // MemoryStream appended in call order, so the list order is the page order.
                // Rendering warnings are discarded.
                Report.Render("Image", deviceInfo, (_, _, _, _, _) =>
                {
                    Stream stream = new MemoryStream();
                    PrintStreams.Add(stream);
                    return stream;
                }, out Microsoft.Reporting.WinForms.Warning[] _);
                // Rewinds each stream so it can be read from the start after rendering has written
                // to it.
                foreach (Stream stream in PrintStreams) stream.Position = 0;

                bool result = Print();
                return result;
            }

            protected override void OnDispose(bool systemDisposing)
            {
                // The null check covers disposal before Execute has run, and a second disposal
                // after PrintStreams has been cleared.
                if (PrintStreams != null)
                {                                                      // PREventing a memory leak
                    foreach (Stream stream in PrintStreams) stream.Close();       // When you're disposing something that might possibly have
                    PrintStreams = null;                                          // allocated a bunch of memory, it's useful to indicate this
                }                                                              // explicitly by setting variables to null. This gives the
                                                                               // object(s) being disposed a chance to be garbage-collected and 
                                                                               // thus free the memory allocated.
            }


            internal DirectPrint(Microsoft.Reporting.WinForms.LocalReport report, string printerName)
            {
                Report = report;
                PrinterName = printerName;
                // The object initializer builds a new PageSettings that holds the paper size and
                // margins defined in the report.
                PageSettings = new()
                {
                    PaperSize = report.GetDefaultPageSettings().PaperSize,
                    Margins = report.GetDefaultPageSettings().Margins
                };
            }


            private static string ToInches(int hundrethsOfInch)
            {
                double inches = hundrethsOfInch / 100.0;
                // The invariant culture keeps '.' as the decimal separator on any machine locale;
                // for example, 25 becomes "0.25in" and 1100 becomes "11in".
                return inches.ToString(System.Globalization.CultureInfo.InvariantCulture) + "in";
            }


            private bool Print()
            {
                Printed = false;
                // Print can only run after Execute has rendered at least one page stream.
                if (PrintStreams == null || PrintStreams.Count == 0) throw new Exception("Error: no stream to print.");
                System.Drawing.Printing.PrintDocument printDoc = 
                    new() 
                    { 
                        PrinterSettings = 
                        { 
                            PrinterName = PrinterName 
                        } 
                    };
                // IsValid is false when PrinterName matches no installed printer, and the
                // exception thrown here ends as false in PrintToPrinter.
                if (!printDoc.PrinterSettings.IsValid)
                {
                    throw new Exception("Error: cannot find printer: " + PrinterName);
                }
                else
                {
                    printDoc.DefaultPageSettings.PaperSize = PaperSize;
                    printDoc.DefaultPageSettings.Margins = Margins;
                    CurrentPageIndex = 0;
                    // printDoc.Print calls this handler once per page until HasMorePages is false.
                    // With 3 streams, it draws indexes 0, 1 and 2; after the third call, 3 < 3 is
                    // false, so printing stops.
                    printDoc.PrintPage += new System.Drawing.Printing.PrintPageEventHandler((_, pageEventArgs) =>
                    {
                        Printed = true;
                        Stream stream = PrintStreams[CurrentPageIndex];
                        stream.Position = 0;
                        using var pageImage = new System.Drawing.Imaging.Metafile(stream);
                        // The page bounds are shifted up and left by the hard margins because the
                        // Graphics origin sits at the printable area's corner. This lines the
                        // image up with the paper's physical edge.
                        System.Drawing.Rectangle adjustedRect = new(
                            pageEventArgs.PageBounds.Left - (int)pageEventArgs.PageSettings.HardMarginX,
                            pageEventArgs.PageBounds.Top - (int)pageEventArgs.PageSettings.HardMarginY,
                            pageEventArgs.PageBounds.Width,
                            pageEventArgs.PageBounds.Height);
                        // Paints the page white before drawing the metafile.
                        pageEventArgs.Graphics.FillRectangle(System.Drawing.Brushes.White, adjustedRect);
                        pageEventArgs.Graphics.DrawImage(pageImage, adjustedRect);
                        CurrentPageIndex++;
                        pageEventArgs.HasMorePages = CurrentPageIndex < PrintStreams.Count;
                    });
                    // Printed is read after Print returns, so it reflects whether any PrintPage
                    // call happened.
                    printDoc.Print();
                    return Printed;
                }
            }
        }
    }
}

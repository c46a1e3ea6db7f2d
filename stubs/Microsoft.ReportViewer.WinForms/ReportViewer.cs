// Stand-in for the ReportViewer library (Microsoft.Reporting.WinForms), written from its callers in this
// project. The viewer is a WPF element here (the dialogs place it straight in a Grid): it shows the rows of
// its local report's data sources in read-only grids and prints the report's text pages.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Microsoft.Reporting.WinForms
{
    /// <summary>
    /// Shows a LocalReport. RefreshReport may be called from any thread; the grids are built on the
    /// viewer's own.
    /// </summary>
    public class ReportViewer : ContentControl
    {
        public ProcessingMode ProcessingMode { get; set; } = ProcessingMode.Local;

        public PageCountMode PageCountMode { get; set; } = PageCountMode.Estimate;

        public LocalReport LocalReport { get; private set; } = new LocalReport();

        /// <summary>
        /// Drops the report and what is shown, leaving a new empty local report.
        /// </summary>
        public void Reset()
        {
            LocalReport = new LocalReport();
            Dispatcher.Invoke(() => Content = null);
        }

        public void RefreshReport()
        {
            LocalReport report = LocalReport;
            Dispatcher.Invoke(() =>
            {
                var panel = new StackPanel();
                foreach (ReportDataSource source in report.DataSources)
                {
                    panel.Children.Add(new TextBlock { Text = source.Name, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 4, 0, 2) });
                    panel.Children.Add(new DataGrid { ItemsSource = source.Value as IEnumerable, IsReadOnly = true, AutoGenerateColumns = true });
                }
                Content = new ScrollViewer { Content = panel, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto };
            });
        }

        public int GetTotalPages() => LocalReport.Pages().Count;

        /// <summary>
        /// Asks for a printer and prints the report's pages on it; gives the dialog's answer.
        /// </summary>
        public bool? PrintDialog()
        {
            var dialog = new System.Windows.Controls.PrintDialog();
            bool? result = dialog.ShowDialog();
            if (result != true)
                return result;
            var document = new FixedDocument();
            var size = new Size(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight);
            document.DocumentPaginator.PageSize = size;
            foreach (var lines in LocalReport.Pages())
            {
                var page = new FixedPage { Width = size.Width, Height = size.Height };
                page.Children.Add(new TextBlock
                {
                    Text = string.Join("\n", lines),
                    FontFamily = new FontFamily("Courier New"),
                    FontSize = 12,
                    LineHeight = 16,
                    LineStackingStrategy = LineStackingStrategy.BlockLineHeight,
                    Margin = new Thickness(96)
                });
                document.Pages.Add(new PageContent { Child = page });
            }
            dialog.PrintDocument(document.DocumentPaginator, LocalReport.ReportEmbeddedResource ?? "Report");
            return result;
        }
    }
}

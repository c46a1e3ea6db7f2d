using System;
using System.Drawing.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;

namespace ViewModels.Reports.WebReports.Component
{
    /// <summary>
    /// Where a server (HTML) report goes: it is shown here, saved as a PDF file in the chosen
    /// folder and printed on the chosen printer. An empty printer name means it is not printed.
    /// </summary>
    public partial class WebReport : UserControl
    {
        public WebReport()
        {
            InitializeComponent();
            CbPrinter.Items.Add("");
            foreach (string Printer in PrinterSettings.InstalledPrinters)
                CbPrinter.Items.Add(Printer);
            SaveFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }

        public string SaveFolder
        {
            get => TbSaveFolder.Text;
            set => TbSaveFolder.Text = value ?? "";
        }

        public string PrinterName
        {
            get => CbPrinter.SelectedItem as string ?? "";
            set
            {
                if (!string.IsNullOrEmpty(value) && !CbPrinter.Items.Contains(value))
                    CbPrinter.Items.Add(value);
                CbPrinter.SelectedItem = value ?? "";
            }
        }

        /// <summary>
        /// Shows the report, writes it to pdfFileName and prints it on printerName when one is
        /// given. False when the PDF could not be written.
        /// </summary>
        public async Task<bool> Output(string html, string pdfFileName, string printerName)
        {
            await Browser.EnsureCoreWebView2Async(null);
            var Loaded = new TaskCompletionSource<bool>();
            void Completed(object sender, CoreWebView2NavigationCompletedEventArgs e) => Loaded.TrySetResult(e.IsSuccess);
            Browser.CoreWebView2.NavigationCompleted += Completed;
            Browser.CoreWebView2.NavigateToString(html);
            await Loaded.Task;
            Browser.CoreWebView2.NavigationCompleted -= Completed;

            var Settings = Browser.CoreWebView2.Environment.CreatePrintSettings();
            Settings.ShouldPrintBackgrounds = true;
            bool Saved = await Browser.CoreWebView2.PrintToPdfAsync(pdfFileName, Settings);
            if (!string.IsNullOrEmpty(printerName))
            {
                Settings.PrinterName = printerName;
                await Browser.CoreWebView2.PrintAsync(Settings);
            }
            return Saved;
        }

        private void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            using (var Dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = SaveFolder })
            {
                if (Dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    SaveFolder = Dialog.SelectedPath;
            }
        }
    }
}

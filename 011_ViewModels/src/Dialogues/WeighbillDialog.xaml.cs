/*
 * Shows a shipment waybill as HTML in a WebView2 control and prints it to a printer named by the
 * caller. The constructor starts WebView2 initialization and asks WebReportsModel to build the
 * waybill for the trip id. Whenever the model reports an HTML file, the view navigates to it. The
 * Printed flag, set after a successful print or when the user agrees to close anyway, decides
 * whether closing asks for confirmation.
 */
using System;
using System.Windows;
using System.Windows.Threading;

using Utils;
using Utils.Windows;

using ViewModels.Reporting.DataSets;
using ViewModels.Reports.WebReports;

using Microsoft.Reporting.WinForms;
using System.ComponentModel;
using ViewModels.Reports;
using Protocol.Data;

using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace ViewModels.Dialogues {
	/// <summary>
	/// Interaction logic for WeighbillDialog.xaml
	/// </summary>
	public partial class WeighbillDialog : Window {
		Trip trip;
		readonly bool isCOD;
		readonly string codAmount;
		readonly bool isShowTripIdPlusPieceCount;
		readonly string PrinterName;
		/// <summary>
		/// False until PrintAsync succeeds or the user confirms closing from the Close button; both
		/// closing paths read it.
		/// </summary>
		bool Printed;
		readonly WebReportsModel ModelWebReports;

		public void setTrip(Trip _trip) {
			this.trip = _trip;
		}

		/// <summary>
		/// Runs for every close path, including the title bar. Answering No cancels the close, and
		/// answering Yes lets it proceed.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e) {
			if(!Printed) {
				MessageBoxResult rc = MessageBox.Show("The waybill hasn't been printed.\nAre you sure?", "Waybill Not Printed", MessageBoxButton.YesNo, MessageBoxImage.Question);

				if(rc == MessageBoxResult.No) {
					base.OnClosing(e);

					e.Cancel = true;
				}
			}
		}

		public WeighbillDialog(string printer, Trip _trip, bool _isCOD, string _codAmount, bool _showTripIdPlusPieceCount, string resellerName, string resellerPhone) {
			this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

			PrinterName = printer;

			this.InitializeComponent();

			// Created before its OnPageAvailable callback is assigned, which in turn happens
			// before ShipmentEntry_Waybill is called at the end of the constructor.
			ModelWebReports = new WebReportsModel();

			// Initialization is not awaited here; CoreWebView2 stays null until it finishes, so
			// printing awaits it first.
			WebView2.EnsureCoreWebView2Async(null, null);

			// here's where we will set the source to what we want HTML wise 

			ModelWebReports.OnPageAvailable = (string htmlFileName) => {
				try {
					// Builds a file URI from the local path the model supplies; a path that cannot
					// form a URI is written to the console and the view stays unchanged.
					WebView2.Source = new Uri("file://" + htmlFileName);
				} catch(Exception e) {
					Console.WriteLine(e);
				}
			};
			trip = _trip;

			string tripId = trip.TripId;
			string iD = tripId;
			isCOD = _isCOD;
			codAmount = _codAmount;
			isShowTripIdPlusPieceCount = _showTripIdPlusPieceCount;
			ViewModels.ReportBrowser.ReportSettings reportSettings = new ViewModels.ReportBrowser.ReportSettings();

			Logging.WriteLogLine("Running Driver Manifest shipment report");
			// Requests the waybill for the trip id; the resulting page arrives through
			// OnPageAvailable.
			ModelWebReports.ShipmentEntry_Waybill(iD);
		}

		/// <summary>
		/// Setting Printed before Close stops OnClosing from asking the same question a second
		/// time.
		/// </summary>
		private void BtnClose_Click(object sender, RoutedEventArgs e) {
			if(!Printed) {
				MessageBoxResult rc = MessageBox.Show("The waybill hasn't been printed.\nAre you sure?", "Waybill Not Printed", MessageBoxButton.YesNo, MessageBoxImage.Question);

				if(rc == MessageBoxResult.Yes) {
					Printed = true;
					this.Close();
				}
			} else {
				this.Close();
			}
		}

		/// <summary>
		/// Requires CoreWebView2 to be initialized, because the settings are created from its
		/// environment; BtnPrint_Click awaits initialization before calling this.
		/// </summary>
		private CoreWebView2PrintSettings GetSelectedPrinterPrintSettings(string printerName) {
			CoreWebView2PrintSettings printSettings = null;

			// Create a new print settings object from the current WebView2 environment
			printSettings = WebView2.CoreWebView2.Environment.CreatePrintSettings();

			// Set the print settings for the WebView2 control
			printSettings.PrinterName = printerName;
			// Keeps background colours and images in the printout and includes the header and
			// footer.
			printSettings.ShouldPrintBackgrounds = true;
			printSettings.ShouldPrintHeaderAndFooter = true;

			// Return the print settings object
			return printSettings;
		}
		/// <summary>
		/// Initialization is awaited again here because CoreWebView2 stays null until the
		/// constructor's unawaited call completes.
		/// </summary>
		private async void BtnPrint_Click(object sender, RoutedEventArgs e) {
			await WebView2.EnsureCoreWebView2Async(null, null);
			string printerName = PrinterName;
			var printSettings = GetSelectedPrinterPrintSettings(printerName);

			string title = WebView2.CoreWebView2.DocumentTitle;
			try {
				// Printed is set only when the status is Succeeded. An unavailable printer and any
				// other status each show their own message and leave the close warning in place.
				var printStatus = await WebView2.CoreWebView2.PrintAsync(printSettings);
				if(printStatus == CoreWebView2PrintStatus.Succeeded) {
					Printed = true;
					MessageBox.Show(this, "Printing " + title + " document to printer is succeeded", "Print to printer");
				} else if(printStatus == CoreWebView2PrintStatus.PrinterUnavailable) {
					MessageBox.Show(this, "Selected printer is not found, not available, offline or error state", "Print to printer");
				}
				else {
						MessageBox.Show(this, "Printing " + title + " document to printer is failed", "Print");
					}
			} catch(ArgumentException) {
				// Invalid print settings for the specified printer name.
				MessageBox.Show(this, "Invalid settings provided for the specified printer", "Print");
			} catch(Exception) {
				// Printing is already in progress.
				MessageBox.Show(this, "Printing " + title + " document already in progress", "Print");
			}
		}

	}
}

/*
 * Shows the tracking report for a single trip in a local ReportViewer, titled with the trip id.
 * The constructor loads the embedded TrackingReport.rdlc, binds a TrackingDetailsList built from
 * the trip, and renders it. The print button is enabled only after a successful render. Printing
 * and closing log their progress.
 */
using System;
using System.Reflection;
using System.Windows;

using Utils;
using Utils.Windows;

using ViewModels.Reporting.DataSets;

using Microsoft.Reporting.WinForms;

using Protocol.Data;

namespace ViewModels.Dialogues {
	/// <summary>
	/// Interaction logic for TrackingDialog.xaml. It uses the ReportViewer but doesn't connect to the Report Manager
	/// </summary>
	public partial class TrackingDialog : Window {
		public TrackingDialog(Trip trip) {
			this.InitializeComponent();

			var TitleTemplate = (string) Application.Current.TryFindResource("DialoguesTrackingDialogTitle");
			// The title resource holds an "@1" placeholder, so "Tracking @1" with trip id "T100"
			// becomes "Tracking T100".
			this.Title = TitleTemplate.Replace("@1", trip.TripId);

			TrackingReportViewer.Reset();

			TrackingReportViewer.ProcessingMode = ProcessingMode.Local;

			string Rep = Assembly.GetExecutingAssembly().GetName().Name + ".Reports.TrackingReport.rdlc";
			LocalReport Local = TrackingReportViewer.LocalReport;
			Local.EnableExternalImages = true;
			Local.ReportEmbeddedResource = Rep;

			// "DataSet1" must match the dataset name inside TrackingReport.rdlc for the rows to
			// bind.
			var ReportDataSource = new ReportDataSource() { Name = "DataSet1", Value = new TrackingDetailsList(trip) };
			Local.DataSources.Clear();
			Local.DataSources.Add(ReportDataSource);

			try {
				TrackingReportViewer.RefreshReport();
				// Skipped when RefreshReport throws, leaving printing disabled for a report that
				// failed to render.
				btnPrint.IsEnabled = true;
			} catch(Exception exc) {
				Logging.WriteLogLine("ERROR: Trying to generate report: " + exc);
			}
		}

		private void BtnPrint_Click(object sender, RoutedEventArgs e) {
			var lr = TrackingReportViewer.LocalReport;
			var rps = lr.GetDefaultPageSettings();
			Logging.WriteLogLine("settings paper size: " + rps.PaperSize);
			Logging.WriteLogLine("settings margins: " + rps.Margins);
			// Forces a real page count so the logged total is exact rather than estimated.
			TrackingReportViewer.PageCountMode = PageCountMode.Actual;
			Logging.WriteLogLine("this.ManifestViewer.GetTotalPages(): " + TrackingReportViewer.GetTotalPages());

			try {
				TrackingReportViewer.PrintDialog();
			} catch(Exception exc) {
				Logging.WriteLogLine("Exception: Message: " + exc.Message + ", " + exc.StackTrace);
			}
		}

		private void BtnClose_Click(object sender, RoutedEventArgs e) {
			Logging.WriteLogLine("Closing");
			Close();
		}
	}
}

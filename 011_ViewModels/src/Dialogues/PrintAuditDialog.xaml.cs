/*
 * Displays an audit report for a trip in a local ReportViewer and lets the user print or close it.
 * The constructor loads the embedded TripAudit.rdlc definition and binds the trip and its audit
 * lines as its data source. It then renders the report and enables the print button only if
 * rendering succeeds. Print errors are written to the log rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;

using Utils.Windows;

using ViewModels.Reporting.DataSets;

using Microsoft.Reporting.WinForms;

using Protocol.Data;

namespace ViewModels.Dialogues {
	/// <summary>
	/// Interaction logic for PrintAuditDialog.xaml. It uses the ReportViewer but doesn't connect to the Report Manager
	/// </summary>
	public partial class PrintAuditDialog : Window {
		public PrintAuditDialog(Trip trip, List<AuditLine> auditLines, string title = "Audit for Item") {
			this.InitializeComponent();

			this.Title = title;

			// Clears any earlier report state so the definition and data sources set below start
			// fresh.
			AuditReportViewer.Reset();

			AuditReportViewer.ProcessingMode = ProcessingMode.Local;

			// Embedded resource names are the assembly name followed by the folder path, so a
			// report in Reports/TripAudit.rdlc of assembly "X" resolves to
			// "X.Reports.TripAudit.rdlc".
			string Rep = Assembly.GetExecutingAssembly().GetName().Name + ".Reports.TripAudit.rdlc";
			LocalReport Local = AuditReportViewer.LocalReport;
			Local.EnableExternalImages = true;
			Local.ReportEmbeddedResource = Rep;

			// The data source name must match the dataset name declared inside the .rdlc
			// definition, or the report has no data to bind.
			var ReportDataSource = new ReportDataSource() { Name = "DataSet1", Value = new AuditDetailsList(trip, auditLines) };
			Local.DataSources.Clear();
			Local.DataSources.Add(ReportDataSource);

			try {
				AuditReportViewer.RefreshReport();
				// Reached only if RefreshReport did not throw, so printing stays disabled when the
				// report could not be generated.
				btnPrint.IsEnabled = true;
			} catch(Exception e) {
				Logging.WriteLogLine("ERROR: Trying to generate report: " + e);
			}
		}

		private void BtnPrint_Click(object sender, RoutedEventArgs e) {
			var lr = AuditReportViewer.LocalReport;
			var rps = lr.GetDefaultPageSettings();
			Logging.WriteLogLine("settings paper size: " + rps.PaperSize);
			Logging.WriteLogLine("settings margins: " + rps.Margins);
			// Actual mode makes GetTotalPages return the real page count instead of an estimate.
			AuditReportViewer.PageCountMode = PageCountMode.Actual;
			Logging.WriteLogLine("this.ManifestViewer.GetTotalPages(): " + AuditReportViewer.GetTotalPages());

			try {
				// Any failure from the print dialog is logged and the window stays open.
				AuditReportViewer.PrintDialog();
			} catch(Exception exc) {
				Logging.WriteLogLine("Exception: Message: " + exc.Message + ", " + exc.StackTrace);
			}
		}

		private void
			BtnClose_Click(object sender, RoutedEventArgs e) =>
			this.Close();
	}
}

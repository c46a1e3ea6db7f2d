/*
 * Shows one of two locally processed reports, chosen by matching the settings' description against
 * localized resource names. The constructor sets the owner and title, then starts a background
 * task. That task asks PickReport for an embedded report name and data source, and if both are
 * present, hands them to the viewer on the UI thread. Failures while loading or rendering are
 * logged, leaving the viewer empty.
 */
using System;
using System.Threading.Tasks;
using System.Reflection;
using System.Windows;

using Utils;
using Utils.Windows;

using ViewModels.Invoicing;
using ViewModels.Reporting.DataSets;
using ViewModels.ReportBrowser;

using Microsoft.Reporting.WinForms;

namespace ViewModels.Dialogues {
	/// <summary>
	/// Interaction logic for ReportDialog.xaml. It uses the ReportViewer but doesn't connect to the Report Manager
	/// </summary>
	public partial class ReportDialog : Window {
		/// <summary>
		/// Settings passed in by the caller; PickReport reads them to build the report's data.
		/// </summary>
		readonly ReportBrowser.ReportSettings ReportSettings;
		/// <summary>
		/// Localized display names compared against the settings' description to choose a report;
		/// TryFindResource yields null when a key is missing.
		/// </summary>
		readonly string LanrezoReportName = (string) Application.Current.TryFindResource("ReportBrowserReportsDescriptionsLanrezo");
		readonly string PhoenixInvoiceName = (string) Application.Current.TryFindResource("ReportDialogPhoenixInvoiceTitle");

		public ReportDialog(Window owner, ReportSettings reportSettings) {
			this.Owner = owner;
			this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			this.InitializeComponent();
			this.ReportSettings = reportSettings;
			Logging.WriteLogLine("Setting report to " + reportSettings.Description);
			this.Title = (string) (Application.Current.TryFindResource("ReportDialogTitle"));
			// The resource title carries an "@1" placeholder, so "Report: @1" with description
			// "Sales" becomes "Report: Sales".
			this.Title = this.Title.Replace("@1", reportSettings.Description);

			ReportViewer.Reset();

			// Data loading runs off the UI thread so the window can appear while the report's data
			// is fetched.
			Task.Run(async () => {
				try {
					(string Rep, ReportDataSource ReportDataSource) = await PickReport(reportSettings.Description);

					// A description matching neither name gives an empty report name and a null
					// source, and nothing is loaded.
					if(Strings.IsNotNullOrWhiteSpace(Rep) && ReportDataSource != null) {
						// The viewer's LocalReport belongs to the UI thread, so it is configured
						// through the dispatcher.
						this.Dispatcher.Invoke(() => {
							LocalReport Local = this.ReportViewer.LocalReport;
							Local.EnableExternalImages = true;
							Local.ReportEmbeddedResource = Rep;

							Local.DataSources.Clear();

							Local.DataSources.Add(ReportDataSource);

							try {
								// refresh last
								this.ReportViewer.RefreshReport();
							} catch(Exception E) {
								Logging.WriteLogLine("Exception caught: " + E);
							}
						});
					}
				} catch(Exception E) {
					Logging.WriteLogLine("Exception caught: " + E);
				}
			});
		}

		/// <summary>
		/// Returns the embedded .rdlc resource name and its "DataSet1" source for a recognized
		/// description, or an empty string and null otherwise.
		/// </summary>
		async Task<(string, ReportDataSource)> PickReport(string description) {
			string Report = String.Empty;
			ReportDataSource Rds = null;

			if(description == this.LanrezoReportName) {
				Report = Assembly.GetExecutingAssembly().GetName().Name + ".Reports.LanrezoShipmentReport.rdlc";
				Rds = new ReportDataSource() {
					Name = "DataSet1",
					Value = await new LanrezoShipmentReportDetailsList(this.ReportSettings).Load()
				};
			} else if(description == this.PhoenixInvoiceName) {
				Report = Assembly.GetExecutingAssembly().GetName().Name + ".Reports.Phoenix.PhoenixInvoiceWaybill.rdlc";
				Rds = new ReportDataSource() {
					Name = "DataSet1",
					Value = new PhoenixInvoiceWaybillDetailsList((InvoicingModel.InvoiceReportSettings) this.ReportSettings)
				};
			}

			return (Report, Rds);
		}

		private void BtnPrint_Click(object sender, RoutedEventArgs e) {
		}

		private void BtnClose_Click(object sender, RoutedEventArgs e) =>
			this.Close();
	}
}

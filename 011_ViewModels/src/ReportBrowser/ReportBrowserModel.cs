/*
 * Builds the Report Browser's list of reports and the form that runs them. OnInitialised registers
 * each report description with the action that runs it in Runners, then builds Reports from those
 * descriptions. Outside design mode it loads package types, zones and address groups from the
 * server concurrently to fill the form's lists. Execute_Run finds the selected report's action by
 * its Description, copies the form's values into that report's ReportSettings and calls the
 * action. The Lanrezo report is built locally through CreateLanrezoShipmentReport, and every other
 * report is passed to WebReportsModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using AzureRemoteService;
using Protocol.Data;
using Utils;
using Utils.Windows;
using ViewModels.ReportBrowser.CreateExcel;
using ViewModels.Reports.WebReports;

namespace ViewModels.ReportBrowser
{
    /// <summary>
    /// The Report Browser: a list of reports and one form of choices. Run copies the choices into
    /// the chosen report's settings and runs it: the server reports through the Web Reports model,
    /// the Lanrezo shipment report as an Excel file.
    /// </summary>
    public class ReportBrowserModel : XamlViewModel.Wpf.ViewModelBase
    {
        /// <summary>
        /// Runs the server reports; its drivers, companies and statuses fill the form's lists.
        /// </summary>
        public WebReportsModel WebReports { get; } = new WebReportsModel();

        /// <summary>
        /// Reports is built from the Runners keys in OnInitialised. Execute_Run acts only when
        /// SelectedReportSettings is one of these entries, and does nothing while it is null.
        /// </summary>
        public List<ReportSettings> Reports { get => Get(() => Reports, new List<ReportSettings>()); set => Set(() => Reports, value); }
        public ReportSettings SelectedReportSettings { get => Get(() => SelectedReportSettings, (ReportSettings)null); set => Set(() => SelectedReportSettings, value); }

        /// <summary>
        /// Only the day of each bound value matters to a report, because Execute_Run passes
        /// SelectedFrom through StartOfDay and SelectedTo through EndOfDay.
        /// </summary>
        public DateTimeOffset SelectedFrom { get => Get(() => SelectedFrom, DateTimeOffset.Now); set => Set(() => SelectedFrom, value); }
        public DateTimeOffset SelectedTo { get => Get(() => SelectedTo, DateTimeOffset.Now); set => Set(() => SelectedTo, value); }

        /// <summary>
        /// The list holds just All until GetPackageTypes replaces it, and the replacement also
        /// starts with All.
        /// </summary>
        public List<string> PackageTypes { get => Get(() => PackageTypes, new List<string> { ReportSettings.All }); set => Set(() => PackageTypes, value); }
        public string SelectedPackageType { get => Get(() => SelectedPackageType, ReportSettings.All); set => Set(() => SelectedPackageType, value); }

        public string SelectedDriver { get => Get(() => SelectedDriver, ReportSettings.All); set => Set(() => SelectedDriver, value); }
        /// <summary>
        /// The default comes from WebReports, so WebReports must already be set when this getter
        /// first runs; its property initializer sees to that.
        /// </summary>
        public string SelectedCompany { get => Get(() => SelectedCompany, WebReports.AllAccountName); set => Set(() => SelectedCompany, value); }

        /// <summary>
        /// GetZones fills this list with All followed by the distinct operations from the zone
        /// names.
        /// </summary>
        public List<string> Operations { get => Get(() => Operations, new List<string> { ReportSettings.All }); set => Set(() => Operations, value); }
        public string SelectedOperation { get => Get(() => SelectedOperation, ReportSettings.All); set => Set(() => SelectedOperation, value); }

        /// <summary>
        /// Address groups as description, a tab and the member count.
        /// </summary>
        public List<string> GroupNames { get => Get(() => GroupNames, new List<string>()); set => Set(() => GroupNames, value); }
        /// <summary>
        /// Execute_Run reads SelectedGroupNames only when AllGroups is false. When AllGroups is
        /// true, the report gets { All } instead.
        /// </summary>
        public List<string> SelectedGroupNames { get => Get(() => SelectedGroupNames, new List<string>()); set => Set(() => SelectedGroupNames, value); }
        public bool AllGroups { get => Get(() => AllGroups, true); set => Set(() => AllGroups, value); }

        /// <summary>
        /// Statuses are kept as their text form, matching what ReportSettings stores.
        /// </summary>
        public string SelectedFromStatus { get => Get(() => SelectedFromStatus, STATUS.UNSET.AsString()); set => Set(() => SelectedFromStatus, value); }
        public string SelectedToStatus { get => Get(() => SelectedToStatus, STATUS.UNSET.AsString()); set => Set(() => SelectedToStatus, value); }

        public int SelectedExceedDays { get => Get(() => SelectedExceedDays, 7); set => Set(() => SelectedExceedDays, value); }
        public string String1 { get => Get(() => String1, ""); set => Set(() => String1, value); }

        /// <summary>
        /// The whole zone list is handed to every report in Rs.Zones, not only to the Lanrezo
        /// report.
        /// </summary>
        public List<Zone> Zones { get => Get(() => Zones, new List<Zone>()); set => Set(() => Zones, value); }

        /// <summary>
        /// What each report does, by its description.
        /// </summary>
        readonly Dictionary<string, Action<ReportSettings>> Runners = new Dictionary<string, Action<ReportSettings>>();

        /// <summary>
        /// If two resource keys resolve to the same description, the later AddReport overwrites the
        /// earlier runner, so Reports lists that description once.
        /// </summary>
        protected override async void OnInitialised()
        {
            base.OnInitialised();
            var W = WebReports;
            AddReport("ReportBrowserReportsDescriptionsLanrezo", RunLanrezoShipmentReport);
            AddReport("ReportBrowserReportsDescriptionsGeneralShipment", W.ReportBrowserExecuteGeneralShipmentReport);
            AddReport("ReportBrowserReportsDescriptionsWaybill", W.ReportBrowserExecuteWaybillReport);
            AddReport("ReportBrowserReportsDescriptionsDriverManifest", W.ReportBrowserExecuteDriverManifest);
            AddReport("ReportBrowserReportsDescriptionsDriverArriveTime", W.ReportBrowserExecuteDriverArriveTimeReport);
            AddReport("ReportBrowserReportsDescriptionsFuelSurchargePeriod", W.ReportBrowserExecuteFuelSurchargePeriodReport);
            AddReport("ReportBrowserReportsDescriptionsFuelSurchargeDaily", W.ReportBrowserExecuteFuelSurchargeDailyReport);
            AddReport("ReportBrowserReportsDescriptionsCallTakerStatistics", W.ReportBrowserExecuteCallTakerStatisticsReport);
            AddReport("ReportBrowserReportsDescriptionsCallTakerDaily", W.ReportBrowserExecuteCallTakerDailyReport);
            AddReport("ReportBrowserReportsDescriptionsCallTakerRevenue", W.ReportBrowserExecuteCallTakerRevenueReport);
            AddReport("ReportBrowserReportsDescriptionsGLPostingTotals", W.ReportBrowserExecuteGLPostingTotalsReport);
            AddReport("ReportBrowserReportsDescriptionsInvoice", W.ReportBrowserExecuteInvoiceReport);
            // Each report gets its own ReportSettings, and Execute_Run overwrites its choices on
            // every run.
            Reports = Runners.Keys.Select(D => new ReportSettings { Description = D }).ToList();

            // All three loaders catch and log their own exceptions, so Task.WhenAll does not throw
            // and a failure in one does not stop the others.
            if (!IsInDesignMode)
                await Task.WhenAll(GetPackageTypes(), GetZones(), GetGroups());
        }

        void AddReport(string resourceKey, Action<ReportSettings> run)
        {
            // A description missing from the dictionaries shows as its key.
            Runners[FindStringResource(resourceKey) ?? resourceKey] = run;
        }

        /// <summary>
        /// This returns null when there is no running Application or the key is not found;
        /// AddReport then falls back to the key.
        /// </summary>
        static string FindStringResource(string name) => (string)Application.Current?.TryFindResource(name);

        async Task GetPackageTypes()
        {
            try
            {
                var Pts = await Azure.Client.RequestGetPackageTypes();
                var Names = new List<string> { ReportSettings.All };
                // If the server returns null, the list stays as just All. Otherwise the types
                // follow All, ordered by SortOrder and then by Description.
                if (Pts != null)
                    Names.AddRange(Pts.OrderBy(P => P.SortOrder).ThenBy(P => P.Description).Select(P => P.Description));
                // The list is assigned only once it is complete. On an exception this line is
                // skipped and the previous list stays.
                PackageTypes = Names;
            }
            catch (Exception E)
            {
                Logging.WriteLogLine("Exception loading package types: " + E);
            }
        }

        /// <summary>
        /// The operations are the first parts of the zone names ("Operation-Region").
        /// </summary>
        async Task GetZones()
        {
            try
            {
                var Zs = await Azure.Client.RequestZones();
                // A null result gives an empty zone list, and zones with blank names are dropped.
                Zones = (Zs ?? new Zones()).Where(Z => !string.IsNullOrWhiteSpace(Z.Name)).ToList();
                var Ops = new List<string> { ReportSettings.All };
                // Item1 is the operation. For example, zones "North-A", "North-B" and "South-C"
                // give All, North, South. Empty operations are skipped.
                Ops.AddRange(Zones.Select(Z => CreateLanrezoShipmentReport.ExtractOperationRegion(Z.Name).Item1)
                                  .Where(Op => Op != "").Distinct().OrderBy(Op => Op));
                Operations = Ops;
            }
            catch (Exception E)
            {
                Logging.WriteLogLine("Exception loading zones: " + E);
            }
        }

        async Task GetGroups()
        {
            try
            {
                var Groups = await Azure.Client.RequestGetCompanyAddressGroups();
                var Names = new List<string>();
                // A null group list is treated as empty, which leaves GroupNames empty.
                foreach (var G in (IEnumerable<CompanyAddressGroup>)Groups ?? new List<CompanyAddressGroup>())
                {
                    // Member counts are requested one group at a time, awaiting each before the
                    // next.
                    var Companies = await Azure.Client.RequestGetCompaniesWithinAddressGroup(G.GroupNumber);
                    // The count is taken from the first result's Companies. A null or empty result
                    // counts as 0, so a group "Depots" with no data lists as "Depots\t0".
                    int Count = Companies?.Count > 0 ? Companies[0].Companies.Count : 0;
                    Names.Add(G.Description + "\t" + Count);
                }
                // The names are sorted without regard to case, through ToLower.
                GroupNames = Names.OrderBy(N => N.ToLower()).ToList();
            }
            catch (Exception E)
            {
                Logging.WriteLogLine("Exception loading address groups: " + E);
            }
        }

        /// <summary>
        /// Copies the form into the chosen report's settings and runs the report.
        /// </summary>
        public void Execute_Run()
        {
            var Rs = SelectedReportSettings;
            // A report whose description has no runner is ignored.
            if (Rs == null || !Runners.TryGetValue(Rs.Description, out var Run))
                return;

            Rs.SelectedFrom = SelectedFrom.StartOfDay();
            Rs.SelectedTo = SelectedTo.EndOfDay();
            // A null choice falls back to the same default the property starts with.
            Rs.SelectedPackageType = SelectedPackageType ?? ReportSettings.All;
            Rs.SelectedDriver = SelectedDriver ?? ReportSettings.All;
            Rs.CompanyCode = SelectedCompany ?? WebReports.AllAccountName;
            // "All" stands for every operation, so the report gets a column for each.
            Rs.SelectedOperations = SelectedOperation == null || SelectedOperation == ReportSettings.All
                                        ? Operations.Where(Op => Op != ReportSettings.All).ToList()
                                        : new List<string> { SelectedOperation };
            // The chosen group entries keep their tab and count text. The list is copied, so later
            // changes to the selection do not alter the settings.
            Rs.SelectedGroups = AllGroups ? new List<string> { ReportSettings.All } : SelectedGroupNames.ToList();
            Rs.SelectedFromStatus = SelectedFromStatus ?? STATUS.UNSET.AsString();
            Rs.SelectedToStatus = SelectedToStatus ?? STATUS.UNSET.AsString();
            Rs.SelectedExceedDays = SelectedExceedDays;
            // The free text is trimmed, so a shipment id typed with stray spaces still matches.
            Rs.String1 = (String1 ?? "").Trim();
            Rs.Zones = Zones;

            Logging.WriteLogLine("Running report: " + Rs.Description);
            // The call returns as soon as the action does. An async runner such as
            // RunLanrezoShipmentReport goes on after Execute_Run has returned.
            Run(Rs);
        }

        /// <summary>
        /// The report loads its data first and then runs with the filled settings. A failure that
        /// reports no errors shows no message.
        /// </summary>
        async void RunLanrezoShipmentReport(ReportSettings rs)
        {
            var Report = await new CreateLanrezoShipmentReport().Load();
            var (Ok, Errors, FileName) = Report.Run(rs);
            if (Ok)
                Logging.WriteLogLine("Saved report " + FileName);
            else if (Errors.Count > 0)
                Xceed.Wpf.Toolkit.MessageBox.Show(string.Join("\n", Errors), FindStringResource("ReportBrowserReportsErrorsTitle"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}

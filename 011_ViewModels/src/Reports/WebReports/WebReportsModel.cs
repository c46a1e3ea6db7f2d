/*
 * Collects report parameters (date range, truck, status range, company, trip or invoice id), sends
 * a named Report request through Azure.Client, and shows the returned HTML. ShowReport writes the
 * HTML to a temporary file, raises OnPageAvailable and opens the file. OnInitialised loads the
 * truck list and the company list at the same time. The company load also builds the
 * name-to-customer-code lookup that the general trip and invoice waybill reports index into. Each
 * report has an Execute_ method exposed as a command looked up by name, and most have a
 * ReportBrowserExecute method that copies ReportSettings into the shared properties before calling
 * it.
 */
namespace ViewModels.Reports.WebReports
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using AzureRemoteService;
    using CommandViewModel;
    using static ViewModels.Globals.DataContext;
    using Ids;
    using Protocol.Data;
    using Utils.Windows;
    using Utils;
    using ViewModels.ReportBrowser;
    using XamlViewModel.Wpf;
    public class WebReportsModel : ViewModelBase
    {
        /// <summary>
        /// Compared with each company's untrimmed CompanyName in GetCompanyNames, so a matching
        /// entry stays in DictCustomerNamesIds but is left out of the CompanyNames picker.
        /// </summary>
        public string GlobalAddressBookId = MainDataContext.GLOBAL_ADDRESS_BOOK_NAME;
        /// <summary>
        /// Rebuilt by GetCompanyNames and keyed by each company's CompanyName as loaded, plus the
        /// "All Accounts" entry. Updates, Execute_GeneralTripReport and
        /// Execute_PhoenixInvoiceWaybill index it directly with CompanyName, so a name that is not
        /// a key throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, CustomerCodeCompanyName> DictCustomerNamesIds = new Dictionary<string, CustomerCodeCompanyName>();
        /// <summary>
        /// Pseudo-company that is always appended to CompanyNames and mapped to AllAccountCode, so
        /// picking it sends the code "All" instead of a real customer code.
        /// </summary>
        public string AllAccountName = "All Accounts";
        public string AllAccountCode = "All";
        /// <summary>
        /// Receives the temp HTML path before the file is opened. The file is later removed by the
        /// task queued in ShowReport, so handlers should read it promptly.
        /// </summary>
        public Action<string> OnPageAvailable;
        /// <summary>
        /// base.OnInitialised runs first. The two loads then run concurrently and are awaited
        /// together. Because the method is async void, callers such as
        /// ReportBrowserExecuteGeneralShipmentReport return before the loads finish.
        /// </summary>
        protected override async void OnInitialised()
        {
            base.OnInitialised();
            await Task.WhenAll(GetTrucks(), GetCompanyNames());
        }
        /// <summary>
        /// A null reply shows nothing. Otherwise the .html suffix added to the temp name lets the
        /// file open as a web page. Deletion is queued through Utils.Tasks.RunVoid so that it runs
        /// after the viewer has been started.
        /// </summary>
        private void ShowReport(ReportReply rep)
        {
            if (rep == null) return;
            var FileName = Path.GetTempFileName() + ".html";
            File.WriteAllText(FileName, rep.HtmlReport);
            OnPageAvailable?.Invoke(FileName);
            System.Diagnostics.Process.Start(FileName);
            Utils.Tasks.RunVoid(10000, () =>
            {
                File.Delete(FileName);
            });
        }
        #region Trip
        /// <summary>
        /// Holds a trip id from OnArgumentChange or a shipment id from ShipmentEntry_Waybill. Only
        /// the waybill report sends it, as StringArg1.
        /// </summary>
        public string TripId { get => Get(() => TripId, ""); set => Set(() => TripId, value); }
        /// <summary>
        /// Only string arguments are used, trimmed first, so " T100 " becomes "T100". Any other
        /// argument type leaves TripId unchanged.
        /// </summary>
        public override void OnArgumentChange(object arg)
        {
            base.OnArgumentChange(arg);
            if (arg is string s)
                TripId = s.Trim();
        }
        /// <summary>
        /// Both dates default to the current moment. The range-based executors swap them when
        /// DateTo is earlier than DateFrom and write the swap back, so the UI shows the corrected
        /// order.
        /// </summary>
        public DateTimeOffset DateFrom { get => Get(() => DateFrom, DateTimeOffset.Now); set => Set(() => DateFrom, value); }
        public DateTimeOffset DateTo { get => Get(() => DateTo, DateTimeOffset.Now); set => Set(() => DateTo, value); }
        #endregion
        #region Trucks
        /// <summary>
        /// Typed as IList and replaced as a whole by GetTrucks rather than mutated. It stays an
        /// empty list until the driver request returns.
        /// </summary>
        public IList Trucks { get => Get(() => Trucks, new List<string>() ); set => Set(() => Trucks, value); }
        public string SelectedTruck { get => Get(() => SelectedTruck, ""); set => Set(() => SelectedTruck, value); }
        /// <summary>
        /// Builds "All" followed by every driver's StaffId in ascending order. For StaffIds "d2"
        /// and "d1" the list is ["All", "d1", "d2"]. A null reply leaves just ["All"]. Index 0 is
        /// always "All", so SelectedTruck is reset to "All" on every load.
        /// </summary>
        async Task GetTrucks()
        {
            var List = new List<string>() { "All" };
            var Names = await Azure.Client.RequestGetDrivers();
            if (Names != null)
            {
                var CoNames = Names.Select(N => new { N, S = N.StaffId }).OrderBy(a => a.S).Select(a => a.S).ToList();
                List.AddRange(CoNames);
            }
            // We have to tell then to reload now
            Trucks = List;
            SelectedTruck = Trucks[0].ToString();
        }
        #endregion
        #region Status
        /// <summary>
        /// Each getter default calls GetPublicStatusStrings, so the start and end pickers get
        /// separate list instances. The chosen values are held as STATUS enums, both defaulting to
        /// UNSET.
        /// </summary>
        public IList StartStatus { get => Get(() => StartStatus, GetPublicStatusStrings()); set => Set(() => StartStatus, value); }
        public STATUS SelectedStartStatus { get => Get(() => SelectedStartStatus, STATUS.UNSET); set => Set(() => SelectedStartStatus, value); }
        public IList EndStatus { get => Get(() => EndStatus, GetPublicStatusStrings()); set => Set(() => EndStatus, value); }
        public STATUS SelectedEndStatus { get => Get(() => SelectedEndStatus, STATUS.UNSET); set => Set(() => SelectedEndStatus, value); }
        /// <summary>
        /// This builds the status names shown in both status pickers, from UNSET through DELETED.
        /// </summary>
        static IList GetPublicStatusStrings()
        {
            var List = new List<string>()
            {
                STATUS.UNSET.AsString(),
                STATUS.NEW.AsString(),
                STATUS.ACTIVE.AsString(),
                STATUS.DISPATCHED.AsString(),
                STATUS.PICKED_UP.AsString(),
                STATUS.DELIVERED.AsString(),
                STATUS.VERIFIED.AsString(),
                STATUS.POSTED.AsString(),
                STATUS.INVOICED.AsString(),
                STATUS.PAID.AsString(),
                STATUS.DELETED.AsString()
            };
            return List;
        }
        #endregion
        #region CompaniesCollection
        /// <summary>
        /// Replaced wholesale by GetCompanyNames. It holds the loaded company names, minus the
        /// global address book entry, with "All Accounts" last.
        /// </summary>
        public ObservableCollection<string> CompanyNames { get => Get(() => CompanyNames, new ObservableCollection<string>()); set => Set(() => CompanyNames, value); }
        /// <summary>
        /// Defaults to "All Accounts", which every load adds to DictCustomerNamesIds, so the
        /// lookups work with the default selection.
        /// </summary>
        public string CompanyName { get => Get(() => CompanyName, AllAccountName); set => Set(() => CompanyName, value); }
        /// <summary>
        /// Only logs the selection. The matching account code is worked out in Updates.
        /// </summary>
        public void WhenCompanyNameChanges()
        {
            Logging.WriteLogLine("Selected CompanyName: " + this.CompanyName);
        }
        /// <summary>
        /// Does nothing in design mode. Otherwise it rebuilds DictCustomerNamesIds and CompanyNames
        /// from the customer list on every call, including each run of Execute_GeneralTripReport.
        /// </summary>
        public async Task GetCompanyNames()
        {
            if (!IsInDesignMode)
            {
                // get the list of Account companies so we don't send ALL trips
                var Res = await Azure.Client.RequestGetCustomerCodeCompanyNameList();
                // The trimmed, lower-cased name is used only to sort and to drop duplicates.
                // OrderBy is stable and GroupBy keeps first-seen order, so for "Acme ", "acme" and
                // "Beta" the first object, "Acme ", is kept with its original name, followed by
                // "Beta".
                var Companies = Res.Select(Company => new { Company, CompanyName = Company.CompanyName.Trim().ToLower() })
                    .OrderBy(a => a.CompanyName)
                    .GroupBy(a => a.CompanyName, a => a.Company)
                    .Select(G => G.First())
                    .ToList();
                // Keys are the kept objects' original CompanyName values, the same strings placed
                // in CompanyNames, so a name picked from the list finds its entry.
                DictCustomerNamesIds = Companies.ToDictionary(a => a.CompanyName, a => a);
                // Dictionary.Add throws ArgumentException if a loaded company's name is exactly
                // "All Accounts".
                DictCustomerNamesIds.Add(AllAccountName, new CustomerCodeCompanyName() { CustomerCode = AllAccountCode, CompanyName = AllAccountName });
                // The collection initializer adds AllAccountName after the filtered names, so it
                // always appears last in the picker.
                var Names = new ObservableCollection<string>(
                    Companies.Where(Company => Company.CompanyName != GlobalAddressBookId)
                        .Select(Company => Company.CompanyName)
                    )
                { AllAccountName };
                CompanyNames = Names;
                Logging.WriteLogLine("Loaded " + Names.Count + " companies");
            }
        }
        #endregion
        #region Invoice
        /// <summary>
        /// Free text. InvoiceReport sends it as-is, while PhoenixInvoiceWaybill parses it to an
        /// int.
        /// </summary>
        public string InvoiceId { get => Get(() => InvoiceId, ""); set => Set(() => InvoiceId, value); }
        public void WhenInvoiceIdChanges()
        {
            Logging.WriteLogLine("Invoice Id: " + this.InvoiceId);
        }
        #endregion
        #region CallTakerStatisticsReport
        public string CallTakerStatisticsReportName { get => Get(() => CallTakerStatisticsReportName, "CallTakerStatistics"); set => Set(() => CallTakerStatisticsReportName, value); }
        /// <summary>
        /// Resolved by key from the base class Commands table. The same pattern backs every
        /// ICommand property below.
        /// </summary>
        public ICommand CallTakerStatisticsReport => Commands["CallTakerStatisticsReport"];
        /// <summary>
        /// Sends DateFrom and DateTo unchanged, with no swap and no whole-day widening, unlike the
        /// driver and fuel reports.
        /// </summary>
        public async void Execute_CallTakerStatisticsReport()
        {
            var Result = await Azure.Client.RequestReport(new Report() { Name = "CallTakerStatistics", DateTimeArg1 = DateFrom, DateTimeArg2 = DateTo, });
            ShowReport(Result);
        }
        /// <summary>
        /// Overwrites the shared DateFrom and DateTo before running, so the view's own date pickers
        /// change as well.
        /// </summary>
        public void ReportBrowserExecuteCallTakerStatisticsReport(ReportSettings rs)
        {
            DateFrom = rs.SelectedFrom;
            DateTo = rs.SelectedTo;
            Execute_CallTakerStatisticsReport();
        }
        #endregion
        #region CallTakerDailyReport
        public string CallTakerDailyReportName { get => Get(() => CallTakerDailyReportName, "CallTakerDaily"); set => Set(() => CallTakerDailyReportName, value); }
        public ICommand CallTakerDailyReport => Commands["CallTakerDailyReport"];
        /// <summary>
        /// Same request shape as the statistics report, under the name "CallTakerDaily".
        /// </summary>
        public async void Execute_CallTakerDailyReport()
        {
            var Result = await Azure.Client.RequestReport(new Report() { Name = "CallTakerDaily", DateTimeArg1 = DateFrom, DateTimeArg2 = DateTo, });
            ShowReport(Result);
        }
       public void ReportBrowserExecuteCallTakerDailyReport(ReportSettings rs)
        {
            DateFrom = rs.SelectedFrom;
            DateTo = rs.SelectedTo;
            Execute_CallTakerDailyReport();
        }
        #endregion
        #region CallTakerRevenueReport
        public string CallTakerRevenueReportName { get => Get(() => CallTakerRevenueReportName, "calltakerrevenue"); set => Set(() => CallTakerRevenueReportName, value); }
        public ICommand CallTakerRevenueReport => Commands["CallTakerRevenueReport"];
        /// <summary>
        /// Same request shape as the statistics report, under the name "CallTakerRevenue".
        /// </summary>
        public async void Execute_CallTakerRevenueReport()
        {
            var Result = await Azure.Client.RequestReport(new Report() { Name = "CallTakerRevenue", DateTimeArg1 = DateFrom, DateTimeArg2 = DateTo, });
            ShowReport(Result);
        }
        public void ReportBrowserExecuteCallTakerRevenueReport(ReportSettings rs)
        {
            DateFrom = rs.SelectedFrom;
            DateTo = rs.SelectedTo;
            Execute_CallTakerRevenueReport();
        }
        #endregion
        #region ShipmentEntry_Waybill
        public ICommand WaybillReport => Commands["WaybillReport"];
        /// <summary>
        /// Ignores DateFrom and DateTo and always asks for the 24 hours ending now. Run at 10:00,
        /// it covers 10:00 the previous day up to 10:00. The shipment id travels in TripId.
        /// </summary>
        public async void Execute_WaybillReport()
        {
            DateTimeOffset Now = DateTimeOffset.Now;
            var Result =
                await Azure.Client.RequestReport(new Report()
                {
                    Name = "WaybillReport",
                    DateTimeArg1 = Now.AddDays(-1),
                    DateTimeArg2 = Now,
                    StringArg1 = TripId,
                });
            ShowReport(Result);
        }
        /// <summary>
        /// Stores the id in TripId first because Execute_WaybillReport reads it from there, and the
        /// id stays in TripId afterwards.
        /// </summary>
        public void ShipmentEntry_Waybill(string shipmentid)
        {
            TripId = shipmentid;
            // note: Manifest uses Trip ID, Waybills use Shipment ID
            Execute_WaybillReport();
        }
        /// <summary>
        /// Only String1 is taken from the settings. The waybill window is fixed, so the settings'
        /// dates play no part.
        /// </summary>
        public void ReportBrowserExecuteWaybillReport(ReportSettings rs)
        {
            ShipmentEntry_Waybill(rs.String1);
        }
        #endregion
        #region Driver Manifest
        public string DriverManifestName { get => Get(() => DriverManifestName, "drivermanifest"); set => Set(() => DriverManifestName, value); }
        public ICommand DriverManifestReport => Commands["DriverManifestReport"];
        /// <summary>
        /// The swap keeps the range ordered: From 5th and To 3rd become 3rd to 5th.
        /// DateFrom.StartOfDay() and DateTo.EndOfDay() are then sent with SelectedTruck, where
        /// "All" is the first picker entry.
        /// </summary>
        public async void Execute_DriverManifestReport()
        {
            if (DateTo < DateFrom) (DateFrom, DateTo) = (DateTo, DateFrom);
            var Result =
                await Azure.Client.RequestReport(new Report()
                {
                    Name = "DriverManifest",
                    IsLandscape = true,
                    DateTimeArg1 = DateFrom.StartOfDay(),
                    DateTimeArg2 = DateTo.EndOfDay(),
                    StringArg1 = SelectedTruck,
                });
            ShowReport(Result);
        }
        /// <summary>
        /// SelectedDriver is copied into SelectedTruck because the manifest sends SelectedTruck as
        /// its driver argument.
        /// </summary>
        public void ReportBrowserExecuteDriverManifest(ReportSettings rs)
        {
            DateFrom = rs.SelectedFrom;
            DateTo = rs.SelectedTo;
            SelectedTruck = rs.SelectedDriver;
            Execute_DriverManifestReport();
        }
        #endregion
        #region Driver Arrive Time
        public string DriverArriveTimeName { get => Get(() => DriverArriveTimeName, "driverarrivetimereport"); set => Set(() => DriverArriveTimeName, value); }
        public ICommand DriverArriveTimeReport => Commands["DriverArriveTimeReport"];
        /// <summary>
        /// Same swap, whole-day range and truck argument as the driver manifest, under a different
        /// report name.
        /// </summary>
        public async void Execute_DriverArriveTimeReport()
        {
            if (DateTo < DateFrom) (DateFrom, DateTo) = (DateTo, DateFrom);
            var Result =
                await Azure.Client.RequestReport(new Report()
                {
                    Name = "DriverArriveTimeReport",
                    IsLandscape = true,
                    DateTimeArg1 = DateFrom.StartOfDay(),
                    DateTimeArg2 = DateTo.EndOfDay(),
                    StringArg1 = SelectedTruck,
                });
            ShowReport(Result);
        }
        public void ReportBrowserExecuteDriverArriveTimeReport(ReportSettings rs)
        {
            DateFrom = rs.SelectedFrom;
            DateTo = rs.SelectedTo;
            SelectedTruck = rs.SelectedDriver;
            Execute_DriverArriveTimeReport();
        }
        #endregion
        #region FuelSurchargePeriod
        public string FuelSurchargePeriodReportName { get => Get(() => FuelSurchargePeriodReportName, "FuelSurchargePeriod"); set => Set(() => FuelSurchargePeriodReportName, value); }
        public ICommand FuelSurchargePeriodReport => Commands["FuelSurchargePeriodReport"];
        /// <summary>
        /// Sends SelectedTruck like the driver reports, so a specific truck or "All" narrows the
        /// period figures.
        /// </summary>
        public async void Execute_FuelSurchargePeriodReport()
        {
            if (DateTo < DateFrom) (DateFrom, DateTo) = (DateTo, DateFrom);
            var Result =
                await Azure.Client.RequestReport(new Report()
                {
                    Name = "FuelSurchargePeriod",
                    IsLandscape = true,
                    DateTimeArg1 = DateFrom.StartOfDay(),
                    DateTimeArg2 = DateTo.EndOfDay(),
                    StringArg1 = SelectedTruck,
                });
            ShowReport(Result);
        }
        public void ReportBrowserExecuteFuelSurchargePeriodReport(ReportSettings rs)
        {
            DateFrom = rs.SelectedFrom;
            DateTo = rs.SelectedTo;
            SelectedTruck = rs.SelectedDriver;
            Execute_FuelSurchargePeriodReport();
        }
        #endregion
        #region FuelSurchargeDaily
        public string FuelSurchargeDailyReportName { get => Get(() => FuelSurchargeDailyReportName, "FuelSurchargeDaily"); set => Set(() => FuelSurchargeDailyReportName, value); }
        public ICommand FuelSurchargeDailyReport => Commands["FuelSurchargeDailyReport"];
        /// <summary>
        /// Identical to the period variant apart from the report name.
        /// </summary>
        public async void Execute_FuelSurchargeDailyReport()
        {
            if (DateTo < DateFrom) (DateFrom, DateTo) = (DateTo, DateFrom);
            var Result =
                await Azure.Client.RequestReport(new Report()
                {
                    Name = "FuelSurchargeDaily",
                    IsLandscape = true,
                    DateTimeArg1 = DateFrom.StartOfDay(),
                    DateTimeArg2 = DateTo.EndOfDay(),
                    StringArg1 = SelectedTruck,
                });
            ShowReport(Result);
        }
        public void ReportBrowserExecuteFuelSurchargeDailyReport(ReportSettings rs)
        {
            DateFrom = rs.SelectedFrom;
            DateTo = rs.SelectedTo;
            SelectedTruck = rs.SelectedDriver;
            Execute_FuelSurchargeDailyReport();
        }
        #endregion
        #region GeneralShipmentReport
        /// <summary>
        /// Status strings are turned back into STATUS values with AsStatus. OnInitialised reloads
        /// trucks and companies without being awaited. CompanyName then takes rs.CompanyCode, which
        /// the executor uses directly as a DictCustomerNamesIds key.
        /// </summary>
        public void ReportBrowserExecuteGeneralShipmentReport(ReportSettings rs)
        {
            DateFrom = rs.SelectedFrom;
            DateTo = rs.SelectedTo;
            SelectedStartStatus = rs.SelectedFromStatus.AsStatus();
            SelectedEndStatus = rs.SelectedToStatus.AsStatus();
            OnInitialised();
            CompanyName = rs.CompanyCode;
            Execute_GeneralTripReport();
        }
        #endregion
        #region GeneralTripReport
        public ICommand GeneralTripReport => Commands["GeneralTripReport"];
        /// <summary>
        /// Awaits GetCompanyNames before the lookup, so the dictionary reflects a fresh load even
        /// when OnInitialised has not finished. Statuses are cast through int to decimal because
        /// the request carries them as DecimalArg1 and DecimalArg2.
        /// </summary>
        public async void Execute_GeneralTripReport()
        {
            if (DateTo < DateFrom) (DateFrom, DateTo) = (DateTo, DateFrom);
            await GetCompanyNames();
            var Result =
                await Azure.Client.RequestReport(new Report()
                {
                    Name = "GeneralTripReport",
                    IsLandscape = true,
                    DateTimeArg1 = DateFrom.StartOfDay(),
                    DateTimeArg2 = DateTo.EndOfDay(),
                    DecimalArg1 = (decimal)(int)SelectedStartStatus,
                    DecimalArg2 = (decimal)(int)SelectedEndStatus,
                    StringArg1 = DictCustomerNamesIds[CompanyName].CustomerCode,
                });
            ShowReport(Result);
        }
        /// <summary>
        /// Mirror values kept by Updates. SelectedAccount holds a customer code rather than a name.
        /// </summary>
        public string SelectedAccount { get => Get(() => SelectedAccount, ""); set => Set(() => SelectedAccount, value); }
        public decimal SelectedStartStatusDec { get => Get(() => SelectedStartStatusDec, 0.0M); set => Set(() => SelectedStartStatusDec, value); }
        public decimal SelectedEndStatusDec { get => Get(() => SelectedEndStatusDec, 0.0M); set => Set(() => SelectedEndStatusDec, value); }
        /// <summary>
        /// Recomputes the mirrors from the three properties named in the attributes. An empty
        /// CompanyName gives "", "All Accounts" gives "All", and any other name is looked up in
        /// DictCustomerNamesIds. Each status enum is stored as its integer value in decimal form.
        /// </summary>
        [DependsUpon500("CompanyName")]
        [DependsUpon500("SelectedStartStatus")]
        [DependsUpon500("SelectedEndStatus")]
        public void Updates()
        {
            if (CompanyName.IsNotNullOrEmpty())
            {
                if (CompanyName == AllAccountName)
                {
                    SelectedAccount = AllAccountCode;
                }
                else
                {
                    SelectedAccount = DictCustomerNamesIds[CompanyName].CustomerCode;
                }
            }
            else
            {
                SelectedAccount = "";
            }
            SelectedStartStatusDec = (decimal)(int)SelectedStartStatus;
            SelectedEndStatusDec = (decimal)(int)SelectedEndStatus;
        }
        #endregion
        #region InvoiceReport
        /// <summary>
        /// Defaults to a one-entry list.
        /// </summary>
        public List<string> EmailAddresses { get => Get(() => EmailAddresses, new List<string>() { "reports@example.com", }); set => Set(() => EmailAddresses, value); }
        public ICommand TestReturnBeforeExecute => Commands["TestReturnBeforeExecute_"];
        /// <summary>
        /// Always returns true and performs no other work.
        /// </summary>
        public bool TestReturnBeforeExecute_()
        {
            return true;
        }
        #endregion
        #region BarcodeTest
        public ICommand BarcodeTest => Commands["BarcodeTest"];
        /// <summary>
        /// Sends only the report name, with no dates or filters.
        /// </summary>
        public async void Execute_BarcodeTest()
        {
            var Result = await Azure.Client.RequestReport(new Report() { Name = "BarcodeTest", });
            ShowReport(Result);
        }
        #endregion
        #region GLPostingTotalsReport
        public ICommand GLPostingTotalsReport => Commands["GLPostingTotalsReport"];
        /// <summary>
        /// Like the call-taker reports, it sends the dates unchanged.
        /// </summary>
        public async void Execute_GLPostingTotalsReport()
        {
            var Result = await Azure.Client.RequestReport(new Report() { Name = "GLPostingTotals", DateTimeArg1 = DateFrom, DateTimeArg2 = DateTo, });
            ShowReport(Result);
        }
        public void ReportBrowserExecuteGLPostingTotalsReport(ReportSettings rs)
        {
            DateFrom = rs.SelectedFrom;
            DateTo = rs.SelectedTo;
            Execute_GLPostingTotalsReport();
        }
        #endregion
        #region PhoenixInvoiceWaybill
        public ICommand PhoenixInvoiceWaybill => Commands["PhoenixInvoiceWaybill"];
        /// <summary>
        /// invoiceId stays -1 when InvoiceId is blank. int.TryParse sets it to 0 when the text is
        /// not a number, so "" gives -1, "123" gives 123 and "12a" gives 0. The customer code comes
        /// from DictCustomerNamesIds[CompanyName].
        /// </summary>
        public async void Execute_PhoenixInvoiceWaybill()
        {
            if (DateTo < DateFrom) (DateFrom, DateTo) = (DateTo, DateFrom);
            var invoiceId = -1;
            if (this.InvoiceId.IsNotNullOrWhiteSpace())
                int.TryParse(this.InvoiceId, out invoiceId);
            var Result =
                await Azure.Client.RequestReport(new Report()
                {
                    Name = "PhoenixInvoiceWaybill",
                    IsLandscape = false,
                    DateTimeArg1 = DateFrom.StartOfDay(),
                    DateTimeArg2 = DateTo.EndOfDay(),
                    StringArg1 = DictCustomerNamesIds[CompanyName].CustomerCode,
                    DecimalArg1 = invoiceId,
                });
            ShowReport(Result);
        }
        #endregion
        #region InvoiceReport
        public ICommand InvoiceReport => Commands["InvoiceReport"];
        /// <summary>
        /// Sends InvoiceId as raw text in StringArg1, over the same swapped, whole-day date range
        /// as the other invoice report.
        /// </summary>
        public async void Execute_InvoiceReport()
        {
            if (DateTo < DateFrom) (DateFrom, DateTo) = (DateTo, DateFrom);
            var Result =
                await Azure.Client.RequestReport(new Report()
                {
                    Name = "InvoiceReport",
                    IsLandscape = false,
                    DateTimeArg1 = DateFrom.StartOfDay(),
                    DateTimeArg2 = DateTo.EndOfDay(),
                    StringArg1 = InvoiceId,
                });
            ShowReport(Result);
        }
        /// <summary>
        /// Copies the dates and String1 into the shared properties, so InvoiceId keeps the
        /// settings' value after the run.
        /// </summary>
        public void ReportBrowserExecuteInvoiceReport(ReportSettings rs)
        {
            DateFrom = rs.SelectedFrom;
            DateTo = rs.SelectedTo;
            InvoiceId = rs.String1;
            Execute_InvoiceReport();
        }
        public string InvoiceReportName { get => Get(() => InvoiceReportName, "InvoiceReport"); set => Set(() => InvoiceReportName, value); }
        public string ComponentFunctions { get => Get(() => ComponentFunctions, "EMAIL_CSV"); set => Set(() => ComponentFunctions, value); }
        #endregion
        #region BuldBulkInvoiceReportName
        public string BulkInvoiceReportName { get => Get(() => BulkInvoiceReportName, "BulkInvoiceReport"); set => Set(() => BulkInvoiceReportName, value); }
        /// <summary>
        /// Defaults to a one-entry list, separate from EmailAddresses.
        /// </summary>
        public List<string> InvoiceEmailAddresses { get => Get(() => InvoiceEmailAddresses, new List<string>() { "reports@example.com", }); set => Set(() => InvoiceEmailAddresses, value); }

        #endregion
    }
}

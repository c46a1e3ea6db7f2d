/*
 * Drives three invoicing tasks: one account's posted shipments, every account with posted
 * shipments in a bulk period, and finding existing invoices to output again. On initialisation it
 * loads the accounts into AccountIds, which maps display names back to account ids for the
 * filters, summaries, bulk lists and invoice creation. Posted shipments are searched per period
 * into PostedTrips or BulkPostedTrips, and the account lists are rebuilt from them. CreateInvoice
 * serves both single and bulk runs: it adds the invoice, marks the shipments INVOICED and outputs
 * the report through the view's report components, which are only reached after SetView.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AzureRemoteService;
using Protocol.Data;
using Utils;
using Utils.Windows;
using ViewModels.Reports.WebReports.Component;

namespace ViewModels.Invoicing
{
    /// <summary>
    /// Invoicing of posted shipments: one account at a time, every account with posted shipments
    /// in a period (bulk), and browsing the invoices made. An invoice is added on the server, its
    /// shipments become INVOICED, and the server's invoice report is saved as a PDF (and printed).
    /// </summary>
    public class InvoicingModel : XamlViewModel.Wpf.ViewModelBase
    {
        /// <summary>
        /// An invoice and its shipments, for the invoice waybill report.
        /// </summary>
        public class InvoiceReportSettings : ReportBrowser.ReportSettings
        {
            public long InvoiceNumber { get; set; }
            public string AccountId { get; set; } = "";
            public List<Trip> Trips { get; set; } = new List<Trip>();
        }

        /// <summary>
        /// This program name is recorded on the update list that marks shipments INVOICED.
        /// </summary>
        const string PROGRAM = "Invoicing";
        const string INVOICE_REPORT = "InvoiceReport";
        /// <summary>
        /// The bulk report name is chosen when CreateInvoice runs with isBulk; otherwise
        /// INVOICE_REPORT is used, which is also what browsing uses.
        /// </summary>
        const string BULK_INVOICE_REPORT = "BulkInvoiceReport";

        /// <summary>
        /// View is null until SetView. Until then CreateInvoice makes no output, and
        /// Execute_ViewInvoice returns at once.
        /// </summary>
        Invoicing View;

        public void SetView(Invoicing view) => View = view;

        public bool Loaded { get => Get(() => Loaded, false); set => Set(() => Loaded, value); }

        /// <summary>
        /// In design mode no server call is made.
        /// </summary>
        protected override async void OnInitialised()
        {
            base.OnInitialised();
            if (!IsInDesignMode)
                await GetCompanyNames();
        }

        #region Accounts

        /// <summary>
        /// Account id by the name shown for it, "Company (account id)".
        /// </summary>
        readonly Dictionary<string, string> AccountIds = new Dictionary<string, string>();

        public List<string> AllCompanyNames { get => Get(() => AllCompanyNames, new List<string>()); set => Set(() => AllCompanyNames, value); }

        /// <summary>
        /// The accounts listed, after the filter; changed in place, since the page sets it as the
        /// list's source.
        /// </summary>
        public ObservableCollection<string> CompanyNames { get; } = new ObservableCollection<string>();

        public string CompanyName { get => Get(() => CompanyName, ""); set => Set(() => CompanyName, value); }
        public string AdhocFilter { get => Get(() => AdhocFilter, ""); set => Set(() => AdhocFilter, value); }
        public bool OnlyShowAccountWithPosted { get => Get(() => OnlyShowAccountWithPosted, true); set => Set(() => OnlyShowAccountWithPosted, value); }

        /// <summary>
        /// Gives the display name of an account, e.g. code AC1 named Acme gives "Acme (AC1)", and a
        /// name equal to its code gives just the code. These names key AccountIds, so they are what
        /// the lists hold and what the lookups take back.
        /// </summary>
        static string ToDisplayName(string code, string name) => name == code ? code : $"{name} ({code})";

        async Task GetCompanyNames()
        {
            try
            {
                // A null reply counts as no accounts, so AccountIds ends up empty.
                var Companies = await Azure.Client.RequestGetCustomerCodeCompanyNameList() ?? new CustomerCodeCompanyNameList();
                AccountIds.Clear();
                foreach (var C in Companies)
                    AccountIds[ToDisplayName(C.CustomerCode, C.CompanyName)] = C.CustomerCode;
                AllCompanyNames = AccountIds.Keys.OrderBy(N => N.ToLower()).ToList();
                Execute_Filter();
            }
            catch (Exception E)
            {
                Logging.WriteLogLine("Exception loading accounts: " + E);
            }
        }

        /// <summary>
        /// Null or unknown names give an empty string, which callers read as no account.
        /// </summary>
        public string GetAccountIdFromFormattedCompanyName(string name) =>
            name != null && AccountIds.TryGetValue(name, out var Id) ? Id : "";

        /// <summary>
        /// This is a linear search by id. For an id not in AccountIds, FirstOrDefault gives a pair
        /// with a null key, so the id itself is returned.
        /// </summary>
        string GetFormattedCompanyName(string accountId) =>
            AccountIds.FirstOrDefault(A => A.Value == accountId).Key ?? accountId;

        /// <summary>
        /// Lists the accounts whose name holds the filter text and, when asked, that have posted
        /// shipments in the period.
        /// </summary>
        public void Execute_Filter()
        {
            // A null filter counts as empty, which matches every name.
            string Filter = (AdhocFilter ?? "").ToLower();
            // These are the accounts with posted shipments in the account-invoice period. While
            // OnlyShowAccountWithPosted is on, any other account is hidden, so the list stays
            // empty until GetPostedTrips has found shipments.
            var WithPosted = new HashSet<string>(PostedTrips.Select(T => T.AccountId));
            // Every name in AllCompanyNames comes from AccountIds' keys, so the indexer lookup
            // always finds it.
            var Names = AllCompanyNames.Where(N => N.ToLower().Contains(Filter)
                                                   && (!OnlyShowAccountWithPosted || WithPosted.Contains(AccountIds[N]))).ToList();
            // The bound collection is changed on the UI thread; the filtering itself has already
            // run before.
            Dispatcher.Invoke(() =>
            {
                CompanyNames.Clear();
                foreach (var N in Names)
                    CompanyNames.Add(N);
            });
        }

        [DependsUpon(nameof(OnlyShowAccountWithPosted))]
        public void WhenOnlyShowAccountWithPostedChanges() => Execute_Filter();

        #endregion

        #region Account invoice

        /// <summary>
        /// The account-invoice period defaults to the start and end of the current day.
        /// </summary>
        public DateTimeOffset FromDate { get => Get(() => FromDate, DateTimeOffset.Now.StartOfDay()); set => Set(() => FromDate, value); }
        public DateTimeOffset ToDate { get => Get(() => ToDate, DateTimeOffset.Now.EndOfDay()); set => Set(() => ToDate, value); }

        public List<Trip> PostedTrips { get => Get(() => PostedTrips, new List<Trip>()); set => Set(() => PostedTrips, value); }
        public string InvoicingSummary { get => Get(() => InvoicingSummary, ""); set => Set(() => InvoicingSummary, value); }

        static async Task<List<Trip>> SearchPostedTrips(DateTimeOffset from, DateTimeOffset to)
        {
            var Trips = await Azure.Client.RequestSearchTrips(new SearchTrips
            {
                StartStatus = STATUS.POSTED,
                EndStatus = STATUS.POSTED,
                FromDate = from,
                ToDate = to
            });
            // A null reply gives an empty list.
            return Trips?.ToList() ?? new List<Trip>();
        }

        public async Task GetPostedTrips()
        {
            try
            {
                // On failure the previous PostedTrips is kept.
                PostedTrips = await SearchPostedTrips(FromDate, ToDate);
                Logging.WriteLogLine($"Found {PostedTrips.Count} posted shipments");
            }
            catch (Exception E)
            {
                Logging.WriteLogLine("Exception loading posted shipments: " + E);
            }
            // This runs outside the try, so the account list is filtered again against whatever
            // posted shipments are now held.
            Execute_Filter();
        }

        static string FindStringResource(string name) => (string)System.Windows.Application.Current.TryFindResource(name);

        /// <summary>
        /// The posted shipments of the selected account, or of all accounts when none is selected.
        /// </summary>
        public string UpdateSummary()
        {
            // When CompanyName maps to no account the id is empty, and the summary covers every
            // posted shipment.
            string AccountId = GetAccountIdFromFormattedCompanyName(CompanyName);
            var Trips = AccountId.IsNotNullOrWhiteSpace() ? PostedTrips.Where(T => T.AccountId == AccountId).ToList() : PostedTrips;
            // Fills the @1 to @4 placeholders of the InvoicingSummary resource with the count, the
            // total to two decimals and the period's short dates. For example, amounts 10, 20.5
            // and 5 give "3" and "35.50".
            InvoicingSummary = FindStringResource("InvoicingSummary").Replace("@1", Trips.Count.ToString()).Replace("@2", Trips.Sum(T => T.TotalAmount).ToString("0.00")).Replace("@3", FromDate.ToString("d")).Replace("@4", ToDate.ToString("d"));
            return InvoicingSummary;
        }

        static async Task<List<Trip>> GetTrips(List<string> ids)
        {
            // A null reply gives an empty list.
            var Trips = await Azure.Client.RequestGetTrips(new TripIdList(ids));
            return Trips?.ToList() ?? new List<Trip>();
        }

        /// <summary>
        /// The full shipments (with their signatures) for the invoice.
        /// </summary>
        public List<Trip> GetTripsWithSignatures(List<string> ids) => Task.Run(() => GetTrips(ids)).Result;

        /// <summary>
        /// Adds the invoice for the account's shipments, marks them INVOICED and outputs the
        /// server's invoice report (the bulk report for a bulk run) through the tab's report
        /// component; showInvoice opens the PDF. Gives whether it worked and what happened.
        /// </summary>
        public async Task<(bool Ok, string Message)> CreateInvoice(string accountId, List<Trip> trips, bool showInvoice, bool isBulk)
        {
            try
            {
                // The display name serves as the fallback billing name and goes into the file name
                // and the message; an unknown id gives the id itself.
                string Company = GetFormattedCompanyName(accountId);
                var Now = DateTimeOffset.Now;
                // The billing name comes from the first shipment that has a non-blank one, else
                // from the display name. The number the server returns is used in the report
                // request and the file name.
                long Number = await Azure.Client.RequestAddInvoice(new Invoice
                {
                    AccountId = accountId,
                    BillingCompanyName = trips.Select(T => T.BillingCompanyName).FirstOrDefault(N => N.IsNotNullOrWhiteSpace()) ?? Company,
                    InvoiceDateTime = Now,
                    TripIds = trips.Select(T => T.TripId).ToList()
                });
                Logging.WriteLogLine($"Created invoice {Number} for {accountId} with {trips.Count} shipments");

                // The statuses are changed locally and sent back as one update list, so these
                // shipments are no longer POSTED on the server.
                foreach (var T in trips)
                    T.Status1 = STATUS.INVOICED;
                var Tul = new TripUpdateList { Program = PROGRAM };
                Tul.Trips.AddRange(trips);
                await Azure.Client.RequestAddUpdateTrips(Tul);

                // Bulk runs report over the bulk period and single runs over the account-invoice
                // period; both pass the invoice number as text.
                var Reply = await Azure.Client.RequestReport(new Report
                {
                    Name = isBulk ? BULK_INVOICE_REPORT : INVOICE_REPORT,
                    DateTimeArg1 = isBulk ? BulkFromDate : FromDate,
                    DateTimeArg2 = isBulk ? BulkToDate : ToDate,
                    StringArg1 = Number.ToString()
                });
                // The file is saved under BulkInvoiceSaveFolder for both kinds of run.
                var FileName = Path.Combine(BulkInvoiceSaveFolder, InvoiceFileName(Number, Company, Now));
                var Component = isBulk ? View?.BulkInvoiceSelections : View?.AccountInvoiceSelections;
                // Output happens only when the view is set, and the PDF opens only when output
                // reported success and showInvoice is set. The result is success either way, since
                // the invoice and the status update are already made.
                if (Component != null && await Component.Output(Reply?.HtmlReport ?? "", FileName, BulkInvoicePrinterName) && showInvoice)
                    Process.Start(FileName);
                return (true, $"Invoice {Number}: {Company}, {FileName}");
            }
            catch (Exception E)
            {
                Logging.WriteLogLine("Exception creating the invoice for " + accountId + ": " + E);
                // An exception at any step gives false. Steps already done on the server, such as
                // adding the invoice, stay done.
                return (false, accountId + ": " + E.Message);
            }
        }

        /// <summary>
        /// Invoice_number_company_date.pdf, with the characters a file name cannot hold replaced.
        /// </summary>
        static string InvoiceFileName(long number, string company, DateTimeOffset date)
        {
            // For example, invoice 42 for "A/B (AC1)" becomes Invoice_42_A_B (AC1)_ followed by
            // the yyyy-MM-dd date and .pdf, with the slash replaced by an underscore.
            var Name = $"Invoice_{number}_{company}_{date:yyyy-MM-dd}.pdf";
            foreach (var C in Path.GetInvalidFileNameChars())
                Name = Name.Replace(C, '_');
            return Name;
        }

        #endregion

        #region Bulk invoicing

        /// <summary>
        /// The bulk period is kept apart from the account-invoice period and defaults to the
        /// current day.
        /// </summary>
        public DateTimeOffset BulkFromDate { get => Get(() => BulkFromDate, DateTimeOffset.Now.StartOfDay()); set => Set(() => BulkFromDate, value); }
        public DateTimeOffset BulkToDate { get => Get(() => BulkToDate, DateTimeOffset.Now.EndOfDay()); set => Set(() => BulkToDate, value); }

        public List<Trip> BulkPostedTrips { get => Get(() => BulkPostedTrips, new List<Trip>()); set => Set(() => BulkPostedTrips, value); }

        /// <summary>
        /// The accounts with posted shipments in the bulk period.
        /// </summary>
        public ObservableCollection<string> AccountsToBeBulkInvoiced { get; } = new ObservableCollection<string>();

        public string BulkSelectedAccount { get => Get(() => BulkSelectedAccount, ""); set => Set(() => BulkSelectedAccount, value); }
        public List<Trip> BulkTripsForSelectedAccount { get => Get(() => BulkTripsForSelectedAccount, new List<Trip>()); set => Set(() => BulkTripsForSelectedAccount, value); }

        public string BulkInvoiceSaveFolder { get => Get(() => BulkInvoiceSaveFolder, ""); set => Set(() => BulkInvoiceSaveFolder, value); }
        public string BulkInvoicePrinterName { get => Get(() => BulkInvoicePrinterName, ""); set => Set(() => BulkInvoicePrinterName, value); }

        /// <summary>
        /// The invoices of a bulk run still to be made.
        /// </summary>
        public int DoneBulkInvoicing { get => Get(() => DoneBulkInvoicing, 0); set => Set(() => DoneBulkInvoicing, value); }

        public ICommand RefreshBulk => Commands[nameof(GetPostedTripsForBulkInvoicing)];

        public async Task GetPostedTripsForBulkInvoicing()
        {
            try
            {
                // On failure the previous bulk shipments are kept.
                BulkPostedTrips = await SearchPostedTrips(BulkFromDate, BulkToDate);
            }
            catch (Exception E)
            {
                Logging.WriteLogLine("Exception loading posted shipments: " + E);
            }
            // Both lists are rebuilt afterwards, so the accounts and the selected account's
            // shipments match what is now held.
            WhenSelectedBillingMethodChanges();
            WhenBulkSelectedAccountChanges();
        }

        /// <summary>
        /// Lists again the accounts that have posted shipments in the bulk period.
        /// </summary>
        public void WhenSelectedBillingMethodChanges()
        {
            // Takes the distinct account ids of the bulk shipments by display name in
            // case-insensitive order. Ids missing from AccountIds show as the bare id.
            var Names = BulkPostedTrips.Select(T => T.AccountId).Distinct().Select(GetFormattedCompanyName).OrderBy(N => N.ToLower()).ToList();
            Dispatcher.Invoke(() =>
            {
                AccountsToBeBulkInvoiced.Clear();
                foreach (var N in Names)
                    AccountsToBeBulkInvoiced.Add(N);
            });
        }

        [DependsUpon(nameof(BulkSelectedAccount))]
        public void WhenBulkSelectedAccountChanges()
        {
            string AccountId = GetAccountIdFromFormattedCompanyName(BulkSelectedAccount);
            // When the lookup fails the text itself is taken as the id, which matches the bare ids
            // listed for unknown accounts.
            if (AccountId.IsNullOrEmpty())
                AccountId = BulkSelectedAccount;
            BulkTripsForSelectedAccount = BulkPostedTrips.Where(T => T.AccountId == AccountId).ToList();
        }

        /// <summary>
        /// One invoice per listed account. Gives whether all were made, what was made and what
        /// failed.
        /// </summary>
        public async Task<(bool, List<string>, List<string>)> CreateBulkInvoicesForPeriod()
        {
            var Messages = new List<string>();
            var Errors = new List<string>();
            // The loop iterates a snapshot, so a rebuild of the bound list during the awaits does
            // not disturb it.
            foreach (var Account in AccountsToBeBulkInvoiced.ToList())
            {
                string AccountId = GetAccountIdFromFormattedCompanyName(Account);
                if (AccountId.IsNullOrEmpty())
                    AccountId = Account;
                // The shipments found by the bulk search are fetched again in full before
                // invoicing.
                var Ids = BulkPostedTrips.Where(T => T.AccountId == AccountId).Select(T => T.TripId).ToList();
                // Each account is invoiced on its own; a failure goes into Errors and the loop
                // moves on to the next account.
                var (Ok, Message) = await CreateInvoice(AccountId, await GetTrips(Ids), false, true);
                (Ok ? Messages : Errors).Add(Message);
                // The count goes down once per account, whether the invoice was made or not.
                DoneBulkInvoicing--;
            }
            // Searching again afterwards drops the invoiced accounts from the list.
            await GetPostedTripsForBulkInvoicing();
            // The result is true only when no account failed; an empty list gives true with no
            // messages.
            return (Errors.Count == 0, Messages, Errors);
        }

        #endregion

        #region Browse invoices

        public DateTimeOffset BrowseFromDate { get => Get(() => BrowseFromDate, DateTimeOffset.Now.StartOfDay()); set => Set(() => BrowseFromDate, value); }
        public DateTimeOffset BrowseToDate { get => Get(() => BrowseToDate, DateTimeOffset.Now.EndOfDay()); set => Set(() => BrowseToDate, value); }

        /// <summary>
        /// Browsing uses the first of these flags that is set, in the order number, account; the
        /// date range is used when neither is set.
        /// </summary>
        public bool BrowseByInvoiceNumber { get => Get(() => BrowseByInvoiceNumber, true); set => Set(() => BrowseByInvoiceNumber, value); }
        public bool BrowseByAccount { get => Get(() => BrowseByAccount, false); set => Set(() => BrowseByAccount, value); }
        public bool BrowseByDate { get => Get(() => BrowseByDate, false); set => Set(() => BrowseByDate, value); }
        public string BrowseInvoiceNumber { get => Get(() => BrowseInvoiceNumber, ""); set => Set(() => BrowseInvoiceNumber, value); }
        public string BrowseCompanyName { get => Get(() => BrowseCompanyName, ""); set => Set(() => BrowseCompanyName, value); }
        public string BrowseFilter { get => Get(() => BrowseFilter, ""); set => Set(() => BrowseFilter, value); }

        public List<Invoice> FoundInvoices { get => Get(() => FoundInvoices, new List<Invoice>()); set => Set(() => FoundInvoices, value); }
        public List<Invoice> Invoices { get => Get(() => Invoices, new List<Invoice>()); set => Set(() => Invoices, value); }

        public bool IsBrowseInvoiceSelected { get => Get(() => IsBrowseInvoiceSelected, false); set => Set(() => IsBrowseInvoiceSelected, value); }
        public Invoice SelectedInvoice { get => Get(() => SelectedInvoice, (Invoice)null); set => Set(() => SelectedInvoice, value); }
        public string InvoiceNumber { get => Get(() => InvoiceNumber, ""); set => Set(() => InvoiceNumber, value); }
        public List<string> InvoiceEmailAddresses { get => Get(() => InvoiceEmailAddresses, new List<string>()); set => Set(() => InvoiceEmailAddresses, value); }
        public string ViewInvoiceFileName { get => Get(() => ViewInvoiceFileName, ""); set => Set(() => ViewInvoiceFileName, value); }

        public ICommand FindInvoices => Commands[nameof(FindInvoices)];

        public async void Execute_FindInvoices()
        {
            var Request = new GetInvoices();
            if (BrowseByInvoiceNumber)
            {
                // Text that does not parse searches for invoice number 0.
                long.TryParse(BrowseInvoiceNumber, out long Number);
                Request.InvoiceNumber = Number;
            }
            else if (BrowseByAccount)
                Request.AccountId = GetAccountIdFromFormattedCompanyName(BrowseCompanyName);
            else
            {
                Request.FromDate = BrowseFromDate;
                Request.ToDate = BrowseToDate;
            }
            try
            {
                // Results are sorted by invoice number. A null reply gives none, and an exception
                // keeps the previous results.
                FoundInvoices = (await Azure.Client.RequestGetInvoices(Request))?.OrderBy(I => I.InvoiceNumber).ToList() ?? new List<Invoice>();
            }
            catch (Exception E)
            {
                Logging.WriteLogLine("Exception finding invoices: " + E);
            }
            // This runs outside the try, so the text filter applies to whatever is now found.
            WhenBrowseFilterChanges();
        }

        /// <summary>
        /// Shows the found invoices whose number, company or email address holds the filter text.
        /// </summary>
        [DependsUpon(nameof(BrowseFilter))]
        public void WhenBrowseFilterChanges()
        {
            string Filter = (BrowseFilter ?? "").ToLower();
            // An invoice matches on its number as text, or on its lower-cased company name or
            // email address. For example, filter "12" matches invoice 312.
            Invoices = FoundInvoices.Where(I => I.InvoiceNumber.ToString().Contains(Filter)
                                                || I.BillingCompanyName.ToLower().Contains(Filter)
                                                || I.EmailAddress.ToLower().Contains(Filter)).ToList();
        }

        public ICommand ViewInvoice => Commands[nameof(ViewInvoice)];

        /// <summary>
        /// Outputs the selected invoice's report again, as ViewInvoiceFileName, and opens it.
        /// </summary>
        public async void Execute_ViewInvoice()
        {
            // The view is needed because its browse component supplies the folder, the printer and
            // the output.
            if (SelectedInvoice == null || View == null)
                return;
            try
            {
                // The report is requested by InvoiceNumber, not by SelectedInvoice, so
                // InvoiceNumber must hold the selected invoice's number.
                var Reply = await Azure.Client.RequestReport(new Report { Name = INVOICE_REPORT, StringArg1 = InvoiceNumber });
                var FileName = Path.Combine(View.BrowseInvoiceSelections.SaveFolder, ViewInvoiceFileName);
                // The file opens only when output reports success.
                if (await View.BrowseInvoiceSelections.Output(Reply?.HtmlReport ?? "", FileName, View.BrowseInvoiceSelections.PrinterName))
                    Process.Start(FileName);
            }
            catch (Exception E)
            {
                Logging.WriteLogLine("Exception showing invoice " + InvoiceNumber + ": " + E);
            }
        }

        #endregion
    }
}

/*
 * Builds a one-sheet Excel workbook that reports pickup shipments by status, operation and region,
 * then asks the user where to save it. Load must run first: it fetches the company address groups
 * with their member companies, and the route table keyed by postal code. The trip search later
 * uses these to filter trips by group and to fill in missing pickup zones. Run stores the
 * settings, fetches trips from the remote service in month-sized chunks, and files them into an
 * operation-to-region table. It then lays out the summary box, the picked-up grid and the trip
 * list, and fills in the numbers. The workbook, worksheet, trips and settings are held in fields
 * that these steps share, so the order of the calls matters.
 */
using ClosedXML.Excel;
using Ids;
using Newtonsoft.Json;
using Protocol.Data;
using Protocol.Data._Customers.Lanvaria;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Utils;
using Utils.Windows;
using ViewModels.ReportBrowser;
using WindowsUtils;
using AzureRemoteService;

namespace ViewModels.ReportBrowser.CreateExcel
{
    /// <summary>
    /// Every step reads its inputs from the fields below rather than from parameters. Load has to
    /// finish before Run, and within Run the trips must be searched and split by zone before the
    /// sheet is built.
    /// </summary>
    class CreateLanrezoShipmentReport
    {
        #region Private members

        /// <summary>
        /// HTML hex colours, parsed by XLColor.FromHtml. The primary colour fills the header rows
        /// A2:C2, row 12 and row 28. The secondary colour fills the operation header row 11.
        /// </summary>
        private const string PRIMARY_HEADER_BG = "#305496";
        private const string SECONDARY_HEADER_BG = "#00b0f0";
        /// <summary>
        /// A new workbook is created by BuildReport on each build, and Run saves it through the
        /// file dialog.
        /// </summary>
        private XLWorkbook Package;
        private ReportSettings ReportSettings;
        private TripList Trips;
        /// <summary>
        /// The single sheet of the workbook, named after the report title resource. Every section
        /// writes into it at fixed rows.
        /// </summary>
        private IXLWorksheet Worksheet;
        /// <summary>
        /// Filled by LoadGroups. It is an empty list when the service call fails or returns null.
        /// </summary>
        private List<CompanyAddressGroup> Groups;
        /// <summary>
        /// Maps an operation to its regions, and each region to the trips whose pickup zone names
        /// that pair. LoadTripsByPickupZone fills it, and CreatePickedUpData reads it through
        /// FindTripsForOperationAndRegion.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, List<Trip>>> DictTripsByOperationAndRegion = new Dictionary<string, Dictionary<string, List<Trip>>>();
        /// <summary>
        /// The fetched trips sorted by CallTime, which sets the order of the rows in the trip list.
        /// OrderBy on a nullable key puts trips with no CallTime first.
        /// </summary>
        private List<Trip> TripsInOrder = new List<Trip>();
        /// <summary>
        /// Maps a group description to its member company names, which are de-duplicated and
        /// sorted. IsTripInSelectedGroups looks groups up here by description.
        /// </summary>
        private readonly SortedDictionary<string, List<string>> GroupsAndMembers = new SortedDictionary<string, List<string>>();

        /// <summary>
        /// Maps a postal code to its route. SearchTrips uses it to rebuild a pickup zone that a
        /// trip lacks.
        /// </summary>
        public Dictionary<string, LanvariaRoute> LanvariaRoutes = new Dictionary<string, LanvariaRoute>();

        //summary values

        private readonly string CellSummaryNotYetCompleted = "B3";
        /// <summary>
        /// Each status count in column B has its share of all fetched trips beside it in column C.
        /// The rows match the labels that BuildSummarySection writes in column A, rows 3 to 7.
        /// </summary>
        private readonly string CellSummaryNotYetCompletedPercentage = "C3";

        private readonly string CellSummaryFutileNoStock = "B4";
        private readonly string CellSummaryFutileNoStockPercentage = "C4";

        private readonly string CellSummaryFutileNotReady = "B5";
        private readonly string CellSummaryFutileNotReadyPercentage = "C5";

        private readonly string CellSummaryComplete = "B6";
        private readonly string CellSummaryCompletePercentage = "C6";

        private readonly string CellSummaryVerified = "B7";

        /// <summary>
        /// B8 and C8 receive SUM formulas over rows 3 to 7 in BuildSummarySection, not values.
        /// </summary>
        private readonly string CellSummaryTotalPu = "B8";
        private readonly string CellSummaryTotalPercentage = "C8";

        private readonly string CellSummaryVerifiedPercentage = "C7";
        /// <summary>
        /// The second small box, labelled in E4 and E5. It holds the attended and verified shares
        /// of all trips.
        /// </summary>
        private readonly string CellSummary2Attended = "F4";
        private readonly string CellSummary2Verified = "F5";

        #endregion Private members

        #region Constructors
        /// <summary>
        /// Reads the default value in the metadata of the designer's IsInDesignModeProperty. That
        /// value is false at run time and true inside the XAML designer.
        /// </summary>
        public CreateLanrezoShipmentReport()
        {
            DependencyProperty prop = DesignerProperties.IsInDesignModeProperty;
            IsInDesignMode
                = (bool)DependencyPropertyDescriptor.FromProperty(prop, typeof(FrameworkElement))
                    .Metadata.DefaultValue;
        }

        #endregion Constructors

        #region Common

        #region Properties

        /// <summary>
        /// Static, so it is set again by every construction. LoadLanvariaRoutes checks it to skip
        /// the service call while in the designer.
        /// </summary>
        public static bool IsInDesignMode { get; private set; }

        #endregion Properties

        /// <summary>
        /// TryFindResource returns null when no resource has the name, so callers can receive null
        /// here.
        /// </summary>
        public static string FindStringResource(string name) { return (string)Application.Current.TryFindResource(name); }
        #endregion Common

        #region Data

        /// <summary>
        /// Both defaults return their input unchanged.
        /// </summary>
        public Func<LogLookup, LogLookup> RequestOverride = lookup => lookup;
        public Func<string, string> FormatData = data => data;

        #endregion Data

        #region Loading


        /// <summary>
        /// Load
        /// </summary>
        public async Task<CreateLanrezoShipmentReport> Load()
        {
            // LoadGroups already calls LoadGroupNames once Groups is filled. This second call
            // clears GroupsAndMembers and builds it again from the same Groups list. The routes
            // must be loaded before Run so that SearchTrips can fill in missing pickup zones.
            await LoadGroups();
            await LoadGroupNames();
            await LoadLanvariaRoutes();
            return this;
        }


        #endregion Loading

        #region Run report

        /// <summary>
        /// Returns whether a file was saved, the error messages gathered, and the file name. The
        /// file name is the one built for the report until the dialog replaces it with the chosen
        /// full path. A report with no matching trips, a cancelled dialog or a save the user gives
        /// up on all end with false and a resource message.
        /// </summary>
        public (bool, List<string>, string) Run(ReportSettings rs)
        {
            bool result;
            List<string> errors = new List<string>();
            string filename = string.Empty;

            ReportSettings = rs;
            Trips = SearchTrips();

            Logging.WriteLogLine("Found " + Trips?.Count + " trips");
            if (Trips != null && Trips.Count > 0)
            {
                // A sorted copy that is used only for the trip rows. The counts read the unsorted
                // Trips list.
                TripsInOrder = Trips.OrderBy(x => x.CallTime).ToList();
                // Must run before BuildReport, because CreatePickedUpData reads the operation and
                // region table that this call fills.
                LoadTripsByPickupZone();
                (result, errors, filename) = BuildReport();
                if (result)
                {
                    bool fileDone = false;

                    // Loops until the file is saved or the user stops. A failed save can be
                    // retried as often as the user answers Yes.
                    while (!fileDone)
                    {
                        try
                        {
                            // The dialog opens with the built name, such as the title words joined
                            // by underscores plus today's date.
                            var dialog = new Microsoft.Win32.SaveFileDialog
                            {
                                DefaultExt = ".xlsx",
                                Filter = "Microsoft Excel 2007-2013 XML (*.xlsx)|*.xlsx",
                                FileName = filename
                            };

                            if (dialog.ShowDialog() == true)
                            {
                                filename = dialog.FileName;
                                var fileInfo = new FileInfo(filename);
                                Package.SaveAs(fileInfo.FullName);
                                fileDone = true;
                            }
                            else
                            {
                                // Closing or cancelling the dialog ends the loop without saving
                                // and reports the cancelled message.
                                fileDone = true;
                                result = false;
                                errors.Add((string)Application.Current.TryFindResource("ReportBrowserReportsErrorsCancelled"));
                            }
                        }
                        catch
                        {
                            // Reached when the dialog or SaveAs throws, for example when the
                            // target file is open elsewhere. Answering Yes leaves fileDone false,
                            // so the dialog opens again, while No gives up.
                            string title = (string)Application.Current.TryFindResource("ReportBrowserReportsErrorsCantSaveReportTitle");
                            var msg = (string)Application.Current.TryFindResource("ReportBrowserReportsErrorsCantSaveReport");
                            msg = msg + "\n\t" + filename + "\n";
                            msg = msg + (string)Application.Current.TryFindResource("ReportBrowserReportsErrorsCantSaveReport2");
                            MessageBoxResult choice = MessageBox.Show(msg, title, MessageBoxButton.YesNo, MessageBoxImage.Question);
                            if (choice == MessageBoxResult.No)
                            {
                                Logging.WriteLogLine("Can't save the file - giving up");
                                fileDone = true;
                                result = false;
                                errors.Add((string)Application.Current.TryFindResource("ReportBrowserReportsErrorsCancelled"));
                            }
                        }
                    }
                }
            }
            else
            {
                // Reached when the search returned nothing or every trip was filtered out.
                result = false;
                errors.Add((string)Application.Current.TryFindResource("ReportBrowserReportsErrorsNoShipmentsFound"));
            }

            return (result, errors, filename);
        }

        /// <summary>
        /// The shipments the report covers, found as Run finds them (the on-screen report uses it).
        /// </summary>
        internal TripList FindTrips(ReportSettings rs)
        {
            // SearchTrips reads the settings from this field, so it has to be set first. This also
            // replaces the settings a later Run would otherwise have used.
            ReportSettings = rs;
            return SearchTrips();
        }

        /// <summary>
        /// Fetches the trips for the selected dates, statuses and package type, then keeps those in
        /// the selected groups and operations. Trips that still have no pickup zone after the route
        /// lookup are left out. They are listed together in one text window once the loop ends.
        /// </summary>
        private TripList SearchTrips()
        {
            TripList tripList = new TripList();
            List<string> missingPickupZones = new List<string>();

            SearchTrips st = new SearchTrips() { FromDate = ReportSettings.SelectedFrom, ToDate = ReportSettings.SelectedTo, ByTripId = false };
            st.StartStatus = GetStatusForString(ReportSettings.SelectedFromStatus);
            st.EndStatus = GetStatusForString(ReportSettings.SelectedToStatus);

            if (ReportSettings.SelectedPackageType != ReportSettings.All)
                st.PackageType = ReportSettings.SelectedPackageType;

            Logging.WriteLogLine("DEBUG About to fetch trips for report - fromDate: " + st.FromDate.ToString() + " toDate: " + st.ToDate.ToString());

            TripList searchResults = null; // Make sure that there's no stale data here

            // GetTripsInDateChunks builds its own search from the same settings and does the
            // remote fetch.
            searchResults = GetTripsInDateChunks();

            if (searchResults != null)
            {
                foreach (Trip searchResult in searchResults)
                {
                    // Some older trips don't have PickupCompanyName and PickupAddressPostalCode and PickupZone populated 
                    if (string.IsNullOrWhiteSpace(searchResult.PickupZone) &&
                        Strings.IsNotNullOrWhiteSpace(searchResult.PickupAddressPostalCode))
                    {
                        Logging.WriteLogLine("PickupZone is empty - looking up " + searchResult.PickupAddressPostalCode);
                        // Rebuilds the zone as operation, "+" and region. ExtractOperationRegion
                        // splits on the "+". When the postal code has no route, the zone stays
                        // empty and the trip falls into the skipped list below.
                        if (LanvariaRoutes.ContainsKey(searchResult.PickupAddressPostalCode)) searchResult.PickupZone = LanvariaRoutes[searchResult.PickupAddressPostalCode].Operation + "+" + LanvariaRoutes[searchResult.PickupAddressPostalCode].Region;
                        Logging.WriteLogLine("Setting PickupZone " + searchResult.PickupZone);
                    }

                    if (!string.IsNullOrWhiteSpace(searchResult.PickupZone))
                    {
                        // The group filter runs first, and only trips that pass it reach the
                        // operation filter.
                        if (IsTripInSelectedGroups(searchResult))
                        {
                            List<string> Operations = ReportSettings.SelectedOperations;
                            // An empty operation list, or one whose first entry is the All marker,
                            // keeps every trip in the selected groups.
                            if (Operations.Count == 0 || Operations[0] == ReportSettings.All)
                            {
                                tripList.Add(searchResult);
                            }
                            else
                            {
                                (string Op, string Re) = ExtractOperationRegion(searchResult.PickupZone);
                                // Only the operation half of the zone is compared, and the region
                                // is ignored. For example, zone "N+East" with the selected
                                // operations ["N"] keeps the trip.
                                string Opp = ReportSettings.SelectedOperations.Where(
                                    Operation => Operation == Op
                                ).FirstOrDefault();
                                if (Opp != null)
                                {
                                    tripList.Add(searchResult);
                                }
                            }

                        }
                    }
                    else
                    {
                        string s = "TripId: " + searchResult.TripId + " PickupAddressPostalCode: " + searchResult.PickupAddressPostalCode;
                        Logging.WriteLogLine("Skipped trip with no pickupzone: " + s);
                        missingPickupZones.Add(s);
                    }
                }

                if (missingPickupZones.Count > 0)
                {
                    StringBuilder missingPickupZoneList = new StringBuilder();
                    missingPickupZoneList.Append(FindStringResource("ReportBrowserReportsMissingPickupZones")).Append("\n\n");
                    foreach (string missingPickupZone in missingPickupZones) missingPickupZoneList.Append(missingPickupZone).Append("\n");
                    string missingPickupZoneTitle = FindStringResource("ReportBrowserReportsMissingPickupZonesTitle");
                    // Shows every skipped trip id and postal code in a single text window, not one
                    // message box for each trip.
                    NotepadHelper.ShowMessage(missingPickupZoneList.ToString(), missingPickupZoneTitle);
                }
            }

            return tripList;
        }

        /// <summary>
        /// Runs the remote search on a worker task and blocks until it ends. A range longer than
        /// one month is split into month-long requests. Each failed request logs the error and
        /// shows an error box, and the trips already gathered are kept.
        /// </summary>
        private TripList GetTripsInDateChunks()
        {
            TripList tripList = new TripList();
            DateTimeOffset fromDate = ReportSettings.SelectedFrom;
            DateTimeOffset toDate = ReportSettings.SelectedTo;
            SearchTrips st = new SearchTrips() { FromDate = fromDate, ToDate = toDate, ByTripId = false };
            st.StartStatus = GetStatusForString(ReportSettings.SelectedFromStatus);
            st.EndStatus = GetStatusForString(ReportSettings.SelectedToStatus);

            if (ReportSettings.SelectedPackageType != ReportSettings.All)
                st.PackageType = ReportSettings.SelectedPackageType;

            // True only when the range spans more than one month. For example, 1 Jan to 15 Mar
            // passes, while 1 Jan to 20 Jan takes the single-request branch.
            if (fromDate < toDate.AddMonths(-1))
            {
                Task.WaitAll(Task.Run(async () =>
                {
                    DateTimeOffset chunkFrom = fromDate;
                    DateTimeOffset chunkTo = fromDate.AddMonths(1);
                    TripList trips = null;

                    // Trace for 1 Jan to 15 Mar: the loop fetches 1 Jan to 1 Feb and 1 Feb to 1
                    // Mar. It stops when chunkTo becomes 1 Apr, which is past the end, leaving
                    // chunkFrom at 1 Mar.
                    while (chunkFrom < toDate && chunkTo <= toDate)
                    {
                        Logging.WriteLogLine("Fetching trips for range: fromDate: " + chunkFrom.ToString() + " to " + chunkTo.ToString());
                        st.FromDate = chunkFrom;
                        st.ToDate = chunkTo;

                        Logging.WriteLogLine("DEBUG About to fetch trips for report...");
                        trips = null;
                        try
                        {
                            trips = await Azure.Client.RequestSearchTrips(st);
                            Logging.WriteLogLine("DEBUG Finished fetching " + trips?.Count + " trips for report");
                            tripList.AddRange(trips);
                            // The window moves forward after every request. A failed request shows
                            // the error box once, and the loop then goes on with the next chunk.
                            chunkFrom = chunkTo;
                            chunkTo = chunkTo.AddMonths(1);
                        }
                        catch (Exception Exception)
                        {
                            Exception FinalException = Exception;
                            trips = null;

                            Logging.WriteLogLine("Exception thrown fetching trips: " + FinalException.Message + "\n" + FinalException.StackTrace);

                            string title = FindStringResource("ReportDialogErrorTitle");
                            string msg = FindStringResource("ReportDialogErrorFetchingTripsMessage");
                            MessageBox.Show(msg, title, MessageBoxButton.OK, MessageBoxImage.Error);
                            chunkFrom = chunkTo;
                            chunkTo = chunkTo.AddMonths(1);
                        }
                    }

                    // The last request covers the remainder from the last chunk start to the end
                    // date, 1 Mar to 15 Mar in the trace above. The chunks share their edge
                    // instants, so a trip can come back twice.
                    chunkFrom = chunkTo.AddMonths(-1);
                    chunkTo = toDate;

                    Logging.WriteLogLine("Fetching trips for range: fromDate: " + chunkFrom.ToString() + " to " + chunkTo.ToString());
                    st.FromDate = chunkFrom;
                    st.ToDate = chunkTo;

                    Logging.WriteLogLine("DEBUG About to fetch trips for report...");
                    trips = null;
                    try
                    {
                        trips = await Azure.Client.RequestSearchTrips(st);
                        Logging.WriteLogLine("DEBUG Finished fetching " + trips?.Count + " trips for report");
                        tripList.AddRange(trips);
                    }
                    catch (Exception Exception)
                    {
                        Exception FinalException = Exception;
                        trips = null;
                        Logging.WriteLogLine("Exception thrown fetching trips: " + FinalException.Message + "\n" + FinalException.StackTrace);
                        string title = FindStringResource("ReportDialogErrorTitle");
                        string msg = FindStringResource("ReportDialogErrorFetchingTripsMessage");
                        MessageBox.Show(msg, title, MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                    // De-duplicates by TripId because the chunk edges overlap.
                    tripList = RemoveDuplicates(tripList);
                }));
            }
            else
            {
                Task.WaitAll(Task.Run(async () =>
                {
                    Logging.WriteLogLine("Fetching trips for range: fromDate: " + fromDate.ToString() + " to " + toDate.ToString());

                    Logging.WriteLogLine("DEBUG About to fetch trips for report...");
                    TripList trips = null;
                    try
                    {
                        trips = await Azure.Client.RequestSearchTrips(st);
                        Logging.WriteLogLine("DEBUG Finished fetching " + trips?.Count + " trips for report");
                        // In this branch the service result replaces the list, so the method
                        // returns whatever the service gave back.
                        tripList = trips;
                    }
                    catch (Exception Exception)
                    {
                        Exception FinalException = Exception;
                        trips = null;
                        Logging.WriteLogLine("Exception thrown fetching trips: " + FinalException.Message + "\n" + FinalException.StackTrace);
                        string title = FindStringResource("ReportDialogErrorTitle");
                        string msg = FindStringResource("ReportDialogErrorFetchingTripsMessage");
                        MessageBox.Show(msg, title, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }));
            }

            return tripList;
        }

        /// <summary>
        /// Keeps the first trip seen for each TripId and preserves the input order. Each trip is
        /// checked against every trip kept so far. A null input gives an empty list.
        /// </summary>
        private TripList RemoveDuplicates(TripList trips)
        {
            TripList result = new TripList();
            if (trips != null)
            {
                foreach (var Trip in trips)
                {
                    var found = result.Where(T => Trip.TripId == T.TripId).FirstOrDefault();
                    if (found == null) result.Add(Trip);
                    else Logging.WriteLogLine("Found duplicate " + Trip.TripId + " CallTime: " + Trip.CallTime.ToString());
                }
            }
            return result;
        }

        private bool IsTripInSelectedGroups(Trip trip)
        {
            bool result = false;

            // SelectedGroups must have at least one entry. An All marker in the first slot matches
            // every trip, whatever follows it.
            if (ReportSettings.SelectedGroups[0] == ReportSettings.All)
            {
                result = true;
            }
            else
            {
                string CompanyName = trip.PickupCompanyName;
                Logging.WriteLogLine("Looking for PickupCompanyName: " + CompanyName);
                foreach (var selectedGroup in ReportSettings.SelectedGroups)
                {
                    // Each selected entry must hold a tab. The text before it is the group
                    // description, and an entry without a tab makes Substring throw.
                    var index = selectedGroup.IndexOf('\t');
                    string key = selectedGroup.Substring(0, index).Trim();
                    if (GroupsAndMembers.ContainsKey(key))
                    {
                        var members = GroupsAndMembers[key];
                        foreach (var member in members)
                        {
                            // Exact, case-sensitive comparison. The member name is trimmed but the
                            // trip's company name is not.
                            if (member.Trim() == CompanyName)
                            {
                                Logging.WriteLogLine("Found it in " + key);
                                result = true;
                                break;
                            }
                        }
                        if (result)
                        {
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Fetches all address groups, then loads their members. A service failure is logged and
        /// leaves Groups as an empty list, so the later steps see no groups instead of null.
        /// </summary>
        private async Task LoadGroups()
        {
            Logging.WriteLogLine("Loading groups");
            List<CompanyAddressGroup> Ags = new List<CompanyAddressGroup>();
            CompanyAddressGroups Cags = null;
            try
            {
                Cags = await Azure.Client.RequestGetCompanyAddressGroups();
            }
            catch (Exception E)
            {
                Logging.WriteLogLine("Exception thrown: " + E);
            }

            if (Cags != null)
            {
                foreach (CompanyAddressGroup Cag in Cags) Ags.Add(Cag);
                Groups = Ags;
                await LoadGroupNames();
                return;
            }

            Groups = Ags;
        }

        /// <summary>
        /// Rebuilds GroupsAndMembers from Groups, fetching the member companies of each group.
        /// Clearing it first lets a repeat call rebuild the map instead of throwing on duplicate
        /// Add keys. Groups must already be set by LoadGroups.
        /// </summary>
        private async Task LoadGroupNames()
        {
            SortedDictionary<string, string> Sd = new SortedDictionary<string, string>();
            SortedDictionary<string, int> Counts = new SortedDictionary<string, int>();
            GroupsAndMembers.Clear();

            foreach (CompanyAddressGroup Cag in Groups)
            {
                // Descriptions are de-duplicated case-insensitively, and only the first group with
                // a given description is fetched.
                if (!Sd.ContainsKey(Cag.Description.ToLower()))
                {
                    Sd.Add(Cag.Description.ToLower(), Cag.Description);
                    try
                    {
                        // One request per distinct group. If it throws, only that group is left
                        // out and the loop continues.
                        CompaniesWithinAddressGroups Companies = await Azure.Client.RequestGetCompaniesWithinAddressGroup(Cag.GroupNumber);

                        if (Companies.Count > 0)
                        {
                            // Only the first entry of the response supplies the member list.
                            int Count = Companies[0].Companies.Count;
                            Counts.Add(Cag.Description.ToLower(), Count);
                            SortedDictionary<string, string> Sd1 = new SortedDictionary<string, string>();
                            foreach (string Company in Companies[0].Companies)
                            {
                                // Members are de-duplicated on their trimmed lower-case form, and
                                // the first spelling is kept. The sorted keys then give a
                                // case-insensitive alphabetical order.
                                if (!Sd1.ContainsKey(Company.ToLower().Trim())) Sd1.Add(Company.ToLower().Trim(), Company);
                            }
                            List<string> Sorted = new List<string>();
                            foreach (var Key in Sd1.Keys) Sorted.Add(Sd1[Key]);
                            // Keyed by the original description, which is the text
                            // IsTripInSelectedGroups takes from before the tab.
                            GroupsAndMembers.Add(Cag.Description, Sorted);
                        }
                    }
                    catch (Exception E)
                    {
                        Logging.WriteLogLine("Exception thrown: " + E);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the postal-code route table. In design mode no request is made and the table ends
        /// up empty. A null reply also leaves it empty.
        /// </summary>
        private async Task LoadLanvariaRoutes()
        {
            Dictionary<string, LanvariaRoute> Prs = new Dictionary<string, LanvariaRoute>();

            if (!IsInDesignMode)
            {
                LanvariaRoutes Routes = await Azure.Client.RequestLANVARIA_GetRoutes();
                if (Routes != null)
                {
                    Logging.WriteLogLine("Found routes: " + Routes.Count);
                    foreach (LanvariaRoute Pr in Routes)
                    {
                        // The first route for each postal code wins, and later duplicates are
                        // dropped.
                        if (!Prs.ContainsKey(Pr.PostalCode)) Prs.Add(Pr.PostalCode, Pr);
                    }
                }
            }

            // The whole table is replaced, so routes from an earlier load do not remain.
            LanvariaRoutes = Prs;
        }
        #endregion Run report

        #region Trips

        /// <summary>
        /// Turns the status text from the settings into a STATUS value. The text must match
        /// exactly, including the space in "PICKED UP", and any other text gives UNSET.
        /// </summary>
        private STATUS GetStatusForString(string status)
        {
            STATUS result = STATUS.UNSET;
            switch (status)
            {
                case "UNSET": result = STATUS.UNSET; break;
                case "NEW": result = STATUS.NEW; break;
                case "ACTIVE": result = STATUS.ACTIVE; break;
                case "DISPATCHED": result = STATUS.DISPATCHED; break;
                case "PICKED UP": result = STATUS.PICKED_UP; break;
                case "DELIVERED": result = STATUS.DELIVERED; break;
                case "VERIFIED": result = STATUS.VERIFIED; break;
                case "POSTED": result = STATUS.POSTED; break;
                case "INVOICED": result = STATUS.INVOICED; break;
                case "PAID": result = STATUS.PAID; break;
                case "DELETED": result = STATUS.DELETED; break;
            }
            return result;
        }

        /// <summary>
        /// Returns the region part of every zone whose operation part equals the given operation,
        /// in the order of the zone list. Both the header layout and the data fill call this, so
        /// their columns line up.
        /// </summary>
        private List<string> FindRegionsForOperation(string operation)
        {
            List<string> Rs = new List<string>();
            foreach (var Zone in ReportSettings.Zones)
            {
                (string Op, string Re) = ExtractOperationRegion(Zone.Name);
                if (Op == operation) Rs.Add(Re);
            }
            return Rs;
        }

        /// <summary>
        /// Splits a zone name into operation and region. A "-" is checked before a "+", and only
        /// the first two parts are kept, so "N-E-1" gives ("N", "E"). A name with neither character
        /// gives two empty strings.
        /// </summary>
        internal static (string, string) ExtractOperationRegion(string zone)
        {
            string Op = string.Empty;
            string Re = string.Empty;

            if (zone.Contains("-"))
            {
                var split = zone.Split('-');
                Op = split[0];
                Re = split[1];
            }
            else if (zone.Contains("+"))
            {
                var split = zone.Split('+');
                Op = split[0];
                Re = split[1];
            }

            return (Op, Re);
        }

        #endregion Trips

        #region Report
        /// <summary>
        /// Joins the words of the title resource with underscores and adds today's yyyy-MM-dd and
        /// the .xlsx extension. A title "A B" gives "A_B_" followed by the date.
        /// </summary>
        private string BuildFileName()
        {
            string title = (string)Application.Current.TryFindResource("ReportBrowserReportsDescriptionsLanrezo");
            var words = title.Split(' ');
            var joinedWord = string.Join("_", words);
            var filename = joinedWord + "_" + DateTime.Now.ToString("yyyy-MM-dd") + ".xlsx";
            return filename;
        }

        /// <summary>
        /// Retrieves the trips with the specified operation and region.
        /// </summary>
        /// <param name="op">The operation.</param>
        /// <param name="region">The region.</param>
        /// <returns></returns>
        private List<Trip> FindTripsForOperationAndRegion(string op, string region)
        {
            // Both keys must already be present, because the Dictionary indexer throws
            // KeyNotFoundException for a missing key. LoadTripsByPickupZone adds every operation
            // and region pair from the zone list, which is the same source FindRegionsForOperation
            // takes its regions from.
            List<Trip> trips = null;
            if (DictTripsByOperationAndRegion[op] != null && DictTripsByOperationAndRegion[op][region] != null) trips = DictTripsByOperationAndRegion[op][region];
            return trips;
        }

        /// <summary>
        /// Creates an empty list for every operation and region pair in the zone list, then files
        /// each trip under its own pair. Having the empty lists in place lets later lookups succeed
        /// even for regions with no trips.
        /// </summary>
        private void LoadTripsByPickupZone()
        {
            // Set up the dictionary table so we know we've got everything we need
            foreach (Zone zone in ReportSettings.Zones)
            {
                (string Op, string Re) = ExtractOperationRegion(zone.Name);
                // Zones missing either part are left out of the table.
                if (Strings.IsNotNullOrWhiteSpace(Op) && Strings.IsNotNullOrWhiteSpace(Re))
                {
                    if (!DictTripsByOperationAndRegion.ContainsKey(Op)) DictTripsByOperationAndRegion.Add(Op, new Dictionary<string, List<Trip>>());
                    if (!DictTripsByOperationAndRegion[Op].ContainsKey(Re)) DictTripsByOperationAndRegion[Op].Add(Re, new List<Trip>());
                }
            }

            // Split the given trips into the dictionary table
            foreach (Trip trip in Trips)
            {
                (string Op, string Re) = ExtractOperationRegion(trip.PickupZone);
                if (Strings.IsNotNullOrWhiteSpace(Op) && Strings.IsNotNullOrWhiteSpace(Re))
                {
                    // A trip whose pair is not in the zone list is only logged. It still counts in
                    // the summary box, which reads all the trips.
                    if (DictTripsByOperationAndRegion.ContainsKey(Op) && DictTripsByOperationAndRegion[Op].TryGetValue(Re, out List<Trip> Tps))
                    {
                        Tps.Add(trip);
                        continue;
                    }
                }

                Logging.WriteLogLine("Skipping trip " + trip.TripId + " with a bad PickupZone: " + trip.PickupZone);
            }
        }

        /// <summary>
        /// Fills the summary box from every fetched trip. It needs Trips to be non-empty, since
        /// decimal division by zero throws, and Run only builds the report when trips were found.
        /// </summary>
        private void CreateSummaryData()
        {
            int TotalTrips = Trips.Count;

            decimal NotYetCompleted = 0;
            decimal FutileNotReady = 0;
            decimal FutileNoStock = 0;
            decimal Completed = 0;
            decimal Verified = 0;
            foreach (Trip Trip in Trips)
            {
                // DISPATCHED counts as not yet completed, DELETED as futile with no stock, ACTIVE
                // as futile not ready, PICKED_UP as complete and VERIFIED as verified. Other
                // statuses such as NEW are counted only in TotalTrips, so B8 can be less than the
                // number of trips.
                switch (Trip.Status1)
                {
                    case STATUS.DISPATCHED:
                        ++NotYetCompleted;
                        break;
                    case STATUS.DELETED:
                        ++FutileNoStock;
                        break;
                    case STATUS.ACTIVE:
                        ++FutileNotReady;
                        break;
                    case STATUS.PICKED_UP:
                        ++Completed;
                        break;
                    case STATUS.VERIFIED:
                        ++Verified;
                        break;
                }
            }

            Worksheet.Cell(CellSummaryNotYetCompleted).Value = NotYetCompleted;
            Worksheet.Cell(CellSummaryFutileNoStock).Value = FutileNoStock;
            Worksheet.Cell(CellSummaryFutileNotReady).Value = FutileNotReady;
            Worksheet.Cell(CellSummaryComplete).Value = Completed;
            Worksheet.Cell(CellSummaryVerified).Value = Verified;
            // A zero share is written as the text "0%" rather than the number 0. Excel's SUM in C8
            // skips these text cells. For example, 3 dispatched trips out of 10 give 0.3, which
            // the percent format displays as a percentage.
            if (NotYetCompleted > 0)
            {
                decimal NotYetCompletedPercentage = NotYetCompleted / TotalTrips;
                Worksheet.Cell(CellSummaryNotYetCompletedPercentage).Value = NotYetCompletedPercentage;
            }
            else Worksheet.Cell(CellSummaryNotYetCompletedPercentage).Value = "0%";

            if (FutileNoStock > 0)
            {
                decimal FutileNoStockPercentage = FutileNoStock / TotalTrips;
                Worksheet.Cell(CellSummaryFutileNoStockPercentage).Value = FutileNoStockPercentage;
            }
            else Worksheet.Cell(CellSummaryFutileNoStockPercentage).Value = "0%";

            if (FutileNotReady > 0)
            {
                decimal FutileNotReadyPercentage = FutileNotReady / TotalTrips;
                Worksheet.Cell(CellSummaryFutileNotReadyPercentage).Value = FutileNotReadyPercentage;
            }
            else Worksheet.Cell(CellSummaryFutileNotReadyPercentage).Value = "0%";

            if (Completed > 0)
            {
                decimal CompletePercentage = Completed / TotalTrips;
                Worksheet.Cell(CellSummaryCompletePercentage).Value = CompletePercentage;
            }
            else
            {
                Worksheet.Cell(CellSummaryCompletePercentage).Value = "0%";
            }

            if (Verified > 0)
            {
                decimal VerifiedPercentage = Verified / TotalTrips;
                Worksheet.Cell(CellSummaryVerifiedPercentage).Value = VerifiedPercentage;
            }
            else
            {
                Worksheet.Cell(CellSummaryVerifiedPercentage).Value = "0%";
            }

            // Attended counts both futile kinds and completed, but not verified. For 10 trips with
            // 1 deleted, 1 active and 4 picked up, it is 0.6.
            decimal Attended = (FutileNoStock + FutileNotReady + Completed) / TotalTrips;
            if (Attended > 0)
                Worksheet.Cell(CellSummary2Attended).Value = Attended;
            else Worksheet.Cell(CellSummary2Attended).Value = "0%";

            decimal Verifyddd = Verified / TotalTrips;
            if (Verifyddd > 0)
                Worksheet.Cell(CellSummary2Verified).Value = Verifyddd;
            else Worksheet.Cell(CellSummary2Verified).Value = "0%";
        }

        /// <summary>
        /// Fills the picked-up grid one column per region, starting at column B. Rows 13 to 19 hold
        /// the status counts and their total, rows 21 to 23 the to-be-completed, attended and total
        /// counts, and rows 24 and 25 the two shares. The running totals go in the column after the
        /// last region, where BuildPickedUpSection put the TOTAL header.
        /// </summary>
        private void CreatePickedUpData()
        {
            int col = 1;
            int finalCol = col + 1;

            // PICKEDUP DATA
            int row = 13;

            decimal Summary_ToBeCompleted = 0;
            decimal Summary_Attended = 0;
            decimal Summary_NotYetCompleted = 0;
            decimal Summary_FutileNotReady = 0;
            decimal Summary_FutileNoStock = 0;
            decimal Summary_Completed = 0;
            decimal Summary_Verified = 0;
            decimal Summary_NotYetAssigned = 0;

            foreach (string operation in ReportSettings.SelectedOperations)
            {
                List<string> regions = FindRegionsForOperation(operation);
                if (regions.Count > 0)
                {
                    foreach (var Region in regions)
                    {
                        // Each region starts again at row 13 and moves one column right. The first
                        // region lands in column 2, matching the headers in row 12.
                        row = 13;
                        col++;
                        decimal NotYetCompleted = 0;
                        decimal FutileNotReady = 0;
                        decimal FutileNoStock = 0;
                        decimal Completed = 0;
                        decimal Verified = 0;
                        decimal NotYetAssigned = 0;
                        decimal NToPercent = 0;
                        decimal ToPercent = 0;

                        // Throws if an operation and region pair is missing from the table.
                        // LoadTripsByPickupZone guarantees every pair taken from the zone list is
                        // present.
                        List<Trip> Tps = FindTripsForOperationAndRegion(operation, Region);
                        Logging.WriteLogLine("Found " + Tps.Count + " trips for " + operation + "-" + Region);
                        if (Tps.Count > 0)
                        {
                            foreach (Trip trip in Tps)
                            {
                                switch (trip.Status1)
                                {
                                    case STATUS.DISPATCHED:
                                        ++NotYetCompleted;
                                        break;
                                    case STATUS.DELETED:
                                        ++FutileNoStock;
                                        break;
                                    case STATUS.ACTIVE:
                                        ++FutileNotReady;
                                        break;
                                    case STATUS.PICKED_UP:
                                        ++Completed;
                                        break;
                                    case STATUS.VERIFIED:
                                        ++Verified;
                                        break;
                                    case STATUS.NEW:
                                        ++NotYetAssigned;
                                        break;
                                }
                            }
                        }

                        // The row order is not yet completed, store not ready, no stock, complete,
                        // verified and not yet assigned. This matches the labels in rows 13 to 18,
                        // which list the two futile kinds in the opposite order from the summary
                        // box.
                        Worksheet.Cell(row++, col).Value = NotYetCompleted;
                        Worksheet.Cell(row++, col).Value = FutileNotReady;
                        Worksheet.Cell(row++, col).Value = FutileNoStock;
                        Worksheet.Cell(row++, col).Value = Completed;
                        Worksheet.Cell(row++, col).Value = Verified;
                        Worksheet.Cell(row++, col).Value = NotYetAssigned;
                        // This row total includes NotYetAssigned, as the TOTAL column below
                        // does.
                        Worksheet.Cell(row++, col).Value = NotYetCompleted + FutileNotReady + FutileNoStock + Completed + Verified + NotYetAssigned;

                        // leave a blank line
                        row++;
                        // Rows 21 to 23 split the region into not yet completed and attended.
                        // Attended includes verified here, unlike the summary box.
                        Worksheet.Cell(row++, col).Value = NotYetCompleted;
                        decimal ToPercentage = FutileNotReady + FutileNoStock + Completed + Verified;
                        Worksheet.Cell(row++, col).Value = ToPercentage;
                        Worksheet.Cell(row++, col).Value = NotYetCompleted + ToPercentage;

                        // Both shares are taken over the region's own trip count. Row 24 gets the
                        // to-be-completed share and row 25 the attended share. For 4 trips with 1
                        // dispatched, they are 0.25 and 0.75.
                        if (NotYetCompleted != 0 && Tps.Count != 0)
                            NToPercent = NotYetCompleted / Tps.Count;
                        if (NToPercent > 0)
                            Worksheet.Cell(row++, col).Value = NToPercent;
                        else Worksheet.Cell(row++, col).Value = "0%";

                        if (ToPercentage != 0 && Tps.Count != 0)
                        {
                            ToPercent = ToPercentage / Tps.Count;
                        }
                        if (ToPercent > 0)
                            Worksheet.Cell(row, col).Value = ToPercent;
                        else Worksheet.Cell(row, col).Value = "0%";

                        // These totals accumulate across every region of every selected operation.
                        Summary_ToBeCompleted += NotYetCompleted;
                        Summary_Attended += ToPercentage;
                        // Points at the column just right of the latest region, which is the TOTAL
                        // column once all regions are written.
                        finalCol = col + 1;

                        // Stash details for summary
                        Summary_NotYetCompleted += NotYetCompleted;
                        Summary_FutileNotReady += FutileNotReady;
                        Summary_FutileNoStock += FutileNoStock;
                        Summary_Completed += Completed;
                        Summary_Verified += Verified;
                        Summary_NotYetAssigned += NotYetAssigned;
                    }

                    // The total column is rewritten after each operation that has regions. Because
                    // the sums run across operations, the last write holds the grand totals.
                    row = 13;
                    Worksheet.Cell(row++, finalCol).Value = Summary_NotYetCompleted;
                    Worksheet.Cell(row++, finalCol).Value = Summary_FutileNotReady;
                    Worksheet.Cell(row++, finalCol).Value = Summary_FutileNoStock;
                    Worksheet.Cell(row++, finalCol).Value = Summary_Completed;
                    Worksheet.Cell(row++, finalCol).Value = Summary_Verified;
                    Worksheet.Cell(row++, finalCol).Value = Summary_NotYetAssigned;
                    Worksheet.Cell(row, finalCol).Value = Summary_NotYetCompleted + Summary_FutileNotReady + Summary_FutileNoStock + Summary_Completed + Summary_Verified + Summary_NotYetAssigned;

                    row = 21;
                    Worksheet.Cell(row++, finalCol).Value = Summary_ToBeCompleted;
                    Worksheet.Cell(row++, finalCol).Value = Summary_Attended;
                    Worksheet.Cell(row, finalCol).Value = Summary_ToBeCompleted + Summary_Attended;
                }
            }

            // Rows 24 and 25 line up with the "% To be Completed" and "% Completed" labels. If no
            // operation has any region, finalCol stays at column B, where the TOTAL header sits.
            row = 24;
            // The grid shares in rows 24 and 25 use all fetched trips as the divisor, not the sum
            // of the region counts.
            col = finalCol;

            if (Summary_ToBeCompleted > 0)
                Worksheet.Cell(row++, col).Value = Summary_ToBeCompleted / Trips.Count;
            else Worksheet.Cell(row++, col).Value = "0%";
            if (Summary_Attended > 0)
                Worksheet.Cell(row, col).Value = Summary_Attended / Trips.Count;
            else Worksheet.Cell(row, col).Value = "0%";
        }

        /// <summary>
        /// Lays out the three sections inside a try, so a layout failure returns false with the
        /// exception message. The numbers are filled in only when the layout succeeded. Exceptions
        /// from that fill are not caught here and leave Run.
        /// </summary>
        private (bool, List<string>, string) BuildReport()
        {
            bool result = true;
            List<string> errors = new List<string>();


            var filename = BuildFileName();

            Package = new XLWorkbook();
            var title = (string)Application.Current.TryFindResource("ReportBrowserReportsDescriptionsLanrezo");
            Worksheet = Package.Worksheets.Add(title);
            try
            {
                BuildSummarySection();
                BuildPickedUpSection();
                BuildTripsSection();
            }
            catch (Exception Exception)
            {
                result = false;
                errors.Add(Exception.Message);
            }

            if (result)
            {
                CreateSummaryData();
                CreatePickedUpData();
                Worksheet.Columns().AdjustToContents();
                // Automatic calculation makes Excel evaluate the SUM formulas in B8 and C8 when
                // the file is opened.
                Package.CalculateMode = XLCalculateMode.Auto;
            }

            return (result, errors, filename);

            void BuildSummarySection()
            {
                // The summary box fills A1:C8. Labels sit in column A, counts in B and shares in
                // C, with bold headers and a total row at 8.
                Worksheet.Cell("A1").Value = "Summary";
                Worksheet.Cell("A1").Style.Font.Bold = true;

                Worksheet.Cell("A2").Value = "Status";
                Worksheet.Cell("B2").Value = "P-Up";
                Worksheet.Cell("C2").Value = "%";

                var range = Worksheet.Range("A2:C2");
                range.Style.Font.Bold = true;
                range.Style.Fill.BackgroundColor = XLColor.FromHtml(PRIMARY_HEADER_BG);
                range.Style.Font.FontColor = XLColor.White;

                Worksheet.Cell("A3").Value = "Not Yet Completed";
                Worksheet.Cell("A4").Value = "Futile - No Stock to Collect";
                Worksheet.Cell("A5").Value = "Futile - Store not Ready";
                Worksheet.Cell("A6").Value = "Complete (Picked Up)";
                Worksheet.Cell("A7").Value = "Verified";
                Worksheet.Cell("A8").Value = "Total";
                range = Worksheet.Range("A8:C8");
                range.Style.Border.TopBorder = XLBorderStyleValues.Thin;
                range.Style.Font.Bold = true;

                range = Worksheet.Range("A2:C8");
                range.Style.Border.OutsideBorder = XLBorderStyleValues.Thick;

                range = Worksheet.Range("B2:C8");
                range.Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Center);

                // Formulas rather than values, so the totals follow any edit made later in Excel.
                Worksheet.Cell(CellSummaryTotalPu).FormulaA1 = "=SUM(B3:B7)";
                Worksheet.Cell(CellSummaryTotalPercentage).FormulaA1 = "=SUM(C3:C7)";

                // The percent format covers C3:H8, which includes F4 and F5 in the second box.
                range = Worksheet.Range("C3:H8");
                range.Style.NumberFormat.Format = "#.##%";

                Worksheet.Cell("E4").Value = "Attended";
                Worksheet.Cell("E5").Value = "Verified";

                range = Worksheet.Range("E4:F5");
                range.Style.Font.Bold = true;
                range.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
                range.Style.Border.OutsideBorder = XLBorderStyleValues.Thick;
                range.Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Center);
                range.Style.NumberFormat.Format = "#.##%";
            }

            void BuildPickedUpSection()
            {
                // Row 11 holds one header per selected operation, merged across as many columns as
                // it has regions. Row 12 holds the region names followed by TOTAL. For operations
                // N with zones N-1 and N-2 and S with S-1, N spans B:C, S sits in D, and TOTAL
                // lands in E.
                Worksheet.Cell(11, 1).Value = "PickedUp";
                Worksheet.Cell(11, 1).Style.Font.Bold = true;
                int col = 2;
                int row = 11;
                int region = col;

                foreach (string operation in ReportSettings.SelectedOperations)
                {
                    int numOfRegions = FindRegionsForOperation(operation).Count;
                    if (numOfRegions == 1)
                    {
                        Worksheet.Cell(row, region).Value = operation;
                        Worksheet.Cell(row, region).Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
                        region++;
                    }
                    else
                    {
                        // Merges the operation header across its region columns so that it sits
                        // above all of them.
                        Worksheet.Range(row, region, row, region + numOfRegions - 1).Merge();

                        Worksheet.Cell(row, region).Value = operation;
                        Worksheet.Cell(row, region).Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
                        region += numOfRegions;
                    }
                }

                var range = Worksheet.Range(row, col, row, region - 1);
                range.Style.Font.Bold = true;
                range.Style.Fill.PatternType = XLFillPatternValues.Solid;
                range.Style.Fill.BackgroundColor = XLColor.FromHtml(SECONDARY_HEADER_BG);
                range.Style.Font.FontColor = XLColor.White;
                range.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                range.Style.Border.OutsideBorder = XLBorderStyleValues.Thick;
                range = Worksheet.Range(row, col + 1, row, region - 1);
                range.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                row = 12;

                Worksheet.Cell(row, 1).Value = "Status";
                region = col;
                // Walks the operations and regions in the same order as CreatePickedUpData, so
                // each region name heads the column its counts go into.
                foreach (string operation in ReportSettings.SelectedOperations)
                {
                    List<string> regions = FindRegionsForOperation(operation);
                    foreach (string Region in regions)
                    {
                        Worksheet.Cell(row, region).Value = Region;
                        Worksheet.Cell(row, region).Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
                        region++;
                    }
                }
                int finalCol = region;
                // The TOTAL column directly follows the last region. Its index matches the
                // finalCol that CreatePickedUpData writes its totals to.
                Worksheet.Cell(row, region).Value = "TOTAL";
                range = Worksheet.Range(row, 1, row, region);
                range.Style.Font.Bold = true;
                range.Style.Fill.PatternType = XLFillPatternValues.Solid;
                range.Style.Fill.BackgroundColor = XLColor.FromHtml(PRIMARY_HEADER_BG);
                range.Style.Font.FontColor = XLColor.White;

                int finalRow = row;
                row++;
                col = 1;

                // Labels for rows 13 to 19, with the total in row 19 made bold across the whole
                // grid.
                Worksheet.Cell(row++, col).Value = "Not Yet Completed";
                Worksheet.Cell(row++, col).Value = "Futile - Store not Ready";
                Worksheet.Cell(row++, col).Value = "Futile - No stock to Collect";
                Worksheet.Cell(row++, col).Value = "Complete (Picked Up)";
                Worksheet.Cell(row++, col).Value = "Verified";
                Worksheet.Cell(row++, col).Value = "Not Yet Assigned";
                Worksheet.Cell(row, col).Value = "Total";
                range = Worksheet.Range(row, col, row, finalCol);
                range.Style.Font.Bold = true;

                range = Worksheet.Range(finalRow, col, row, finalCol);
                range.Style.Border.OutsideBorder = XLBorderStyleValues.Thick;
                // Skips row 20 so the second block starts at row 21, the row CreatePickedUpData
                // uses for it.
                row = row + 2;

                finalRow = row;
                Worksheet.Cell(row++, col).Value = "Not Yet Completed";
                Worksheet.Cell(row++, col).Value = "Stores Attended";
                Worksheet.Cell(row++, col).Value = "Total";
                // The bold total row 23 reaches one column past the TOTAL column.
                range = Worksheet.Range(row - 1, col, row - 1, finalCol + 1);
                range.Style.Font.Bold = true;
                Worksheet.Cell(row++, col).Value = "% To be Completed";
                Worksheet.Cell(row++, col).Value = "% Completed";

                range = Worksheet.Range(finalRow, col, row - 1, finalCol);
                range.Style.Border.OutsideBorder = XLBorderStyleValues.Thick;

                range = Worksheet.Range(13, 2, row - 1, finalCol);
                range.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;

                // Rows 24 and 25, the two share rows, get the percent format from column B through
                // the TOTAL column.
                range = Worksheet.Range(24, 2, 25, finalCol);
                range.Style.NumberFormat.Format = "#.##%";
            }

            // Writes a 17-column header in row 28 and one row per trip from row 29, in call-time
            // order.
            void BuildTripsSection()
            {
                int col = 1;
                int row = 28;
                int cellNum = col;
                int finalCol = 17;
                Worksheet.Cell(row, cellNum++).Value = "Date Entered";
                Worksheet.Cell(row, cellNum++).Value = "Shipment ID";
                Worksheet.Cell(row, cellNum++).Value = "Billing Notes";
                Worksheet.Cell(row, cellNum++).Value = "Driver";
                Worksheet.Cell(row, cellNum++).Value = "Operation";
                Worksheet.Cell(row, cellNum++).Value = "Region";

                Worksheet.Cell(row, cellNum++).Value = "P/U Co";
                Worksheet.Cell(row, cellNum++).Value = "P/U";
                Worksheet.Cell(row, cellNum++).Value = "Pcity";

                Worksheet.Cell(row, cellNum++).Value = "Status";
                Worksheet.Cell(row, cellNum++).Value = "Days Old";
                Worksheet.Cell(row, cellNum++).Value = "Days Since Status";
                Worksheet.Cell(row, cellNum++).Value = "Date of PU";
                Worksheet.Cell(row, cellNum++).Value = "PU Notes";
                Worksheet.Cell(row, cellNum++).Value = "Planned PCS";
                Worksheet.Cell(row, cellNum++).Value = "Actual PCS";
                Worksheet.Cell(row, cellNum).Value = "Variance";
                var range = Worksheet.Range(row, col, row, finalCol);
                range.Style.Font.Bold = true;
                range.Style.Fill.PatternType = XLFillPatternValues.Solid;
                range.Style.Fill.BackgroundColor = XLColor.FromHtml(PRIMARY_HEADER_BG);
                range.Style.Font.FontColor = XLColor.White;
                range.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                range.Style.Border.OutsideBorder = XLBorderStyleValues.Thick;
                int dataStartRow = 29;
                row = dataStartRow;
                foreach (Trip T in TripsInOrder)
                {
                    // A missing CallTime is replaced by DateTimeOffset.MinValue. Its date then
                    // shows as 01/01/0001, and Days Old becomes very large.
                    Worksheet.Cell(row, 1).Value = (T.CallTime ?? DateTimeOffset.MinValue).ToString("dd/MM/yyyy");
                    Worksheet.Cell(row, 1).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
                    Worksheet.Cell(row, 2).Value = T.TripId.Trim();
                    Worksheet.Cell(row, 3).Value = T.BillingNotes.Trim();
                    Worksheet.Cell(row, 4).Value = T.Driver.Trim();

                    (string Operation, string Region) = ExtractOperationRegion(T.PickupZone);
                    Worksheet.Cell(row, 5).Value = Operation;
                    Worksheet.Cell(row, 6).Value = Region;

                    Worksheet.Cell(row, 7).Value = T.PickupCompanyName.Trim();
                    Worksheet.Cell(row, 8).Value = T.PickupAddressAddressLine1.Trim();
                    Worksheet.Cell(row, 9).Value = T.PickupAddressCity.Trim();
                    Worksheet.Cell(row, 10).Value = T.Status1.AsString();

                    DateTimeOffset Now = DateTimeOffset.Now;
                    // Whole days since the trip was entered. If this exceeds the selected limit,
                    // the cell is filled red.
                    int DaysOld = (Now - (T.CallTime ?? DateTimeOffset.MinValue)).Days;
                    Worksheet.Cell(row, 11).Value = DaysOld;
                    if (DaysOld > ReportSettings.SelectedExceedDays)
                    {
                        Worksheet.Cell(row, 11).Style.Fill.PatternType = XLFillPatternValues.Solid;
                        Worksheet.Cell(row, 11).Style.Fill.BackgroundColor = XLColor.Red;
                    }

                    // Days since the last status change, counted only for picked-up and verified
                    // trips. Every other status leaves it at 0.
                    int DaysSince = 0;
                    switch (T.Status1)
                    {
                        case STATUS.DISPATCHED:
                            break;
                        case STATUS.PICKED_UP:
                            // Comparing a null PickupTime with Now yields false, so a picked-up
                            // trip without a pickup time keeps 0.
                            if (T.PickupTime < Now) DaysSince = (Now - (T.PickupTime ?? DateTimeOffset.MinValue)).Days;
                            break;
                        case STATUS.VERIFIED:
                            if (T.VerifiedTime < Now) DaysSince = (Now - T.VerifiedTime).Days;
                            break;
                        case STATUS.DELETED:
                            break;
                        case STATUS.DELIVERED:
                            break;
                    }
                    Worksheet.Cell(row, 12).Value = DaysSince;
                    if (DaysSince > ReportSettings.SelectedExceedDays)
                    {
                        Worksheet.Cell(row, 12).Style.Fill.PatternType = XLFillPatternValues.Solid;
                        Worksheet.Cell(row, 12).Style.Fill.BackgroundColor = XLColor.Red;
                    }

                    Worksheet.Cell(row, 13).Value = (T.PickupTime ?? DateTimeOffset.MinValue).ToString("dd/MM/yyyy");
                    Worksheet.Cell(row, 14).Value = T.PickupNotes;
                    // The planned pieces are the sum of Item.Original over every item in every
                    // package.
                    decimal Orig = 0;
                    if (T.Packages.Count > 0)
                    {
                        foreach (var Pkg in T.Packages)
                        {
                            if (Pkg.Items.Count > 0)
                            {
                                foreach (var Item in Pkg.Items)
                                    Orig += Item.Original;
                            }
                        }
                    }
                    Worksheet.Cell(row, 15).Value = Orig;
                    Worksheet.Cell(row, 16).Value = T.Pieces;
                    // The variance is actual minus planned. Items of 3 and 2 with 4 actual pieces
                    // give -1.
                    Worksheet.Cell(row, 17).Value = T.Pieces - Orig;
                    row++;
                }
            }
        }
        #endregion Report
    }
}

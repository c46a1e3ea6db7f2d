/*
 * Backs a pricing-and-posting screen: it loads the current user's trips that are in VERIFIED
 * status from the last 24 months, filters them by free text, reprices selected trips, marks trips
 * as posted or deleted, and manages which grid columns are shown and in what order. OnInitialised
 * reads preferences and then loads service levels, package types, zones, rate matrix items and
 * charges in parallel; these lookups feed PriceTripHelper.RePriceTrip. Execute_Load fills
 * UnFilteredTrips, the full set, and Trips, the bound set; Execute_Filter rebuilds Trips from
 * UnFilteredTrips. Changed trips go to the server as a TripUpdateList. Column choices are
 * serialized to JSON and stored as a staff note. Collection and view updates go through
 * Dispatcher.Invoke.
 */
using Protocol.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using ViewModels.Trips.Boards.Common;
using XamlViewModel;
using ViewModels.Trips.TripEntry;
using Utils;
using Utils.Windows;
using AzureRemoteService;

namespace ViewModels.Trips.PricingPosting
{
    public class PricingPostingModel : XamlViewModel.Wpf.ViewModelBase
    {
        /// <summary>
        /// The attached view, set through SetView; every use is null-conditional, so the model also
        /// runs without one.
        /// </summary>
        private PricingPosting View { get; set; }


        #region Properties

        /// <summary>
        /// Shared global data, obtained from GlobalDataModel.GetInstance() on first read;
        /// GetPreferences takes its preference list from here.
        /// </summary>
        public ViewModels.GlobalData.GlobalDataModel GlobalDataModel { get { return Get(() => GlobalDataModel, GlobalData.GlobalDataModel.GetInstance()); } }

        #endregion // Properties

        #region Initialization

        /// <summary>
        /// The preferences must be read first, because IsMinimumWeightChangeLessThanOne decides how
        /// later loads format weights. The five lookup loads then run together, and each one
        /// catches its own exceptions, so WhenAll completes even when one of them fails. The count
        /// text is built once at the end, because nothing else sets it before the first load.
        /// </summary>
        protected override async void OnInitialised()
        {
            base.OnInitialised();
            GetPreferences();
            await Task.WhenAll(GetServiceLevels(), GetPackageTypes(), GetZones(), GetRateMatrixItems(), GetCharges());
            WhenNumberOfLoadedTripsChanges();
        }

        /// <summary>
        /// Returns null when the resource key is not found; callers that call Replace or show the
        /// result depend on the key existing.
        /// </summary>
        private static string FindStringResource(string name)
        {
            return (string)Application.Current.TryFindResource(name);
        }

        #endregion // Initialization



        public void SetView(PricingPosting view)
        {
            View = view;
        }

        public Protocol.Data.Preferences Prefs { get { return Get(() => Prefs, new Preferences()); } set { Set(() => Prefs, value); } }
        public bool IsMinimumWeightChangeLessThanOne { get { return Get(() => IsMinimumWeightChangeLessThanOne, false); } set { Set(() => IsMinimumWeightChangeLessThanOne, value); } }

        /// <summary>
        /// Sets IsMinimumWeightChangeLessThanOne from a preference whose trimmed DevicePreference
        /// is "DECIMAL_WEIGHT". If the preference is missing or disabled the flag becomes false; if
        /// the list is empty or null, the flag keeps its current value, which defaults to false.
        /// </summary>
        public void GetPreferences()
        {
            if (!IsInDesignMode)
            {
                Logging.WriteLogLine("Getting Preferences");
                Prefs = GlobalDataModel.Preferences;
                Logging.WriteLogLine("Found " + Prefs?.Count + " preferences;");
                string S = string.Empty;

                if (Prefs?.Count > 0)
                {
                    // The comparison is case-sensitive and only trims the stored name, so
                    // "decimal_weight" would not match.
                    var pref = Prefs.Where(P => P.DevicePreference.Trim() == "DECIMAL_WEIGHT").FirstOrDefault();
                    IsMinimumWeightChangeLessThanOne = pref != null && pref.Enabled;
                }
            }
        }

        /// <summary>
        /// On first read the default is the current size of Trips; after that, Execute_Load,
        /// Execute_Post and Execute_Delete set it explicitly after changing Trips.
        /// </summary>
        public int NumberOfLoadedTrips { get { return Get(() => NumberOfLoadedTrips, Trips.Count); } set { Set(() => NumberOfLoadedTrips, value); } }
        public string NumberOfLoadedTripsString { get { return Get(() => NumberOfLoadedTripsString, ""); } set { Set(() => NumberOfLoadedTripsString, value); } }

        [DependsUpon(nameof(NumberOfLoadedTrips))]
        public void WhenNumberOfLoadedTripsChanges()
        {
            NumberOfLoadedTripsString = FindStringResource("PricingPostingNumberOfTrips").Replace("@1", NumberOfLoadedTrips.ToString());
        }


        #region Filtering

        /// <summary>
        /// Every row from the last load. Trips shows either all of them or a filtered subset, so
        /// Post and Delete remove rows from both lists to keep them consistent.
        /// </summary>
        private readonly List<DisplayTrip> UnFilteredTrips = new List<DisplayTrip>();

        public string TripAdhocFilter
        {
            get { return Get(() => TripAdhocFilter, ""); }
            set { Set(() => TripAdhocFilter, value); }
        }

        /// <summary>
        /// The collection bound to the grid. Execute_Load replaces it with a new instance, while
        /// Execute_Filter clears and refills it in place.
        /// </summary>
        public ObservableCollection<DisplayTrip> Trips { get { return Get(() => Trips, new ObservableCollection<DisplayTrip>()); } set { Set(() => Trips, value); } }
        public DisplayTrip SelectedTrip { get { return Get(() => SelectedTrip); } set { Set(() => SelectedTrip, value); } }
        /// <summary>
        /// The rows Execute_CalcUpdate reprices; Post and Delete take their rows as a parameter
        /// instead.
        /// </summary>
        public List<DisplayTrip> SelectedTrips { get { return Get(() => SelectedTrips, new List<DisplayTrip>()); } set { Set(() => SelectedTrips, value); } }
        public List<string> ServiceLevels { get { return Get(() => ServiceLevels, new List<string>()); } set { Set(() => ServiceLevels, value); } }
        public List<Protocol.Data.ServiceLevel> CompleteServiceLevels { get { return Get(() => CompleteServiceLevels, new List<Protocol.Data.ServiceLevel>()); } }
        /// <summary>
        /// Fills two lists from one server reply: ServiceLevels holds only the OldName values,
        /// sorted by SortOrder and then by OldName, and CompleteServiceLevels holds the full
        /// objects in server order. If the reply is null, both lists keep their previous content.
        /// </summary>
        public async Task GetServiceLevels()
        {
            if (!IsInDesignMode)
            {
                try
                {
                    var Sls = await Azure.Client.RequestGetServiceLevelsDetailed();
                    if (Sls != null)
                    {
                        List<string> Levels = Sls.OrderBy(S => S.SortOrder).ThenBy(S => S.OldName).Select(S => S.OldName).ToList();
                        // The name list is assigned on the UI thread because it is a bound
                        // property, which raises a change notification.
                        Dispatcher.Invoke(() => { this.ServiceLevels = Levels; });
                        // CompleteServiceLevels has no setter, so it is emptied and refilled in
                        // place rather than replaced.
                        CompleteServiceLevels.Clear();
                        CompleteServiceLevels.AddRange(Sls.Select(S => S).ToList());
                    }
                }
                catch (Exception E)
                {
                    Logging.WriteLogLine("Exception thrown: " + E?.ToString());
                    MessageBox.Show("Error fetching Service Levels\n" + E?.ToString(), "Error", MessageBoxButton.OK);
                }
            }
        }

        public readonly List<Protocol.Data.PackageType> PackageTypeObjects = new List<Protocol.Data.PackageType>();
        /// <summary>
        /// Keeps the full package type objects for repricing; the list is readonly, so it is
        /// cleared and refilled in place. A null reply leaves the previous content.
        /// </summary>
        public async Task GetPackageTypes()
        {
            if (!IsInDesignMode)
            {
                try
                {
                    var Pts = await Azure.Client.RequestGetPackageTypes();
                    if (Pts != null)
                    {
                        List<string> PTypes = Pts.OrderBy(Pt => Pt.SortOrder).ThenBy(Pt => Pt.Description).Select(Pt => Pt.Description).ToList();
                        PackageTypeObjects.Clear();
                        PackageTypeObjects.AddRange(Pts.Select(P => P).ToList());
                    }
                }
                catch (Exception E)
                {
                    Logging.WriteLogLine("Exception thrown: " + E?.ToString(), "GetCompanyNames", "SearchTripsModel");
                    MessageBox.Show("Error fetching Company Names\n" + E?.ToString(), "Error", MessageBoxButton.OK);
                }
            }
        }

        public List<Zone> ZoneObjects { get { return Get(() => ZoneObjects, new List<Zone>()); } set { Set(() => ZoneObjects, value); } }
        /// <summary>
        /// Keeps only zones whose Name is not blank. The whole list is replaced on each successful
        /// call.
        /// </summary>
        public async Task GetZones()
        {
            if (!IsInDesignMode)
            {
                try
                {
                    var Zones = await Azure.Client.RequestZones();
                    ZoneObjects = Zones.Where(Z => Z.Name.IsNotNullOrWhiteSpace()).ToList();
                }
                catch (Exception e)
                {
                    Logging.WriteLogLine($"Error loading zones {e}");
                    MessageBox.Show("Error fetching Zones\n" + e?.ToString(), "Error", MessageBoxButton.OK);
                }
            }
        }

        public List<RateMatrixItem> RateMatrixItems { get { return Get(() => RateMatrixItems, new List<RateMatrixItem>()); } set { Set(() => RateMatrixItems, value); } }
        /// <summary>
        /// Appends the server's rate matrix items to RateMatrixItems when the reply is non-empty. A
        /// reply of zero items leaves the list as it was.
        /// </summary>
        public async Task GetRateMatrixItems()
        {
            if (!IsInDesignMode)
            {
                try
                {
                    var rmis = await Azure.Client.RequestGetAllRateMatrixItems();
                    if (rmis.Count > 0)
                    {
                        Logging.WriteLogLine("Found " + rmis.Count + " RateMatrixItems");
                        RateMatrixItems.AddRange(rmis.Select(R => R).ToList());
                    }

                }
                catch (Exception e)
                {
                    Logging.WriteLogLine($"Error loading ratematrix items {e}");
                    MessageBox.Show("Error fetching RateMatrix items\n" + e?.ToString(), "Error", MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// Copied from the main data context when the model is constructed; GetCharges uses it to
        /// tell surcharges apart from other charges.
        /// </summary>
        public readonly string SURCHARGE_PREFIX = Globals.DataContext.MainDataContext.SURCHARGE_PREFIX;

        public List<Charge> AllCharges { get { return Get(() => AllCharges, new List<Charge>()); } set { Set(() => AllCharges, value); } }
        public List<Charge> SurchargeCharges { get { return Get(() => SurchargeCharges, new List<Charge>()); } set { Set(() => SurchargeCharges, value); } }
        /// <summary>
        /// AllCharges gets every charge the server returns, appended to the existing list.
        /// SurchargeCharges is replaced by the subset whose ChargeId starts with SURCHARGE_PREFIX,
        /// ordered by SortIndex. Both lists go to RePriceTrip.
        /// </summary>
        public async Task GetCharges()
        {
            if (!IsInDesignMode)
            {
                try
                {
                    List<Charge> charges = new List<Charge>();
                    var result = await Azure.Client.RequestGetAllCharges();
                    AllCharges.AddRange(result);
                    charges = (from rc in result
                               where rc.ChargeId.StartsWith(SURCHARGE_PREFIX)
                               orderby rc.SortIndex
                               select rc).ToList();
                    Logging.WriteLogLine($"Found {charges.Count} surcharges");
                    SurchargeCharges = charges;
                }
                catch (Exception e)
                {
                    Logging.WriteLogLine($"Error loading charges {e}");
                    MessageBox.Show("Error fetching charges\n" + e?.ToString(), "Error", MessageBoxButton.OK);
                }
            }
        }


        /// <summary>
        /// Rebuilds Trips from UnFilteredTrips. A trip is kept when any searchable field, lowered,
        /// contains the trimmed and lowered filter text. With an empty filter, the full list is
        /// restored, but only when the counts differ. The wait cursor is shown for the duration of
        /// the call.
        /// </summary>
        public void Execute_Filter()
        {
            Dispatcher.Invoke(() =>
            {
                View?.SetWaitCursor();
            });


            // The test is on the untrimmed text. A filter of only spaces therefore trims to "",
            // which every non-empty value contains, so every trip with any non-empty searchable
            // field is kept.
            if (this.TripAdhocFilter != string.Empty)
            {
                // Example: the filter " ABC " becomes "abc", and a trip whose Reference is "xAbCy"
                // lowers to "xabcy" and matches.
                string filter = this.TripAdhocFilter.Trim().ToLower();
                Logging.WriteLogLine("DEBUG filter: " + filter);
                // Keyed by lowered TripId, so a trip is added at most once even if several columns
                // match, and trips whose ids differ only by case collapse into the first one.
                Dictionary<string, DisplayTrip> filtered = new Dictionary<string, DisplayTrip>();
                List<string> activeColumns = GetActiveColumns();

                foreach (DisplayTrip T in UnFilteredTrips)
                {
                    foreach (string columnName in activeColumns)
                    {
                        // Times and Status1 use the current culture's ToString, so date text in
                        // the filter must follow the user's locale. Pieces and Weight use the
                        // invariant culture, so 2.5 is always searched as "2.5". Names without a
                        // case here, which are the last four entries of ALL_COLUMNS, yield an
                        // empty string and are skipped.
                        var value = columnName switch
                        {
                            "AccountId" => T.AccountId.ToLower(),
                            "Reference" => T.Reference.ToLower(),
                            "Driver" => T.Driver.ToLower(),
                            "CallTime" => T.CallTime.ToString().ToLower(),
                            "PickupTime" => T.PickupTime.ToString().ToLower(),
                            "DeliveryTime" => T.DeliveryTime.ToString().ToLower(),
                            "VerifiedTime" => T.VerifiedTime.ToString().ToLower(),
                            "TripId" => T.TripId.ToLower(),
                            "PickupCompanyName" => T.PickupCompanyName.ToLower(),
                            "CurrentZone" => T.CurrentZone.ToLower(),
                            "PickupZone" => T.PickupZone.ToLower(),
                            "PickupAddressCity" => T.PickupAddressCity.ToLower(),
                            "PickupAddressAddressLine1" => T.PickupAddressAddressLine1.ToLower(),
                            "DeliveryCompanyName" => T.DeliveryCompanyName.ToLower(),
                            "DeliveryZone" => T.DeliveryZone.ToLower(),
                            "DeliveryAddressCity" => T.DeliveryAddressCity.ToLower(),
                            "DeliveryAddressAddressLine1" => T.DeliveryAddressAddressLine1.ToLower(),
                            "POD" => T.POD.ToLower(),
                            "ServiceLevel" => T.ServiceLevel.ToLower(),
                            "PackageType" => T.PackageType.ToLower(),
                            "Pieces" => T.Pieces.ToString(CultureInfo.InvariantCulture).ToLower(),
                            "Weight" => T.Weight.ToString(CultureInfo.InvariantCulture).ToLower(),
                            "Status1" => T.Status1.ToString().ToLower(),
                            _ => string.Empty,
                        };
                        if (value != string.Empty)
                        {
                            // The first matching column ends the column loop for this trip,
                            // because later columns cannot change the result.
                            if (value.Contains(filter))
                            {
                                string key = T.TripId.ToLower();
                                if (!filtered.ContainsKey(key)) filtered.Add(key, T);
                                break;
                            }
                        }
                    }

                }
                // Trips is cleared and refilled on the UI thread because the grid is bound to it;
                // a filter with no matches leaves Trips empty.
                Dispatcher.Invoke(() =>
                {
                    this.Trips.Clear();
                    foreach (DisplayTrip T in filtered.Values)
                    {
                        this.Trips.Add(T);
                    }
                    View?.ClearWaitCursor();
                });
            }
            else if (this.Trips.Count != this.UnFilteredTrips.Count)
            {
                // Reached when the filter is empty and Trips holds a subset; if the counts are
                // already equal, Trips is left untouched.
                Logging.WriteLogLine("Clearing filter");
                Dispatcher.Invoke(() =>
                {
                    this.Trips.Clear();
                    foreach (DisplayTrip T in UnFilteredTrips)
                    {
                        this.Trips.Add(T);
                    }
                    View?.ClearWaitCursor();
                });
            }
            // Runs on every path, including an empty filter with equal counts, so the cursor set
            // at the start is always cleared.
            Dispatcher.Invoke(() =>
            {
                View?.ClearWaitCursor();
            });
            Logging.WriteLogLine("DEBUG Done");
        }

        /// <summary>
        /// Returns the ALL_COLUMNS list itself, not a copy, so every name in it is searched
        /// regardless of which columns are visible.
        /// </summary>
        private List<string> GetActiveColumns()
        {
            List<string> activeColumns = this.ALL_COLUMNS;
            return activeColumns;
        }
        #endregion // Filtering


        #region Actions

        /// <summary>
        /// Marks the given rows as POSTED, sends them to the server and drops them from both local
        /// lists. Nothing happens for a null or empty list. The server request is started without
        /// being awaited, so the rows disappear locally whether or not the update succeeds.
        /// </summary>
        public void Execute_Post(List<DisplayTrip> selected)
        {
            if (selected?.Count > 0)
            {
                Logging.WriteLogLine("About to Post " + selected.Count + " shipments");
                foreach (DisplayTrip T in selected)
                {
                    Logging.WriteLogLine("Setting Shipment " + T.TripId + " status to Posted");
                    // The status must be set before FixStatusAndBroadcast, which converts it into
                    // the protocol status that is sent.
                    T.Status = DisplayTrip.STATUS.POSTED;
                }
                TripUpdateList tul = new TripUpdateList();
                tul.Trips.AddRange(FixStatusAndBroadcast(selected));

                // Runs in the background; the local removal below does not wait for it.
                Tasks.RunVoid(async () => { await Azure.Client.RequestAddUpdateTrips(tul); });

                Dispatcher.Invoke(() =>
                {
                    View?.SetWaitCursor();
                    foreach (DisplayTrip T in selected)
                    {
                        // Both lists lose the rows, so clearing the filter does not bring them
                        // back.
                        this.Trips.Remove(T);
                        this.UnFilteredTrips.Remove(T);
                    }
                    // The count is taken from Trips, which is the filtered view, so it shows the
                    // number of rows currently listed.
                    NumberOfLoadedTrips = Trips.Count;
                    View?.ClearWaitCursor();
                });
            }
        }

        /// <summary>
        /// For each row, copies Status into Status1 through the Trip cast and sets the three
        /// broadcast flags. It returns the same list it was given, so callers send the rows
        /// themselves.
        /// </summary>
        private static IEnumerable<DisplayTrip> FixStatusAndBroadcast(List<DisplayTrip> changed)
        {
            foreach (DisplayTrip T in changed)
            {
                var T2 = (Trip)T;
                T2.Status1 = T.Status.ToProtocolStatus();
                T.BroadcastToDispatchBoard = true;
                T.BroadcastToDriver = true;
                T.BroadcastToDriverBoard = true;
            }
            return changed; 
        }


        #region Pricing
        /// <summary>
        /// Writes one log line per trip listing each charge as "ChargeId, Quantity, Text, Value".
        /// For example, a charge "A" with quantity 2, text "x" and value 5 appears as "A, 2, x, 5".
        /// Trips without charges log nothing.
        /// </summary>
        private void DumpCharges(DisplayTrip dt)
        {
            var sb = new StringBuilder();
            if (dt.TripCharges?.Count > 0)
            {
                sb.Clear();
                for (int i = 0; i < dt.TripCharges.Count; i++)
                {
                    TripCharge tc = dt.TripCharges[i];
                    sb.Append(tc.ChargeId).Append(", ").Append(tc.Quantity).Append(", ").Append(tc.Text).Append(", ").AppendLine(tc.Value.ToString());
                }
                Logging.WriteLogLine($"DEBUG {dt.TripId}: TripCharges.Count: {dt.TripCharges.Count} - Details: {sb}");
            }
        }
        /// <summary>
        /// Reprices each selected trip and sends the results to the server, then reloads the list
        /// while keeping the current filter text. If Trips is empty nothing happens; if no trip is
        /// selected, a message is shown instead.
        /// </summary>
        public void Execute_CalcUpdate()
        {
            if (this.Trips.Count > 0)
            {
                if (this.SelectedTrips.Count == 0)
                {
                    Dispatcher.Invoke(() =>
                    {
                        string ltitle = FindStringResource("PricingPostingNonSelectedTitle");
                        string lmessage = FindStringResource("PricingPostingNonSelectedMessage");
                        MessageBox.Show(lmessage, ltitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    });
                }
                else
                {
                    TripUpdateList tul = new TripUpdateList();
                    tul.Program = "PricingPosting";

                    if (PackageTypeObjects != null && CompleteServiceLevels != null && ZoneObjects != null && RateMatrixItems != null && AllCharges != null)
                    {
                        foreach (DisplayTrip selDisplayTrip in this.SelectedTrips)
                        {
                            // Pricing works on a new Trip built from the row, so the displayed row
                            // is not changed by RePriceTrip.
                            Trip tripToPrice = new Trip((Trip)selDisplayTrip);
                            tripToPrice = PriceTripHelper.RePriceTrip(tripToPrice, PackageTypeObjects, CompleteServiceLevels, ZoneObjects, RateMatrixItems, AllCharges, SurchargeCharges);
                            // Trips for which RePriceTrip returns null are left out of the update.
                            if (tripToPrice != null)
                            {
                                tripToPrice.BroadcastToDispatchBoard = true;
                                tripToPrice.BroadcastToDriver = true;
                                tripToPrice.BroadcastToDriverBoard = true;
                                tul.Trips.Add(tripToPrice);
                            }
                        }
                    }
                    Dispatcher.Invoke(() =>
                    {
                        View?.SetWaitCursor();
                    });

                    // Blocks the calling thread until the update request finishes, followed by a
                    // one-second pause, so the reload below starts only after the server has
                    // answered.
                    Task.WaitAll(new Task[] { Task.Run(async () =>
                    {
                        await Azure.Client.RequestAddUpdateTrips(tul);
                        System.Threading.Thread.Sleep(1000);
                    }) });
                    // Execute_Load clears TripAdhocFilter on the UI thread and returns once its
                    // background task has started, so this assignment restores the text before the
                    // reload finishes. Execute_Load then reapplies the filter it captured itself.
                    var oldFilter = TripAdhocFilter;
                    Execute_Load();
                    TripAdhocFilter = oldFilter;
                    Dispatcher.Invoke(() =>
                    {
                        View?.ClearWaitCursor();
                    });
                }
            }
        }

        #endregion // Pricing


        /// <summary>
        /// Reloads the grid from the server. It first clears UnFilteredTrips and the filter on the
        /// UI thread, then searches and rebuilds the rows on a background task, and finally
        /// reapplies the filter text that was in effect at the start. The method returns as soon as
        /// that task has been started.
        /// </summary>
        public void Execute_Load()
        {
            Logging.WriteLogLine("Loading Verified shipments");

            // Captured before the filter is cleared, so the text can be reapplied once the new
            // rows are in place.
            var oldFilter = TripAdhocFilter;
            void Action()
            {
                View?.SetWaitCursor();
                UnFilteredTrips.Clear();
                TripAdhocFilter = string.Empty;
            };
            Dispatcher.Invoke(Action);

            Task.Run(async () =>
            {
                ObservableCollection<DisplayTrip> result = new ObservableCollection<DisplayTrip>();

                // The search asks for the current user's trips whose status is VERIFIED at both
                // ends of the range, going back 24 months from now.
                var trips = await Azure.Client.RequestSearchTrips(new Protocol.Data.SearchTrips()
                    { 
                        UniqueUserId = Globals.DataContext.MainDataContext.UserName,
                        StartStatus = STATUS.VERIFIED,
                        EndStatus = STATUS.VERIFIED,
                        FromDate = DateTime.Now.AddMonths(-24)
                    });
                Logging.WriteLogLine("Found " + trips?.Count + " shipments");

                Logging.WriteLogLine("Found " + trips?.Count + " shipments");

                // A null reply is treated the same as an empty one and shows the "no verified"
                // message; Trips and the count are left as they were.
                if (trips?.Count > 0)
                {
                    Dispatcher.Invoke(() =>
                    {
                        foreach (var trip in trips)
                        {
                            var row = new DisplayTrip(trip, new ViewModels.Trips.Boards.Common.ServiceLevel());
                            // With the decimal-weight preference enabled, a weight of 7.25 shows
                            // as "7.25"; otherwise it shows as "7".
                            row.DisplayWeight = IsMinimumWeightChangeLessThanOne ? row.Weight.ToString("0.00") : row.Weight.ToString("0");
                            result.Add(row);
                            this.UnFilteredTrips.Add(row);
                        }
                        // Trips is replaced by a new collection rather than filled in place, and
                        // the count is updated so that the count text is rebuilt.
                        this.Trips = result;
                        NumberOfLoadedTrips = Trips.Count;
                    });
                }
                else
                {
                    var title = FindStringResource("PricingPostingNoVerifiedTitle");
                    var message = FindStringResource("PricingPostingNoVerifiedMessage");
                    Dispatcher.Invoke(() =>
                    {
                        MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Information);
                    });

                }
                Dispatcher.Invoke(() =>
                {
                    // Filtering runs only after the new rows exist; a blank saved filter leaves
                    // the full list shown.
                    if (oldFilter.IsNotNullOrWhiteSpace())
                    {
                        TripAdhocFilter = oldFilter;
                        Execute_Filter();
                    }
                    View?.ClearWaitCursor();
                });

            });

        }

        #region Delete
        /// <summary>
        /// Marks the given rows as DELETED, sends them to the server without waiting, and removes
        /// them from both local lists. Nothing happens for a null or empty list.
        /// </summary>
        public void Execute_Delete(List<DisplayTrip> selected)
        {
            if (selected?.Count > 0)
            {
                Logging.WriteLogLine($"Deleting {selected.Count} shipments");


                TripUpdateList changed = new TripUpdateList();

                foreach (DisplayTrip T in selected)
                {
                    Logging.WriteLogLine("Setting Shipment " + T.TripId + " status to Deleted");
                    T.Status = DisplayTrip.STATUS.DELETED;
                }

                changed.Trips.AddRange(FixStatusAndBroadcast(selected));

                Tasks.RunVoid(async () => { await Azure.Client.RequestAddUpdateTrips(changed); });

                Dispatcher.Invoke(() =>
                {
                    foreach (DisplayTrip T in selected)
                    {
                        this.Trips.Remove(T);
                        this.UnFilteredTrips.Remove(T);
                    }
                    NumberOfLoadedTrips = Trips.Count;
                });
            }
        }
        #endregion // Delete


        /// <summary>
        /// Removes the first row in Trips whose TripId matches exactly, comparing case-sensitively.
        /// UnFilteredTrips and the count are not changed, so clearing the filter can bring the row
        /// back. When nothing matches, nothing is removed.
        /// </summary>
        public void RemoveTrip(string tripId)
        {
            this.Trips.Remove(this.Trips.Where(x => x.TripId == tripId).FirstOrDefault());
        }

        #endregion // Actions


        #region Columns

        /// <summary>
        /// The column settings that SaveSearchColumns and SaveColumnOrders fill and that
        /// GetRemoteSettings loads from the staff note.
        /// </summary>
        public Settings PricingSettings { get; set; }
        /// <summary>
        /// Static, so every instance of the model shares one column order object.
        /// </summary>
        public static ColumnOrderSettings COSettings { get; set; }

        #region All Columns
        /// <summary>
        /// Names of the DisplayTrip fields that Execute_Filter searches, in the same order as the
        /// 27 grid columns.
        /// </summary>
        private readonly List<string> ALL_COLUMNS = new List<string>
        {
            "AccountId",
            "Reference",
            "Driver",
            "CallTime",
            "PickupTime",
            "DeliveryTime",
            "VerifiedTime",
            "TripId",
            "PickupCompanyName",
            "CurrentZone",
            "PickupZone",
            "PickupAddressCity",
            "PickupAddressAddressLine1",
            "DeliveryCompanyName",
            "DeliveryZone",
            "DeliveryAddressCity",
            "DeliveryAddressAddressLine1",
            "POD",
            "ServiceLevel",
            "PackageType",
            "Pieces",
            "Weight",
            "Status1",
            "TotalPayrollAmount",
            "TotalAmount",
            "TotalTaxAmount",
            "Pallets"
        };

        /// <summary>
        /// Returns the shared static list, not a copy, so changing it affects every caller.
        /// </summary>
        public List<string> GetAllColumnsInOrder()
        {
            return AllColumnsInOrder; 
        }

        /// <summary>
        /// The 27 column keys, indexed 0 to 26 to match the positions in DictColumnOrders; they are
        /// also the keys of DictionaryColumnVisibility.
        /// </summary>
        private static readonly List<string> AllColumnsInOrder = new List<string>()
        {
            /* 0 = Account     */ "PricingListAccount",
            /* 1 = Reference   */ "PricingListReference",
            /* 2 = Driver      */ "PricingListDriver",
            /* 3 = Calltime    */ "PricingListCallTime",
            /* 4 = PickupTime  */ "PricingListPickupTime",
            /* 5 = DeliveryTime*/ "PricingListDeliveryTime",
            /* 6 = VerifiedTime*/ "PricingListVerifiedTime",
            /* 7 = Shipment Id */ "PricingListShipmentId",
            /* 8 = Pickup      */ "PricingListPickupName",
            /* 9 = CurrentZone */ "PricingListCurrentZone",
            /*10 = PickupZone  */ "PricingListPickupZone",
            /*11 = Pickup City */ "PricingListPickupCity",
            /*12 = Pickup      */ "PricingListPickupStreet",
            /*13 = Destination */ "PricingListDeliveryName",
            /*14 = DeliveryZone*/ "PricingListDeliveryZone",
            /*15 = Delivery City*/"PricingListDeliveryCity",
            /*16 = Destination */ "PricingListDeliveryStreet",
            /*17 = POD         */ "PricingListPOD",
            /*18 = ServiceLevel*/ "PricingListServiceLevel",
            /*19 = PackageType */ "PricingListPackageType",
            /*20 = Pcs         */ "PricingListPieces",
            /*21 = Weight      */ "PricingListWeight",
            /*22 = Status      */ "PricingListStatus",
            /*23 = SubTotal    */ "PricingListSubTotal",
            /*24 = Total       */ "PricingListTotal",
            /*25 = Taxes       */ "PricingListTaxes",
            /*26 = Pallets     */ "PricingListPallets"
        };

        #region ColumnSettings
        /// <summary>
        /// Serialized with Newtonsoft as part of Settings, so the column list is stored in JSON as
        /// {"Columns":[...]}.
        /// </summary>
        public class ColumnSettings
        {
            public List<string> Columns { get; set; } = new List<string>();
        }

        public class ColumnOrderSettings
        {
            public Dictionary<string, int> ColumnOrders { get; set; } = new Dictionary<string, int>();
        }

        /// <summary>
        /// The whole object is stored as JSON, for example
        /// {"Columns":{"Columns":["PricingListAccount"]},"ColumnsOrders":{"ColumnOrders":{"Acct":0}}}.
        /// </summary>
        public class Settings
        {
            public ColumnSettings Columns { get; set; } = new ColumnSettings();
            public ColumnOrderSettings ColumnsOrders { get; set; } = new ColumnOrderSettings();
        }
        #endregion // ColumnSettings

        #endregion // All Columns

        #region Column Order
        /// <summary>
        /// Maps each short column header to its grid position, 0 to 26. SaveColumnOrders stores
        /// this dictionary itself, and GetRemoteSettings can replace it with the saved one.
        /// </summary>
        public Dictionary<string, int> DictColumnOrders = new Dictionary<string, int>
            {
                {"Acct",      0},     //0
                {"Ref",       1},     //1
                {"Driver",    2},     //2
                {"Date",      3},     //3
                {"T-PU",      4},     //4
                {"T-DEL",     5},     //5
                {"T-VER",     6},     //6
                {"Shipment Id",7},    //7
                {"Pickup",    8},     //8
                {"CZ",        9},     //9
                {"PZ",       10},     //10
                {"Pcity",    11},     //11
                {"Pstreet",  12},     //12
                {"Destination",13},   //13
                {"DZ",       14},     //14
                {"Dcity",    15},     //15
                {"Dstreet",  16},     //16
                {"POD",      17},     //17
                {"Serv",     18},     //18
                {"Pkg",      19},     //19
                {"Pcs",      20},     //20
                {"Wgt",      21},     //21
                {"Status",   22},     //22
                {"SubTotal", 23},     //23
                {"Total",    24},     //24
                {"Taxes",    25},     //25
                {"Plts",     26},     //26
            };
        public Dictionary<string, bool> dictionaryActiveColumns = new Dictionary<string, bool>()
        {
        };
        /// <summary>
        /// The same header-to-position pairs as DictColumnOrders, held separately so the default
        /// layout remains available after the order has been changed.
        /// </summary>
        public Dictionary<string, int> DictOrigColumnOrders = new Dictionary<string, int>
            {
                {"Acct",      0},     //0
                {"Ref",       1},     //1
                {"Driver",    2},     //2
                {"Date",      3},     //3
                {"T-PU",      4},     //4
                {"T-DEL",     5},     //5
                {"T-VER",     6},     //6
                {"Shipment Id",7},    //7
                {"Pickup",    8},     //8
                {"CZ",        9},     //9
                {"PZ",       10},     //10
                {"Pcity",    11},     //11
                {"Pstreet",  12},     //12
                {"Destination",13},   //13
                {"DZ",       14},     //14
                {"Dcity",    15},     //15
                {"Dstreet",  16},     //16
                {"POD",      17},     //17
                {"Serv",     18},     //18
                {"Pkg",      19},     //19
                {"Pcs",      20},     //20
                {"Wgt",      21},     //21
                {"Status",   22},     //22
                {"SubTotal", 23},     //23
                {"Total",    24},     //24
                {"Taxes",    25},     //25
                {"Plts",     26},     //26
            };


        #region Column Visibility
        /// <summary>
        /// The visibility of each column, keyed by the names in AllColumnsInOrder.
        /// SaveSearchColumns writes this map and then copies each entry into the matching bound
        /// property.
        /// </summary>
        public readonly Dictionary<string, Visibility> DictionaryColumnVisibility = new Dictionary<string, Visibility>()
        {
            {"PricingListAccount",          Visibility.Visible },
            {"PricingListReference",        Visibility.Visible },
            {"PricingListDriver",           Visibility.Visible },
            {"PricingListCallTime",         Visibility.Visible },
            {"PricingListPickupTime",       Visibility.Visible },
            {"PricingListDeliveryTime",     Visibility.Visible },
            {"PricingListVerifiedTime",     Visibility.Visible },

            //(7 = Shipment Id )
            {"PricingListShipmentId",       Visibility.Visible },

            {"PricingListPickupName",       Visibility.Visible },
            {"PricingListCurrentZone",      Visibility.Visible },
            {"PricingListPickupZone",       Visibility.Visible },
            {"PricingListPickupCity",       Visibility.Visible },
            {"PricingListPickupStreet",     Visibility.Visible },
            {"PricingListDeliveryName",     Visibility.Visible },
            {"PricingListDeliveryZone",     Visibility.Visible },
            {"PricingListDeliveryCity",     Visibility.Visible },
            {"PricingListDeliveryStreet",   Visibility.Visible },
            {"PricingListPOD",              Visibility.Visible },
            {"PricingListServiceLevel",     Visibility.Visible },
            {"PricingListPackageType",      Visibility.Visible },
            {"PricingListPieces",           Visibility.Visible },
            {"PricingListWeight",           Visibility.Visible },
            {"PricingListStatus",           Visibility.Visible },
            {"PricingListSubTotal",         Visibility.Visible },
            {"PricingListTotal",            Visibility.Visible },
            {"PricingListTaxes",            Visibility.Visible },
            {"PricingListPallets",          Visibility.Visible }
        };
        #endregion // Column Visibility


        #region Bindings

        /// <summary>
        /// One bound property per column; their defaults match the all-visible defaults of
        /// DictionaryColumnVisibility.
        /// </summary>
        public Visibility AccountVisibility { get { return Get(() => AccountVisibility, Visibility.Visible); } set { Set(() => AccountVisibility, value); } }
        public Visibility ReferenceVisibility { get { return Get(() => ReferenceVisibility, Visibility.Visible); } set { Set(() => ReferenceVisibility, value); } }
        public Visibility DriverVisibility { get { return Get(() => DriverVisibility, Visibility.Visible); } set { Set(() => DriverVisibility, value); } }
        public Visibility CallTimeVisibility { get { return Get(() => CallTimeVisibility, Visibility.Visible); } set { Set(() => CallTimeVisibility, value); } }
        public Visibility PickupTimeVisibility { get { return Get(() => PickupTimeVisibility, Visibility.Visible); } set { Set(() => PickupTimeVisibility, value); } }
        public Visibility DeliveryTimeVisibility { get { return Get(() => DeliveryTimeVisibility, Visibility.Visible); } set { Set(() => DeliveryTimeVisibility, value); } }
        public Visibility VerifiedTimeVisibility { get { return Get(() => VerifiedTimeVisibility, Visibility.Visible); } set { Set(() => VerifiedTimeVisibility, value); } }
        public Visibility ShipmentIdVisibility { get { return Get(() => ShipmentIdVisibility, Visibility.Visible); } set { Set(() => ShipmentIdVisibility, value); } }
        public Visibility PickupNameVisibility { get { return Get(() => PickupNameVisibility, Visibility.Visible); } set { Set(() => PickupNameVisibility, value); } }
        public Visibility CurrentZoneVisibility { get { return Get(() => CurrentZoneVisibility, Visibility.Visible); } set { Set(() => CurrentZoneVisibility, value); } }
        public Visibility PickupZoneVisibility { get { return Get(() => PickupZoneVisibility, Visibility.Visible); } set { Set(() => PickupZoneVisibility, value); } }
        public Visibility PickupCityVisibility { get { return Get(() => PickupCityVisibility, Visibility.Visible); } set { Set(() => PickupCityVisibility, value); } }
        public Visibility PickupStreetVisibility { get { return Get(() => PickupStreetVisibility, Visibility.Visible); } set { Set(() => PickupStreetVisibility, value); } }
        public Visibility DeliveryNameVisibility { get { return Get(() => DeliveryNameVisibility, Visibility.Visible); } set { Set(() => DeliveryNameVisibility, value); } }
        public Visibility DeliveryZoneVisibility { get { return Get(() => DeliveryZoneVisibility, Visibility.Visible); } set { Set(() => DeliveryZoneVisibility, value); } }
        public Visibility DeliveryCityVisibility { get { return Get(() => DeliveryCityVisibility, Visibility.Visible); } set { Set(() => DeliveryCityVisibility, value); } }
        public Visibility DeliveryStreetVisibility { get { return Get(() => DeliveryStreetVisibility, Visibility.Visible); } set { Set(() => DeliveryStreetVisibility, value); } }
        public Visibility PODVisibility { get { return Get(() => PODVisibility, Visibility.Visible); } set { Set(() => PODVisibility, value); } }
        public Visibility ServiceLevelVisibility { get { return Get(() => ServiceLevelVisibility, Visibility.Visible); } set { Set(() => ServiceLevelVisibility, value); } }
        public Visibility PackageTypeVisibility { get { return Get(() => PackageTypeVisibility, Visibility.Visible); } set { Set(() => PackageTypeVisibility, value); } }
        public Visibility PiecesVisibility { get { return Get(() => PiecesVisibility, Visibility.Visible); } set { Set(() => PiecesVisibility, value); } }
        public Visibility WeightVisibility { get { return Get(() => WeightVisibility, Visibility.Visible); } set { Set(() => WeightVisibility, value); } }
        public Visibility StatusVisibility { get { return Get(() => StatusVisibility, Visibility.Visible); } set { Set(() => StatusVisibility, value); } }
        public Visibility SubTotalVisibility { get { return Get(() => SubTotalVisibility, Visibility.Visible); } set { Set(() => SubTotalVisibility, value); } }
        public Visibility TotalVisibility { get { return Get(() => TotalVisibility, Visibility.Visible); } set { Set(() => TotalVisibility, value); } }
        public Visibility TaxesVisibility { get { return Get(() => TaxesVisibility, Visibility.Visible); } set { Set(() => TaxesVisibility, value); } }
        public Visibility PalletsVisibility { get { return Get(() => PalletsVisibility, Visibility.Visible); } set { Set(() => PalletsVisibility, value); } }

        public bool ResetColumnOrders { get { return Get(() => ResetColumnOrders, false); } set { Set(() => ResetColumnOrders, value); } }

        /// <summary>
        /// Puts the current DictColumnOrders into the shared COSettings and into PricingSettings,
        /// creating either if missing. When saveSettings is true, it then runs the view's save
        /// handler with null arguments; the handler does not run when no view is attached.
        /// </summary>
        public void SaveColumnOrders(bool saveSettings = true)
        {
            if (COSettings == null) COSettings = new ColumnOrderSettings();
            COSettings.ColumnOrders = this.DictColumnOrders;
            if (PricingSettings == null) PricingSettings = new Settings();
            PricingSettings.ColumnsOrders = COSettings;
            if (saveSettings)
            {
                View?.BtnSaveColumns_Click(null, null);
            }
        }

        /// <summary>
        /// Makes exactly the columns listed in newColumns visible and collapses all others. Names
        /// that are not keys of DictionaryColumnVisibility are ignored. It then stores the list in
        /// PricingSettings, sends the settings to the server and asks the view to apply them. For
        /// example, ["PricingListAccount","PricingListWeight"] shows those two columns and
        /// collapses the other 25.
        /// </summary>
        public void SaveSearchColumns(List<string> newColumns)
        {
            // The loops run over a copy of the keys so the dictionary can be written while
            // iterating.
            List<string> columnVisibilityKeys = new List<string>();
            columnVisibilityKeys.AddRange(DictionaryColumnVisibility.Keys.Select(key => key));
            foreach (var col in columnVisibilityKeys)
            {
                if (newColumns.Contains(col))
                {
                    DictionaryColumnVisibility[col] = Visibility.Visible;
                }
                else
                {
                    DictionaryColumnVisibility[col] = Visibility.Collapsed;
                }
            }
            // The second pass copies each dictionary entry into its bound property so the grid
            // receives change notifications.
            foreach (var col in columnVisibilityKeys)
            {
                switch (col)
                {
                    case "PricingListAccount":
                        AccountVisibility = DictionaryColumnVisibility[col];
                        break;

                    case "PricingListReference":
                        ReferenceVisibility = DictionaryColumnVisibility[col];
                        break;

                    case "PricingListDriver":
                        DriverVisibility = DictionaryColumnVisibility[col];
                        break;

                    case "PricingListCallTime":
                        CallTimeVisibility = DictionaryColumnVisibility[col];
                        break;

                    case "PricingListPickupTime":
                        PickupTimeVisibility = DictionaryColumnVisibility[col];
                        break;

                    case "PricingListDeliveryTime":
                        DeliveryTimeVisibility = DictionaryColumnVisibility[col];
                        break;

                    case "PricingListVerifiedTime":
                        VerifiedTimeVisibility = DictionaryColumnVisibility[col];
                        break;

                    case "PricingListShipmentId":
                        ShipmentIdVisibility = DictionaryColumnVisibility[col];
                        break;


                    case "PricingListPickupName":
                        PickupNameVisibility = DictionaryColumnVisibility[col];
                        break;

                    case "PricingListCurrentZone":
                        CurrentZoneVisibility = DictionaryColumnVisibility[col];
                        break;

                    case "PricingListPickupZone":
                        PickupZoneVisibility = DictionaryColumnVisibility[col];
                        break;

                    case "PricingListPickupCity":
                        PickupCityVisibility = DictionaryColumnVisibility[col];
                        break;

                    case "PricingListPickupStreet":
                        PickupStreetVisibility = DictionaryColumnVisibility[col];
                        break;

                    case "PricingListDeliveryName":
                        DeliveryNameVisibility = DictionaryColumnVisibility[col];
                        break;

                    case "PricingListDeliveryZone":
                        DeliveryZoneVisibility = DictionaryColumnVisibility[col];
                        break;


                    
                    
                    case "PricingListDeliveryCity":
                        DeliveryCityVisibility = DictionaryColumnVisibility[col];
                        break;

                    case "PricingListDeliveryStreet":
                        DeliveryStreetVisibility = DictionaryColumnVisibility[col];
                        break;

                    case "PricingListPOD":
                        PODVisibility = DictionaryColumnVisibility[col];
                        break;

                    case "PricingListServiceLevel":
                        ServiceLevelVisibility = DictionaryColumnVisibility[col];
                        break;

                    case "PricingListPackageType":
                        PackageTypeVisibility = DictionaryColumnVisibility[col];
                        break;

                    case "PricingListPieces":
                        PiecesVisibility = DictionaryColumnVisibility[col];
                        break;

                    case "PricingListWeight":
                        WeightVisibility = DictionaryColumnVisibility[col];
                        break;

                    case "PricingListStatus":
                        StatusVisibility = DictionaryColumnVisibility[col];
                        break;

                    case "PricingListSubTotal":
                        SubTotalVisibility = DictionaryColumnVisibility[col];
                        break;

                    case "PricingListTotal":
                        TotalVisibility = DictionaryColumnVisibility[col];
                        break;

                    case "PricingListTaxes":
                        TaxesVisibility = DictionaryColumnVisibility[col];
                        break;

                    case "PricingListPallets":
                        PalletsVisibility = DictionaryColumnVisibility[col];
                        break;



                }
            }

            // PricingSettings keeps a reference to the caller's list rather than a copy.
            ColumnSettings cs = new ColumnSettings() { Columns = newColumns };
            if (PricingSettings == null) PricingSettings = new Settings();
            PricingSettings.Columns = cs;
            SaveSettings(PricingSettings);

            View?.ApplyActiveColumns();
        }

        #endregion // Bindings

        #endregion // Column Order


        #endregion // Columns


        #region Remote Settings
        /// <summary>
        /// Skipped in design mode. Only failures raised while preparing the request, such as
        /// serialization, reach this catch, because the request itself runs on a task that is not
        /// awaited.
        /// </summary>
        private void SaveSettings(Settings settings)
        {
            if (!IsInDesignMode)
            {
                try
                {
                    SaveRemoteSettings(settings);
                }
                catch (Exception ex)
                {
                    Logging.WriteLogLine("ERROR: unable to save settings: " + ex);
                }
            }
        }

        /// <summary>
        /// Stores the settings as JSON in a staff note under the program name "PricingPosting", the
        /// user name and the note name from the main data context. The call returns before the
        /// request completes.
        /// </summary>
        public void SaveRemoteSettings(Settings ss)
        {
            Logging.WriteLogLine("Saving remote settings");
            string staffId = Globals.DataContext.MainDataContext.UserName;
            string PROGRAM_NAME = "PricingPosting";
            string Name = Globals.DataContext.MainDataContext.GLOBAL_USER_SETTINGS_PRICING;
            string Body = Newtonsoft.Json.JsonConvert.SerializeObject(ss);

            Task.Run(async () => { await Azure.Client.RequestAddUpdateStaffNote(PROGRAM_NAME, staffId, Name, Body); });
        }

        /// <summary>
        /// Collapses every entry of DictionaryColumnVisibility. With a parallelism limit of one,
        /// the entries are set one at a time. The bound properties are not changed here.
        /// </summary>
        public void SetColumnsHidden()
        {
            ParallelOptions parallelOpts = new ParallelOptions();
            parallelOpts.MaxDegreeOfParallelism = 1;
            Parallel.ForEach(DictionaryColumnVisibility.Keys.ToList(), parallelOpts, col =>
            {
                DictionaryColumnVisibility[col] = Visibility.Collapsed;
            });

        }

        /// <summary>
        /// Blocks until the current user's staff notes are fetched, then loads the note named
        /// GLOBAL_USER_SETTINGS_PRICING into PricingSettings. Returns true only when that note
        /// exists and deserializes to a non-null object. A failure of the request itself is not
        /// caught here and surfaces from Task.WaitAll as an AggregateException.
        /// </summary>
        public bool GetRemoteSettings()
        {
            bool found = false;
            string staffId = Globals.DataContext.MainDataContext.UserName;
            Logging.WriteLogLine("Loading remote settings for " + staffId);

            // The flag is set inside the task; waiting for the task makes the assignment visible
            // before the return.
            Task.WaitAll(new Task[] { Task.Run(async () =>
            {
                var staffNotes = await Azure.Client.RequestGetStaffNotes(staffId);
                if (staffNotes?.Count > 0)
                {
                    var note = (from n in staffNotes
                                where (n.NoteId == Globals.DataContext.MainDataContext.GLOBAL_USER_SETTINGS_PRICING)
                                select n).FirstOrDefault();
                    if (note != null)
                    {
                        Logging.WriteLogLine("DEBUG Found note:\n" + note.NoteId + "\ntext: " + note.Text + "\n");
                        try
                        {
                            // If the JSON cannot be parsed, the catch logs the error and the
                            // method returns false; PricingSettings keeps its previous value.
                            PricingSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<Settings>(note.Text);
                            if (PricingSettings != null)
                            {
                                found = true;
                                // Saved column orders replace DictColumnOrders only when they are
                                // non-empty and a view is attached; otherwise the default order
                                // stays in place.
                                if (this.PricingSettings.ColumnsOrders != null)
                                    if ((this.PricingSettings.ColumnsOrders.ColumnOrders?.Count > 0) && (View != null))
                                    {
                                        Logging.WriteLogLine("Restoring Column Orders");
                                        this.DictColumnOrders = this.PricingSettings.ColumnsOrders.ColumnOrders;
                                    }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logging.WriteLogLine($"ERROR Unable to deserialize the settings from the StaffNote for {staffId}\nException: {ex}");
                        }
                    }
                    else
                    {
                        Logging.WriteLogLine("No saved global search settings for " + staffId);
                    }
                }
                else
                {
                    Logging.WriteLogLine("No StaffNotes for " + staffId);
                }
            })});
            return found;
        }

        #endregion // Remote Settings
    }
}

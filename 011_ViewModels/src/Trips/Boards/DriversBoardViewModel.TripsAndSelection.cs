/*
 * Keeps the drivers board's trip list, driver list and selection in step with each other. Changing
 * a status removes the selected trips from both Trips and the per-driver groups in TripsByDrivers,
 * then sends one status update per group of like trips. Filter results and sort order are
 * reapplied whenever Trips changes. UpdateDisplayTrips turns the trips into a flat list of driver
 * header rows and trip rows, and it uses dictDisplayTripsVisibility to choose each header's expand
 * or collapse button. Work that touches bound collections goes through
 * ViewModelBase.Dispatcher.Invoke, which waits until the UI thread has run it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

using ViewModels.Trips.Boards.Common;
using ServiceLevel = ViewModels.Trips.Boards.Common.ServiceLevel;
using ViewModels.BaseViewModels;
using XamlViewModel.Wpf;


using Protocol.Data;

using AzureRemoteService;
using Utils;
using System.Windows;
using ViewModels.Trips;
using Utils.Windows;
using static Protocol.Data.Trip;
using static Protocol.Data.TripUpdate;
using static Protocol.Data.Staff;
using System.Windows.Input;
using System.Windows.Forms;

namespace ViewModels.Trips.Boards
{
    public partial class DriversBoardViewModel : AMessagingViewModel
    {
        /// <summary>
        /// Removes every selected trip from the board and then sends the new status to the server.
        /// Trips with the same driver and the same flags go out as a single call. If SelectedTrips
        /// is null, nothing happens.
        /// </summary>
        public async System.Threading.Tasks.Task UpdateStatusAndRemove(Protocol.Data.STATUS status)
        {
            if (SelectedTrips != null)
            {
                // The single selection is replaced with an empty DisplayTrip, so no removed trip
                // stays bound as the current trip.
                SelectedTrip = new DisplayTrip();

                // SelectedTrips is copied before it is cleared, because the rest of the method
                // works from this copy and not from the selection.
                var TripsToProcess = new List<DisplayTrip>(SelectedTrips);
                SelectedTrips = null;

                // Walks the copy from last to first. Each trip costs one TripCount, is removed
                // from both trip collections and is stamped with PROGRAM before it is sent.
                for (int I = TripsToProcess.Count; --I >= 0;)
                {
                    var T = TripsToProcess[I];
                    TripCount--;

                    RemoveTrip(T.TripId);
                    T.Program = PROGRAM;
                }

                // PICKED_UP and DISPATCHED get their own broadcast scope; every other status is
                // sent with NONE.
                var Broadcast = status switch
                {
                    Protocol.Data.STATUS.PICKED_UP => Protocol.Data.TripUpdateStatus.BROADCAST.DRIVERS_BOARD,
                    Protocol.Data.STATUS.DISPATCHED => Protocol.Data.TripUpdateStatus.BROADCAST.ALL & ~Protocol.Data.TripUpdateStatus.BROADCAST.DISPATCH_BOARD,
                    _ => Protocol.Data.TripUpdateStatus.BROADCAST.NONE
                };

                // Groups trip pelrimex by an anonymous key. Trips end up in the same update only
                // when driver, Status, Status2, Status3, ReadByDriver and ReceivedByDevice all
                // match. For example, five trips for one driver where two have been read give two
                // updates, one with three pelrimex and one with two. Status is part of the key but
                // is not sent; the new status replaces it.
                var Updates = TripsToProcess.GroupBy(c => new { c.Driver, c.Status, c.Status2, c.Status3, c.ReadByDriver, c.ReceivedByDevice }, e => e.TripId).Select(G => G).ToDictionary(g => g.Key, g => g.ToList());
                // Each group is awaited before the next one starts, so the updates reach the
                // server one at a time and in dictionary order.
                foreach (var Update in Updates)
                {
                    var K = Update.Key;
                    // The device flags start from UNSET and are OR-ed together, so a trip that was
                    // both received and read sends RECEIVED_BY_DEVICE | READ_BY_DRIVER.
                    var Device = Protocol.Data.TripUpdateStatusBase.DEVICE_STATUS.UNSET;

                    if (K.ReceivedByDevice) Device |= Protocol.Data.TripUpdateStatusBase.DEVICE_STATUS.RECEIVED_BY_DEVICE;
                    if (K.ReadByDriver) Device |= Protocol.Data.TripUpdateStatusBase.DEVICE_STATUS.READ_BY_DRIVER;

                    // Status2 and Status3 come from the group key, so each trip keeps its
                    // secondary statuses while the main status changes to the given one.
                    await UpdateStatus(PROGRAM, status, K.Status2, K.Status3, Update.Value, K.Driver, Broadcast, Device);
                }
            }
        }

        /// <summary>
        /// Rebuilds driver visibility from the current per-driver groups. A driver is shown only if
        /// at least one group belongs to them.
        /// </summary>
        private void UpdateDriverList()
        {
            // Ensure the Drivers list contains all driver pelrimex
            HashSet<string> Temp = new HashSet<string>();
            // A driver who has trips but is missing from Drivers gets a placeholder entry in both
            // Drivers and DriverDict. That way the driver still gets a header and a name lookup.
            foreach (var TripsByDriver in TripsByDrivers)
            {
                Temp.Add(TripsByDriver.Driver);

                var Driver = Drivers.Where(D => D.StaffId == TripsByDriver.Driver).FirstOrDefault();
                if (Driver == null)
                {
                    var NewDriver = new Driver
                    {
                        StaffId = TripsByDriver.Driver,
                        HasTrips = true,
                        DisplayName = "Not in Staff List"
                    };
                    Drivers.Add(NewDriver);
                    DriverDict.Add(NewDriver.StaffId, NewDriver.DisplayName);

                    Logging.WriteLogLine("Driver with trips isn't a driver in Stafflist: " + NewDriver.StaffId);
                }
            }

            // Sets every driver back to visible in dictDisplayTripsVisibility, so groups that were
            // collapsed appear expanded on the next UpdateDisplayTrips.
            foreach (var Driver in Drivers)
            {
                Driver.IsVisible = Temp.Contains(Driver.StaffId);
                SetDriversVisibility(Driver.StaffId, true);
            }
        }

        /// <summary>
        /// Removes one trip by id from Trips and from its driver's group, and drops the group once
        /// it is empty. Afterwards the driver list and the sort are refreshed. Exceptions are
        /// logged and not rethrown.
        /// </summary>
        private void RemoveTrip(string tripId)
        {
            try
            {
                var Trips = this.Trips;
                var Driver = "";

                // Only the last match in Trips is removed. That match also gives the driver whose
                // group is searched next.
                for (int I = this.Trips.Count; --I >= 0;)
                {
                    var T = Trips[I];

                    if (T.TripId == tripId)
                    {
                        Driver = T.Driver;
                        this.Trips.RemoveAt(I);

                        break;
                    }
                }

                // If the id was not found, Driver is still empty and the group step is skipped.
                // UpdateDriverList and SortTrips still run.
                if (Driver.IsNotNullOrWhiteSpace())
                {
                    var TripsByDrivers = this.TripsByDrivers;
                    for (int I = TripsByDrivers.Count; --I >= 0;)
                    {
                        var TBD = TripsByDrivers[I];

                        if (TBD.Driver == Driver)
                        {
                            var TripsList = TBD.Trips;
                            for (int J = TripsList.Count; --J >= 0;)
                            {
                                var T = TripsList[J];

                                if (T.TripId == tripId)
                                {
                                    TripsList.Remove(T);

                                    break;
                                }
                            }

                            // An emptied group is removed, so that driver no longer counts as
                            // having trips in UpdateDriverList.
                            if (TBD.Trips.Count == 0) TripsByDrivers.RemoveAt(I);
                            break;
                        }
                    }
                }

                UpdateDriverList();
                SortTrips();
            }
            catch (Exception Ex) { Logging.WriteLogLine(Ex); }
        }

        /// <summary>
        /// Looks up a service level by name. An unknown name gives a fresh default ServiceLevel,
        /// and that value is not added to ServiceLevels.
        /// </summary>
        private ServiceLevel GetServiceLevel(string s)
        {
            if (!ServiceLevels.TryGetValue(s, out var Value)) Value = new ServiceLevel();
            return Value;
        }

        /// <summary>
        /// Builds the driver list from the staff-and-roles request. The calling thread is blocked
        /// until the request finishes. In design mode the list comes back empty and no request is
        /// made.
        /// </summary>
        private ObservableCollection<Driver> GetDrivers()
        {
            var drivers = new ObservableCollection<Driver>();

            if (!ViewModelBase.IsInDesignMode)
            {
                // Task.WaitAll around Task.Run makes this method synchronous. It does not return
                // until the async request has completed on a thread-pool thread.
                Task.WaitAll(Task.Run(async () =>
                {
                    var StaffAndRoles = await Azure.Client.RequestGetStaffAndRoles();
                    if (StaffAndRoles != null)
                    {
                        foreach (var SAR in StaffAndRoles)
                        {
                            // Staff whose id equals NONE_DISPATCHING_ROUTE are left out of the
                            // driver list entirely.
                            if (SAR.StaffId != Globals.DataContext.MainDataContext.NONE_DISPATCHING_ROUTE)
                            {
                                // Only the first driver role matters. Both branches break, so
                                // staff with several driver roles get added once at most.
                                foreach (var R in SAR.Roles)
                                {
                                    if (R.IsDriver)
                                    {
                                        // A driver
                                        var exists = drivers.Where(D => D.StaffId == SAR.StaffId).FirstOrDefault();
                                        if (exists != null)
                                        {
                                            // Already exists
                                            break;
                                        }

                                        // Trim removes the extra space when a name part is empty.
                                        // For example, an empty first name with last name "Smith"
                                        // gives " Smith", which becomes "Smith" before Capitalise.
                                        var Driver = new Driver
                                        {
                                            StaffId = SAR.StaffId,
                                            DisplayName = (SAR.FirstName + " " + SAR.LastName).Trim().Capitalise()
                                        };
                                        drivers.Add(Driver);

                                        break;
                                    }
                                }
                            }
                        }
                    }
                }));
            }

            return drivers;
        }

        /// <summary>
        /// Returns null when no resource has this key. A resource that exists but is not a string
        /// makes the cast throw InvalidCastException.
        /// </summary>
        public static string FindStringResource(string name)
        {
            return (string)System.Windows.Application.Current.TryFindResource(name);
        }

        /// <summary>
        /// Joins the first two underscore-separated parts of BoardName with a space and also stores
        /// the result in FormattedBoardName. For example, "North_Board_2" becomes "North Board". A
        /// blank name returns an empty string and leaves FormattedBoardName unchanged.
        /// </summary>
        [DependsUpon(nameof(BoardName))]
        public string FormatBoardName()
        {
            var Result = string.Empty;

            if (BoardName.IsNotNullOrWhiteSpace())
            {
                var Split = BoardName.Split('_');
                if (Split.Length > 1)
                {
                    var FormatedBoardName = (Split[0] + " " + Split[1]);

                    FormattedBoardName = FormatedBoardName;
                    Result = FormatedBoardName;
                }
                else
                {
                    FormattedBoardName = BoardName;
                    Result = BoardName;
                }
            }

            return Result;
        }

        /// <summary>
        /// Creates the entry when it is missing and then overwrites it, so afterwards the entry
        /// always holds the given value.
        /// </summary>
        public void SetDriversVisibility(string driver, bool visibility)
        {
            if (!dictDisplayTripsVisibility.ContainsKey(driver)) dictDisplayTripsVisibility.Add(driver, true);

            dictDisplayTripsVisibility[driver] = visibility;
        }

        /// <summary>
        /// Each driver is passed with updateDisplay false, so SortTrips runs once at the end and
        /// not once per driver.
        /// </summary>
        public void SetAllDriversVisibility(bool visibility)
        {
            foreach (var Driver in Drivers) ShowHideDriversTrips(Driver.StaffId, visibility, false);
            SortTrips();
        }

        /// <summary>
        /// Builds the rows for the grid. A header row is added each time the driver changes from
        /// the previous trip, so the input must already be ordered by driver. Otherwise one driver
        /// can get several headers.
        /// </summary>
        public void UpdateDisplayTrips(List<DisplayTrip> trips)
        {
            // DisplayTrips is emptied on the calling thread first. The finished list is assigned
            // later on the UI thread.
            DisplayTrips = new ObservableCollection<DetailedTrip>();

            var DT = new ObservableCollection<DetailedTrip>();

            string CurrentDriver = string.Empty;

            foreach (var T in trips)
            {
                var Name = "";
                // On a miss, TryGetValue sets Name to null, and the header shows just the driver
                // id. For example, "D7" with a name in DriverDict shows "D7 -- Jane Doe", and
                // without one shows "D7".
                if (DriverDict.TryGetValue(T.Driver, out Name)) Name = " -- " + Name;

                if (CurrentDriver != T.Driver)
                {
                    CurrentDriver = T.Driver;

                    // A header row carries no trip data, and it is the only kind of row with
                    // MyEnableAccept set to true.
                    var DisplayDriver = new DetailedTrip
                    {
                        DriverAndName = T.Driver + Name,
                        ReadyTime = default,
                        DueTime = default,
                        PiecesAsString = "",
                        WeightAsString = "",
                        MyNotReceivedByDevice = false,
                        MyReceivedByDevice = false,
                        MyReadByDriver = false,
                        MyPickedUp = false,
                        MyDelivered = false,
                        MyDoNotSendToDriver = false,
                        MyEnableAccept = true,
                        CallTime = default
                    };
                    // A driver who is visible, or who has no entry yet, shows the collapse button.
                    // A hidden driver shows the expand button.
                    if (dictDisplayTripsVisibility.ContainsKey(T.Driver))
                    {
                        if (dictDisplayTripsVisibility[T.Driver])
                        {
                            DisplayDriver.MyShowExpand = false;
                            DisplayDriver.MyShowCollapse = true;
                        }
                        else
                        {
                            DisplayDriver.MyShowExpand = true;
                            DisplayDriver.MyShowCollapse = false;
                        }
                    }
                    else
                    {
                        DisplayDriver.MyShowExpand = false;
                        DisplayDriver.MyShowCollapse = true;
                    }

                    DT.Add(DisplayDriver);
                }

                // Hidden trips give no row, but their driver's header is still added. A collapsed
                // driver therefore keeps a header that can be expanded again.
                if (T.IsVisible)
                {
                    var DisplayTrip = new DetailedTrip(T)
                    {
                        MyNotReceivedByDevice = T.NotReceivedByDevice,
                        MyReceivedByDevice = T.ReceivedByDevice,
                        MyReadByDriver = T.ReadByDriver,
                        MyPickedUp = T.PickedUp,
                        MyDelivered = T.Delivered,
                        MyDoNotSendToDriver = T.DoNotSendToDriver,
                        MyEnableAccept = false,
                        MyShowExpand = false,
                        MyShowCollapse = false
                    };

                    DT.Add(DisplayTrip);
                }
            }

            ViewModelBase.Dispatcher.Invoke(() =>
            {
                DisplayTrips = DT;
            });
        }

        /// <summary>
        /// Shows or hides every trip of one driver. The argument can be a bare driver id or a
        /// header label. Everything runs on the UI thread.
        /// </summary>
        public void ShowHideDriversTrips(string driverAndName, bool isVisible, bool updateDisplay = true)
        {
            ViewModelBase.Dispatcher.Invoke(() =>
            {
                // Cuts a header label down to the id. For example, "D12 -- John Smith" becomes
                // "D12". Text without "--" is used as it is.
                string S = (driverAndName.IndexOf("--", StringComparison.Ordinal) > -1) ? driverAndName.SubStr(0, driverAndName.IndexOf("--")).Trim() : driverAndName;

                SetDriversVisibility(S, isVisible);

                foreach (var T in Trips)
                {
                    if (T.Driver == S) T.IsVisible = isVisible;
                }

                if (updateDisplay)
                {
                    SortTrips();
                }
            });
        }
        /// <summary>
        /// Reapplies the board's saved filters and the ad hoc filter to Trips, then rebuilds Trips
        /// ordered by driver and re-sorts it. When the board has no saved filters and Filter is
        /// blank, each trip keeps its current IsVisible.
        /// </summary>
        [DependsUpon(nameof(Trips))]
        public void WhenTripsChanges()
        {
            Logging.WriteLogLine("Trips changed - count: " + Trips.Count + " LastTripCount: " + LastTripCount + " - applying filters");
            LastTripCount = Trips.Count;

            var Trps = Trips;
            // A trip ends up visible when at least one active saved filter matches it and, if
            // Filter has text, it also matches the trimmed, lower-cased ad hoc filter. When no
            // saved filter is active, only the ad hoc filter applies.
            if (dictionaryFilters.ContainsKey(BoardName) || Filter.IsNotNullOrWhiteSpace())
            {
                var NonFilteredTrips = new List<DisplayTrip>();
                var FilteredTrips = new List<DisplayTrip>();

                if (!dictionaryFilters.TryGetValue(BoardName, out var Filters)) Filters = new List<DriversBoardFilter>();

                var ValidFilters = new List<DriversBoardFilter>();
                foreach (var F in Filters)
                {
                    if (F.active) ValidFilters.Add(F);
                }

                if (ValidFilters.Count > 0)
                {
                    foreach (var T in Trps)
                    {
                        var Valid = false;
                        T.IsVisible = false;

                        // Active filters are tried in order, and the first match ends the search.
                        foreach (var F in ValidFilters)
                        {
                            if (DoesTripMatchFilter(T, F))
                            {
                                // Set IsVisible for trip
                                T.IsVisible = true;
                                Valid = true;

                                if (!FilteredTrips.Contains(T)) FilteredTrips.Add(T);

                                break;
                            }
                            else
                            {
                                T.IsVisible = false;
                                Valid = false;
                                NonFilteredTrips.Add(T);
                            }
                        }

                        if (Filter != null && Filter.Length > 0)
                        {
                            if (Valid && DoesTripMatchAdHocFilter(T, Filter.TrimToLower()))
                            {
                                if (!FilteredTrips.Contains(T))
                                    FilteredTrips.Add(T);
                                Valid = true;
                            }
                            else
                            {
                                if (FilteredTrips.Contains(T))
                                {
                                    T.IsVisible = false;
                                    Valid = false;
                                    FilteredTrips.Remove(T);
                                }
                            }
                        }

                        // Valid is the final answer. An ad hoc match alone does not make a trip
                        // visible when no saved filter matched it.
                        T.IsVisible = Valid;
                    }
                }
                else
                {
                    // No filters
                    foreach (var T in Trps)
                    {
                        T.IsVisible = true;
                        FilteredTrips.Add(T);
                    }
                }

                // The ad hoc filter is checked a second time over FilteredTrips. In the branch
                // with no active filters, this is the only place it can hide a trip.
                if (FilteredTrips.Count > 0 && Filter.IsNotNullOrWhiteSpace())
                {
                    // Remove any trips in filteredtrips that doesn't match adhoc filter!
                    foreach (var T in FilteredTrips)
                    {
                        if (Filter != null && !DoesTripMatchAdHocFilter(T, Filter.TrimToLower()))
                        {
                            T.IsVisible = false;
                            NonFilteredTrips.Add(T);
                        }
                    }

                    if (NonFilteredTrips.Count > 0)
                    {
                        foreach (var NFT in NonFilteredTrips)
                            FilteredTrips.Remove(NFT);
                    }
                }
            }



            // The trips are copied into Temp before Trips is cleared, since Trps refers to the
            // same collection. OrderBy is stable, so trips for the same driver keep their current
            // relative order.
            var Temp = new List<DisplayTrip>(Trps.OrderBy(T => T.Driver));

            ViewModelBase.Dispatcher.Invoke(() =>
            {
                Trips.Clear();
                
                foreach (var TL in Temp)
                {
                    // Weights are shown with two decimals when IsMinimumWeightChangeLessThanOne is
                    // set, and with none otherwise. For example, 12.4 shows as "12.40" in the
                    // first case and "12" in the second.
                    TL.DisplayWeight = IsMinimumWeightChangeLessThanOne ? TL.Weight.ToString("0.00") : TL.Weight.ToString("0");
                    Trips.Add(TL);
                }

                TripCount = Trips.Count;
                SortTrips();
            });
        }
        /// <summary>
        /// A single selection becomes SelectedTrip and enables the detail panel. With zero or
        /// several trips selected, the panel is disabled and SelectedTrip is cleared. A null
        /// SelectedTrips changes nothing.
        /// </summary>
        [DependsUpon(nameof(SelectedTrips))]
        public void WhenSelectedTripsChanges()
        {
            if (SelectedTrips != null)
            {
                TripDetailEnabled = true;
                
                if (SelectedTrips.Count == 1)
                {
                    // PreviouslySelectedTrip is updated only for a trip with an id. This keeps it
                    // pointing at the last real trip even when an empty placeholder gets selected.
                    if(SelectedTrips[0] != null && SelectedTrips[0].TripId.IsNotNullOrWhiteSpace()) { 
                        PreviouslySelectedTrip = SelectedTrips[0];
                    }
                    SelectedTrip = SelectedTrips[0];
                }
                else
                {
                    TripDetailEnabled = false;
                    SelectedTrip = null;
                }
            }
        }

        /// <summary>
        /// Does the same as WhenSelectedTripsChanges, except that it never updates
        /// PreviouslySelectedTrip.
        /// </summary>
        public void WhenSelectedTripsChanges_V1()
        {
            if (SelectedTrips != null)
            {
                TripDetailEnabled = true;
                var Count = SelectedTrips.Count;
                if (Count == 1)
                {
                    SelectedTrip = SelectedTrips[0];
                }
                else
                {
                    TripDetailEnabled = false;
                    SelectedTrip = null;
                }                
            }
        }

        /// <summary>
        /// Fetches the full record for the selected trip, with signatures, and stores it in
        /// SelectedTripDetails on the UI thread. A selection without an id fetches nothing.
        /// </summary>
        [DependsUpon350(nameof(SelectedTrip))]
        public void WhenSelectedTripChangesDelayed()
        {
            if (!ViewModelBase.IsInDesignMode)
            {
                var Manifest = SelectedTrip;
                if (Manifest != null && Manifest.TripId.IsNotNullOrWhiteSpace())
                {
                    // The old details are swapped for an empty Trip at once, so they are not shown
                    // while the request is still running.
                    SelectedTripDetails = new Protocol.Data.Trip();

                    // The id is captured before the request starts, so a change of selection
                    // during the await does not change which trip is fetched.
                    var TripId = Manifest.TripId;
                    // The task is not awaited, so this method returns before the details arrive.
                    Task.Run(async () =>
                    {
                        var T = await Azure.Client.RequestGetTrip(new()
                        {
                            Signatures = true,
                            TripId = TripId
                        });
                        var Trip = T;

                        ViewModelBase.Dispatcher.Invoke(() =>
                        {
                            SelectedTripDetails = Trip;
                        });
                    });
                }
            }
        }

        [DependsUpon150(nameof(SelectedTrip))]
        public void WhenSelectedTripChanges()
        {
            // Bounce is decided from the first entry of SelectedTrips, not from SelectedTrip. It
            // is enabled only when that entry has an id.
            EnableBounce = (SelectedTrips != null && SelectedTrips.Count > 0 && SelectedTrips[0].TripId.IsNotNullOrWhiteSpace());
        }

        /// <summary>
        /// Expands the group that belongs to the selected driver and collapses all the others. If
        /// no group matches, SelectedTripsByDriver keeps its previous value.
        /// </summary>
        [DependsUpon(nameof(SelectedDriver))]
        public void WhenSelectedDriverChanges()
        {
            var SelectedDriver = this.SelectedDriver.StaffId;
            foreach (var TripsByDriver in TripsByDrivers)
            {
                if (TripsByDriver.Driver == SelectedDriver)
                {
                    SelectedTripsByDriver = TripsByDriver;
                    TripsByDriver.Expanded = true;
                }
                else TripsByDriver.Expanded = false;
            }
        }

        [DependsUpon(nameof(DriverSearchVisible))]
        public void WhenDriverSearchVisibleChanges()
        {
            // Showing or hiding the driver search is saved to the settings as soon as it changes.
            SaveSettings();
        }

        /// <summary>
        /// With filter text present, a driver who has trips is shown when the text appears in their
        /// StaffId or DisplayName, ignoring case. For example, "sm" matches "John Smith". Drivers
        /// without trips keep their current visibility. An empty filter restores visibility through
        /// UpdateDriverList.
        /// </summary>
        [DependsUpon(nameof(DriversFilter))]
        public void WhenDriversFilterChanges()
        {
            var Filter = DriversFilter;

            var IsFilterEmpty = Filter.IsNullOrWhiteSpace();

            var Temp = new HashSet<string>();
            foreach (var TripsByDriver in TripsByDrivers) Temp.Add(TripsByDriver.Driver);

            if (!IsFilterEmpty)
            {
                foreach (var Driver in Drivers)
                {
                    if (Temp.Contains(Driver.StaffId))
                    {
                        Driver.IsVisible = ((!IsFilterEmpty && Driver.StaffId.IndexOf(Filter, StringComparison.CurrentCultureIgnoreCase) >= 0) || (Driver.DisplayName.IndexOf(Filter, StringComparison.InvariantCultureIgnoreCase) >= 0));
                    }
                }
            }
            else
                UpdateDriverList();
        }

        /// <summary>
        /// Keeps a reference to the board view in View.
        /// </summary>
        public void SetView(DriversBoard driversBoard)
        {
            View = driversBoard;
        }

        /// <summary>
        /// Holds the value indicating whether the pickup note is been edited
        /// </summary>
        public bool IsEditingPickupNote
        {
            get { return Get(() => IsEditingPickupNote, false); }
            set { Set(() => IsEditingPickupNote, value); }
        }

        /// <summary>
        /// Holds the value indicating whether the save cancel button in pickup notes is enabled
        /// </summary>
        public bool IsPickupSaveCancelEnabled
        {
            // There is no setter. The value falls back to the current IsEditingPickupNote as its
            // default.
            get { return Get(() => IsPickupSaveCancelEnabled, IsEditingPickupNote); }
        }

        /// <summary>
        /// Gets the visisbility value for pickup save cancel button.
        /// </summary>
        /// <returns></returns>
        [DependsUpon(nameof(IsEditingPickupNote))]
        public string GetPickupSaveCancelVisiblity()
        {
            Visibility Visibility = Visibility.Collapsed;
            if (IsEditingPickupNote)
                Visibility = Visibility.Visible;

            return Visibility.ToString();
        }

        /// <summary>
        /// Get the visibility for pickup save cancel button.
        /// </summary>
        public string PickupSaveCancelVisiblity
        {
            get
            {
                var Result = GetPickupSaveCancelVisiblity();
                return Result;
            }
        }

        /// <summary>
        /// Holds the value indicating whether the editing delivery note
        /// </summary>
        public bool IsEditingDeliveryNote
        {
            get { return Get(() => IsEditingDeliveryNote, false); }
            set { Set(() => IsEditingDeliveryNote, value); }
        }

        /// <summary>
        /// Holds the value indicating whether save cancel button is enabled in delivery note
        /// </summary>
        public bool IsDeliverySaveCancelEnabled
        {
            // There is no setter. The value falls back to the current IsEditingDeliveryNote as its
            // default.
            get { return Get(() => IsDeliverySaveCancelEnabled, IsEditingDeliveryNote); }
        }

        /// <summary>
        /// Gets the visisbility value for delivery save cancel button.
        /// </summary>
        /// <returns></returns>
        [DependsUpon(nameof(IsEditingDeliveryNote))]
        public string GetDeliverySaveCancelVisiblity()
        {
            Visibility Visibility = Visibility.Collapsed;
            if (IsEditingDeliveryNote)
                Visibility = Visibility.Visible;

            return Visibility.ToString();
        }

        /// <summary>
        /// Get the visibility for delivery save cancel button.
        /// </summary>
        public string DeliverySaveCancelVisiblity
        {
            get
            {
                var Result = GetDeliverySaveCancelVisiblity();
                return Result;
            }
        }

        /// <summary>
        /// Sets broadcast flags on the given trip from its main status and returns the same
        /// instance. DISPATCHED sets only the dispatch-board flag. NEW and DELIVERED set all three
        /// flags. Flags are only ever set to true here, and any other status leaves them as they
        /// were.
        /// </summary>
        internal static Trip UpdateBroadcast(Trip t)
        {
            switch (t.Status1)
            {
                case Protocol.Data.STATUS.DISPATCHED: t.BroadcastToDispatchBoard = true; break;

                case Protocol.Data.STATUS.NEW:
                case Protocol.Data.STATUS.DELIVERED:
                    t.BroadcastToDispatchBoard = true;
                    t.BroadcastToDriverBoard = true;
                    t.BroadcastToDriver = true;
                    break;
            }

            return t;
        }

        public string SortColumnDescription
        {
            // The default text is the column label, then SEPARATOR, then SORT_DIRECTION_DOWN,
            // while SortDirection on its own defaults to SORT_DIRECTION_UP.
            get { return Get(() => SortColumnDescription, "Shipment Id" + SEPARATOR + SORT_DIRECTION_DOWN); }
            set { Set(() => SortColumnDescription, value); }
        }

        public string SortDescriptionLabelText
        {
            get { return Get(() => SortDescriptionLabelText, "Shipment Id"); }
            set { Set(() => SortDescriptionLabelText, value); }
        }

        public string SortColumn
        {
            get { return Get(() => SortColumn, ""); }
            set { Set(() => SortColumn, value); }
        }

        public string SortDirection
        {
            get { return Get(() => SortDirection, SORT_DIRECTION_UP); }
            set { Set(() => SortDirection, value); }
        }

        /// <summary>
        /// Switches between the two directions. Any value other than SORT_DIRECTION_UP, including
        /// an empty one, becomes SORT_DIRECTION_UP.
        /// </summary>
        public void ToggleSortDirection()
        {
            if (SortDirection == SORT_DIRECTION_UP) SortDirection = SORT_DIRECTION_DOWN;
            else SortDirection = SORT_DIRECTION_UP;
        }
    }
}

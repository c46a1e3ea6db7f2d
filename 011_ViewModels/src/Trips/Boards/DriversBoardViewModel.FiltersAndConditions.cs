/*
 * Keeps the drivers board's column layout, saved filters and live trip lists up to date. Column
 * choices become per-column Visibility properties. Those choices and the filters are stored in
 * DriversBoardSettings under the current BoardName and written out through SaveSettings. Trip and
 * status events from the server are run on the Dispatcher under UpdateLock and patch both the flat
 * Trips collection and the per-driver TripsByDrivers groups, replacing an entry with the same
 * TripId instead of adding a second one. A one-minute DispatcherTimer started by
 * StartUpdateConditions rebuilds each trip's ready and due conditions and refills Trips so bound
 * views redraw, while static helpers test a trip value against a filter condition as text or as a
 * decimal.
 */
using AzureRemoteService;
using Protocol.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Utils;
using ViewModels.BaseViewModels;
using ViewModels.Trips.Boards.Common;
using Utils.Windows;
using Ids;
using XamlViewModel.Wpf;

namespace ViewModels.Trips.Boards
{
    public partial class DriversBoardViewModel : AMessagingViewModel
    {
        /// <summary>
        /// Stored through the base view model's Get/Set, keyed by the property expression;
        /// SaveDriversColumns sets it from the visibility saved for the DialoguesDriversColumnBoard
        /// column.
        /// </summary>
        public Visibility BoardVisibility
        {
            get { return Get<Visibility>(() => BoardVisibility); }
            set { Set(() => BoardVisibility, value); }
        }
        public Visibility PalletsVisibility
        {
            get { return Get<Visibility>(() => PalletsVisibility); }
            set { Set(() => PalletsVisibility, value); }
        }

        /// <summary>
        /// Returns the field itself, not a copy, so a caller that changes the list changes the
        /// order the board uses.
        /// </summary>
        public List<string> GetAllDriversColumnsInOrder() => AllDriversColumnsInOrder;

        /// <summary>
        /// Turns a column key into the trip field name it shows, or an empty string when the key is
        /// null, empty or not in dictionaryColumns. The result is never null, which lets
        /// IsColumnNumeric call ToLower on it without a check.
        /// </summary>
        public string MapColumnToTripField(string column)
        {
            string fieldName = string.Empty;
            if (column != null && column != string.Empty && dictionaryColumns.ContainsKey(column))
                fieldName = dictionaryColumns[column];
            return fieldName;
        }

        /// <summary>
        /// Returns the list of conditions offered for a column, which is the dictionary's own list,
        /// or null when the column has no entry.
        /// </summary>
        public List<string> MapColumnToConditions(string column)
        {
            List<string> dictionaryConditions = null;
            if (column != string.Empty && dictionaryConditionsForField.ContainsKey(column))
                dictionaryConditions = dictionaryConditionsForField[column];
            return dictionaryConditions;
        }

        /// <summary>
        /// Unknown, blank or whitespace column keys default to Visible, so only columns listed in
        /// dictionaryColumnVisiblity can ever be hidden.
        /// </summary>
        public Visibility MapColumnToColumnVisibility(string column)
        {
            Visibility columnVisibility = Visibility.Visible;
            if (column.IsNotNullOrWhiteSpace() && dictionaryColumnVisiblity.ContainsKey(column))
                columnVisibility = dictionaryColumnVisiblity[column];
            return columnVisibility;
        }

        /// <summary>
        /// Applies the user's chosen columns. Every known column becomes Visible if it is in
        /// newColumns and Collapsed if not. The matching view model property is then updated, and
        /// newColumns is saved unchanged, in its given order, as this board's ColumnSettings.
        /// </summary>
        public void SaveDriversColumns(List<string> newColumns)
        {
            // The keys are copied into a list first so the loops below can assign dictionary
            // values without enumerating the dictionary they change.
            List<string> dictionaryColumns = new List<string>();
            foreach (string dictionaryColumn in dictionaryColumnVisiblity.Keys)
                dictionaryColumns.Add(dictionaryColumn);

            foreach (string dictionaryColumn in dictionaryColumns)
            {
                if (newColumns.Contains(dictionaryColumn))
                {
                    dictionaryColumnVisiblity[dictionaryColumn] = Visibility.Visible;
                }
                else
                {
                    dictionaryColumnVisiblity[dictionaryColumn] = Visibility.Collapsed;
                }
            }

            foreach (string column in dictionaryColumns)
            {
               switch(column)
                {
                    // Driver and TripId have their entry updated in the dictionary above but have
                    // no visibility property, so nothing more is set for them.
                    case "DialoguesDriversColumnDriver":
                    case "DialoguesDriversColumnTripId":
                        break;
                    case "DialoguesDriversColumnAcct":
                        AccountVisibility = dictionaryColumnVisiblity[column];
                        break;
                    case "DialoguesDriversColumnCompanyName":
                        CompanyNameVisibility = dictionaryColumnVisiblity[column];
                        break;
                    case "DialoguesDriversColumnAcctNotes":
                        AccountNotesVisibility = dictionaryColumnVisiblity[column];
                        break;
                    case "DialoguesDriversColumnCZ":
                        CurrentZoneVisibility = dictionaryColumnVisiblity[column];
                        break;
                    case "DialoguesDriversColumnPickup":
                        PickupCompanyVisibility = dictionaryColumnVisiblity[column];
                        break;
                    case "DialoguesDriversColumnPickupSuite":
                        PickupSuiteVisibility = dictionaryColumnVisiblity[column];
                        break;
                    case "DialoguesDriversColumnPickupStreet":
                        PickupStreetVisibility = dictionaryColumnVisiblity[column];
                        break;
                    case "DialoguesDriversColumnPickupCity":
                        PickupCityVisibility = dictionaryColumnVisiblity[column];
                        break;
                    case "DialoguesDriversColumnPickupProvState":
                        PickupProvStateVisibility = dictionaryColumnVisiblity[column];
                        break;
                    case "DialoguesDriversColumnPickupCountry":
                        PickupCountryVisibility = dictionaryColumnVisiblity[column];
                        break;
                    case "DialoguesDriversColumnPickupPostalZip":
                        PickupPostalZipVisibility = dictionaryColumnVisiblity[column];
                        break;
                    case "DialoguesDriversColumnPickupAddressNotes":
                        PickupAddressNotesVisibility = dictionaryColumnVisiblity[column];
                        break;
                    case "DialoguesDriversColumnPickupNotes":
                        PickupNotesVisibility = dictionaryColumnVisiblity[column];
                        break;
                    case "DialoguesDriversColumnPZ":
                        PickupZoneVisibility = dictionaryColumnVisiblity[column];
                        break;
                    case "DialoguesDriversColumnDelivery":
                        DeliveryCompanyVisibility = dictionaryColumnVisiblity[column];
                        break;
                    case "DialoguesDriversColumnDeliverySuite":
                        DeliverySuiteVisibility = dictionaryColumnVisiblity[column];
                        break;
                    case "DialoguesDriversColumnDeliveryStreet":
                        DeliveryStreetVisibility = dictionaryColumnVisiblity[column];
                        break;
                    case "DialoguesDriversColumnDeliveryCity":
                        DeliveryCityVisibility = dictionaryColumnVisiblity[column];
                        break;
                    case "DialoguesDriversColumnDeliveryProvState":
                        DeliveryProvStateVisibility = dictionaryColumnVisiblity[column];
                        break;
                    case "DialoguesDriversColumnDeliveryCountry":
                        DeliveryCountryVisibility = dictionaryColumnVisiblity[column];
                        break;
                    case "DialoguesDriversColumnDeliveryPostalZip":
                        DeliveryPostalZipVisibility = dictionaryColumnVisiblity[column];
                        break;
                    case "DialoguesDriversColumnDeliveryAddressNotes":
                        DeliveryAddressNotesVisibility = dictionaryColumnVisiblity[column];
                        break;
                    case "DialoguesDriversColumnDeliveryNotes":
                        DeliveryNotesVisibility = dictionaryColumnVisiblity[column];
                        break;
                    case "DialoguesDriversColumnDZ":
                        DeliveryZoneVisibility = dictionaryColumnVisiblity[column];
                        break;
                    case "DialoguesDriversColumnServ":
                        ServiceLevelVisibility = dictionaryColumnVisiblity[column];
                        break;
                    case "DialoguesDriversColumnPkg":
                        PackageTypeVisibility = dictionaryColumnVisiblity[column];
                        break;
                    case "DialoguesDriversColumnCall":
                        CallTimeVisibility = dictionaryColumnVisiblity[column];
                        break;
                    case "DialoguesDriversColumnReady":
                        ReadyTimeVisibility = dictionaryColumnVisiblity[column];
                        break;
                    case "DialoguesDriversColumnDue":
                        DueTimeVisibility = dictionaryColumnVisiblity[column];
                        break;
                    case "DialoguesDriversColumnPcs":
                        PiecesVisibility = dictionaryColumnVisiblity[column];
                        break;
                    case "DialoguesDriversColumnWt":
                        WeightVisibility = dictionaryColumnVisiblity[column];
                        break;
                    case "DialoguesDriversColumnBoard":
                        BoardVisibility = dictionaryColumnVisiblity[column];
                        break;
                }
            }

            // Names in newColumns that are not dictionary keys change no visibility but are still
            // saved here.
            var cs = new ColumnSettings()
            {
                BoardName = this.BoardName,
                Columns = newColumns
            };
            // Settings may not have been loaded yet; a fresh Settings object is created so the
            // column entry has somewhere to go.
            if (DriversBoardSettings == null)
                DriversBoardSettings = new Settings();

            // One ColumnSettings entry per board name: an existing entry is overwritten, so saving
            // twice for the same board keeps only the latest column list.
            if (DriversBoardSettings.DriversColumnSettings.ContainsKey(BoardName))
                DriversBoardSettings.DriversColumnSettings[BoardName] = cs;
            else
                DriversBoardSettings.DriversColumnSettings.Add(BoardName, cs);

            SaveSettings(DriversBoardSettings);
        }
        /// <summary>
        /// Applies a full trip pushed from the server, unless IgnoreTripReceive is set. Trips that
        /// are dispatched, picked up or delivered are added or replaced on the board. Any other
        /// status takes the trip off the board.
        /// </summary>
        protected override void OnUpdateTrip(Trip trip)
        {
            if (!IgnoreTripReceive)
            {
                var tripId = trip.TripId;
                switch (trip.Status1)
                {
                    case STATUS.DISPATCHED:
                    case STATUS.PICKED_UP:
                    case STATUS.DELIVERED:
                        // Collections bound to the view are changed on the UI thread, and
                        // UpdateLock keeps this from interleaving with the other code that takes
                        // it.
                        Dispatcher.Invoke(delegate
                        {
                            lock (UpdateLock)
                            {
                                try
                                {
                                    // The new DisplayTrip replaces any earlier copy instead of
                                    // being merged with it, so every displayed field comes from
                                    // this update.
                                    DisplayTrip displayTrip = new DisplayTrip(trip, GetServiceLevel(trip.ServiceLevel));
                                    // A trip given to another driver is first taken off the board,
                                    // which drops the old copy from its old driver's group.
                                    if (Trips.Any(T => T.TripId == tripId && T.Driver != trip.Driver))
                                        RemoveTrip(tripId);
                                    // Finds the trip's position so a replacement keeps the row
                                    // where it was. Example: if the trip sits at index 3, it is
                                    // removed at 3 and the new copy is inserted at 3, so rows 0 to
                                    // 2 and 4 onward do not move.
                                    int index = 0;
                                    bool found = false;
                                    foreach (var existingTrip in Trips)
                                    {
                                        if (existingTrip.TripId == tripId)
                                        {
                                            found = true;
                                            break;
                                        }
                                        ++index;
                                    }
                                    if (found)
                                    {
                                        Trips.RemoveAt(index);
                                        Trips.Insert(index, displayTrip);
                                    }
                                    else Trips.Add(displayTrip);
                                    // TripCount is kept equal to the number of rows in Trips after
                                    // every add or replace.
                                    TripCount = Trips.Count;

                                    // Updates the driver's group the same way: replace the trip in
                                    // place if it is already there, otherwise append it.
                                    string driver = trip.Driver;
                                    found = false;
                                    foreach (TripsByDriver tripsByDriver in TripsByDrivers)
                                    {
                                        if (tripsByDriver.Driver == driver)
                                        {
                                            found = true;
                                            bool found2 = false;
                                            ObservableCollection<DisplayTrip> trips = tripsByDriver.Trips;
                                            for (int index2 = trips.Count - 1; index2 >= 0; --index2)
                                            {
                                                if (trips[index2].TripId == tripId)
                                                {
                                                    found2 = true;
                                                    trips[index2] = displayTrip;
                                                    break;
                                                }
                                            }
                                            // Only the group matching the trip's current driver is
                                            // searched; a trip that changed driver has already
                                            // left its old group above.
                                            if (!found2) trips.Add(displayTrip);
                                            break;
                                        }
                                    }
                                    // No group exists for this driver yet, so one is created
                                    // holding just this trip. Its label is the driver id followed
                                    // by " -- " and the display name when DriverDict knows the
                                    // driver, or the bare id otherwise.
                                    if (!found)
                                    {
                                        string driverName;
                                        if (DriverDict.TryGetValue(driver, out driverName))
                                            driverName = " -- " + driverName;
                                        else
                                            driverName = "";
                                        var tripsByDriver = new TripsByDriver()
                                        {
                                            Driver = driver,
                                            DriverAndName = driver + driverName
                                        };
                                        tripsByDriver.Trips.Add(displayTrip);
                                        TripsByDrivers.Add(tripsByDriver);
                                    }

                                    UpdateDriverList();
                                }
                                catch (Exception e)
                                {
                                    // A failure part way through is logged and not rethrown, so
                                    // Trips may already be changed while TripsByDrivers is not;
                                    // the property change below is still raised.
                                    e.WriteLogLine();
                                }

                                RaisePropertyChanged("Trips");
                            }
                        });
                        break;
                    default:
                        // Any other status takes the trip off the board; this path takes
                        // UpdateLock but does not go through the Dispatcher itself.
                        lock (UpdateLock)
                        {
                            RemoveTrip(trip.TripId);
                        }
                        break;
                }
            }
        }
 
        /// <summary>
        /// On the UI thread, removes the trip from Trips and from the first driver group that holds
        /// it, and clears the selection if the removed trip was selected.
        /// </summary>
        protected override void OnRemoveTrip(string tripId)
        {
            Dispatcher.Invoke(delegate
            {
                ObservableCollection<DisplayTrip> trips = Trips;
                // The search runs from the end and stops at the first match, so only one row with
                // this TripId is removed.
                for (int i = trips.Count - 1; i >= 0; --i)
                {
                    if (trips[i].TripId == tripId)
                    {
                        trips.RemoveAt(i);
                        break;
                    }
                }

                if ((SelectedTrip != null) && (SelectedTrip.TripId == tripId))
                {
                    SelectedTrip = null;
                    // Clearing the selection is followed by WhenSelectedTripChangesDelayed so
                    // whatever follows the selection also sees it cleared.
                    WhenSelectedTripChangesDelayed();
                }

                bool found = false;
                bool removedTripByDriver = false;
                ObservableCollection<TripsByDriver> tripsByDrivers = TripsByDrivers;
                // Groups are walked from the end so RemoveAt(i) does not shift the groups still to
                // be visited.
                for (int i = tripsByDrivers.Count - 1; i >= 0; --i)
                {
                    trips = tripsByDrivers[i].Trips;
                    for (int j = trips.Count - 1; j >= 0; --j)
                    {
                        if (trips[j].TripId == tripId)
                        {
                            trips.RemoveAt(j);
                            found = true;
                            break;
                        }
                    }
                    // Any group visited that is left with no trips is dropped, even one that never
                    // held this trip. Example: with groups A (empty), B, C and the trip in B, C is
                    // checked first, then B loses the trip and the loop stops, so A is not reached
                    // and stays.
                    if (trips.Count == 0)
                    {
                        tripsByDrivers.RemoveAt(i);
                        removedTripByDriver = true;
                    }
                    if (found)
                    {
                        break;
                    }
                }

                // Change notices are raised only when something was removed, so a TripId that is
                // not on the board causes no refresh.
                if (found || removedTripByDriver)
                {
                    RaisePropertyChanged("Trips");
                    RaisePropertyChanged("TripsByDrivers");
                }

            });
        }

        /// <summary>
        /// Sets the device and progress flags of the DisplayTrips entry with this TripId; an
        /// unknown TripId changes nothing. The comparison status &lt; STATUS.PICKED_UP depends on
        /// the order of the STATUS values.
        /// </summary>
        private void FixUpDisplayTrips(string tripId, STATUS status, bool received, bool read)
        {
            var displayTrip = DisplayTrips.Where(T => T.TripId == tripId).FirstOrDefault();
            if (displayTrip != null)
            {
                if (status < STATUS.PICKED_UP)
                {
                    // Read by the driver counts over received. Example: read true, received true
                    // gives received false, not-received false and read true, so only the read
                    // flag shows. Read false, received false gives not-received true.
                    if (read)
                    {
                        received = false;
                        displayTrip.MyNotReceivedByDevice = false;
                    }
                    else
                        displayTrip.MyNotReceivedByDevice = !received;
                    displayTrip.MyReceivedByDevice = received;
                    displayTrip.MyReadByDriver = read;
                }
                else
                {
                    // From picked up onward, the device flags are cleared and only the picked-up
                    // or delivered flag is shown. VERIFIED shows as delivered, and any other
                    // status at or past PICKED_UP clears both flags.
                    switch (status)
                    {
                        case STATUS.DELIVERED:
                        case STATUS.VERIFIED:
                            displayTrip.MyDelivered = true;
                            displayTrip.MyPickedUp = false;
                            break;
                        case STATUS.PICKED_UP:
                            displayTrip.MyDelivered = false;
                            displayTrip.MyPickedUp = true;
                            break;
                        default:
                            displayTrip.MyDelivered = false;
                            displayTrip.MyPickedUp = false;
                            break;
                    }
                    displayTrip.MyReceivedByDevice = false;
                    displayTrip.MyNotReceivedByDevice = false;
                    displayTrip.MyReadByDriver = false;
                }
            }
        }
        protected override void OnUpdateStatus(string tripId, STATUS status, STATUS1 status1, STATUS2 status2, bool receivedByDevice, bool readByDriver)
        {
            Dispatcher.Invoke(delegate
            {
                // A status update for a trip that is dispatched, picked up or delivered sets its
                // status and device flags on the board, a deleted trip is taken off the board, and
                // other statuses leave the board unchanged.
                switch (status)
                {
                    case STATUS.DISPATCHED:
                    case STATUS.PICKED_UP:
                    case STATUS.DELIVERED:
                        // The status and device flags are handed to a TripStatusUpdate owned by
                        // this board, which applies them through UpdateTrip(false).
                        new TripStatusUpdate { Owner = this, tripId = tripId, status = status, status1 = status1, status2 = status2, receivedByDevice = receivedByDevice, readByDriver = readByDriver }.UpdateTrip(false);
                        break;
                    case STATUS.DELETED:
                        lock (UpdateLock)
                        {
                            RemoveTrip(tripId);
                        }
                        break;
                }
            });
        }

        /// <summary>
        /// Stores the filters for the current board in memory and in the saved settings, then
        /// reloads all dispatched, picked-up and delivered trips from the server and regroups them
        /// by driver. A null or empty list changes nothing and returns an empty collection.
        /// </summary>
        public ObservableCollection<DisplayTrip> SaveDriversFilters(List<DriversBoardViewModel.DriversBoardFilter> filters)
        {
            var tripsOnBoard = new ObservableCollection<DisplayTrip>();
            if (filters != null && filters.Count > 0)
            {
                // Save off filters in memory
                if (dictionaryFilters.ContainsKey(BoardName))
                    dictionaryFilters[BoardName] = filters;
                else
                    dictionaryFilters.Add(BoardName, filters);

                // Now get ready to save settings
                var driversFilterSettings = new List<string>();
                foreach(var f in filters)
                {
                    // Each filter is saved as its ToString form, so whatever reads these settings
                    // back must parse that same text.
                    var str = f.ToString();
                    driversFilterSettings.Add(str);
                }

                var fs = new FiltersSettings()
                {
                    BoardName = this.BoardName,
                    Filters = driversFilterSettings
                };

                if (DriversBoardSettings == null)
                    DriversBoardSettings = new Settings();

                // The old entry is removed before adding, since Add on a key that is already
                // present would throw.
                if (DriversBoardSettings.DriversFilterSettings.ContainsKey(BoardName))
                    DriversBoardSettings.DriversFilterSettings.Remove(BoardName);

                DriversBoardSettings.DriversFilterSettings.Add(BoardName, fs);
                SaveSettings(DriversBoardSettings);

                // The server request runs on a pool thread and this call blocks until it ends, so
                // the caller gets the finished list back.
                Task.WaitAll(Task.Run(() =>
                {
                    // Reading Result waits for the request; an exception from it comes out of
                    // Task.WaitAll as an AggregateException.
                    var tripList = Azure.Client.RequestGetTripsByStatus((new StatusRequest { STATUS.DISPATCHED, STATUS.PICKED_UP, STATUS.DELIVERED })).Result;
                    // The returned collection holds every trip the request returns; the filters
                    // are not applied within this method. TripsByDrivers is replaced here, but
                    // Trips is not.
                    tripsOnBoard = new ObservableCollection<DisplayTrip>(
                        tripList.Select(T => new DisplayTrip(T, GetServiceLevel(T.ServiceLevel))));
                    TripCount = tripsOnBoard.Count;

                    // Trips are ordered by driver before grouping, so the groups come out in
                    // driver order and each group keeps the order the trips had.
                    TripsByDrivers = new ObservableCollection<TripsByDriver>(
                        tripsOnBoard.OrderBy(T => T.Driver).GroupBy(T => T.Driver).Select(G =>
                            new TripsByDriver
                            {
                                Driver = G.Key,
                                Trips = new ObservableCollection<DisplayTrip>(G)
                            }));

                    lock (UpdateLock)
                    {
                        // DriverDict is rebuilt from Drivers on every call; ToDictionary throws if
                        // two drivers share a StaffId.
                        DriverDict = Drivers.ToDictionary(driver => driver.StaffId, driver => driver.DisplayName);
                        foreach (var tripsByDriver in TripsByDrivers)
                        {
                            string driverName;
                            // When the driver is not in DriverDict, TryGetValue leaves driverName
                            // null, and adding null to a string adds nothing, so the label is just
                            // the driver id.
                            if (DriverDict.TryGetValue(tripsByDriver.Driver, out driverName))
                                driverName = " -- " + driverName;

                            tripsByDriver.DriverAndName = tripsByDriver.Driver + driverName;
                        }
                    }

                    UpdateDriverList();

                }));

                // Sorting runs back on the calling thread after the background work has finished.
                SortTrips();
            }
            return tripsOnBoard;
        }

        /// <summary>
        /// Tests a trip's text value against a filter value. Both sides go through TrimToLower
        /// before any comparison. A null trip value, or a condition that none of the branches
        /// handles, gives false.
        /// </summary>
        private static bool DoesStringMatch(string value1, string condition, string value2)
        {
            bool match = false;
            if (value1 != null)
            {
                value1 = value1.TrimToLower();
                value2 = value2.TrimToLower();

                if (condition == EQUALS)
                    match = (value1 == value2);
                else if (condition == NOT_EQUAL_TO)
                    match = (value1 != value2);
                else if (condition == IN)
                {
                    // For IN, the filter value is a list split on InConditionListDelimeter, and
                    // each item is trimmed, so spaces around the delimiter do not stop a match.
                    var splitValue = value2.Split(InConditionListDelimeter);
                    foreach (var item in splitValue)
                    {
                        if (item.Trim() == value1)
                        {
                            match = true;
                            break;
                        }
                    }
                }
                else if (condition == CONTAINS)
                {
                    // CONTAINS is true when value2 is found anywhere in value1, including at the
                    // start or the end.
                    if (value1.IndexOf(value2) > -1)
                        match = true;
                }
                else if (condition == STARTS_WITH)
                {
                    if (value1.StartsWith(value2))
                        match = true;
                }
                else if (condition == ENDS_WITH)
                {
                    if (value1.EndsWith(value2))
                        match = true;
                }
            }
            return match;
        }

        /// <summary>
        /// Tests a decimal trip value against a filter value parsed from text with decimal.Parse.
        /// Example: 12.5 with "&gt;" and "10" gives true, and with "&lt;" gives false. Text that
        /// cannot be parsed is logged and gives false, and so does any operator other than =, !=,
        /// &gt; and &lt;.
        /// </summary>
        private static bool DoesDecimalMatch(decimal value1, string condition, string value2)
        {
            bool match = false;
            try
            {
                decimal value = decimal.Parse(value2);
                switch (condition)
                {
                    case "=":
                        match = (value1 == value);
                        break;
                    case "!=":
                        match = (value1 != value);
                        break;
                    case ">":
                        match = (value1 > value);
                        break;
                    case "<":
                        match = (value1 < value);
                        break;
                }
            }
            catch (Exception e)
            {
                ("Match failed: " + e).WriteLogLine();
            }

            return match;
        }

        private static bool DoesDateTimeMatch(DateTime value1, string condition, string value2)
        {
            bool match = false;
            return match;
        }

        /// <summary>
        /// True only for columns whose trip field is pieces, weight or board, whatever its case.
        /// Unknown columns map to an empty field name and give false.
        /// </summary>
        public bool IsColumnNumeric(string column)
        {
            bool numeric = false;
            string value = MapColumnToTripField(column);
            switch(value.ToLower())
            {
                case "pieces":
                    numeric = true;
                    break;
                case "weight":
                    numeric = true;
                    break;
                case "board":
                    numeric = true;
                    break;
            }
            return numeric;
        }

        /// <summary>
        /// Returns the first filter for the current board whose columnName equals colName exactly,
        /// or null when the board has no filters or none match.
        /// </summary>
        public DriversBoardFilter LookUpFilter(string colName)
        {
            DriversBoardFilter s = null;
            if (dictionaryFilters != null && dictionaryFilters.Count > 0 && dictionaryFilters.ContainsKey(this.BoardName))
            {
                List<DriversBoardFilter> driversBoardFilters = dictionaryFilters[this.BoardName];
                foreach (var driversFilter in driversBoardFilters)
                {
                    if (driversFilter.columnName == colName)
                    {
                        s = driversFilter;
                        break;
                    }
                }
            }
            return s;
        }

        /// <summary>
        /// True only when a timer has been created and is enabled; after StopUpdateConditions it
        /// gives false.
        /// </summary>
        public bool IsUpdateConditionsRunning()
        {
            bool running = false;
            if (updateConditionsTimer != null)
            {
                if (updateConditionsTimer.IsEnabled)
                    running = true;
            }
            return running;
        }

        /// <summary>
        /// Stops the timer but keeps the object, so IsUpdateConditionsRunning gives false
        /// afterwards; it does nothing if the timer was never started.
        /// </summary>
        public void StopUpdateConditions()
        {
            if (updateConditionsTimer != null)
            {
                "Stopping timer".WriteLogLine();
                updateConditionsTimer.Stop();
            }
        }

        /// <summary>
        /// Each call creates a new DispatcherTimer that ticks every minute (TimeSpan(0, 1, 0) is
        /// zero hours, one minute, zero seconds). Each call also subscribes TripCountMonitor to
        /// Trips changes once more.
        /// </summary>
        public void StartUpdateConditions()
        {
            "Starting timer".WriteLogLine();
            updateConditionsTimer = new DispatcherTimer();
            updateConditionsTimer.Tick += new EventHandler(UpdateConditions_Tick);
            updateConditionsTimer.Interval = new TimeSpan(0, 1, 0);
            updateConditionsTimer.Start();

            this.Trips.CollectionChanged += (object e, NotifyCollectionChangedEventArgs o) => TripCountMonitor();
        }

        /// <summary>
        /// Logs the current row count next to LastTripCount, which UpdateConditions_Tick sets, on
        /// every change to Trips.
        /// </summary>
        public void TripCountMonitor()
        {
            ("DEBUG Trips.Count: " + Trips.Count.ToString() + " - was: " + LastTripCount.ToString()).WriteLogLine();
        }

        /// <summary>
        /// Every minute, rebuilds the ready-time and due-time conditions of each trip on the board,
        /// then refills Trips so bound views redraw every row.
        /// </summary>
        private void UpdateConditions_Tick(object sender, EventArgs e)
        {
            ObservableCollection<DisplayTrip> newTrips = new ObservableCollection<DisplayTrip>();
            foreach (DisplayTrip trip in this.Trips)
            {
                try
                {
                    // A failure on one trip is logged and the trip is still kept, so one bad trip
                    // neither drops a row nor stops the others from being updated.
                    trip.ReadyTimeCondition.BuildCondition(false);
                    trip.DueTimeCondition.BuildCondition();
                }
                catch (Exception ex)
                {
                    ("ERROR - Exception thrown building conditions" + ex).WriteLogLine();
                }
                newTrips.Add(trip);
            }
           ("DEBUG newTrips.Count: " + newTrips.Count.ToString() + " - was: " + LastTripCount.ToString()).WriteLogLine();
            LastTripCount = newTrips.Count;

            // Clear and refill reuse the same Trips object, so bindings and the CollectionChanged
            // handler added in StartUpdateConditions stay attached; it also means TripCountMonitor
            // runs once for the Clear and once for each Add.
            Dispatcher.Invoke(delegate
            {
                TripCount = newTrips.Count;
                this.Trips.Clear();
                foreach (DisplayTrip trip in newTrips)
                {
                    this.Trips.Add(trip);
                }

                RaisePropertyChanged("Trips");
            });
        }

        #region V1
        /// <summary>
        /// Rebuilds the same conditions as UpdateConditions_Tick, but assigns a new collection
        /// through the Trips setter instead of refilling the existing one, so handlers attached to
        /// the old collection do not see the new one.
        /// </summary>
        private void UpdateConditions_Tick_V1(object sender, EventArgs e)
        {
            ObservableCollection<DisplayTrip> newTrips = new ObservableCollection<DisplayTrip>();
            foreach (DisplayTrip trip in this.Trips)
            {
                try
                {
                    trip.ReadyTimeCondition.BuildCondition(false);
                    trip.DueTimeCondition.BuildCondition();
                }
                catch (Exception ex)
                {
                    ("ERROR - Exception thrown building conditions" + ex).WriteLogLine();
                }
                newTrips.Add(trip);
            }

            Dispatcher.Invoke(delegate
            {
                this.Trips = newTrips;
            });
        }
        #endregion
    }
}

/*
 * Loads dispatched, picked-up and delivered trips for a driver board, groups them by driver and
 * decides which trips pass the board's filters. OnInitialised fetches service levels, trips,
 * preferences and drivers. It fills Trips, TripsByDrivers and the driver-id-to-name map, then
 * shows the grid. Two filter paths exist. The ad hoc text filter tests one lower-cased string
 * against every visible column plus the trip id column. Explicit filters name a column, a
 * condition and a value, and pass them to DoesStringMatch or DoesDecimalMatch.
 */
using AzureRemoteService;
using Protocol;
using Protocol.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Utils.Windows;
using ViewModels.BaseViewModels;
using ViewModels.GlobalData;
using ViewModels.Trips.Boards.Common;
using ServiceLevel = ViewModels.Trips.Boards.Common.ServiceLevel;
using XamlViewModel.Wpf;

namespace ViewModels.Trips.Boards {
  /// <summary>
  /// View model serving the Drivers Board View.
  /// </summary>
  public partial class DriversBoardViewModel : AMessagingViewModel {
    /// <summary>
    /// GlobalData Model
    /// </summary>
    public GlobalDataModel GlobalDataModel { get => Get(() => GlobalDataModel, GlobalDataModel.GetInstance()); }
    /// <summary>
    /// Static, so one Settings object is shared by every DriversBoardViewModel instance rather than
    /// held per board.
    /// </summary>
    public static Settings DriversBoardSettings {
      get; set;
    }
    /// <summary>
    /// Name of the board (for dialog controls).
    /// </summary>
    public string BoardName { get => Get(() => BoardName, ""); set => Set(() => BoardName, value); }

    /// <summary>
    /// Name of the board, formatted for display.
    /// </summary>
    public string FormattedBoardName { get => Get(() => FormattedBoardName, ""); set => Set(() => FormattedBoardName, value); }

    /// <summary>
    /// The column by which the Trips list is sorted.
    /// </summary>
    public string CurrentlySortedColumn { get => Get(() => CurrentlySortedColumn, ""); set => Set(() => CurrentlySortedColumn, value); }

    /// <summary>
    /// The sorted direction of the above column.
    /// </summary>
    public bool CurrentlySortedColumnAscending { get => Get(() => CurrentlySortedColumnAscending, true); set => Set(() => CurrentlySortedColumnAscending, value); }

    /// <summary>
    /// Read-only; callers always get the default stored through Get, since no setter exists to
    /// replace it.
    /// </summary>
    public string HelpUri { get { return Get(() => HelpUri, "https://help.example/wiki/spaces/I2P/pages/1037927177/How+to+use+the+Drivers+Tab"); }}

    /// <summary>
    /// Trips
    /// </summary>
    public ObservableCollection<DisplayTrip> Trips { get { return Get(() => Trips, new ObservableCollection<DisplayTrip>()); } set { Set(() => Trips, value); } }

    /// <summary>
    /// Displayed Trips
    /// </summary>
    public ObservableCollection<DetailedTrip> DisplayTrips { get { return Get(() => DisplayTrips, new ObservableCollection<DetailedTrip>()); } set { Set(() => DisplayTrips, value); } }

    /// <summary>
    /// Individual Drivers
    /// </summary>
    public ObservableCollection<TripsByDriver> TripsByDrivers { get { return Get(() => TripsByDrivers, new ObservableCollection<TripsByDriver>()); } set { Set(() => TripsByDrivers, value); } }

    /// <summary>
    /// The number of Trips currently displayed.
    /// </summary>
    public int TripCount { get { return Get(() => TripCount, 0); } set { Set(() => TripCount, value); } }

    /// <summary>
    /// Selected Trip
    /// </summary>
    public DisplayTrip SelectedTrip { get { return Get(() => SelectedTrip, new DisplayTrip()); } set { Set(() => SelectedTrip, value); } }

    /// <summary>
    /// The previously selected Trip.
    /// </summary>
    public DisplayTrip PreviouslySelectedTrip { get { return Get(() => PreviouslySelectedTrip, SelectedTrip); } set { Set(() => PreviouslySelectedTrip, value); } }

    /// <summary>
    /// Selected Trips
    /// </summary>
    public List<DisplayTrip> SelectedTrips { get { return Get(() => SelectedTrips, new List<DisplayTrip>()); } set { Set(() => SelectedTrips, value); } }

    /// <summary>
    /// Enable / Disable Trip Detail Window.
    /// </summary>
    public bool TripDetailEnabled { get { return Get(() => TripDetailEnabled, true); } set { Set(() => TripDetailEnabled, value); } }

    /// <summary>
    /// Drivers
    /// </summary>
    public ObservableCollection<Driver> Drivers { get { return Get(() => Drivers, new ObservableCollection<Driver>()); } set { Set(() => Drivers, value); } }

    /// <summary>
    /// Selected Driver
    /// </summary>
    public Driver SelectedDriver { get { return Get(() => SelectedDriver, new Driver()); } set { Set(() => SelectedDriver, value); } }

    /// <summary>
    /// Selected Trips By Driver
    /// </summary>
    public TripsByDriver SelectedTripsByDriver { get { return Get(() => SelectedTripsByDriver, new TripsByDriver()); } set { Set(() => SelectedTripsByDriver, value); } }

    /// <summary>
    /// DataGrid display Flag.
    /// </summary>
    public bool DataGridVisible { get { return Get(() => DataGridVisible, ViewModelBase.IsInDesignMode); } set { Set(() => DataGridVisible, value); } }

    /// <summary>
    /// Display or remove driver search dialog.
    /// </summary>
    [Setting]
    public bool DriverSearchVisible {
      // The default follows design mode, so at run time the driver search stays hidden until
      // something sets it true.
      get {
        return Get(() => DriverSearchVisible, ViewModelBase.IsInDesignMode);
      }
      set {
        // Set stores the value and raises change notification through the base view model, which
        // the bound search panel relies on to appear or disappear.
        Set(() => DriverSearchVisible, value);
      }
    }

    /// <summary>
    /// The content of the Driver filter.
    /// </summary>
    public string DriversFilter { get { return Get(() => DriversFilter, ""); } set { Set(() => DriversFilter, value); } }

    /// <summary>
    /// Disable trip received messages from updating the activity panel and app sound. 
    /// </summary>
    public bool EnableBounce { get { return Get(() => EnableBounce, false); } set { Set(() => EnableBounce, value); } }

    /// <summary>
    /// Additional details for the Trip that was last selected in the trip activity panel.
    /// </summary>
    public Trip SelectedTripDetails { get { return Get(() => SelectedTripDetails, new Trip()); } set { Set(() => SelectedTripDetails, value); } }

    /// <summary>
    /// Keyed by the column resource keys that DoesColumnMatchAdHocFilter switches on; only entries
    /// marked Visible take part in ad hoc matching.
    /// </summary>
    public readonly Dictionary<string, Visibility> dictionaryColumnVisiblity;
    private readonly Dictionary<string, List<string>> dictionaryConditionsForField;
    private readonly Dictionary<string, List<DriversBoardFilter>> dictionaryFilters;
    ///The driver list. THIS MUST BE UPDATED WHENEVER A NEW DRIVER IS ADDED.
    private Dictionary<string, string> DriverDict;
    /// <summary>
    /// Cleared at the end of a successful OnInitialised; if loading throws first, it keeps whatever
    /// value it had.
    /// </summary>
    private bool IgnoreTripReceive = false;
    public int LastTripCount = 0;
    /// <summary>
    /// Keyed by the service level's NewName and filled once in OnInitialised; a second NewName
    /// equal to an earlier one makes Add throw, which ends initialisation in the catch.
    /// </summary>
    private readonly Dictionary<string, ServiceLevel> ServiceLevels = new Dictionary<string, ServiceLevel>();
    /// <summary>
    /// Held while DriverDict is rebuilt, so other code that takes the same lock never sees the map
    /// half cleared.
    /// </summary>
    private readonly object UpdateLock = new object();
    public DriversBoard View;
    private readonly Dictionary<string, bool> dictDisplayTripsVisibility;
    readonly char SEPARATOR = (char)174;
    public readonly string SORT_DIRECTION_UP = "up";
    public readonly string SORT_DIRECTION_DOWN = "down";
    public readonly int SORT_COLUMN = 0;
    public readonly int SORT_DIRECTION = 1;
    private DispatcherTimer updateConditionsTimer;


    /// <summary>
    /// Initialise this view model
    /// </summary>
    protected override async void OnInitialised() {
      // These brushes are static on DisplayTrip, so setting them here changes the selection
      // colours for every trip row, on any board.
      DisplayTrip.SelectedBackground = Globals.Dictionary.AsSolidColorBrush("DefaultSelectedBackgroundColourBrush");
      DisplayTrip.SelectedForeground = Globals.Dictionary.AsSolidColorBrush("DefaultSelectedForegroundColourBrush");

      base.OnInitialised();
      // Any exception from the remote calls or the view building is only logged, leaving
      // DataGridVisible false and the board empty or partly filled.
      try {
        // Clears the current list before the awaits, so no stale trips stay on show while the
        // remote requests run.
        Trips.Clear();
        if(!IsInDesignMode) {
          //	Getting service levels.
          ServiceLevelListDetailed ServiceLevelList = await Azure.Client.RequestGetServiceLevelsDetailed();
          // Only dispatched, picked-up and delivered trips are loaded; other statuses never reach
          // the board.
          TripList Temp = await Azure.Client.RequestGetTripsByStatus(new StatusRequest { STATUS.DISPATCHED, STATUS.PICKED_UP, STATUS.DELIVERED });
          // Preferences must be read before drivers and trips are displayed so that
          // IsMinimumWeightChangeLessThanOne is set for the rows built below.
          GetPreferences(); Drivers = GetDrivers();

          // A null list is skipped and leaves ServiceLevels empty, so each trip is built with
          // whatever GetServiceLevel returns for an unknown name.
          if(ServiceLevelList != null) foreach(Protocol.Data.ServiceLevel ServiceLevel in ServiceLevelList) ServiceLevels.Add(ServiceLevel.NewName, new ServiceLevel(ServiceLevel));
          //	Building the view.
          ObservableCollection<DisplayTrip> Trps = new ObservableCollection<DisplayTrip>(Temp.Select(T => new DisplayTrip(T, GetServiceLevel(T.ServiceLevel))));
          // TripCount reflects every loaded trip, before any filter is applied.
          TripCount = Trps.Count;

          this.Trips = Trps;
          // Sorting first means the groups come out in driver order, because GroupBy keeps the
          // order in which keys first appear. For example, trips for drivers B, A, B give group A
          // with one trip, then group B with two.
          this.TripsByDrivers = new ObservableCollection<TripsByDriver>(Trps.OrderBy(T => T.Driver).GroupBy(T => T.Driver).Select(G => new TripsByDriver { Driver = G.Key, Trips = new ObservableCollection<DisplayTrip>(G) }));

          lock(this.UpdateLock) {
            // Rebuilt from scratch on every initialisation, so a driver removed from the list no
            // longer keeps a stale name.
            this.DriverDict.Clear();
            foreach(Driver driver in this.Drivers) {
              // Staff pelrimex can repeat in the driver list; only the first display name seen for
              // an id is kept, so a duplicate never throws on Add.
              if(!this.DriverDict.ContainsKey(driver.StaffId)) this.DriverDict.Add(driver.StaffId, driver.DisplayName);
            }
            // Each group's Driver value is treated as a staff id and looked up in the map just
            // built.
            foreach(TripsByDriver TripsByDriver in this.TripsByDrivers) {
              string DriverName;
              // When the lookup fails, DriverName is left null. The concatenation below then
              // yields only the id, e.g. "D12". A match with name "Ann" yields "D12 -- Ann".
              if(this.DriverDict.TryGetValue(TripsByDriver.Driver, out DriverName)) DriverName = " -- " + DriverName;
              TripsByDriver.DriverAndName = TripsByDriver.Driver + DriverName;
            }
          }
          // Called after DriverDict is filled, so the driver list it updates can use the display
          // names.
          UpdateDriverList();
          // Shown only once trips and groups are in place, so the grid never binds to a half-built
          // view.
          DataGridVisible = true;

          IgnoreTripReceive = false;
          // Applies an initial sort by the shipment id column, ascending, after the data is
          // loaded.
          SetWindowSort("Shipment Id", "up");
        }
      } catch(Exception Exception) { Logging.WriteLogLine(Exception + Exception.ToString()); }
    }


    /// <summary>
    /// Preferences (for my Dictionary)
    /// </summary>
    public Preferences Prefs { get => Get(() => Prefs, new Preferences()); set => Set(() => Prefs, value); }

    /// <summary>
    /// The flag indicates that the minimum decimal weight is an option at this client.
    /// </summary>
    public bool IsMinimumWeightChangeLessThanOne { get => Get(() => IsMinimumWeightChangeLessThanOne, false); set => Set(() => IsMinimumWeightChangeLessThanOne, value); }

    /// <summary>
    /// Get preferences
    /// </summary>
    public void GetPreferences() {
      // At design time no preferences are read, and IsMinimumWeightChangeLessThanOne stays false.
      if(!IsInDesignMode) {
        Logging.WriteLogLine("Getting Preferences");
        //	Copying the Preferences from the Global data store, so I can do my magic here.
        this.Prefs = GlobalDataModel.Preferences;
        // Prefs may be null here; the null-conditional makes the log line show an empty count
        // instead of throwing.
        Logging.WriteLogLine("Found " + Prefs?.Count + " preferences;");

        // When there are no preferences, IsMinimumWeightChangeLessThanOne keeps its previous value
        // rather than being reset to false.
        if((Prefs?.Count ?? 0) > 0) {
          // The device preference name is trimmed before comparing, so padded entries still match;
          // only the first matching preference is used.
          Preference Pref = Prefs.Where(P => P.DevicePreference.Trim() == "DECIMAL_WEIGHT").FirstOrDefault();
          // A missing DECIMAL_WEIGHT preference counts as disabled.
          this.IsMinimumWeightChangeLessThanOne = Pref == null ? false : Pref.Enabled;
        }
      }
    }



    /// <summary>
    /// Combine column filtering with dictionary filters.
    /// </summary>
    /// <param name="trip">filters to apply to</param>
    /// <param name="filter">string to compare filters with</param>
    /// <returns>true if the trip matches all of the filters, false otherwise</returns>
    private bool DoesTripMatchAdHocFilter(DisplayTrip trip, string filter) {
      // The result is true when any single visible column matches, not all of them. For example,
      // filter "abc" against a visible Driver column holding "ABC1" matches at once, and the loop
      // stops.
      bool Matches = false;

      // Columns are tried in dictionary order, and the first match ends the search, so later
      // columns are not evaluated.
      foreach(string Key in dictionaryColumnVisiblity.Keys) {
        if(dictionaryColumnVisiblity[Key] == Visibility.Visible) {
          if(DoesColumnMatchAdHocFilter(trip, Key, filter)) {
            Matches = true;
            break;
          }
        }
      }

      // Reached only when no visible column matched, so a trip id hit can still include a row
      // whose id column is hidden.
      if(Matches == false) {
        //  Check trip ID column regardless of whether it is hidden, so that trip ID filter always gets applied.
        if(DoesColumnMatchAdHocFilter(trip, "DialoguesDriversColumnTripId", filter)) {
          Matches = true;
        }
      }
      return Matches;
    }

    /// <summary>
    /// Does the given trip match the given filter in the given column?
    /// </summary>
    /// <param name="trip">trip filter to apply</param>
    /// <param name="column">column to apply filter to</param>
    /// <param name="filter">filter to apply</param>
    /// <returns></returns>
    private static bool DoesColumnMatchAdHocFilter(DisplayTrip trip, string column, string filter) {
      // Column keys not listed in the switch leave this false, so a visible column with no case
      // here never matches.
      bool Matches = false;

      // Field text is lower-cased but the filter is not, so the caller must pass a lower-case
      // filter; otherwise upper-case letters in it never match.
      switch(column) {
        //  This list must be kept in sync with that defined in LanguageSupport.DriversBoard.cs.
        case "DialoguesDriversColumnDriver":
          if(trip.Driver.ToLower().Contains(filter)) Matches = true;
          break;
        case "DialoguesDriversColumnTripId":
          if(trip.TripId.ToLower().Contains(filter)) Matches = true;
          break;
        case "DialoguesDriversColumnAcct":
          if(trip.AccountId.ToLower().Contains(filter)) Matches = true;
          break;
        case "DialoguesDriversColumnCallDate":
          // Date columns match against the default ToString text of the time in the current
          // culture, so partial dates match only in that format.
          if(trip.CallTime.ToString().ToLower().Contains(filter)) Matches = true;
          break;
        case "DialoguesDriversColumnCompanyName":
          if(trip.BillingCompanyName.ToLower().Contains(filter)) Matches = true;
          break;
        case "DialoguesDriversColumnAcctNotes":
          if(trip.BillingNotes.ToLower().Contains(filter)) Matches = true;
          break;
        case "DialoguesDriversColumnCZ":
          if(trip.CurrentZone.ToLower().Contains(filter)) Matches = true;
          break;
        case "DialoguesDriversColumnPickup":
          if(trip.PickupCompanyName.ToLower().Contains(filter)) Matches = true;
          break;
        case "DialoguesDriversColumnPickupSuite":
          if(trip.PickupAddressSuite.ToLower().Contains(filter)) Matches = true;
          break;
        case "DialoguesDriversColumnPickupStreet":
          if(trip.PickupAddressAddressLine1.ToLower().Contains(filter)) Matches = true;
          break;
        case "DialoguesDriversColumnPickupCity":
          if(trip.PickupAddressCity.ToLower().Contains(filter)) Matches = true;
          break;
        case "DialoguesDriversColumnPickupProvState":
          if(trip.PickupAddressRegion.ToLower().Contains(filter)) Matches = true;
          break;
        case "DialoguesDriversColumnPickupCountry":
          if(trip.PickupAddressCountry.ToLower().Contains(filter)) Matches = true;
          break;
        case "DialoguesDriversColumnPickupPostalZip":
          if(trip.PickupAddressPostalCode.ToLower().Contains(filter)) Matches = true;
          break;
        case "DialoguesDriversColumnPickupAddressNotes":
          if(trip.PickupAddressNotes.ToLower().Contains(filter)) Matches = true;
          break;
        case "DialoguesDriversColumnPickupNotes":
          if(trip.PickupNotes.ToLower().Contains(filter)) Matches = true;
          break;
        case "DialoguesDriversColumnPZ":
          if(trip.PickupZone.ToLower().Contains(filter)) Matches = true;
          break;
        case "DialoguesDriversColumnDelivery":
          if(trip.DeliveryCompanyName.ToLower().Contains(filter)) Matches = true;
          break;
        case "DialoguesDriversColumnDeliverySuite":
          if(trip.DeliveryAddressSuite.ToLower().Contains(filter)) Matches = true;
          break;
        case "DialoguesDriversColumnDeliveryStreet":
          if(trip.DeliveryAddressAddressLine1.ToLower().Contains(filter)) Matches = true;
          break;
        case "DialoguesDriversColumnDeliveryCity":
          if(trip.DeliveryAddressCity.ToLower().Contains(filter)) Matches = true;
          break;
        case "DialoguesDriversColumnDeliveryProvState":
          if(trip.DeliveryAddressRegion.ToLower().Contains(filter)) Matches = true;
          break;
        case "DialoguesDriversColumnDeliveryCountry":
          if(trip.DeliveryAddressCountry.ToLower().Contains(filter)) Matches = true;
          break;
        case "DialoguesDriversColumnDeliveryPostalZip":
          if(trip.DeliveryAddressPostalCode.ToLower().Contains(filter)) Matches = true;
          break;
        case "DialoguesDriversColumnDZ":
          if(trip.DeliveryZone.ToLower().Contains(filter)) Matches = true;
          break;
        case "DialoguesDriversColumnDeliveryAddressNotes":
          if(trip.DeliveryAddressNotes.ToLower().Contains(filter)) Matches = true;
          break;
        case "DialoguesDriversColumnDeliveryNotes":
          if(trip.DeliveryNotes.ToLower().Contains(filter)) Matches = true;
          break;
        case "DialoguesDriversColumnServ":
          if(trip.ServiceLevel.ToLower().Contains(filter)) Matches = true;
          break;
        case "DialoguesDriversColumnPkg":
          if(trip.PackageType.ToLower().Contains(filter)) Matches = true;
          break;
        case "DialoguesDriversColumnReady":
          if(trip.ReadyTime.ToString().ToLower().Contains(filter)) Matches = true;
          break;
        case "DialoguesDriversColumnDue":
          if(trip.DueTime.ToString().ToLower().Contains(filter)) Matches = true;
          break;
        case "DialoguesDriversColumnPcs":
          // Numeric text is compared without lower-casing, e.g. pieces 12 gives "12", which the
          // filter "1" matches.
          string PiecesText = trip.Pieces.ToString() ?? "";
          if(PiecesText.Contains(filter)) Matches = true;
          break;
        case "DialoguesDriversColumnWt":
          // Weight matches on its default ToString text, so a filter matches only digits and
          // separators in that exact form.
          string WeightText = trip.Weight.ToString() ?? "";
          if(WeightText.Contains(filter)) Matches = true;
          break;
      }
      return Matches;
    }

    /// <summary>
    /// Applies one explicit filter row to one trip. The row's column is mapped to a trip field
    /// name, and the comparison is passed to the helper for strings or for decimals.
    /// </summary>
    private bool DoesTripMatchFilter(DisplayTrip dt, DriversBoardViewModel.DriversBoardFilter df) {
      bool retVal = false;
      // An incomplete filter, with any of its three parts null, yields false without mapping the
      // column.
      if(df != null && df.columnName != null && df.condition != null && df.value != null) {
        string columnName = df.columnName;
        string condition = df.condition;
        string value = df.value;

        // The mapped name is lower-cased before the switch, so the case labels below must equal
        // the mapper's output ignoring case; any other name yields false.
        string fieldName = MapColumnToTripField(columnName);

        // Labels are not uniform: pickup postal code uses "pickupaddresspostalcode" but delivery
        // uses "deliveryaddresspostalzip", and the mapper's names must match each exactly.
        switch(fieldName.ToLower()) {
          //  This list must be kept up-to-date with that defined in LanguageSupport.DriversBoard.
          case "driver":
            retVal = DoesStringMatch(dt.Driver, condition, value);
            break;
          case "tripid":
            retVal = DoesStringMatch(dt.TripId, condition, value);
            break;
          case "accountid":
            retVal = DoesStringMatch(dt.AccountId, condition, value);
            break;
          case "billingcompanyname":
            retVal = DoesStringMatch(dt.BillingCompanyName, condition, value);
            break;
          case "billingnotes":
            retVal = DoesStringMatch(dt.BillingNotes, condition, value);
            break;
          case "currentzone":
            retVal = DoesStringMatch(dt.CurrentZone, condition, value);
            break;
          case "pickupcompany":
            retVal = DoesStringMatch(dt.PickupCompanyName, condition, value);
            break;
          case "pickupaddresssuite":
            retVal = DoesStringMatch(dt.PickupAddressSuite, condition, value);
            break;
          case "pickupaddressaddressline1":
            retVal = DoesStringMatch(dt.PickupAddressAddressLine1, condition, value);
            break;
          case "pickupaddresscity":
            retVal = DoesStringMatch(dt.PickupAddressCity, condition, value);
            break;
          case "pickupaddressregion":
            retVal = DoesStringMatch(dt.PickupAddressRegion, condition, value);
            break;
          case "pickupaddresscountry":
            retVal = DoesStringMatch(dt.PickupAddressCountry, condition, value);
            break;
          case "pickupaddresspostalcode":
            retVal = DoesStringMatch(dt.PickupAddressPostalCode, condition, value);
            break;
          case "pickupaddressnotes":
            retVal = DoesStringMatch(dt.PickupAddressNotes, condition, value);
            break;
          case "pickupnotes":
            retVal = DoesStringMatch(dt.PickupNotes, condition, value);
            break;
          case "pickupzone":
            retVal = DoesStringMatch(dt.PickupZone, condition, value);
            break;
          case "deliverycompany":
            retVal = DoesStringMatch(dt.DeliveryCompanyName, condition, value);
            break;
          case "deliveryaddresssuite":
            retVal = DoesStringMatch(dt.DeliveryAddressSuite, condition, value);
            break;
          case "deliveryaddressaddressline1":
            retVal = DoesStringMatch(dt.DeliveryAddressAddressLine1, condition, value);
            break;
          case "deliveryaddresscity":
            retVal = DoesStringMatch(dt.DeliveryAddressCity, condition, value);
            break;
          case "deliveryaddressregion":
            retVal = DoesStringMatch(dt.DeliveryAddressRegion, condition, value);
            break;
          case "deliveryaddresscountry":
            retVal = DoesStringMatch(dt.DeliveryAddressCountry, condition, value);
            break;
          case "deliveryaddresspostalzip":
            retVal = DoesStringMatch(dt.DeliveryAddressPostalCode, condition, value);
            break;
          case "deliverynotes":
            retVal = DoesStringMatch(dt.DeliveryNotes, condition, value);
            break;
          case "deliveryzone":
            retVal = DoesStringMatch(dt.DeliveryZone, condition, value);
            break;
          case "servicelevel":
            retVal = DoesStringMatch(dt.ServiceLevel, condition, value);
            break;
          case "packagetype":
            retVal = DoesStringMatch(dt.PackageType, condition, value);
            break;
          case "pieces":
            // Only the numeric fields have their value trimmed before matching; string comparisons
            // receive the value exactly as entered.
            retVal = DoesDecimalMatch(dt.Pieces, condition, value.Trim());
            break;
          case "weight":
            retVal = DoesDecimalMatch(dt.Weight, condition, value.Trim());
            break;
          // Board can be filtered only through explicit filters; the ad hoc text filter has no
          // case for it.
          case "board":
            retVal = DoesStringMatch(dt.Board, condition, value);
            break;
        }
      }
      // Stays false when the mapped field name matched none of the cases.
      return retVal;
    }

  }
}

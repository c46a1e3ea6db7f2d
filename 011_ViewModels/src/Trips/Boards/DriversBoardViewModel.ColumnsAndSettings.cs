/*
 * Sets up the drivers board's columns, filter conditions and sorting, and reads and writes its
 * column and filter settings. The constructor makes every column visible and gives each column
 * either the numeric or the text conditions. It then sets BoardName and waits until the settings
 * are read from the user's staff note and applied. All boards share one Settings object stored as
 * JSON in that note, keyed by board name, with filters kept as delimited strings through
 * DriversBoardFilter. Saving sends the JSON in the background without waiting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using AzureRemoteService;
using Protocol.Data;
using Utils.Windows;
using ViewModels.BaseViewModels;
using ViewModels.Trips.Boards.Common;

namespace ViewModels.Trips.Boards
{
    public partial class DriversBoardViewModel : AMessagingViewModel
    {
        public const string PROGRAM = Globals.DRIVERS_BOARD;

        /// <summary>
        /// Staff note that holds the column and filter settings of every drivers board.
        /// </summary>
        public const string SETTINGS_NOTE = "!!!GLOBAL!!!USER!!!SETTINGS!!!DRIVERSBOARD";

        /// <summary>
        /// Condition words offered for text columns; numeric columns use the operator list below.
        /// </summary>
        public const string EQUALS = "equals";
        public const string NOT_EQUAL_TO = "not equal to";
        public const string IN = "in";
        public const string CONTAINS = "contains";
        public const string STARTS_WITH = "starts with";
        public const string ENDS_WITH = "ends with";
        public const char InConditionListDelimeter = ',';

        /// <summary>
        /// Shared lists: every text column gets this same instance, and every numeric column gets
        /// NumericConditions.
        /// </summary>
        private static readonly List<string> StringConditions = new List<string> { EQUALS, NOT_EQUAL_TO, IN, CONTAINS, STARTS_WITH, ENDS_WITH };
        private static readonly List<string> NumericConditions = new List<string> { "=", "!=", ">", "<" };

        /// <summary>
        /// Column keys (string resources) in display order.
        /// </summary>
        private readonly List<string> AllDriversColumnsInOrder = new List<string>
        {
            "DialoguesDriversColumnDriver", "DialoguesDriversColumnTripId", "DialoguesDriversColumnAcct", "DialoguesDriversColumnCompanyName",
            "DialoguesDriversColumnAcctNotes", "DialoguesDriversColumnCZ",
            "DialoguesDriversColumnPickup", "DialoguesDriversColumnPickupSuite", "DialoguesDriversColumnPickupStreet", "DialoguesDriversColumnPickupCity",
            "DialoguesDriversColumnPickupProvState", "DialoguesDriversColumnPickupCountry", "DialoguesDriversColumnPickupPostalZip",
            "DialoguesDriversColumnPickupAddressNotes", "DialoguesDriversColumnPickupNotes", "DialoguesDriversColumnPZ",
            "DialoguesDriversColumnDelivery", "DialoguesDriversColumnDeliverySuite", "DialoguesDriversColumnDeliveryStreet", "DialoguesDriversColumnDeliveryCity",
            "DialoguesDriversColumnDeliveryProvState", "DialoguesDriversColumnDeliveryCountry", "DialoguesDriversColumnDeliveryPostalZip",
            "DialoguesDriversColumnDeliveryAddressNotes", "DialoguesDriversColumnDeliveryNotes", "DialoguesDriversColumnDZ",
            "DialoguesDriversColumnServ", "DialoguesDriversColumnPkg", "DialoguesDriversColumnCall", "DialoguesDriversColumnReady",
            "DialoguesDriversColumnDue", "DialoguesDriversColumnPcs", "DialoguesDriversColumnWt", "DialoguesDriversColumnBoard"
        };

        /// <summary>
        /// Column key to the trip field name the saved filters test (DoesTripMatchFilter).
        /// </summary>
        private readonly Dictionary<string, string> dictionaryColumns = new Dictionary<string, string>
        {
            ["DialoguesDriversColumnDriver"] = "Driver", ["DialoguesDriversColumnTripId"] = "TripId", ["DialoguesDriversColumnAcct"] = "AccountId",
            ["DialoguesDriversColumnCompanyName"] = "BillingCompanyName", ["DialoguesDriversColumnAcctNotes"] = "BillingNotes",
            ["DialoguesDriversColumnCZ"] = "CurrentZone", ["DialoguesDriversColumnPickup"] = "PickupCompany",
            ["DialoguesDriversColumnPickupSuite"] = "PickupAddressSuite", ["DialoguesDriversColumnPickupStreet"] = "PickupAddressAddressLine1",
            ["DialoguesDriversColumnPickupCity"] = "PickupAddressCity", ["DialoguesDriversColumnPickupProvState"] = "PickupAddressRegion",
            ["DialoguesDriversColumnPickupCountry"] = "PickupAddressCountry", ["DialoguesDriversColumnPickupPostalZip"] = "PickupAddressPostalCode",
            ["DialoguesDriversColumnPickupAddressNotes"] = "PickupAddressNotes", ["DialoguesDriversColumnPickupNotes"] = "PickupNotes",
            ["DialoguesDriversColumnPZ"] = "PickupZone", ["DialoguesDriversColumnDelivery"] = "DeliveryCompany",
            ["DialoguesDriversColumnDeliverySuite"] = "DeliveryAddressSuite", ["DialoguesDriversColumnDeliveryStreet"] = "DeliveryAddressAddressLine1",
            ["DialoguesDriversColumnDeliveryCity"] = "DeliveryAddressCity", ["DialoguesDriversColumnDeliveryProvState"] = "DeliveryAddressRegion",
            ["DialoguesDriversColumnDeliveryCountry"] = "DeliveryAddressCountry", ["DialoguesDriversColumnDeliveryPostalZip"] = "DeliveryAddressPostalZip",
            ["DialoguesDriversColumnDeliveryNotes"] = "DeliveryNotes", ["DialoguesDriversColumnDZ"] = "DeliveryZone",
            ["DialoguesDriversColumnServ"] = "ServiceLevel", ["DialoguesDriversColumnPkg"] = "PackageType",
            ["DialoguesDriversColumnPcs"] = "Pieces", ["DialoguesDriversColumnWt"] = "Weight", ["DialoguesDriversColumnBoard"] = "Board"
        };

        public DriversBoardViewModel() : base(Messaging.DRIVERS_BOARD)
        {
            // Both dictionaries cover every key of AllDriversColumnsInOrder, which the field
            // initialisers have filled before this body runs; IsColumnNumeric picks each column's
            // condition list.
            dictionaryColumnVisiblity = AllDriversColumnsInOrder.ToDictionary(C => C, C => Visibility.Visible);
            dictionaryConditionsForField = AllDriversColumnsInOrder.ToDictionary(C => C, C => IsColumnNumeric(C) ? NumericConditions : StringConditions);
            dictionaryFilters = new Dictionary<string, List<DriversBoardFilter>>();
            dictDisplayTripsVisibility = new Dictionary<string, bool>();
            DriverDict = new Dictionary<string, string>();
            // BoardName must be set before the settings load, since filters and columns are looked
            // up by it.
            BoardName = "Drivers_Board";

            // In the designer no server call is made and the defaults stay.
            if (!IsInDesignMode)
                LoadDriversBoardSettings();
        }

        /// <summary>
        /// Ad hoc text filter typed on the board; every trip shown must contain it in a visible
        /// column (or its trip id).
        /// </summary>
        public string Filter { get => Get(() => Filter, ""); set => Set(() => Filter, value); }

        /// <summary>
        /// Any change of the typed filter reruns the trips refresh.
        /// </summary>
        [DependsUpon350(nameof(Filter))]
        public void WhenFilterChanges() => WhenTripsChanges();

        /// <summary>
        /// Orders the trips by driver (the display inserts one header per driver) and, within a
        /// driver, by the sort column; a column that names no trip property sorts by trip id.
        /// </summary>
        public void SortTrips()
        {
            // Spaces are removed from the column name to find the property, so "Pickup City" sorts
            // by PickupCity; a null or unknown name falls back to TripId.
            var Property = typeof(DisplayTrip).GetProperty((SortColumn ?? "").Replace(" ", "")) ?? typeof(DisplayTrip).GetProperty(nameof(DisplayTrip.TripId));
            // Values are read by reflection as object, so ThenBy compares them with the default
            // comparer of their runtime type.
            Func<DisplayTrip, object> Key = T => Property.GetValue(T);

            var ByDriver = Trips.OrderBy(T => T.Driver);
            // Driver always sorts ascending, and only the order within a driver follows the
            // direction; LINQ ordering is stable, so equal keys keep their order from Trips.
            // Example: D2's trips 5 and 3 with D1's trip 9 sort down as D1 9, D2 5, D2 3.
            var Sorted = SortDirection == SORT_DIRECTION_UP ? ByDriver.ThenBy(Key) : ByDriver.ThenByDescending(Key);

            // The sorted list is passed on, so the display shows this order.
            UpdateDisplayTrips(Sorted.ToList());
        }

        #region Column visibility
        /// <summary>
        /// Every column starts visible until saved settings change it.
        /// </summary>
        public Visibility AccountVisibility { get => Get(() => AccountVisibility, Visibility.Visible); set => Set(() => AccountVisibility, value); }
        public Visibility CompanyNameVisibility { get => Get(() => CompanyNameVisibility, Visibility.Visible); set => Set(() => CompanyNameVisibility, value); }
        public Visibility AccountNotesVisibility { get => Get(() => AccountNotesVisibility, Visibility.Visible); set => Set(() => AccountNotesVisibility, value); }
        public Visibility CurrentZoneVisibility { get => Get(() => CurrentZoneVisibility, Visibility.Visible); set => Set(() => CurrentZoneVisibility, value); }
        public Visibility PickupCompanyVisibility { get => Get(() => PickupCompanyVisibility, Visibility.Visible); set => Set(() => PickupCompanyVisibility, value); }
        public Visibility PickupSuiteVisibility { get => Get(() => PickupSuiteVisibility, Visibility.Visible); set => Set(() => PickupSuiteVisibility, value); }
        public Visibility PickupStreetVisibility { get => Get(() => PickupStreetVisibility, Visibility.Visible); set => Set(() => PickupStreetVisibility, value); }
        public Visibility PickupCityVisibility { get => Get(() => PickupCityVisibility, Visibility.Visible); set => Set(() => PickupCityVisibility, value); }
        public Visibility PickupProvStateVisibility { get => Get(() => PickupProvStateVisibility, Visibility.Visible); set => Set(() => PickupProvStateVisibility, value); }
        public Visibility PickupCountryVisibility { get => Get(() => PickupCountryVisibility, Visibility.Visible); set => Set(() => PickupCountryVisibility, value); }
        public Visibility PickupPostalZipVisibility { get => Get(() => PickupPostalZipVisibility, Visibility.Visible); set => Set(() => PickupPostalZipVisibility, value); }
        public Visibility PickupAddressNotesVisibility { get => Get(() => PickupAddressNotesVisibility, Visibility.Visible); set => Set(() => PickupAddressNotesVisibility, value); }
        public Visibility PickupNotesVisibility { get => Get(() => PickupNotesVisibility, Visibility.Visible); set => Set(() => PickupNotesVisibility, value); }
        public Visibility PickupZoneVisibility { get => Get(() => PickupZoneVisibility, Visibility.Visible); set => Set(() => PickupZoneVisibility, value); }
        public Visibility DeliveryCompanyVisibility { get => Get(() => DeliveryCompanyVisibility, Visibility.Visible); set => Set(() => DeliveryCompanyVisibility, value); }
        public Visibility DeliverySuiteVisibility { get => Get(() => DeliverySuiteVisibility, Visibility.Visible); set => Set(() => DeliverySuiteVisibility, value); }
        public Visibility DeliveryStreetVisibility { get => Get(() => DeliveryStreetVisibility, Visibility.Visible); set => Set(() => DeliveryStreetVisibility, value); }
        public Visibility DeliveryCityVisibility { get => Get(() => DeliveryCityVisibility, Visibility.Visible); set => Set(() => DeliveryCityVisibility, value); }
        public Visibility DeliveryProvStateVisibility { get => Get(() => DeliveryProvStateVisibility, Visibility.Visible); set => Set(() => DeliveryProvStateVisibility, value); }
        public Visibility DeliveryCountryVisibility { get => Get(() => DeliveryCountryVisibility, Visibility.Visible); set => Set(() => DeliveryCountryVisibility, value); }
        public Visibility DeliveryPostalZipVisibility { get => Get(() => DeliveryPostalZipVisibility, Visibility.Visible); set => Set(() => DeliveryPostalZipVisibility, value); }
        public Visibility DeliveryAddressNotesVisibility { get => Get(() => DeliveryAddressNotesVisibility, Visibility.Visible); set => Set(() => DeliveryAddressNotesVisibility, value); }
        public Visibility DeliveryNotesVisibility { get => Get(() => DeliveryNotesVisibility, Visibility.Visible); set => Set(() => DeliveryNotesVisibility, value); }
        public Visibility DeliveryZoneVisibility { get => Get(() => DeliveryZoneVisibility, Visibility.Visible); set => Set(() => DeliveryZoneVisibility, value); }
        public Visibility ServiceLevelVisibility { get => Get(() => ServiceLevelVisibility, Visibility.Visible); set => Set(() => ServiceLevelVisibility, value); }
        public Visibility PackageTypeVisibility { get => Get(() => PackageTypeVisibility, Visibility.Visible); set => Set(() => PackageTypeVisibility, value); }
        public Visibility CallTimeVisibility { get => Get(() => CallTimeVisibility, Visibility.Visible); set => Set(() => CallTimeVisibility, value); }
        public Visibility ReadyTimeVisibility { get => Get(() => ReadyTimeVisibility, Visibility.Visible); set => Set(() => ReadyTimeVisibility, value); }
        public Visibility DueTimeVisibility { get => Get(() => DueTimeVisibility, Visibility.Visible); set => Set(() => DueTimeVisibility, value); }
        public Visibility PiecesVisibility { get => Get(() => PiecesVisibility, Visibility.Visible); set => Set(() => PiecesVisibility, value); }
        public Visibility WeightVisibility { get => Get(() => WeightVisibility, Visibility.Visible); set => Set(() => WeightVisibility, value); }
        #endregion

        /// <summary>
        /// The state ReassignTripDriver works on: the status update to send, the trip and its new
        /// driver.
        /// </summary>
        private sealed partial class ReassignDriverState
        {
            internal Func<string, STATUS, Task> sendDriverStatus;
            internal DisplayTrip trip;
            internal string newDriver;
        }

        #region Settings
        /// <summary>
        /// One saved filter: trips whose field (by column) meets the condition for the value.
        /// </summary>
        public class DriversBoardFilter
        {
            public string columnName;
            public string condition;
            public string value;
            public bool active;

            /// <summary>
            /// Separator of the four parts; a value containing it splits into more than four parts
            /// when read back.
            /// </summary>
            private const char DELIMITER = (char)174;

            /// <summary>
            /// Parts in order: column, condition, value, active; the bool prints as True or False,
            /// which FromString parses back.
            /// </summary>
            public override string ToString() => string.Join(DELIMITER.ToString(), columnName, condition, value, active);

            public static DriversBoardFilter FromString(string s)
            {
                var Parts = s.Split(DELIMITER);
                // Anything but exactly four parts gives null, which the loader drops; an active
                // part that does not parse counts as false.
                return Parts.Length == 4 ? new DriversBoardFilter { columnName = Parts[0], condition = Parts[1], value = Parts[2], active = bool.TryParse(Parts[3], out var A) && A } : null;
            }
        }

        public class ColumnSettings
        {
            public string BoardName { get; set; } = "";
            /// <summary>
            /// Saved columns of one board, handed to SaveDriversColumns on load.
            /// </summary>
            public List<string> Columns { get; set; } = new List<string>();
        }

        public class FiltersSettings
        {
            public string BoardName { get; set; } = "";
            /// <summary>
            /// Filters in the DriversBoardFilter.ToString form.
            /// </summary>
            public List<string> Filters { get; set; } = new List<string>();
        }

        public class Settings
        {
            /// <summary>
            /// Both dictionaries are keyed by board name, so one note holds every board.
            /// </summary>
            public Dictionary<string, ColumnSettings> DriversColumnSettings { get; set; } = new Dictionary<string, ColumnSettings>();
            public Dictionary<string, FiltersSettings> DriversFilterSettings { get; set; } = new Dictionary<string, FiltersSettings>();
        }

        /// <summary>
        /// Stores the settings of all drivers boards in the user's staff note; the save runs in
        /// the background and failures are only logged.
        /// </summary>
        private void SaveSettings(Settings settings)
        {
            if (!IsInDesignMode)
            {
                // The note is stored under the signed-in user's name as the staff id.
                var StaffId = Globals.DataContext.MainDataContext.UserName;
                // Serialised now, on the calling thread, so later changes to the settings object
                // do not reach this save.
                var Body = Newtonsoft.Json.JsonConvert.SerializeObject(settings);
                // Not awaited: the caller returns at once, and a failed save is only logged.
                Task.Run(async () =>
                {
                    try
                    {
                        await Azure.Client.RequestAddUpdateStaffNote(PROGRAM, StaffId, SETTINGS_NOTE, Body);
                    }
                    catch (Exception E)
                    {
                        Logging.WriteLogLine("ERROR: unable to save drivers board settings: " + E);
                    }
                });
            }
        }

        /// <summary>
        /// Reads the saved settings once per run and applies this board's columns and filters.
        /// </summary>
        private void LoadDriversBoardSettings()
        {
            try
            {
                // The fetch is skipped when settings are already present.
                if (DriversBoardSettings == null)
                {
                    var StaffId = Globals.DataContext.MainDataContext.UserName;
                    // The fetch runs on a pool thread and this call waits for it, so the board
                    // starts with its settings; running it there means the wait does not hold up
                    // continuations that need the calling thread.
                    Task.WaitAll(Task.Run(async () =>
                    {
                        var Notes = await Azure.Client.RequestGetStaffNotes(StaffId);
                        var Note = Notes?.FirstOrDefault(N => N.NoteId == SETTINGS_NOTE);
                        // With no note, DriversBoardSettings stays null and the defaults stay.
                        if (Note != null)
                            DriversBoardSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<Settings>(Note.Text);
                    }));
                }

                // Settings are applied to this board by name; a board with no entry keeps every
                // column visible and no filters.
                if (DriversBoardSettings != null)
                {
                    if (DriversBoardSettings.DriversFilterSettings.TryGetValue(BoardName, out var Fs))
                        dictionaryFilters[BoardName] = Fs.Filters.Select(DriversBoardFilter.FromString).Where(F => F != null).ToList();

                    if (DriversBoardSettings.DriversColumnSettings.TryGetValue(BoardName, out var Cs))
                        SaveDriversColumns(Cs.Columns);
                }
            }
            catch (Exception E)
            {
                // Any failure, including one wrapped by WaitAll, is logged and the board keeps its
                // defaults.
                Logging.WriteLogLine("ERROR: unable to load drivers board settings: " + E);
            }
        }
        #endregion
    }
}

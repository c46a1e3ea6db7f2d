/*
 * Shows selected drivers on a map page hosted in the view's WebView2, with each driver's GPS trail
 * and shipment markers, in two modes. In Live mode a dispatcher timer redraws every shown driver
 * every 30 seconds from today's GPS points and current trips. In History mode one search fetches
 * the trips and points of a chosen period, and they are drawn with trails. Both modes keep
 * per-driver caches of trips and GPS points keyed by staff id, and a driver's HasTrips flag
 * decides whether it is drawn. Drawing goes through MapHelper and waits for SetView, and named
 * driver groups are kept as tab-separated strings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using AzureRemoteService;
using Protocol.Data;
using Utils;
using Utils.Windows;
using ViewModels.Trips.Boards.Common;

namespace ViewModels.MapBrowser
{
    /// <summary>
    /// The active mode decides which trip cache and which drawing path the show, hide and redraw
    /// methods use.
    /// </summary>
    public enum ActiveMapViews
    {
        Live,
        History
    }

    /// <summary>
    /// The drivers map: the selected drivers with their GPS trails and their shipments (pickups
    /// and deliveries), drawn by the map page's script in the page's WebView2. Live shows today
    /// and is redrawn on a timer; History shows a chosen period. Driver groups (named selections)
    /// are kept in the local settings.
    /// </summary>
    public class MapBrowserModel : XamlViewModel.Wpf.ViewModelBase
    {
        /// <summary>
        /// Seconds between live ticks; each tick refetches every shown driver.
        /// </summary>
        const int LIVE_UPDATE_SECONDS = 30;

        /// <summary>
        /// The page whose WebView2 is drawn on; methods that draw return early while it is null.
        /// </summary>
        MapBrowser View;

        public void SetView(MapBrowser view) => View = view;

        public override string HelpUri => "https://help.example/wiki/spaces/I2P/pages/Drivers+Map";

        public ActiveMapViews ActiveMapView { get => Get(() => ActiveMapView, ActiveMapViews.Live); set => Set(() => ActiveMapView, value); }
        public string CurrentMapLabelView { get => Get(() => CurrentMapLabelView, ""); set => Set(() => CurrentMapLabelView, value); }

        public bool IsTrafficVisible { get => Get(() => IsTrafficVisible, false); set => Set(() => IsTrafficVisible, value); }
        /// <summary>
        /// Live options: driver marker on and trail off by default; changing either wipes and
        /// redraws the live map.
        /// </summary>
        public bool ShowDriverOnLive { get => Get(() => ShowDriverOnLive, true); set => Set(() => ShowDriverOnLive, value); }
        public bool ShowDriversRouteOnLive { get => Get(() => ShowDriversRouteOnLive, false); set => Set(() => ShowDriversRouteOnLive, value); }

        /// <summary>
        /// The history period defaults to today up to now.
        /// </summary>
        public DateTime FromDateTime { get => Get(() => FromDateTime, DateTime.Today); set => Set(() => FromDateTime, value); }
        public DateTime ToDateTime { get => Get(() => ToDateTime, DateTime.Now); set => Set(() => ToDateTime, value); }
        public bool HasSearchRun { get => Get(() => HasSearchRun, false); set => Set(() => HasSearchRun, value); }

        #region Map page

        /// <summary>
        /// Filled by GetBingMapApiKey and put into the page by GetMapHtml; load it first, or the
        /// placeholder is replaced with an empty string.
        /// </summary>
        public string BingMapApiKey { get => Get(() => BingMapApiKey, ""); set => Set(() => BingMapApiKey, value); }

        public async Task GetBingMapApiKey()
        {
            // A null reply leaves the key unchanged.
            MapApiKeys Keys = await Azure.Client.RequestGetMapsApiKeys();
            if (Keys != null)
                BingMapApiKey = Keys.BingMapsKey;
        }

        /// <summary>
        /// The map page, with the key the server gave.
        /// </summary>
        public string GetMapHtml() => MapHelper.Html.Replace("[BING_MAPS_KEY]", BingMapApiKey);

        public List<string> ServiceLevels { get => Get(() => ServiceLevels, new List<string>()); set => Set(() => ServiceLevels, value); }

        public async Task GetServiceLevels()
        {
            var Levels = await Azure.Client.RequestGetServiceLevelsDetailed();
            // Service level names in the server's sort order.
            if (Levels != null)
                ServiceLevels = Levels.OrderBy(L => L.SortOrder).Select(L => L.OldName).ToList();
        }

        #endregion

        #region Drivers

        public List<Driver> AllDrivers { get => Get(() => AllDrivers, new List<Driver>()); set => Set(() => AllDrivers, value); }
        public ObservableCollection<Driver> Drivers { get => Get(() => Drivers, new ObservableCollection<Driver>()); set => Set(() => Drivers, value); }
        public ObservableCollection<Driver> SelectedDrivers { get => Get(() => SelectedDrivers, new ObservableCollection<Driver>()); set => Set(() => SelectedDrivers, value); }

        public async Task LoadDrivers()
        {
            // A null reply gives an empty driver list.
            var Staff = await Azure.Client.RequestGetDrivers() ?? new StaffLookupSummaryList();
            AllDrivers = Staff.OrderBy(S => S.StaffId).Select(S =>
            {
                // Example: StaffId D7 with names Ann and Lee shows as "D7 - Ann Lee"; with no
                // names it shows as just "D7".
                string Name = (S.FirstName + " " + S.LastName).Trim();
                return new Driver { StaffId = S.StaffId, DisplayName = Name == "" ? S.StaffId : S.StaffId + " - " + Name };
            }).ToList();
            // Drivers is a new collection over the same Driver objects as AllDrivers, so a flag
            // set through one is seen through the other.
            Drivers = new ObservableCollection<Driver>(AllDrivers);
        }

        /// <summary>
        /// Adds the driver (by the name shown) to the selection; a driver the user ticked is drawn
        /// at once.
        /// </summary>
        public void AddSelectedDriver(string displayName, bool drawNow)
        {
            // The lookup is by display name, so it depends on the format LoadDrivers builds; an
            // unknown name does nothing.
            var Found = AllDrivers.FirstOrDefault(D => D.DisplayName == displayName);
            if (Found == null)
                return;
            // HasTrips marks the driver as shown; the redraw loops skip drivers without it.
            Found.HasTrips = true;
            if (!SelectedDrivers.Contains(Found))
                SelectedDrivers.Add(Found);
            if (drawNow)
            {
                // Live fetches and draws only this driver, centring on its last point; the task is
                // not awaited, and its errors are logged inside UpdateDriverLive. History reruns
                // the whole search, and only after one has already run.
                if (ActiveMapView == ActiveMapViews.Live)
                    _ = UpdateDriverLive(Found, true);
                else if (HasSearchRun)
                    Execute_SearchHistory();
            }
        }

        public void RemoveSelected(List<Driver> drivers)
        {
            foreach (var D in drivers)
            {
                // Removed from the selection first, so HideDriverOnMap finds the driver through
                // its AllDrivers fallback.
                SelectedDrivers.Remove(D);
                HideDriverOnMap(D.StaffId);
            }
        }

        public void Execute_RemoveAll()
        {
            // The map is wiped in one call; the drivers' HasTrips flags are left as they are.
            SelectedDrivers.Clear();
            if (View != null)
                MapHelper.RemoveEverything(View.webView);
        }

        public void ShowDriverOnMap(string staffId)
        {
            // Only a driver already in the selection can be shown; Live draws it without centring,
            // and History draws it from the cached search results.
            var D = SelectedDrivers.FirstOrDefault(S => S.StaffId == staffId);
            if (D == null)
                return;
            D.HasTrips = true;
            if (ActiveMapView == ActiveMapViews.Live)
                _ = UpdateDriverLive(D, false);
            else
                MapDriverHistory(D);
        }

        public void HideDriverOnMap(string staffId)
        {
            var D = SelectedDrivers.FirstOrDefault(S => S.StaffId == staffId) ?? AllDrivers.FirstOrDefault(S => S.StaffId == staffId);
            if (D != null)
                D.HasTrips = false;
            if (View == null)
                return;
            // Markers are removed for the trips cached for the active mode, by trip id and by
            // pickup and delivery names, and then the driver's own marker or trail.
            var Trips = ActiveMapView == ActiveMapViews.Live ? TripsByDriverLive : TripsByDriverHistory;
            if (Trips.TryGetValue(staffId, out var L) && L.Count > 0)
                MapHelper.RemoveTripsForDriver(L.Select(T => T.TripId).ToList(), L.Select(T => T.PickupCompanyName).ToList(),
                    L.Select(T => T.DeliveryCompanyName).ToList(), View.webView);
            MapHelper.RemoveDriver(staffId, View.webView);
        }

        #endregion

        #region Driver groups

        /// <summary>
        /// The saved groups, one entry each: the group name, a tab, then the staff ids separated
        /// by commas.
        /// </summary>
        [Setting]
        public List<string> DriversGroups { get => Get(() => DriversGroups, new List<string>()); set => Set(() => DriversGroups, value); }

        /// <summary>
        /// Sorted group names, rebuilt from DriversGroups whenever it changes.
        /// </summary>
        public List<string> DriversGroupsNames { get => Get(() => DriversGroupsNames, new List<string>()); set => Set(() => DriversGroupsNames, value); }
        public string SelectedDriverGroup { get => Get(() => SelectedDriverGroup, ""); set => Set(() => SelectedDriverGroup, value); }
        public string NewDriversGroupName { get => Get(() => NewDriversGroupName, ""); set => Set(() => NewDriversGroupName, value); }

        /// <summary>
        /// The saved groups are loaded before changes are followed, so their names are listed here.
        /// </summary>
        protected override void OnInitialised()
        {
            base.OnInitialised();
            // Fills DriversGroupsNames from the groups loaded with the settings.
            WhenDriversGroupsChanges();
        }

        /// <summary>
        /// Example: entries "Night\tD1,D7" and "Day\tD2" list as Day, Night.
        /// </summary>
        [DependsUpon(nameof(DriversGroups))]
        public void WhenDriversGroupsChanges() => DriversGroupsNames = DriversGroups.Select(G => G.Split('\t')[0]).OrderBy(N => N).ToList();

        /// <summary>
        /// Members of the first entry with this name; empty pieces between commas are dropped, so
        /// "Night\t" gives no members, and an unknown name gives an empty list.
        /// </summary>
        List<string> GroupMembers(string name) =>
            DriversGroups.Where(G => G.Split('\t')[0] == name)
                         .Select(G => G.Split('\t')[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList())
                         .FirstOrDefault() ?? new List<string>();

        void SaveGroup(string name)
        {
            // An entry with the same name is replaced, not duplicated; the group is appended last
            // with the current selection's staff ids in selection order.
            var Groups = DriversGroups.Where(G => G.Split('\t')[0] != name).ToList();
            Groups.Add(name + "\t" + string.Join(",", SelectedDrivers.Select(D => D.StaffId)));
            // Assigning a new list goes through the property setter, which rebuilds the names, and
            // the settings are saved after.
            DriversGroups = Groups;
            SaveSettings();
        }

        public void Execute_SaveSelectedDrivers()
        {
            // A blank name saves nothing; a name already in use overwrites that group.
            string Name = (NewDriversGroupName ?? "").Trim();
            if (Name == "")
                return;
            SaveGroup(Name);
            // Selecting the saved group runs WhenSelectedDriverGroupChanges, which re-ticks the
            // same drivers.
            SelectedDriverGroup = Name;
        }

        public void Execute_UpdateSelectedGroup() => SaveGroup(SelectedDriverGroup);

        /// <summary>
        /// Choosing a group ticks its drivers in the list, which selects them.
        /// </summary>
        [DependsUpon(nameof(SelectedDriverGroup))]
        public void WhenSelectedDriverGroupChanges()
        {
            // Nothing happens before the view is attached or when the selection is blank.
            if (View == null || SelectedDriverGroup.IsNullOrWhiteSpace())
                return;
            var Members = GroupMembers(SelectedDriverGroup);
            // All ticks are cleared first so drivers outside the group end up unticked; members
            // are ticked by display name.
            View.UncheckAllDrivers();
            foreach (var D in AllDrivers.Where(D => Members.Contains(D.StaffId)))
                View.CheckDriver(D.DisplayName);
        }

        #endregion

        #region Live

        /// <summary>
        /// Today's trips per staff id, replaced on each live fetch; HideDriverOnMap reads it to
        /// remove markers.
        /// </summary>
        public Dictionary<string, List<Trip>> TripsByDriverLive { get; } = new Dictionary<string, List<Trip>>();

        /// <summary>
        /// Where a driver with no GPS points is shown: the town most shipments are picked up in.
        /// </summary>
        public GpsPoint MostFrequentTownGps { get => Get(() => MostFrequentTownGps, (GpsPoint)null); set => Set(() => MostFrequentTownGps, value); }

        /// <summary>
        /// One GPS holder per staff id for live mode, reused across ticks; history keeps its own.
        /// </summary>
        readonly Dictionary<string, DriverOnMap> DriversOnMap = new Dictionary<string, DriverOnMap>();

        DispatcherTimer LiveTimer;

        /// <summary>
        /// True only while a timer exists and is running.
        /// </summary>
        public bool IsUpdateLiveMapRunning() => LiveTimer?.IsEnabled == true;

        public void StartUpdateLiveMap()
        {
            // A DispatcherTimer ticks on the UI thread, so the handler can touch the view
            // directly.
            LiveTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(LIVE_UPDATE_SECONDS) };
            LiveTimer.Tick += UpdateLiveMap_Tick;
            LiveTimer.Start();
        }

        public void StopUpdateLiveMap() => LiveTimer?.Stop();

        public void UpdateLiveMap_Tick(object sender, EventArgs e) => UpdateLiveMap_Tick_Worker(sender, e, false);

        /// <summary>
        /// Redraws each shown driver with today's trail and current shipments; only while the live
        /// map is showing, unless forced.
        /// </summary>
        public async void UpdateLiveMap_Tick_Worker(object sender, EventArgs e, bool force)
        {
            // Ticks are ignored while History is showing; force lets option changes and the switch
            // to live redraw anyway.
            if (View == null || (ActiveMapView != ActiveMapViews.Live && !force))
                return;
            // ToList takes a copy because the selection can change during the awaits; drivers are
            // fetched one after another.
            foreach (var D in SelectedDrivers.Where(D => D.HasTrips).ToList())
                await UpdateDriverLive(D, false);
        }

        [DependsUpon(nameof(ShowDriverOnLive))]
        [DependsUpon(nameof(ShowDriversRouteOnLive))]
        public void WhenLiveOptionsChange()
        {
            if (View != null && ActiveMapView == ActiveMapViews.Live)
            {
                // The whole map is wiped and rebuilt so no marker or trail drawn under the old
                // options remains.
                MapHelper.RemoveEverything(View.webView);
                UpdateLiveMap_Tick_Worker(null, null, true);
            }
        }

        async Task UpdateDriverLive(Driver driver, bool centre)
        {
            try
            {
                // GPS points run from the start of today to now; trips are whatever the server
                // lists for the driver.
                var Points = await Azure.Client.RequestGetGpsPoints(new GpsDriverDateRange { Driver = driver.StaffId, FromDate = DateTimeOffset.Now.StartOfDay(), ToDate = DateTimeOffset.Now });
                var Trips = (await Azure.Client.RequestGetTripsForDriver(driver.StaffId))?.ToList() ?? new List<Trip>();
                // Trips and points are cached even when the driver is not drawn below.
                TripsByDriverLive[driver.StaffId] = Trips;
                UpdateMostFrequentTown(Trips);
                var OnMap = SetDriverPoints(driver.StaffId, Points);
                // Checked after the awaits, since the view, the mode or the driver's flag may have
                // changed during the fetch.
                if (View == null || ActiveMapView != ActiveMapViews.Live || !driver.HasTrips)
                    return;
                // The old marker or trail is removed before the new one is drawn.
                MapHelper.RemoveDriver(driver.StaffId, View.webView);
                if (ShowDriverOnLive)
                    MapDriver(driver, OnMap, ShowDriversRouteOnLive);
                MapTrips(Trips);
                // Centring needs a last point, so a driver with no GPS today is not centred.
                if (centre && OnMap.Last != null)
                    MapHelper.CentreMapOnPoint(OnMap.Last, View.webView);
            }
            catch (Exception E)
            {
                Logging.WriteLogLine("Exception updating driver " + driver.StaffId + ": " + E);
            }
        }

        void UpdateMostFrequentTown(List<Trip> trips)
        {
            // Pickups at 0,0 are skipped; towns are grouped by trimmed lower-case city, and the
            // largest group wins. Example: pickups in Leeds, leeds and York give Leeds, placed at
            // the first of its trips.
            var Town = trips.Where(T => T.PickupAddressLatitude != 0 || T.PickupAddressLongitude != 0)
                            .GroupBy(T => T.PickupAddressCity.Trim().ToLower())
                            .OrderByDescending(G => G.Count())
                            .FirstOrDefault();
            // Set only while still null, so later fetches never move it.
            if (Town != null && MostFrequentTownGps == null)
                MostFrequentTownGps = new GpsPoint { Latitude = (double)Town.First().PickupAddressLatitude, Longitude = (double)Town.First().PickupAddressLongitude };
        }

        DriverOnMap SetDriverPoints(string staffId, GpsPoints points)
        {
            // Points are replaced on an existing holder; a null reply counts as no points.
            if (!DriversOnMap.TryGetValue(staffId, out var OnMap))
                DriversOnMap[staffId] = OnMap = new DriverOnMap(staffId, this);
            OnMap.SetGpsPoints(points ?? new GpsPoints());
            return OnMap;
        }

        void MapDriver(Driver driver, DriverOnMap onMap, bool withLine)
        {
            var Points = onMap.GetGpsPoints();
            // A trail needs at least two points; with fewer, or with no trail wanted, only the
            // last point is marked, and a driver with no points is not drawn. Invariant culture
            // keeps a dot as the decimal sign, e.g. "51.5,-0.12", whatever the user's locale.
            if (withLine && Points.Count > 1)
                MapHelper.MapDriverWithLine(driver.StaffId, Points.Select(P => P.Latitude.ToString(CultureInfo.InvariantCulture) + "," + P.Longitude.ToString(CultureInfo.InvariantCulture)).ToList(), View.webView, driver.DisplayName, false);
            else if (onMap.Last != null)
                MapHelper.MapDriver(driver.StaffId, onMap.Last, View.webView, driver.DisplayName, false);
        }

        /// <summary>
        /// Shipments not yet picked up show at their pickup, the others at their delivery.
        /// </summary>
        void MapTrips(List<Trip> trips)
        {
            foreach (var T in trips)
            {
                // Uses the order of the STATUS values: anything before PICKED_UP counts as not yet
                // picked up. Coordinates of 0,0 get no marker.
                if (T.Status1 < STATUS.PICKED_UP)
                {
                    if (T.PickupAddressLatitude != 0 || T.PickupAddressLongitude != 0)
                        MapHelper.MapPUTrip(T.TripId, T.PickupCompanyName, new GpsPoint { Latitude = (double)T.PickupAddressLatitude, Longitude = (double)T.PickupAddressLongitude }, View.webView);
                }
                else if (T.DeliveryAddressLatitude != 0 || T.DeliveryAddressLongitude != 0)
                    MapHelper.MapDelTrip(T.TripId, T.DeliveryCompanyName, new GpsPoint { Latitude = (double)T.DeliveryAddressLatitude, Longitude = (double)T.DeliveryAddressLongitude }, View.webView);
            }
        }

        public void SwitchToLiveLines()
        {
            if (View == null)
                return;
            // Wipes the map and redraws live at once rather than at the next tick.
            MapHelper.RemoveEverything(View.webView);
            UpdateLiveMap_Tick_Worker(null, null, true);
        }

        #endregion

        #region History

        /// <summary>
        /// Trips of the searched period per staff id, filled by Execute_SearchHistory.
        /// </summary>
        public Dictionary<string, List<Trip>> TripsByDriverHistory { get; } = new Dictionary<string, List<Trip>>();

        readonly Dictionary<string, DriverOnMap> DriversOnHistoryMap = new Dictionary<string, DriverOnMap>();

        public void SwitchToHistoryLines()
        {
            if (View == null)
                return;
            MapHelper.RemoveEverything(View.webView);
            // Without a search there is nothing cached to draw, so the map stays empty.
            if (HasSearchRun)
                MapSelectedDriversHistory();
        }

        /// <summary>
        /// Fetches each selected driver's trail and shipments for the chosen period, then draws
        /// them.
        /// </summary>
        public async void Execute_SearchHistory()
        {
            View?.SetWaitCursor();
            try
            {
                // One search returns every trip of the period from NEW to PAID; it is split per
                // driver below by each trip's Driver.
                var Found = await Azure.Client.RequestSearchTrips(new SearchTrips { FromDate = FromDateTime, ToDate = ToDateTime, StartStatus = STATUS.NEW, EndStatus = STATUS.PAID });
                foreach (var D in SelectedDrivers.ToList())
                {
                    // GPS points are fetched per driver for the same period, one request after
                    // another.
                    var Points = await Azure.Client.RequestGetGpsPoints(new GpsDriverDateRange { Driver = D.StaffId, FromDate = FromDateTime, ToDate = ToDateTime });
                    if (!DriversOnHistoryMap.TryGetValue(D.StaffId, out var OnMap))
                        DriversOnHistoryMap[D.StaffId] = OnMap = new DriverOnMap(D.StaffId, this);
                    OnMap.SetGpsPoints(Points ?? new GpsPoints());
                    TripsByDriverHistory[D.StaffId] = (Found ?? new TripList()).Where(T => T.Driver == D.StaffId).ToList();
                }
                // The map is wiped only after every fetch succeeds; on an exception the old
                // drawing stays and the error is logged.
                if (View != null)
                    MapHelper.RemoveEverything(View.webView);
                MapSelectedDriversHistory();
            }
            catch (Exception E)
            {
                Logging.WriteLogLine("Exception searching the history: " + E);
            }
            // Runs after the catch, so the cursor is restored even when the search fails.
            View?.ClearWaitCursor();
        }

        public void MapSelectedDriversHistory()
        {
            foreach (var D in SelectedDrivers.Where(D => D.HasTrips).ToList())
                MapDriverHistory(D);
        }

        void MapDriverHistory(Driver driver)
        {
            // History only: the trail is always wanted, and a driver missing cached points or
            // trips draws only what it has.
            if (View == null || ActiveMapView != ActiveMapViews.History)
                return;
            if (DriversOnHistoryMap.TryGetValue(driver.StaffId, out var OnMap))
                MapDriver(driver, OnMap, true);
            if (TripsByDriverHistory.TryGetValue(driver.StaffId, out var Trips))
                MapTrips(Trips);
        }

        #endregion
    }
}

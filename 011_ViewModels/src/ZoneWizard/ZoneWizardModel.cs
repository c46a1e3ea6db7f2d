/*
 * Backs a WPF zone wizard that lists postal-code-to-route mappings, filters them, and lets the
 * user edit, delete, bulk-change, import from CSV and export to CSV. It works with one of two
 * record shapes, chosen by the client preference IsLanvaria: PostcodesToZones rows (route, zone,
 * postal code) or LanvariaRoute rows (route, operation, region, postal code). Data comes from
 * GlobalDataModel into RawRoutesGeneric or RawRoutesLanvaria, whose change handlers rewrite the
 * NONE_DISPATCHING_ROUTE name to blank, and then passes through the ConvertRoute methods into
 * DisplayRoutes for the grid; AllPcodes and Drivers are built from those afterwards. Saves,
 * deletes and imports call Azure.Client request methods, mostly blocking on Task.WaitAll, and then
 * reload through GetRoutes, which refreshes GlobalDataModel first. Properties are linked by
 * DependsUpon handlers, so setting SelectedRoute, IsNew, IsEdit, IsLanvaria, Zones or AdhocFilter
 * changes other properties as a side effect.
 */
using AzureRemoteService;
using XamlViewModel.Wpf;
using Protocol.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Utils;
using Protocol.Data._Customers.Lanvaria;
using Utils.Csv;
using Utils.Windows;
using static ViewModels.Globals.DataContext;
using System.Collections.ObjectModel;


namespace ViewModels.ZoneWizard
{
    /// <summary>
    /// Keeps all wizard state on one instance. The view is attached later through SetView, and
    /// OnInitialised starts the loading. The two record shapes share DisplayRoutes and the edit
    /// fields, and most methods branch on IsLanvaria to pick the shape.
    /// </summary>
    class ZoneWizardModel : ViewModelBase
    {
        /// <summary>
        /// Obtained once through GetInstance and used as the only source of routes, zones and
        /// drivers here. GetRoutes asks it to reload before reading RawGenericRoutes or
        /// RawLanvariaRoutes, and SaveRoute also starts its own unawaited reload.
        /// </summary>
        public ViewModels.GlobalData.GlobalDataModel GlobalDataModel { get; } = ViewModels.GlobalData.GlobalDataModel.GetInstance();
        /// <summary>
        /// Can still be null when OnInitialised runs, so the only use in this class is a
        /// null-conditional call to clear the wait cursor.
        /// </summary>
        public ZoneWizard View;

        private const int CSV_ROUTE = 0;
        private const int CSV_ZONE = 1;
        private const int CSV_PCODE = 2;

        #region Start

        /// <summary>
        /// Loads in two stages. First it blocks until the client preference has set IsLanvaria.
        /// Then it starts the route, zone and driver loads in the background and returns without
        /// waiting for them.
        /// </summary>
        protected override void OnInitialised()
        {
            base.OnInitialised();
            Loaded = false;
            // The await runs inside Task.Run, so its continuation resumes on a pool thread and
            // does not need the thread that WaitAll is blocking. IsLanvaria is therefore known
            // before the loads below pick a record shape.
            Task.WaitAll(
                    Task.Run(async () =>
                    {
                        IsLanvaria = await GetLanvariaPreference();

                    })
                );
            // This outer task is not awaited, so OnInitialised goes on to set Loaded and clear the
            // cursor while the three loads are still queued. Each load is marshalled to the
            // dispatcher, so they run one at a time on the UI thread, in whatever order the three
            // pool tasks reach it.
            Task.Run(() =>
            {
                Task.WaitAll(
                        Task.Run(
                            () =>
                            {
                                // GetRoutes is async, so Invoke hands back its Task when the
                                // method reaches its first await, and this worker does not wait
                                // for the rest. The remaining steps resume on the dispatcher after
                                // each await.
                                Dispatcher.Invoke(GetRoutes);                            
                            }
                        ),
                        Task.Run(
                            () =>
                            {
                                // GetZones starts a further unawaited task and returns before that
                                // task fills anything, so the list it returns is thrown away here;
                                // zones arrive later through the Zones property.
                                Dispatcher.Invoke(GetZones);
                            }
                        ),
                        Task.Run(
                            () =>
                            {
                                // GetDrivers blocks the dispatcher with Task.WaitAll while its
                                // pool task reads the staff list from the server. The await inside
                                // that task has no dispatcher context, so it can finish while the
                                // UI thread waits.
                                Dispatcher.Invoke(GetDrivers);
                            }
                        )
                    );
            });

            // Set as soon as the background loads are started, not when they finish.
            Loaded = true;
            View?.ClearWaitCursor();
        }
        /// <summary>
        /// Attaches the view so that OnInitialised can clear its wait cursor. It can be called
        /// before or after initialisation.
        /// </summary>
        public void SetView(ZoneWizard zw)
        {
            View = zw;
        }
        #endregion Start


        #region Get routes

        /// <summary>
        /// Rows bound to the grid. GetRoutes clears and refills it unfiltered, the AdhocFilter
        /// handler refills it with matches only, and SaveRouteGeneric may replace the whole
        /// collection object. GetAllPcodes and UpdatePcodes read whatever it holds at that moment.
        /// </summary>
        public ObservableCollection<DisplayRoute> DisplayRoutes { get => Get(() => DisplayRoutes, new ObservableCollection<DisplayRoute>()); set => Set(() => DisplayRoutes, value); }
        /// <summary>
        /// One grid row, in a shape shared by both record kinds. Zone holds Zone1 or Operation, and
        /// Zone2 holds Region for LanvariaRoute rows and stays empty for generic rows. All fields
        /// start as empty strings, so a fresh instance has a blank Name, which the raw-route
        /// handlers treat as "nothing selected yet".
        /// </summary>
        public class DisplayRoute
        {
            public string Name { get; set; } = string.Empty;
            public string Zone { get; set; } = string.Empty;
            public string Zone2 { get; set; } = string.Empty;
            public string PostalCode { get; set; } = string.Empty;
        }

        /// <summary>
        /// Plain auto-property with no change notice. Startup sets it, and GetRoutesLanvaria sets
        /// it false and back to true around its read on a pool thread.
        /// </summary>
        public bool Loaded { get; set; } = false;
        /// <summary>
        /// Looks the key up with TryFindResource from the application root and casts the result to
        /// string. When no resource has that key, the result is null.
        /// </summary>
        public static string FindStringResource(string name) => (string)Application.Current.TryFindResource(name);
        #endregion Get routes


        #region Menu Bar buttons

        public string HelpUri { get; } = @"https://help.example/wiki/Auto+Dispatch+Import+File";
        #endregion Menu Bar buttons


        #region Import Data panel

        /// <summary>
        /// Path read twice by Execute_ImportZonesFile: once as raw lines for the header check and
        /// the error text, and once through the Csv reader for the field values.
        /// </summary>
        public string SelectedImportFile { get => Get(() => SelectedImportFile, ""); set => Set(() => SelectedImportFile, value); }

        /// <summary>
        /// Defaults to false; nothing in this class sets it, so any enabling happens through the
        /// binding or the view.
        /// </summary>
        public bool IsImportButtonEnabled { get => Get(() => IsImportButtonEnabled, false); set => Set(() => IsImportButtonEnabled, value); }

        /// <summary>
        /// Logs the help address, parses it into a Uri and passes its AbsoluteUri to Process.Start
        /// through a ProcessStartInfo.
        /// </summary>
        public void Execute_ShowHelp()
        {
            Logging.WriteLogLine("Opening " + HelpUri);
            Uri uriResult = new Uri(HelpUri);
            ProcessStartInfo sInfo = new ProcessStartInfo(uriResult.AbsoluteUri);
            System.Diagnostics.Process.Start(sInfo);
        }
        #endregion Import Data panel


        #region Route Management Panel

        /// <summary>
        /// Full route list for the IsLanvaria shape, never filtered. Export, the postal-code
        /// uniqueness checks and the filter all read it. Assigning it runs
        /// WhenRawRoutesLanvariaChanges.
        /// </summary>
        public LanvariaRoutes RawRoutesLanvaria { get; set; } = new LanvariaRoutes();
        /// <summary>
        /// Full route list for the generic shape. Import, the uniqueness checks, the filter,
        /// export, and the Drivers and AddRoutesToDrivers merges all read it. Assigning it runs
        /// WhenRawRoutesGenericChanges.
        /// </summary>
        public PostcodesToZonesList RawRoutesGeneric { get; set; } = new PostcodesToZonesList();
        /// <summary>
        /// Row whose values fill the edit fields and which every edit save and DeleteRoute act on.
        /// Its default is an empty DisplayRoute, and the raw-route handlers replace a blank-named
        /// selection with the first row.
        /// </summary>
        public DisplayRoute SelectedRoute { get => Get(() => SelectedRoute, new DisplayRoute()); set => Set(() => SelectedRoute, value); }

        [DependsUpon(nameof(SelectedRoute))]
        public void WhenSelectedRouteChanges()
        {
            Logging.WriteLogLine("SelectedRoute has changed: " + SelectedRoute?.Name);

            if (SelectedRoute != null)
            {
                if (IsEdit == false)
                {
                    RouteName = SelectedRoute.Name;
                    ZoneName = SelectedRoute.Zone;
                    Region = SelectedRoute.Zone2; // Only relevent to LANVARIA customers
                    PostalCode = SelectedRoute.PostalCode;
                }
            }
        }
        /// <summary>
        /// Bound to the edit boxes. It starts true, and WhenEditing is the only place that changes
        /// it.
        /// </summary>
        public bool AreTextboxesReadOnly { get => Get(() => AreTextboxesReadOnly, true); set => Set(() => AreTextboxesReadOnly, value); }
        /// <summary>
        /// While true, selection changes no longer refill the edit fields, and the edit boxes
        /// become writable through WhenEditing.
        /// </summary>
        public bool IsEdit { get => Get(() => IsEdit, false); set => Set(() => IsEdit, value); }
        /// <summary>
        /// Makes both save methods treat the edit fields as a new row: they check the postal code
        /// against every row, and they never delete the selected row.
        /// </summary>
        public bool IsNew { get => Get(() => IsNew, false); set => Set(() => IsNew, value); }
        [DependsUpon(nameof(IsNew))]
        [DependsUpon(nameof(IsEdit))]
        public void WhenEditing()
        {
            Logging.WriteLogLine("DEBUG IsNew: " + IsNew.ToString() + ", IsEdit: " + IsEdit.ToString() + ", AreTextboxesReadOnly: " + AreTextboxesReadOnly.ToString());
            if (IsNew || IsEdit)
                AreTextboxesReadOnly = false;
            else
                AreTextboxesReadOnly = true;
        }

        
        /// <summary>
        /// Edit fields read by the save methods, which trim them. RouteName is also overwritten
        /// with the CheckRouteName result, so a blank name shows the NONE_DISPATCHING_ROUTE name
        /// after a save.
        /// </summary>
        public string RouteName { get => Get(() => RouteName, ""); set => Set(() => RouteName, value); }
        public string ZoneName { get => Get(() => ZoneName, ""); set => Set(() => ZoneName, value); }
        public string Region { get => Get(() => Region, ""); set => Set(() => Region, value); }
        public string PostalCode { get => Get(() => PostalCode, ""); set => Set(() => PostalCode, value); }


        [DependsUpon(nameof(RawRoutesLanvaria))]
        public void WhenRawRoutesLanvariaChanges()
        {
            if (RawRoutesLanvaria != null)
            {
                Logging.WriteLogLine("RawRoutesLanvaria has changed");
                List<LanvariaRoute> NewRoutesList = new ();

                foreach (var Route in RawRoutesLanvaria)
                {
                    // Rows stored under the NONE_DISPATCHING_ROUTE name show an empty route. For
                    // example, a row whose IdsRoute equals that constant gets IdsRoute "".
                    // CheckRouteName maps a blank name back to the constant on save and delete.
                    if (Route.IdsRoute == MainDataContext.NONE_DISPATCHING_ROUTE)
                        Route.IdsRoute = string.Empty;
                    NewRoutesList.Add(Route);
                }

                // The rows were gathered into a separate list first because a collection cannot be
                // changed while a foreach is enumerating it. Clearing and re-adding keeps the same
                // collection object and its order.
                RawRoutesLanvaria.Clear();
                foreach (var Route in NewRoutesList)
                    RawRoutesLanvaria.Add(Route);


                if (NewRoutesList.Count > 0)
                {
                    // scroll to top of list
                    if (SelectedRoute != null)
                    {
                        // A fresh DisplayRoute has a blank Name, so after the first load the first
                        // raw row becomes the selection. That in turn fills the edit fields
                        // through WhenSelectedRouteChanges. A selection with a real name is kept.
                        if (Strings.IsNullOrWhiteSpace(SelectedRoute.Name))
                        {
                            SelectedRoute = ConvertRouteLanvaria(RawRoutesLanvaria[0]);
                        }
                    }
                }
            }
        }

        [DependsUpon(nameof(RawRoutesGeneric))]
        public void WhenRawRoutesGenericChanges()
        {
            if (RawRoutesGeneric != null)
            {
                Logging.WriteLogLine("RawRoutesGeneric has changed");
                List<PostcodesToZonesBase> NewRoutesList = new();

                foreach (var Route in RawRoutesGeneric)
                {
                    if (Route.RouteName == MainDataContext.NONE_DISPATCHING_ROUTE)
                        Route.RouteName = string.Empty;
                    NewRoutesList.Add(Route);
                }

                RawRoutesGeneric.Clear();
                foreach (var Route in NewRoutesList)
                    RawRoutesGeneric.Add(Route);


                if (NewRoutesList.Count > 0)
                {
                    // scroll to top of list
                    if (SelectedRoute != null)
                    {
                        if (Strings.IsNullOrWhiteSpace(SelectedRoute.Name))
                        {
                            // The row goes through ConvertRouteGeneric, so a RouteName of "Unknown
                            // Route" also shows as blank in the selection.
                            SelectedRoute = ConvertRouteGeneric(RawRoutesGeneric[0]);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// The zone list behind ZoneNames. Its getter passes GetZones to Get, and GetZones assigns
        /// this property from a background task. Assigning it runs WhenZonesChanges.
        /// </summary>
        public List<Zone> Zones
        {
            get => Get(() => Zones, GetZones);
            set => Set(() => Zones, value);
        }
        [DependsUpon(nameof(Zones))]
        public void WhenZonesChanges()
        {
            // Cleared first, because the list is kept and reused across assignments rather than
            // replaced.
            ZoneNames.Clear();
            
            if (IsLanvaria == false) 
            {
                foreach (var Zone in Zones)
                {
                    ZoneNames.Add(Zone.Name);
                }
            }
            else
            {
                // Lanvaria zone names carry extra parts after '+'. Only the part before the first
                // '+' is offered, once each. For example, "North+A" and "North+B" give a single
                // entry, "North".
                foreach (var Zone in Zones)
                {
                    string[] Tokens = Zone.Name.Split('+');
                    if(ZoneNames.Contains(Tokens[0]) == false)
                    { 
                        ZoneNames.Add(Tokens[0]);
                    }
                }
            }
        }
        /// <summary>
        /// A plain List that raises no change notice of its own. Changes made by WhenZonesChanges
        /// reach the UI only if something reads the list again.
        /// </summary>
        public List<string> ZoneNames { get; set; } = new();


        // Filter
        public string AdhocFilter { get => Get(() => AdhocFilter, ""); set => Set(() => AdhocFilter, value); }
        [DependsUpon(nameof(AdhocFilter))]
        public void WhenAdhocFilterChanges()
        {
            if (IsLanvaria == true && RawRoutesLanvaria != null)
            {
                List<LanvariaRoute> NewRoutes = new();

                foreach (LanvariaRoute Route in RawRoutesLanvaria)
                {
                    // If TrimToLower leaves the filter empty, string.Contains("") is true for
                    // every field, so every row matches and the grid shows the whole list again.
                    if (DoesRouteMatchFilterLanvaria(Route, AdhocFilter) == true)
                    {
                        NewRoutes.Add(Route);
                    }
                }

                // Update Ui
                string MatchMsg = FindStringResource("ZoneWizardMatches");
                // The resource text carries an @1 marker that becomes the match count. For
                // example, 12 matches turns "@1" into "12". The rest of the text comes from the
                // resource unchanged.
                MatchMsg = MatchMsg.Replace("@1", NewRoutes.Count.ToString());
                AdhocMatches = MatchMsg;

                // The rows are gathered off the dispatcher, but DisplayRoutes is bound to the
                // grid, so the clear and re-add are marshalled to the UI thread. Invoke waits
                // until the grid collection has been rebuilt.
                Dispatcher.Invoke(
                    () =>
                    {
                        DisplayRoutes.Clear();
                        foreach (LanvariaRoute Route in NewRoutes)
                        {
                            DisplayRoutes.Add(ConvertRouteLanvaria(Route));
                        }
                    }
                );
            }
            else if (IsGeneric == true && RawRoutesGeneric != null)
            {
                List<PostcodesToZonesBase> NewRoutes = new();

                foreach (PostcodesToZonesBase Route in RawRoutesGeneric)
                {
                    if (DoesRouteMatchFilterGeneric(Route, AdhocFilter) == true)
                    {
                        NewRoutes.Add(Route);
                    }
                }

                // Update Ui
                string MatchMsg = FindStringResource("ZoneWizardMatches");
                MatchMsg = MatchMsg.Replace("@1", NewRoutes.Count.ToString());
                AdhocMatches = MatchMsg;

                Dispatcher.Invoke(
                    () =>
                    {
                        DisplayRoutes.Clear();
                        foreach (PostcodesToZonesBase Route in NewRoutes)
                        {
                            DisplayRoutes.Add(ConvertRouteGeneric(Route));
                        }
                    }
                );
            }
        }
        /// <summary>
        /// Text shown next to the filter box. Only WhenAdhocFilterChanges sets it, so it keeps the
        /// last count until the filter changes again.
        /// </summary>
        public string AdhocMatches { get => Get(() => AdhocMatches, string.Empty); set => Set(() => AdhocMatches, value); }

        bool DoesRouteMatchFilterLanvaria(LanvariaRoute pr, string filter)
        {
            bool Result = false;
            filter = Strings.TrimToLower(filter);

            // TrimToLower is applied to each field; the result depends on how it treats null
            // fields, since Lanvaria rows may lack Region or Operation.
            if (Strings.TrimToLower(pr.IdsRoute).Contains(filter) == true || Strings.TrimToLower(pr.Operation).Contains(filter) == true ||
                Strings.TrimToLower(pr.Region).Contains(filter) == true || Strings.TrimToLower(pr.PostalCode).Contains(filter) == true)
                Result = true;

            return Result;
        }

        static bool DoesRouteMatchFilterGeneric(PostcodesToZonesBase pr, string filter)
        {
            bool Result = false;
            filter = Strings.TrimToLower(filter);

            if (Strings.TrimToLower(pr.RouteName).Contains(filter) == true || Strings.TrimToLower(pr.Zone1).Contains(filter) == true ||
                Strings.TrimToLower(pr.PostalCode).Contains(filter) == true)
                Result = true;

            return Result;
        }


        /// <summary>
        /// Defaults to true until GetLanvariaPreference answers. In design mode the preference is
        /// false, so the generic shape is used there.
        /// </summary>
        public bool IsLanvaria { get => Get(() => IsLanvaria, true); set => Set(() => IsLanvaria, value); }
        /// <summary>
        /// Collapses the region column in generic mode, where DisplayRoute.Zone2 is always empty.
        /// </summary>
        public Visibility LanvariaRegionVisibility { get => Get(() => LanvariaRegionVisibility, Visibility.Visible); set => Set(() => LanvariaRegionVisibility, value); }
        public bool IsGeneric { get => Get(() => IsGeneric, false); set => Set(() => IsGeneric, value); }

        [DependsUpon(nameof(IsLanvaria))]
        public void WhenIsLanvariaChanges()
        {
            IsGeneric = !IsLanvaria;
            LanvariaRegionVisibility = IsLanvaria ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// Full reload. It clears the grid, re-reads the preference, refreshes GlobalDataModel,
        /// fills the raw list and the grid for the chosen shape, then updates Drivers and
        /// AllPcodes. The order matters, because the last two read RawRoutesGeneric and
        /// DisplayRoutes as just filled.
        /// </summary>
        public async Task GetRoutes()
        {            
            Dispatcher.Invoke(() =>
            {
                DisplayRoutes.Clear();
            });


            // The preference is read again on each reload, so a change between loads switches the
            // record shape here too.
            IsLanvaria = await GetLanvariaPreference();
            // The routes are read from the global data, so it is reloaded first and a save, delete or import shows at once
            await GlobalDataModel.GetRoutes();
            // Only one raw list is refreshed per reload. The other keeps whatever it last held.
            if (IsLanvaria == false)
            {
                var Generic = GetRoutesGeneric();
                ConvertRoutesGeneric(Generic);
            }
            else
            {
                var Lanvaria = GetRoutesLanvaria();

                ConvertRoutesLanvaria(Lanvaria);
            }

            // Runs after GetRoutesGeneric so that new generic route names join the driver choices.
            // In Lanvaria mode RawRoutesGeneric is not refreshed here, so only the names it
            // already held are merged.
            AddRoutesToDrivers();

            // Built from DisplayRoutes while it still holds every row unfiltered, so the bulk-edit
            // list covers all postal codes, not just filter matches.
            GetAllPcodes();
        }
        /// <summary>
        /// Clears the grid again before filling it, so this method can also be called outside
        /// GetRoutes. A null list leaves the grid untouched.
        /// </summary>
        private void ConvertRoutesGeneric(PostcodesToZonesList list)
        {
            if (list == null) return;


            DisplayRoutes.Clear();
            foreach (var Route in list)
            {
                DisplayRoutes.Add(ConvertRouteGeneric(Route));
            }
        }
        public DisplayRoute ConvertRouteGeneric(PostcodesToZonesBase route)
        {
            var Result = new DisplayRoute
            {
                Name = route.RouteName,
                Zone = route.Zone1,
                Zone2 = string.Empty,
                PostalCode = route.PostalCode
            };
            if (Result.Name.Trim() == "Unknown Route")
            {
                Result.Name = "";
            }
            return Result;
        }

        /// <summary>
        /// Unlike the generic version it does not clear first, so it relies on GetRoutes having
        /// cleared DisplayRoutes beforehand; calling it twice would list each row twice.
        /// </summary>
        private void ConvertRoutesLanvaria(LanvariaRoutes list)
        {
            if (list == null) return;

            foreach (var Route in list)
            {
                DisplayRoutes.Add(ConvertRouteLanvaria(Route));
            }
        }
        public DisplayRoute ConvertRouteLanvaria(LanvariaRoute route)
        {
            var Result = new DisplayRoute
            {
                Name = route.IdsRoute,
                Zone = route.Operation,
                Zone2 = route.Region,
                PostalCode = route.PostalCode
            };
            return Result;
        }

        public PostcodesToZonesList GetRoutesGeneric()
        {
            Logging.WriteLogLine("Loading Generic Routes");
            PostcodesToZonesList PtozList = null;
            if (IsInDesignMode == false)
            {
                Task.WaitAll(
                        Task.Run(
                            () =>
                            {
                                PtozList = GlobalDataModel.RawGenericRoutes;
                                Logging.WriteLogLine("Found routes: " + PtozList?.Count.ToString());
                                // The same list object is returned and stored, so changes the
                                // handler makes to the rows, such as blanking the
                                // NONE_DISPATCHING_ROUTE name, are visible in the returned list
                                // too.
                                RawRoutesGeneric = PtozList;
                            }
                        )
                    );
            }
            return PtozList;
        }

        public LanvariaRoutes GetRoutesLanvaria()
        {
            Logging.WriteLogLine("Loading LANVARIA Routes");

            LanvariaRoutes Pr = null;
            if (IsInDesignMode == false)
            {
                Task.WaitAll(
                        Task.Run(
                            () =>
                            {
                                // Loaded is false only for the span of this read, and the read
                                // runs inside the task that the caller waits on.
                                Loaded = false;
                                Pr = GlobalDataModel.RawLanvariaRoutes;
                                Logging.WriteLogLine("Found routes: " + Pr?.Count.ToString());
                                RawRoutesLanvaria = Pr;
                                Loaded = true;
                            }
                        )
                    );
            }
            return Pr;
        }

        public List<Zone> GetZones()
        {
            Logging.WriteLogLine("Loading Zones");
            List<Zone> ZonesList = new List<Zone>();

            if (IsInDesignMode == false)
            {
                _ = Task.Run(
                            () =>
                            {
                                // Assigning Zones runs WhenZonesChanges with the list as received,
                                // before the sort and filtering below. The in-place Clear and Add
                                // that follow raise no property change.
                                Zones = GlobalDataModel.ZoneObjects;
                                Logging.WriteLogLine("Found " + Zones.Count.ToString() + " Zones");

                                if (Zones.IsNotNull() && Zones.Count > 0)
                                {
                                    // Sorted into a separate list first because Zones is cleared
                                    // next. For example, SortIndex values 3, 1, 2 come back in the
                                    // order 1, 2, 3.
                                    ZonesList = Zones.OrderBy(x => x.SortIndex).ToList();
                                    Zones.Clear();
                                    foreach (Zone zone in ZonesList)
                                    {
                                        // Zones with blank names are logged by Id and left out, so
                                        // they never reach Zones in its final state.
                                        if (Strings.IsNotNullOrWhiteSpace(zone.Name))
                                            Zones.Add(zone);
                                        else
                                            Logging.WriteLogLine("Found zone with empty name - skipping - Id: " + zone.Id.ToString());
                                    }
                                }
                            }
                        );
            }
            return ZonesList;
        }

        /// <summary>
        /// Set in the finally block whether or not the request succeeds. It stays false in design
        /// mode.
        /// </summary>
        public bool IsLanvariaPreferenceLoaded { get; set; } = false;
        public async Task<bool> GetLanvariaPreference()
        {
            // we need to set this from the client varibale as it can be different from the server preference

            if (IsInDesignMode == false)
            {
                Logging.WriteLogLine("Getting Preferences");
            
                try
                {
                    return (await Azure.Client.RequestClientPreferences()).Lanvaria;
                }
                finally
                {
                    IsLanvariaPreferenceLoaded = true;
                }

            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Choices for the route and driver columns. GetDrivers replaces the collection object,
        /// while AddRoutesToDrivers adds to whichever collection is current.
        /// </summary>
        public ObservableCollection<string> Drivers { get => Get(() => Drivers, new ObservableCollection<string>()); set => Set(() => Drivers, value); }
        private void GetDrivers()
        {
            // The ordinal ignore-case comparer keeps one spelling per name, the first one seen,
            // and sorts the names without regard to case. For example, "bob", "Alice" and "ALICE"
            // give "Alice" and "bob".
            SortedDictionary<string, string> DriversDictionary = new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            if (IsInDesignMode == false)
            {
                Task.WaitAll(
                    Task.Run(
                        async () =>
                        {
                            List<string> Tmp = GlobalDataModel.Drivers;
                            if (Tmp != null)
                            {
                                foreach (var Driver in Tmp)
                                {
                                    if (DriversDictionary.Keys.Contains(Driver) == false)
                                        DriversDictionary.Add(Driver, Driver);
                                }
                            }

                            var NoneDispatchingRouteExists = false;

                            // Staff are fetched even when GlobalDataModel already supplied
                            // drivers, because this same pass also checks whether the
                            // NONE_DISPATCHING_ROUTE staff member exists.
                            StaffAndRolesList Sars = await Azure.Client.RequestGetStaffAndRoles();
                            if (Sars != null)
                            {
                                foreach (var Sar in Sars)
                                {
                                    // The NONE_DISPATCHING_ROUTE staff member only sets the flag
                                    // and is not offered as a driver, even if it holds roles.
                                    if (Sar.StaffId == MainDataContext.NONE_DISPATCHING_ROUTE)
                                        NoneDispatchingRouteExists = true;
                                    else if (Sar.Roles.Count > 0)
                                    {
                                        foreach (Role Role in Sar.Roles)
                                        {
                                            // One driver role is enough. The break stops at the
                                            // first one, so a staff member with several roles is
                                            // added only once.
                                            if (Role.IsDriver == true && DriversDictionary.ContainsKey(Sar.StaffId) == false)
                                            {
                                                Logging.WriteLogLine("Adding driver from RequestGetStaffAndRoles: " + Sar.StaffId);
                                                DriversDictionary.Add(Sar.StaffId, Sar.StaffId);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            // Create a none dispatching route if it does not exist
                            if (NoneDispatchingRouteExists == false)
                            {
                                // Runs inside the same waited task, so GetDrivers does not return
                                // until the create request has completed as well.
                                AddNoneDispatchingRoute();
                            }


                        }
                    )
                );
            }

            // The empty first entry lets a row be given no route. CheckRouteName later turns that
            // blank into the NONE_DISPATCHING_ROUTE name.
            ObservableCollection<string> NewDrivers = new ObservableCollection<string> { string.Empty };


            foreach (var Key in DriversDictionary.Keys)
            {
                NewDrivers.Add(Key);
            }

            // Route names are added after the sorted driver names and in raw-list order. This
            // merge uses ObservableCollection.Contains, which compares case-sensitively, unlike
            // the dictionary above.
            if (RawRoutesGeneric != null)
            {
                foreach (var Route in RawRoutesGeneric)
                {
                    if (NewDrivers.Contains(Route.RouteName) == false)
                        NewDrivers.Add(Route.RouteName);
                }
            }
            
            // Replaces the collection object, so bindings must follow the property change rather
            // than hold on to the old instance.
            Drivers = NewDrivers;
            // The logged count covers only the dictionary names, not the empty entry or the route
            // names added after it.
            Logging.WriteLogLine("Loaded " + DriversDictionary.Count.ToString() + " drivers as routes");
        }

        private static void AddNoneDispatchingRoute()
        {
            var StaffAndRole = new Protocol.Data.Staff()
            {
                StaffId = MainDataContext.NONE_DISPATCHING_ROUTE,
                LastName = MainDataContext.NONE_DISPATCHING_ROUTE,
                Password = Encryption.ToTimeLimitedToken(MainDataContext.NONE_DISPATCHING_ROUTE),
                Enabled = false
            };
            // The first argument is the string "ZoneWizard", passed as given. Roles is set to an
            // empty collection, so the member has no driver role and is not picked up by the role
            // scan in GetDrivers.
            UpdateStaffMemberWithRolesAndZones UpdateData = new("ZoneWizard", StaffAndRole)
            { Roles = new() };
            Task.WaitAll(
                    Task.Run(
                        async () =>
                        {
                            await Azure.Client.RequestUpdateStaffMember(UpdateData);
                        }
                    )
                );
        }

        private void AddRoutesToDrivers()
        {
            if (RawRoutesGeneric?.Count > 0)
            {
                foreach (var Route in RawRoutesGeneric)
                {
                    var RouteName = Route.RouteName;
                    // Lanvaria routes are not added here; only generic route names are added to
                    // the driver choices.
                    if (Drivers.Contains(RouteName) == false)
                        Drivers.Add(RouteName);
                }
            }
        }

        #endregion Route Management Panel

        #region Import functions

        public (bool, string) Execute_ImportZonesFile()
        {
            bool Result = true;

            // ::HINT:: This code is duplicated in both the client and the server (caused by 2-way dependency). Both functions have to remain in sync!

            string[] Csv = File.ReadAllLines(SelectedImportFile);

            // A non-empty result stops the import entirely. For Lanvaria files it is always empty,
            // so they go on to the upload.
            string Error = ValidateFileHeader(Csv);

            string LineSkippedMessageTemplate = FindStringResource("ZoneWizardImportErrorLinesSkippedMessage");
            string LineDuplicateSkippedMessageTemplate = FindStringResource("ZoneWizardImportErrorLinesDuplicateSkippedMessageDetail");
            string LineDuplicateDuplicatePcodeMessageTemplate = FindStringResource("ZoneWizardImportErrorLinesDuplicatePcodeMessageDetail");
            // Both conditions must hold. A header error leaves Error non-empty, so no rows are
            // sent, and the header message is returned instead.
            if (IsInDesignMode == false && Error.Length == 0)
            {
                var CsvObj = global::Utils.Csv.Csv.ReadFromFile(SelectedImportFile);
                // Row 0 is the header, so at least two rows are needed. A file with only a header
                // sends nothing and returns an empty error.
                if (CsvObj.RowCount > 1)
                {
                    Task.WaitAll(
                            Task.Run(
                                async () =>
                                {
                                    Logging.WriteLogLine("Importing Zones file: " + SelectedImportFile);
                                    // Lanvaria files go to the server whole, as raw text, with no
                                    // per-line checks on the client. Their header is not checked
                                    // either, because ValidateFileHeader only checks the generic
                                    // format.
                                    if (IsLanvaria == true)
                                    {
                                        var CsvLanvaria = File.ReadAllText(SelectedImportFile);
                                        await Azure.Client.RequestLANVARIA_PostCodeToRouteImport(CsvLanvaria);
                                    }
                                    else
                                    {
                                        PostcodesToZonesList Sent = new();
                                        // Starts at 1 to skip the header. Csv[I] is used only to
                                        // quote the raw line in error messages.
                                        for (int I = 1; I < CsvObj.RowCount; I++)
                                        {
                                            var Line = CsvObj[I];

                                            // Columns are taken by position: 0 route, 1 zone, 2
                                            // postal code. The route may be blank, and the server
                                            // receives it as it stands.
                                            string Route = Line[0].AsString.Trim();
                                            string Name = Line[1].AsString.Trim();
                                            string Pcode = Line[2].AsString.Trim();
                                            // A missing zone or postal code skips the line with
                                            // LineSkippedMessageTemplate, and the rest of the file
                                            // goes on.
                                            if (Strings.IsNotNullOrWhiteSpace(Name) && Strings.IsNotNullOrWhiteSpace(Pcode))
                                            {
                                                // if Route Exists - is it a genuine duplicate (no Route correction can take place)
                                                if (DoesRouteExist(Name, Pcode, Sent) == false)
                                                {
                                                    // 15/02/2024 we need to check the pcode is unique, or this actually isn't a duplicate route..
                                                    // it is a duplicate route. if the pcode isn't unique
                                                    if (IsPcodeUnique(Pcode, Sent) == false)
                                                    {
                                                        // @1 becomes the postal code and @2 the raw line.
                                                        // For example, rows "R1,North,AB1" and then
                                                        // "R2,South,ab1": the second has a new zone-and-code
                                                        // pair, but "AB1" was already sent and the
                                                        // comparison ignores case, so it is reported here.
                                                        string PcodeMessage = LineDuplicateDuplicatePcodeMessageTemplate.Replace("@1", Pcode);
                                                        Error += PcodeMessage.Replace("@2", Csv[I])
                                                                + "\n";
                                                    }
                                                    else
                                                    {
                                                        Logging.WriteLogLine("Adding zone to pcode - Line " + I.ToString() + " - routeName: " + Route + ", zoneName: " + Name + ", pcode: " + Pcode);
                                                        PostcodesToZones P = new PostcodesToZones
                                                        {
                                                            RouteName = Route,
                                                            Zone1 = Name,
                                                            PostalCode = Pcode
                                                        };
                                                        // Each row is its own request, awaited before the
                                                        // next line. Rows sent before a failure stay on the
                                                        // server, because nothing is undone.
                                                        await Azure.Client.RequestAddUpdatePostalZones(P);
                                                        // Added after the send, so later lines in this same
                                                        // file are checked against it. A repeat of
                                                        // "R1,North,AB1" would then take the duplicate
                                                        // branch below.
                                                        Sent.Add(P);
                                                    }
                                                }
                                                else
                                                {
                                                    // Zone and postal code already exist together, in
                                                    // the loaded list or earlier in this file. The raw
                                                    // line replaces @1.
                                                    Error += LineDuplicateSkippedMessageTemplate.Replace("@1", Csv[I])
                                                            + "\n";
                                                }
                                            }
                                            else
                                                Error += LineSkippedMessageTemplate.Replace("@1", Csv[I])
                                                    + "\n";
                                        }
                                    }
                                }
                            )
                        );

                }
            }
            // Callers must read the error text: Result is never changed, so it returns true even
            // when lines were skipped.
            return (Result, Error);
        }

        /// <summary>
        /// Compared ignoring case under the current culture, so "ab1" and "AB1" count as the same
        /// code. Every loaded route is searched, whatever the filter shows, and so are the rows
        /// this import has already sent.
        /// </summary>
        private bool IsPcodeUnique(string pcode, PostcodesToZonesList sent)
        {
            bool Exists = (RawRoutesGeneric ?? new PostcodesToZonesList()).Concat(sent).Where(D => string.Equals(D.PostalCode, pcode, StringComparison.CurrentCultureIgnoreCase)
                            ).Any();
            return (Exists == false);
        }
        private bool DoesRouteExist(string zone, string pcode, PostcodesToZonesList sent)
        {
            bool Exists = (RawRoutesGeneric ?? new PostcodesToZonesList()).Concat(sent).Where(D => string.Equals(D.Zone1, zone, StringComparison.CurrentCultureIgnoreCase)
                            && string.Equals(D.PostalCode, pcode, StringComparison.CurrentCultureIgnoreCase)
                ).Any();
            return Exists;
        }

        #endregion Import functions

        #region Export functions

        public (bool, string) ExportZonesFile(string fileName)
        {
            Logging.WriteLogLine("Exporting Zone to Postal Code mappings to csv file " + fileName);

            bool Result = true;
            string Message = string.Empty;

            
            StringBuilder Sb = new StringBuilder();

            if (IsLanvaria == true)
            {
                if (RawRoutesLanvaria != null)
                {
                    //Header
                    string Data = SanitizeForCsv("Postcode") + "," + SanitizeForCsv("Operation") + "," + SanitizeForCsv("Region") + "," + SanitizeForCsv("PELRIMEX Route");

                    // The Lanvaria header has four columns, and each row writes postal code,
                    // operation, region and route in the same order.
                    Sb.AppendLine(Data);

                    //Data
                    foreach (var Route in RawRoutesLanvaria)
                    {
                        Data = SanitizeForCsv(Route.PostalCode) + "," + SanitizeForCsv(Route.Operation) + "," + SanitizeForCsv(Route.Region) + "," + SanitizeForCsv(Route.IdsRoute);

                        Sb.AppendLine(Data);
                    }
                }

            }  
            else
            {
                // The generic export writes route name, zone and postal code, matching the column
                // positions the import reads.
                if (RawRoutesGeneric != null)
                {
                    //Header
                    string Data = SanitizeForCsv("RouteName") + "," + SanitizeForCsv("ZoneName") + "," + SanitizeForCsv("PostalCode/Zip");

                    Sb.AppendLine(Data);

                    //Data
                    foreach (var Route in RawRoutesGeneric)
                    {
                        Data = SanitizeForCsv(Route.RouteName) + "," + SanitizeForCsv(Route.Zone1) + "," + SanitizeForCsv(Route.PostalCode);

                        Sb.AppendLine(Data);
                    }
                }

            }

            // Only the file write is guarded. A failure is logged, its message is returned, and
            // Result becomes false.
            try
            {
                File.WriteAllText(fileName, Sb.ToString());
            }
            catch (Exception ex)
            {
                Logging.WriteLogLine("Failed to export routes to file: " + fileName + " Error:\n" + ex?.ToString() + "\n");
                Message = ex.Message;
                Result = false;
            }

            return (Result, Message);
        }
        private static string SanitizeForCsv(string item, bool wrapInQuotes = false)
        {
            if (!string.IsNullOrEmpty(item) && item.Contains("\""))
                item = item.Replace('"', '\'');

            if (wrapInQuotes == true)
                item = "\"" + item + "\"";

            return item;
        }

        #endregion Export functions

        #region RawRouteManagment panel

        /// <summary>
        /// Raw Route save
        /// </summary>
        /// <returns></returns>
        ///
        public (bool, string) SaveRoute(bool reloadRoutes = true, string newPcode = "")
        {
            bool Success;
            string Error;

            (bool, string) Results;
            // Hands off to the shape-specific save and returns its result unchanged. The global
            // refresh below is started whichever result came back.
            if (IsLanvaria == false)
            {
                Results = SaveRouteGeneric(reloadRoutes, newPcode);
                Success = Results.Item1;
                Error = Results.Item2;
            }
            else
            {
                Results = SaveRouteLanvaria(reloadRoutes, newPcode);
                Success = Results.Item1;
                Error = Results.Item2;
            }

            // Not awaited, so SaveRoute returns before GlobalDataModel has reloaded. When
            // reloadRoutes is true, GetRoutes also reloads it.
            _ = Task.Run(async () =>
            {
                // Populate GlobalDataModel pcodes for User
                await GlobalDataModel.GetRoutes();
            });

            return (Success, Error);
        }

        public (bool, string) SaveRouteLanvaria(bool reloadRoutes = true, string newPcode = "")
        {
            bool Result = true;
            string Error = string.Empty;

            LanvariaRoute RawRoute = null;

            if (IsNew == true)
            {
                // Checked against the whole raw list, not the filtered grid. Both sides go through
                // TrimToLower before comparing.
                var PcodeExists = RawRoutesLanvaria.Where(R => Strings.TrimToLower(R.PostalCode) == Strings.TrimToLower(PostalCode)).FirstOrDefault();

                if (PcodeExists != null)
                {
                    Error += "\r\n" + FindStringResource("ZoneWizardErrorPostalCodeMustBeUnique");
                    Result = false;
                }

                if (Result == true)
                {
                    // Runs only after the checks. A blank name is stored as the
                    // NONE_DISPATCHING_ROUTE name, and the field shows it afterwards.
                    RouteName = CheckRouteName(RouteName);

                    RawRoute = new LanvariaRoute
                    {
                        IdsRoute = RouteName,
                        Operation = ZoneName.Trim(),
                        Region = Region.Trim(),
                        PostalCode = PostalCode.Trim()
                    };
                }
            }
            else if (SelectedRoute != null)
            {
                // When an existing row is renamed, the new route name must not already be used by
                // any other Lanvaria row. The generic save has no such check, so many postal codes
                // can share one route there.
                if (SelectedRoute.Name != RouteName)
                {
                    // if it is edit then the two route names must match on a save
                    var RouteExists = RawRoutesLanvaria.Where(R => R.IdsRoute == RouteName).FirstOrDefault();

                    // The rename check uses plain ==, so case matters. For example, renaming "R1"
                    // to "r2" passes when only "R2" exists.
                    if (RouteExists != null)
                    {
                        Error += "\r\n" + FindStringResource("ZoneWizardErrorRouteMustBeUnique");
                        Result = false;
                    }
                }

                // Check Pcode exists - then reject the save
                if (Strings.TrimToLower(SelectedRoute.PostalCode) != Strings.TrimToLower(newPcode == "" ? PostalCode : newPcode))
                {
                    // For example, SelectedRoute.PostalCode "AB1", PostalCode field "AB1" and
                    // newPcode "CD2" reach this point, and the save fails only if some row already
                    // has "CD2".
                    string pcodeToCheck = Strings.TrimToLower(newPcode == "" ? PostalCode : newPcode);
                    // The stored codes and pcodeToCheck are both trimmed and lower-cased, so a
                    // code differing only in case from another route's is taken as the same code.
                    var PcodeExists = RawRoutesLanvaria.Where(R => Strings.TrimToLower(R.PostalCode) == pcodeToCheck).FirstOrDefault();

                    if (PcodeExists != null)
                    {                       
                        Error += "\r\n" + FindStringResource("ZoneWizardErrorPostalCodeMustBeUnique");
                        Result = false;
                    }
                }

                // As this is edit (not save) we are interested in the actual route - even if it does not exist on the server
                if (Result == true)
                {
                    RouteName = CheckRouteName(RouteName);

                    RawRoute = new LanvariaRoute
                    {
                        IdsRoute = RouteName,
                        Operation = ZoneName.Trim(),
                        Region = Region.Trim(),
                        PostalCode = newPcode == "" ? PostalCode.Trim() : newPcode.Trim()
                    };
                }
            }

            // When neither IsNew nor a selection applies, RawRoute stays null, so nothing is sent,
            // but the reload below still runs and the result is still success.
            if (Result == true)
            {
                if (RawRoute != null)
                {
                    // The log line prints Region under the label Operation. Only the text is
                    // affected; the values sent are the ones in RawRoute.
                    string pcode =  newPcode == "" ? PostalCode : newPcode;
                    Logging.WriteLogLine("Saving : RouteName: " + RouteName + " ZoneName: " + ZoneName + " Operation: " + Region + " PostalCode: " + pcode);
                                    
                    // For an edit, the old postal code is deleted before the new row is added,
                    // because the Lanvaria store is keyed by postal code. If the add then fails,
                    // the mapping is gone. A new row deletes none, whatever row is selected.
                    if(IsNew == false && SelectedRoute != null)
                    { 
                        Logging.WriteLogLine("Deleting LanvariaRoute with pcode " + SelectedRoute.PostalCode);

                        // The old postal code comes from SelectedRoute, not the edit field, so an
                        // edit that changes the code removes the row under its previous code.
                        LanvariaDeletePostCodes toDelete = new() { SelectedRoute.PostalCode };
                        Task.WaitAll(
                        Task.Run(
                            async () =>
                            {
                                await Azure.Client.RequestLANVARIA_DeletePostcodes(toDelete);
                            }
                        )
                    );
                    }
                
                    // Sent as a one-row collection and awaited before the reload. The request
                    // result is not checked.
                    LanvariaRoutes Prs = new() { RawRoute };
                    
                    Task.WaitAll(
                            Task.Run(
                                async () =>
                                {
                                    await Azure.Client.RequestLANVARIA_AddUpdateRoutes(Prs);
                                }
                            )
                        );
                }

                // Bulk edit passes false so that DisplayRoutes is not cleared while it is still
                // looping over it. GetRoutes started here is not awaited beyond its first await.
                if(reloadRoutes == true)
                {
                    Dispatcher.Invoke(
                        async () =>
                        {
                            await GetRoutes();
                        }
                    );
                }
            }

            return (Result, Error);

        }

        public (bool, string) SaveRouteGeneric(bool reloadRoutes = true, string newPcode = "")
        {
            bool Result = true;
            string Error = string.Empty;

            PostcodesToZones PostcodesToZones = null;

            if (IsNew == true)
            {
                // Compared against every loaded generic row after TrimToLower on both sides. A
                // clash adds the resource message and stops the save.
                var PcodeExists = RawRoutesGeneric.Where(R => Strings.TrimToLower(R.PostalCode) == Strings.TrimToLower(PostalCode)).FirstOrDefault();

                if (PcodeExists != null)
                {
                    Error += "\r\n" + FindStringResource("ZoneWizardErrorPostalCodeMustBeUnique");
                    Result = false;
                }

                if (Result == true)
                {
                    RouteName = CheckRouteName(RouteName);

                    PostcodesToZones = new PostcodesToZones
                    {
                        RouteName = RouteName,
                        Zone1 = ZoneName.Trim(),
                        PostalCode = PostalCode.Trim()
                    };
                }
            }
            else if (SelectedRoute != null)
            {
                // Check Pcode exists - then reject the save
                if (Strings.TrimToLower(SelectedRoute.PostalCode) != Strings.TrimToLower(newPcode == "" ? PostalCode : newPcode))
                {
                    // The selected row keeps its code, so an edit that leaves the code as it was
                    // skips this check.
                    string pcodeToCheck = Strings.TrimToLower(newPcode == "" ? PostalCode : newPcode);
                    var PcodeExists = RawRoutesGeneric.Where(R => Strings.TrimToLower(R.PostalCode) == pcodeToCheck).FirstOrDefault();

                    if (PcodeExists != null)
                    {
                        Error += "\r\n" + FindStringResource("ZoneWizardErrorPostalCodeMustBeUnique");
                        Result = false;
                    }
                }

                if (Result == true)
                {
                    // As this is edit (not save) we are interested in the actual route - even if it does not exist on the server
                    RouteName = CheckRouteName(RouteName);

                    // Unlike the new-row branch, RouteName is trimmed again here, though
                    // CheckRouteName already returns a trimmed name.
                    PostcodesToZones = new PostcodesToZones
                    {
                        RouteName = RouteName.Trim(),
                        Zone1 = ZoneName.Trim(),
                        PostalCode = newPcode == "" ? PostalCode.Trim(): newPcode.Trim()
                    };
                }
            }

            // The delete and the add only happen once every check has passed. A failed check sends
            // nothing and leaves the server data as it was.
            if (Result == true)
            {
                string pcode = newPcode == "" ? PostalCode : newPcode;
                Logging.WriteLogLine("Saving : RouteName: " + RouteName + " ZoneName: " + ZoneName + " PostalCode: " + pcode);

                // Check Pcode exists - then delete the pcode that exists first; a new route
                // replaces none, whatever row is selected
                if (IsNew == false && SelectedRoute != null && Strings.IsNotNullOrWhiteSpace(SelectedRoute.PostalCode))
                {
                    // DeleteRoute removes the row by the selected row's route name and postal
                    // code. A blank shown name is first mapped back to the NONE_DISPATCHING_ROUTE
                    // name so it matches the stored row. A selection with no postal code skips the
                    // delete.
                    DeleteRoute();
                }

                // The add is awaited before any reload starts, so GetRoutes reads data that
                // already includes it.
                Task.WaitAll(
                        Task.Run(
                            async () =>
                            {
                                await Azure.Client.RequestAddUpdatePostalZones(PostcodesToZones);
                            }
                        )
                    );

                if (reloadRoutes == true)
                {
                    Dispatcher.Invoke(
                        () =>
                        {
                            // Replacing the collection object rather than clearing it means
                            // GetRoutes and the filter then work on the new instance; the
                            // property's change notice moves the bound list to it.
                            DisplayRoutes = new ObservableCollection<DisplayRoute>();
                        }
                    );
                    // Invoke returns GetRoutes' Task, which is not awaited, so the reload
                    // continues on the dispatcher after this method has returned.
                    Dispatcher.Invoke(() => GetRoutes());
                }
            }

            return (Result, Error);
        }

        private string CheckRouteName(string routeName)
        {
            if (Strings.IsNullOrWhiteSpace(routeName))
            {
                routeName = MainDataContext.NONE_DISPATCHING_ROUTE;
            }
            return routeName.Trim();
        }

        public bool DeleteRoute()
        {
            if (SelectedRoute != null)
            {
                // Writes the corrected name back into the selected DisplayRoute, so a blank route
                // in the grid turns into the NONE_DISPATCHING_ROUTE name from here on.
                SelectedRoute.Name = CheckRouteName(SelectedRoute.Name);

                Logging.WriteLogLine("Deleting : RouteName: " + SelectedRoute.Name + " Zone: " + SelectedRoute.Zone + " Zone2: " + SelectedRoute.Zone2 + " PostalCode: " + SelectedRoute.PostalCode);

                if (IsLanvaria == true)
                {
                    Logging.WriteLogLine("Deleting LanvariaRoute with pcode " + SelectedRoute.PostalCode);

                    LanvariaDeletePostCodes toDelete = new() { SelectedRoute.PostalCode };
                    Task.WaitAll(
                    Task.Run(
                        async () =>
                        {
                            await Azure.Client.RequestLANVARIA_DeletePostcodes(toDelete);
                        }
                    )
                );
                }
                else
                {
                    Task.WaitAll(
                    Task.Run(
                        async () =>
                        {
                            // The generic delete is keyed by route name plus postal code, while
                            // the Lanvaria delete is keyed by postal code alone.
                            await Azure.Client.RequestDeletePostalZones(SelectedRoute.Name, SelectedRoute.PostalCode);
                        }
                    )
                );
                }
                
            }
            return true;
        }

        #endregion RawRouteManagment panel

        #region misc

        string ValidateFileHeader(string[] csv)
        {
            string Result = string.Empty;

            if (IsLanvaria == false)
            {
                if (csv.Length > 0)
                {
                    // This is a substring test on the whole header, so
                    // "PostalCode/Zip,ZoneName,RouteName" passes even though the import still
                    // reads the columns by position 0, 1 and 2.
                    if (csv[0].Contains("RouteName") && csv[0].Contains("ZoneName") && csv[0].Contains("PostalCode/Zip"))
                    {
                        // Nothing to do
                    }
                    else
                    {
                        // Four resource lines joined by newlines make up the message that
                        // Execute_ImportZonesFile returns.
                        Result += FindStringResource("ZoneWizardImportErrorWrongFormatMessage") + "\n" + FindStringResource("ZoneWizardImportErrorWrongFormatMessage1") + "\n" + FindStringResource("ZoneWizardImportErrorWrongFormatMessage2") + "\n" + FindStringResource("ZoneWizardImportErrorWrongFormatMessage3");
                    }
                }
            }

            return Result;
        }
        #endregion misc


        #region bulk edit
        // Used for Bulk editing
        public ObservableCollection<string> AllPcodes { get; set; } = new();

        /// <summary>
        /// Exact postal code to change in bulk. UpdatePcodes compares it with == against each row,
        /// so case and spaces must match the stored value.
        /// </summary>
        public string PcodeToModify { get => Get(() => PcodeToModify, string.Empty); set => Set(() => PcodeToModify, value); }
        /// <summary>
        /// Replacement value. UpdatePcodes trims it and passes it to SaveRoute as newPcode.
        /// </summary>
        public string PcodeNewValue { get => Get(() => PcodeNewValue, string.Empty); set => Set(() => PcodeNewValue, value); }



        /// <summary>
        /// list of all postal codes (uses a sorted list and then adds to a collection to use in main ui
        /// </summary>
        private void GetAllPcodes()
        {
            // Cleared and refilled in place, so the same collection object stays bound.
            AllPcodes.Clear();

            // The SortedList drops repeats and keeps the codes in key order. For example, "CD2",
            // "AB1" and "AB1" become "AB1" and "CD2".
            SortedList<string, string> tmpPcodes = new();

            foreach (var route in DisplayRoutes)
            {
                if (!tmpPcodes.ContainsKey(route.PostalCode))
                {
                    tmpPcodes.Add(route.PostalCode, route.PostalCode);
                }            
            } 

            foreach(var key in tmpPcodes.Keys)
            {
                AllPcodes.Add(key);
            }


        }

        public void UpdatePcodes()
        {

            Logging.WriteLogLine("Changing postalcode " + PcodeToModify + " to " + PcodeNewValue);
            
            // find and update the selected route with the new postcode value
            string newPcodeValue = PcodeNewValue.Trim();
            // The lock only excludes other code that locks this same collection; the saves inside
            // run synchronously on the calling thread.
            lock (DisplayRoutes)
            {
                for (int i = 0; i < DisplayRoutes.Count; i++)
                {
                    // SelectedRoute is set to row i, which fills the edit fields from it unless
                    // IsEdit is true. The save then uses that row for the uniqueness check and the
                    // delete of the old code.
                    if (DisplayRoutes[i].PostalCode == PcodeToModify)
                    { 
                        // SelectedRoute is row i, which also fills the route fields from it. The
                        // save uses SelectedRoute for the delete and for the pcode check.
                        SelectedRoute = DisplayRoutes[i];
                        if (SelectedRoute != null)
                        {
                            // reloadRoutes is false, so DisplayRoutes is neither cleared nor
                            // replaced while this loop indexes it. The single reload waits until
                            // the loop is over.
                            Logging.WriteLogLine("Name: " + DisplayRoutes[i].Name + " Zone: " + DisplayRoutes[i].Zone + " Zone2: " + DisplayRoutes[i].Zone2 + " Pcode: " + DisplayRoutes[i].PostalCode + " -> " + newPcodeValue);
                            (bool retVal, string err) = SaveRoute(false, newPcodeValue);
                        }
                        else
                        {
                            Logging.WriteLogLine("ERROR - Can't find a route with a Postalcode of " + PcodeToModify);
                        }
                    }
                }
            }

            // One reload after all rows are saved. The Task it returns is not awaited, so
            // UpdatePcodes returns before the grid and AllPcodes are rebuilt.
            Dispatcher.Invoke(() => GetRoutes());
        }

        #endregion bulk edit
    }
}

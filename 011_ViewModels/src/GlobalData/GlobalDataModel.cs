/*
 * Keeps one shared copy of reference data fetched from the remote service and exposes it as
 * bindable properties: preferences, service levels, package types, charges, inventory, drivers,
 * rate matrix items, zones and routes. The private constructor starts a one-shot timer. The
 * timer's handler runs the preferences load to completion, then runs the eight other loads in
 * parallel and blocks until all of them end, then sets Loaded. The call to GetInstance that
 * creates the instance polls Loaded until that happens. Each loader catches its own exceptions,
 * logs them and shows a message box, so a failed load does not stop the others from finishing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using Ids;
using Utils;
using AzureRemoteService;
using Protocol.Data;
using Protocol.Data._Customers.Lanvaria;
using Utils.Windows;
using XamlViewModel.Wpf;

namespace ViewModels.GlobalData
{
    public class GlobalDataModel : ViewModelBase
    {

#pragma warning disable 8618
        /// <summary>
        /// The single shared instance. The constructor sets it, GetInstance hands it out, and Close
        /// clears it so the next GetInstance builds and loads a new one.
        /// </summary>
        private static GlobalDataModel instance;
        /// <summary>
        /// Static, so it describes the current instance only. The timer handler sets it once every
        /// load has returned, and Close clears it.
        /// </summary>
        public static bool Loaded { get; private set; }
        /// <summary>
        /// A 1 ms interval with AutoReset off fires the Elapsed handler once. The handler runs on a
        /// thread-pool thread, so the constructor returns at once while GetInstance waits on
        /// Loaded.
        /// </summary>
        private System.Timers.Timer CreateTimer = new System.Timers.Timer(1.0) { AutoReset = false };
        /// <summary>
        /// Copied from the main data context when the instance is built. GetCharges uses this
        /// prefix and the next one to split the charge list.
        /// </summary>
        public readonly string ACCOUNT_CHARGE_PREFIX = Globals.DataContext.MainDataContext.ACCOUNT_CHARGE_PREFIX;
        public readonly string SURCHARGE_PREFIX = Globals.DataContext.MainDataContext.SURCHARGE_PREFIX;
        /// <summary>
        /// These three lists are readonly and are cleared and refilled in place, so any reference
        /// to them held elsewhere sees each reload. The full server objects are kept here, next to
        /// the name lists exposed through properties.
        /// </summary>
        public readonly List<ServiceLevel> CompleteServiceLevels = new List<ServiceLevel>();
        public readonly List<string> AllPackageTypes = new List<string>();
        public readonly List<PackageType> PackageTypeObjects = new List<PackageType>();
        #pragma warning restore 8618
		
        private GlobalDataModel()
        {
            Utils.Windows.Logging.WriteLogLine("Creating GlobalDataModel...");
            // Set here as well as in GetInstance, so the instance is published before its data is
            // loaded.
            instance = this;
            this.CreateTimer.Elapsed += (object _, ElapsedEventArgs _ ) =>
            {
                // Turned off before loading starts so the handler does not run again while the
                // loads are in progress.
                CreateTimer.Enabled = false;
                Logging.WriteLogLine("Loading data from server for resellerId '" + Globals.Company.CarrierId + "'...");
                // Load Pre-requisites first (Carrier Preferences)
                Task.WaitAll(new[] { Task.Run(async () => { await GetPreferences(); }) });
                // all other loads - async
                Task.WaitAll(new[]
                {
                    Task.Run(async () => { await GetServiceLevels(); }),
                    Task.Run(async () => { await GetPackageTypes(); }),
                    Task.Run(async () => { await GetCharges(); }),
                    Task.Run(async () => { await GetInventory(); }),
                    Task.Run(async () => { await GetDrivers(); }),
                    Task.Run(async () => { await GetRateMatrixItems(); }),
                    Task.Run(async () => { await GetZoneNames(); }),
                    Task.Run(async () => { await GetRoutes(); })
                });
                CreateTimer = null;
                Logging.WriteLogLine("Loaded");
                // Close resets Loaded, so a GetInstance after Close waits for the new instance's
                // load in the same way.
                Loaded = true;
            };
            // Starts the countdown. Every load happens later in the Elapsed handler above, not in
            // the constructor.
            this.CreateTimer.Enabled = true;
        }

        /// <summary>
        /// Only the call that creates the instance waits. After instance is set, later calls return
        /// it at once, whether or not loading has finished.
        /// </summary>
        public static GlobalDataModel GetInstance()
        {
            if (instance == null)
            {
                instance = new GlobalDataModel();
                // Blocks the calling thread in 500 ms steps until the timer handler sets Loaded.
                // If that handler never reaches the end, this loop does not return.
                while (Loaded == false)
                {
                    Thread.Sleep(500);
                }
            }
            return instance;
        }

        /// <summary>
        /// Drops the shared instance and clears Loaded. It makes no further calls on the instance,
        /// and a call when no instance exists does nothing.
        /// </summary>
        public static void Close()
        {
            if (instance != null)
            {
                Logging.WriteLogLine("Deleting GlobalDataModel instance");
                instance = null;
                Loaded = false;
            }
        }

        /// <summary>
        /// Replaced as a whole by GetPreferences with the list returned by the server.
        /// </summary>
        public Preferences Preferences
        {
            get { return Get(() => Preferences, new Preferences()); }
            set { Set(() => Preferences, value); }
        }

        /// <summary>
        /// Set by GetPreferences, either from a "lanvaria" preference or from the carrier id.
        /// GetRoutes reads it to choose between the generic and the Lanvaria route sets.
        /// </summary>
        public bool IsLanvaria
        {
            get { return Get(() => IsLanvaria, false); }
            set { Set(() => IsLanvaria, value); }
        }

        /// <summary>
        /// Service level names sorted by SortOrder, then by name. The full objects are kept in
        /// CompleteServiceLevels in server order.
        /// </summary>
        public List<String> ServiceLevels
        {
            get { return Get(() => ServiceLevels, new List<string>()); }
            set
            {
                Set(() => ServiceLevels, value);
            }
        }

        /// <summary>
        /// Typed as IList, but GetPackageTypes stores the sorted list of descriptions here.
        /// </summary>
        public IList PackageTypes
        {
            get { return Get(() => PackageTypes, new List<string>() as IList); }
            set
            {
                Set(() => PackageTypes, value);
            }
        }
        /// <summary>
        /// Every charge from the server, sorted by SortIndex. The three lists below are disjoint
        /// filters of the same result, split by ChargeId prefix.
        /// </summary>
        public List<Charge> AllCharges
        {
            get { return Get(() => AllCharges, new List<Charge>()); }
            set { Set(() => AllCharges, value); }
        }

        /// <summary>
        /// Charges whose ChargeId starts with neither ACCOUNT_CHARGE_PREFIX nor SURCHARGE_PREFIX.
        /// </summary>
        public List<Charge> Charges
        {
            get { return Get(() => Charges, new List<Charge>()); }
            set { Set(() => Charges, value); }
        }

        /// <summary>
        /// Charges whose ChargeId starts with ACCOUNT_CHARGE_PREFIX.
        /// </summary>
        public List<Charge> DefaultCharges
        {
            get { return Get(() => DefaultCharges, new List<Charge>()); }
            set { Set(() => DefaultCharges, value); }
        }

        /// <summary>
        /// Charges whose ChargeId starts with SURCHARGE_PREFIX.
        /// </summary>
        public List<Charge> SurchargeCharges
        {
            get { return Get(() => SurchargeCharges, new List<Charge>()); }
            set { Set(() => SurchargeCharges, value); }
        }

        public ObservableCollection<LanvariaInventory> Inventory
        {
            get { return Get(() => Inventory, new ObservableCollection<LanvariaInventory>()); }
            set { Set(() => Inventory, value); }
        }

        /// <summary>
        /// Holds a blank first entry followed by the inventory descriptions in server order.
        /// Position i here matches Inventory[i - 1].
        /// </summary>
        public ObservableCollection<String> InventoryNames
        {
            get { return Get(() => InventoryNames, new ObservableCollection<string>()); }
            set { Set(() => InventoryNames, value); }
        }

        public List<String> Drivers
        {
            get { return Get(() => Drivers, new List<string>()); }
            set { Set(() => Drivers, value); }
        }

        public List<RateMatrixItem> RateMatrixItems
        {
            get { return Get(() => RateMatrixItems, new List<RateMatrixItem>()); }
            set { Set(() => RateMatrixItems, value); }
        }

        public List<Zone> ZoneObjects
        {
            get { return Get(() => ZoneObjects, new List<Zone>()); }
            set { Set(() => ZoneObjects, value); }
        }

        /// <summary>
        /// Zone names sorted without regard to case. When the server returns zones, the list begins
        /// with a blank entry.
        /// </summary>
        public List<String> ZoneNames
        {
            get { return Get(() => ZoneNames, new List<string>()); }
            set { Set(() => ZoneNames, value); }
        }
        /// <summary>
        /// The server result for generic routes. Its entries are the same objects added to
        /// RoutesGeneric, so the renaming done in GetRoutes shows in both.
        /// </summary>
        public PostcodesToZonesList RawGenericRoutes
        {
            get { return Get(() => RawGenericRoutes, new PostcodesToZonesList()); }
            set { Set(() => RawGenericRoutes, value); }
        }
        public List<PostcodesToZonesBase> RoutesGeneric
        {
            get { return Get(() => RoutesGeneric, new List<PostcodesToZonesBase>()); }
            set { Set(() => RoutesGeneric, value); }
        }

        public LanvariaRoutes RawLanvariaRoutes
        {
            get { return Get(() => RawLanvariaRoutes, new LanvariaRoutes()); }
            set { Set(() => RawLanvariaRoutes, value); }
        }
        public List<LanvariaRoute> RoutesLanvaria
        {
            get { return Get(() => RoutesLanvaria, new List<LanvariaRoute>()); }
            set { Set(() => RoutesLanvaria, value); }
        }
        /// <summary>
        /// Must finish before GetRoutes runs, because the route set fetched depends on IsLanvaria.
        /// The constructor ensures this by waiting on this load alone first.
        /// </summary>
        public async Task GetPreferences()
        {
            if (!IsInDesignMode)
            {
                try
                {
                    Logging.WriteLogLine("Getting Preferences");
                    Preferences = await Azure.Client.RequestPreferences();
                    Logging.WriteLogLine("Found " + Preferences?.Count + " preferences;");
                    // With a null result the comparison is false, so only the carrier-id check
                    // below can turn the mode on.
                    if (Preferences?.Count > 0)
                    {
                        #pragma warning disable 8602
                        // Matching is case-insensitive and ignores surrounding whitespace: "
                        // LanvaRia " matches. A preference whose Description is null would throw
                        // here, and the catch below reports it as a preferences error.
                        Preference pref = Preferences.Where(P => P.Description.ToLower().Trim() == "lanvaria").FirstOrDefault() ;
                        #pragma warning restore 8602
                        // Only the first matching preference counts. If it is present but
                        // disabled, the mode stays off here.
                        IsLanvaria = pref != null && pref.Enabled;
                        Logging.WriteLogLine("DEBUG From Preferences IsLanvaria: " + IsLanvaria);
                    }

                    // This is the fallback when preferences leave the mode off. A carrier id that
                    // begins with "lanvaria" in any case, such as "LanvariaNorth", turns the mode
                    // on even if the preference is present but disabled.
                    if (!IsLanvaria)
                    {
                        // Still not determined? Take the carrier and see if any of it can give us a clue
                        #pragma warning disable 8602
                        string Carrier = Globals.Security.CarrierId;
                        // The check is not case-sensitive. For example, a carrier id of
                        // "LANVARIA01" becomes "lanvaria01" and matches.
                        if (Strings.IsNotNullOrWhiteSpace(Carrier) && Carrier.ToLower().StartsWith("lanvaria"))
                        {
                            IsLanvaria = true;
                        }
                        #pragma warning restore 8602
                    }
                }
                catch (Exception E)
                {
                    Logging.WriteLogLine($"Error loading preferences {E}");
                    // When this runs from the constructor's timer, the box is shown from a
                    // thread-pool thread while GetInstance is still waiting.
                    MessageBox.Show("Error fetching Preferences\n" + E, "Error", MessageBoxButton.OK);
                }
            }
        }


        public async Task GetServiceLevels()
        {
            if (!IsInDesignMode)
            {
                try
                {
                    // When the result is null, ServiceLevels and CompleteServiceLevels keep their
                    // earlier contents.
                    ServiceLevelListDetailed? Sls = await Azure.Client.RequestGetServiceLevelsDetailed();
                    if (Sls != null)
                    {
                        // Sorted by SortOrder first, with name as the tie-break. For example, (1,
                        // "B"), (1, "A") and (0, "C") give C, A, B.
                        var Levels = (from S in Sls
                                orderby S.SortOrder, S.OldName
                                select S.OldName).ToList();
                        ServiceLevels = Levels;
                        this.CompleteServiceLevels.Clear();
                        // Unlike the names above, the full objects keep the order the server
                        // returned them in.
                        var Completes = (from S in Sls select S).ToList();
                        this.CompleteServiceLevels.AddRange(Completes);
                    }
                    Logging.WriteLogLine($"Found {Sls?.Count} ServiceLevels");
                }
                catch (Exception E)
                {
                    Logging.WriteLogLine("Error loading Service Levels: " + E);
                    MessageBox.Show("Error fetching Service Levels\n" + E, "Error", MessageBoxButton.OK);
                }
            }
        }

        public async Task GetPackageTypes()
        {
            if (!IsInDesignMode)
            {
                try
                {
                    PackageTypeList? Pts = await Azure.Client.RequestGetPackageTypes();
                    if (Pts != null)
                    {
                        // Sorted by SortOrder, then by Description. The same sorted list is
                        // assigned to PackageTypes and copied into AllPackageTypes.
                        List<string> PTypes = (from Pt in Pts
                            orderby Pt.SortOrder, Pt.Description
                            select Pt.Description).ToList();
                        PackageTypes = PTypes;
                        AllPackageTypes.Clear();
                        AllPackageTypes.AddRange(PTypes);
                        PackageTypeObjects.Clear();
                        // Full objects in server order, not in the sorted order of the names.
                        PackageTypeObjects.AddRange((from P in Pts select P).ToList());
                    }
                    Logging.WriteLogLine($"Found {Pts?.Count} PackageTypes");
                }
                catch (Exception E)
                {
                    Logging.WriteLogLine("Error loading Package Types: " + E);
                    MessageBox.Show("Error fetching Package Types\n" + E, "Error", MessageBoxButton.OK);
                }
            }
        }

        // The entire load
        public async Task GetCharges()
        {
            if (!IsInDesignMode)
            {
                try
                {
                    Logging.WriteLogLine("Getting charges...");
                    // When the result is null, all four charge lists keep their earlier values,
                    // and the log line below reports those old counts.
                    Charges? Result = await Azure.Client.RequestGetAllCharges();
                    if (Result != null)
                    {
                        AllCharges = (from C in Result orderby C.SortIndex select C).ToList();
                        // A null ChargeId would throw inside these filters. The catch below then
                        // reports it as a charge load error, and the lists that were not yet
                        // assigned keep their old values.
                        this.Charges = (from C in Result where !C.ChargeId.StartsWith(ACCOUNT_CHARGE_PREFIX) && !C.ChargeId.StartsWith(SURCHARGE_PREFIX) orderby C.SortIndex select C).ToList();
                        this.DefaultCharges = (from C in Result where C.ChargeId.StartsWith(ACCOUNT_CHARGE_PREFIX) orderby C.SortIndex select C).ToList();
                        this.SurchargeCharges = (from C in Result where C.ChargeId.StartsWith(SURCHARGE_PREFIX) orderby C.SortIndex select C).ToList();
                    }
                    Logging.WriteLogLine($"Found: All Charges: {AllCharges.Count}, Charges: {Charges.Count}, DefaultCharges: {DefaultCharges.Count}, SurchargeCharges: {SurchargeCharges.Count}");
                }
                catch (Exception e)
                {
                    Logging.WriteLogLine("Error loading Charges: " + e);
                    MessageBox.Show("Error fetching Charges\n" + e, "Error", MessageBoxButton.OK);
                }
            }
        }

        public async Task GetInventory()
        {
            if (!IsInDesignMode)
            {
                try
                {
                    Logging.WriteLogLine("Loading Inventory");
                    // When the result is null, nothing is logged and Inventory and InventoryNames
                    // are left unchanged.
                    Protocol.Data._Customers.Lanvaria.LanvariaInventoryList? Inv = await Azure.Client.RequestLANVARIA_GetInventory();
                    if (Inv != null)
                    {
                        List<String> Names = new List<string>();
                        var List = new ObservableCollection<LanvariaInventory>();
                        foreach (LanvariaInventory I in Inv)
                        {
                            List.Add(I);
                            Names.Add(I.Description);
                        }

                        // An empty result also leaves both properties unchanged, so a reload that
                        // returns nothing keeps the previous inventory.
                        if (Names.Count > 0)
                        {
                            // The blank first entry gives a choice of "no item". It is added only
                            // when there is at least one real name.
                            Names.Insert(0, "");
                            Inventory = List;
                            InventoryNames = new ObservableCollection<string>(Names);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logging.WriteLogLine("Error loading Inventory: " + e);
                    MessageBox.Show("Error fetching Inventory\n" + e, "Error", MessageBoxButton.OK);
                }
            }
        }
        
        /// <summary>
        /// Private, unlike the other loaders, so only the constructor's load sequence calls it.
        /// </summary>
        private async Task GetDrivers()
        {
            if (!IsInDesignMode)
            {
                try
                {
                    StaffLookupSummaryList? drvs = await Azure.Client.RequestGetDrivers();
                    if (drvs != null)
                        {
                            // Sorted by lower-cased StaffId, so "bob" comes before "Carl".
                            Drivers = (from D in drvs  orderby D.StaffId.ToLower() select D.StaffId).ToList();
                            // Remove deletes only the first entry equal to NONE_DISPATCHING_ROUTE,
                            // so a second copy would stay in the list.
                            if (Drivers.Contains(Globals.DataContext.MainDataContext.NONE_DISPATCHING_ROUTE))
                                Drivers.Remove(Globals.DataContext.MainDataContext.NONE_DISPATCHING_ROUTE);
                            // Logged only when the server returned a list. A null result changes
                            // nothing and logs nothing.
                            Logging.WriteLogLine($"Found {Drivers.Count} Drivers");
                        }
                }
                catch (Exception E)
                {
                    Logging.WriteLogLine("Error loading Drivers: " + E);
                    MessageBox.Show("Error fetching Drivers\n" + E, "Error", MessageBoxButton.OK);
                }
            }
        }

        public async Task GetRateMatrixItems()
        {
            if (!IsInDesignMode)
            {
                try
                {
                    RateMatrixItems? rmis = await Azure.Client.RequestGetAllRateMatrixItems();
                    if (rmis?.Count > 0)
                    {
                        Logging.WriteLogLine($"Found {rmis.Count} RateMatrixItems");
                        // A reload replaces the list. An empty or null result leaves it unchanged.
                        RateMatrixItems = (from R in rmis select R).ToList();
                    }
                }
                catch (Exception e)
                {
                    Logging.WriteLogLine("Error loading RateMatrixItems: " + e);
                    MessageBox.Show("Error fetching RateMatrixItems\n" + e, "Error", MessageBoxButton.OK);
                }
            }
        }

        public async Task GetZoneNames()
        {
            if (!IsInDesignMode)
            {
                try
                {
                    // Starts empty, so when the server returns no zones, ZoneNames becomes an
                    // empty list with no blank entry.
                    List<string> Names = new List<string>();
                    Zones? Zones = await Azure.Client.RequestZones();
                    if (Zones?.Count > 0)
                    {
                        // Zones with a null or whitespace name are left out. The sort lower-cases
                        // names, so "alpha" comes before "Beta".
                        Names = (from Z in Zones orderby Z.Name?.ToLower() where Strings.IsNotNullOrWhiteSpace(Z.Name) select Z.Name).ToList();
                        Names.Insert(0, "");
                    }
                    ZoneNames = Names;
                    // The zone objects are filtered the same way as the names but are not sorted,
                    // and they have no blank first entry.
                    ZoneObjects = (from Z in Zones where Strings.IsNotNullOrWhiteSpace(Z.Name) select Z).ToList();
                }
                catch (Exception e)
                {
                    Logging.WriteLogLine("Error loading ZoneNames: " + e);
                    MessageBox.Show("Error fetching ZoneNames\n" + e, "Error", MessageBoxButton.OK);
                }
            }
        }    

        public async Task GetRoutes()
        {
            if (!IsInDesignMode)
            {
                try
                {
                    // Only one route set is fetched. This relies on IsLanvaria, which is set by
                    // GetPreferences; the constructor waits for that load to finish before it
                    // starts this one. A direct call made earlier takes the generic branch.
                    if (!IsLanvaria)
                    {
                        // Only this branch updates RawGenericRoutes and RoutesGeneric. The
                        // Lanvaria properties keep whatever values they already had.
                        this.RawGenericRoutes = await Azure.Client.RequestGetPostalZones("*", "*", "*");
                        Logging.WriteLogLine($"Found {RawGenericRoutes?.Count} routes: ");
                        // Cleared in place on the list returned by the getter before it is
                        // refilled, so an empty or null result leaves RoutesGeneric empty.
                        RoutesGeneric.Clear();
                        if (RawGenericRoutes?.Count > 0)
                        {
                            foreach (PostcodesToZonesBase ptzb in RawGenericRoutes)
                            {
                                // a route name of NONE_DISPATCHING_ROUTE is converted to an empty string:
                                if (ptzb.RouteName == Globals.DataContext.MainDataContext.NONE_DISPATCHING_ROUTE)
                                    ptzb.RouteName = String.Empty;
                                // Each entry is the same object held in RawGenericRoutes, so the
                                // renaming above changes the raw list too.
                                RoutesGeneric.Add(ptzb);
                            }
                        }
                    }
                    else
                    {
                        // Only this branch updates the Lanvaria route properties. The generic
                        // route properties are left as they were.
                        RawLanvariaRoutes = await Azure.Client.RequestLANVARIA_GetRoutes();
                        Logging.WriteLogLine($"Found {RawLanvariaRoutes?.Count} routes: ");
                        // Cleared before refilling, so a null or empty server result leaves
                        // RoutesLanvaria empty.
                        RoutesLanvaria.Clear();
                        if (RawLanvariaRoutes?.Count > 0)
                        {
                            foreach (LanvariaRoute pr in RawLanvariaRoutes)
                                RoutesLanvaria.Add(pr);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logging.WriteLogLine("Error loading Routes: " + e);
                    MessageBox.Show("Error fetching Routes\n" + e, "Error", MessageBoxButton.OK);
                }
            }
        }
    }
}

/*
 * Holds the pickup, delivery, service-level and ready/due time fields of the trip entry view
 * model. Each field is stored through Get/Set with a default, and methods marked DependsUpon for a
 * property recompute dependent state when that property changes. Country changes fill the region
 * lists, and postal codes are mapped to zones on the dispatcher thread. Several read-only and
 * enabled flags are derived from entries in Prefs, matched by their Description. A service level
 * change rebuilds PackageTypes and asks the View to recalculate, and the separate date and time
 * properties are merged so each pair holds one combined value.
 */
using Microsoft.Win32; 
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Protocol.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using XamlViewModel.Wpf;
using Xceed.Wpf.Toolkit;
using Strings = Utils.Strings;
using Utils;



namespace ViewModels.Trips.TripEntry {
    public partial class TripEntryModel : ViewModelBase {
        
        /// <summary>
        /// Picks the pickup region list by the lower-cased country name, so "Canada" and "CANADA"
        /// both match. A blank country leaves PickupRegions untouched. An unrecognised country is
        /// logged and PickupRegions becomes an empty list, not null.
        /// </summary>
        public void WhenPickupCountryChanges() {
            if ( PickupCountry.IsNotNullOrWhiteSpace() ) {
                List<string> newRegionList = new List<string>();
                switch ( PickupCountry?.ToLower() ?? "" ) {
                    case "australia":
                        newRegionList = CountriesRegions.AustraliaRegions;
                        break;
                    case "canada":
                        newRegionList = CountriesRegions.CanadaRegions;
                        break;
                    case "united states":
                        newRegionList = CountriesRegions.USRegions;
                        break;
                    default:
                        Utils.Windows.Logging.WriteLogLine("ERROR - can't find " + PickupCountry);
                        break;
                }
                PickupRegions = newRegionList;
            }
        }
        /// <summary>
        /// Non-blank postal codes are looked up as zones. A blank value leaves PickupZone as it
        /// was.
        /// </summary>
        public string PickupPostalZip { get => Get(() => PickupPostalZip, ""); set => Set(() => PickupPostalZip, value); }
        [DependsUpon(nameof(PickupPostalZip))]
        public void WhenPickupPostalZipChanges() {
            
            if ( PickupPostalZip.IsNotNullOrWhiteSpace() ) {
                Utils.Windows.Logging.WriteLogLine("DEBUG PickupPostalZip changing to " + PickupPostalZip);
                // The lookup and assignment run synchronously through the Dispatcher. PickupZone
                // is overwritten only when the lookup returns a non-blank zone, so an unknown code
                // keeps the previous zone.
                Dispatcher.Invoke(()=> {
                    string? Zone = GetZoneForPostalCode(PickupPostalZip);
                    if (Zone.IsNotNullOrWhiteSpace()) PickupZone = Zone;
                });
            }
        }

        public string PickupZone { get => Get(() => PickupZone, ""); set => Set(() => PickupZone, value); }
        [DependsUpon(nameof(PickupZone))]
        public void WhenPickupZoneChanges() {
            Utils.Windows.Logging.WriteLogLine("DEBUG PickupZone: " + PickupZone);
        }
        public string PickupAddressNotes { get => Get(() => PickupAddressNotes, ""); set => Set(() => PickupAddressNotes, value); }
        /// <summary>
        /// Runs when either the pickup or the delivery address notes change, and recomputes one
        /// shared read-only flag for both.
        /// </summary>
        [DependsUpon(nameof(PickupAddressNotes))]
        [DependsUpon(nameof(DeliveryAddressNotes))]
        public void WhenAddressNotesChange() {
            bool isReadOnly = false;
            if(Prefs?.Count > 0 ) {
                // Needs an exact, case-sensitive match on the description. If the preference is
                // missing or disabled, or Prefs is null or empty, the notes stay editable.
                Preference? lockAddressNotes = Prefs.Where(P=>P.Description=="Trip Entry: Lock Address Notes").FirstOrDefault();
                if(lockAddressNotes != null ) {
                    if(lockAddressNotes.Enabled) isReadOnly = true;
                }
            }
            IsAddressNotesReadOnly = isReadOnly;
        }
        public bool IsEditAddressButtonEnabled { get=> Get(() => IsEditAddressButtonEnabled, true); set => Set(() => IsEditAddressButtonEnabled, value); }
        [DependsUpon(nameof(IsEditAddressButtonEnabled))]
        public void WhenIsEditAddressButtonEnabledChanges() {
            bool isEnabled = true;
            if ( Prefs?.Count > 0 ) {
                // Unlike the address-notes lookup, this matches any description containing the
                // phrase, and the first such preference wins.
                Preference? lockAddressButtons= Prefs.Where(P=>P.Description.Contains("Lock Edit Address Buttons")).FirstOrDefault();
                if ( lockAddressButtons != null ) {
                    if ( lockAddressButtons.Enabled ) isEnabled = false;
                }
            }
            // The result is written back to the property and is also pushed straight onto both
            // edit-address buttons, so they follow the preference even if they are not bound to
            // it.
            IsEditAddressButtonEnabled = isEnabled;
            if ( View != null ) {
                View.BtnEditAddressPickup.IsEnabled = isEnabled;
                View.BtnEditAddressDelivery.IsEnabled = isEnabled;
            }
        }

        /// <summary>
        /// Read-only. The default passed to Get is the negation of IsCallTimeLocked, so with the
        /// blocking preference enabled the default is false.
        /// </summary>
        public bool IsCallTimeEnabled { 
            get {
                return Get(() => IsCallTimeEnabled, !IsCallTimeLocked);
            }
        }
        /// <summary>
        /// Re-evaluated from Prefs on every read, with an exact description match. It is false when
        /// Prefs is null or empty or the preference is absent or disabled.
        /// </summary>
        public bool IsCallTimeLocked {
            get {
                bool isLocked = false;
                if ( Prefs?.Count > 0 ) {
                    Preference? calltimeCloneGetsCurrent = Prefs.Where(P=>P.Description == "Trip Entry: Block Calltime Editing (Clones get current time)").FirstOrDefault();
                    if(calltimeCloneGetsCurrent!=null ) {
                        if (calltimeCloneGetsCurrent.Enabled) {
                            isLocked = true;
                        }
                    }
                }
                return isLocked;
            }
        }
        /// <summary>
        /// Follows the same pattern as IsCallTimeEnabled: its default is the negation of
        /// IsDispatchToDriverLocked.
        /// </summary>
        public bool IsDispatchToDriverEnabled {
            get {
                return Get(()=>IsDispatchToDriverEnabled, !IsDispatchToDriverLocked);
            }
        }
        public bool IsDispatchToDriverLocked { 
            get {
                bool isLocked = false;
                if(Prefs?.Count > 0 ) {
                    // Substring match on the description. The first matching preference decides,
                    // and only if it is enabled.
                    Preference? preventDispatchToDriver = Prefs.Where(P=>P.Description.Contains("Lock Dispatch to Driver")).FirstOrDefault();
                    if ( preventDispatchToDriver!=null ) {
                        if ( preventDispatchToDriver.Enabled ) {
                            isLocked = true;
                        }
                    }
                }
                return isLocked;
            }
        }
        public bool IsAddressNotesReadOnly { get => Get(() => IsAddressNotesReadOnly, false); set => Set(() => IsAddressNotesReadOnly, value); }
        public string PickupNotes { get => Get(() => PickupNotes, ""); set => Set(() => PickupNotes, value); }

        public string DeliveryCompany { get => Get(() => DeliveryCompany, ""); set => Set(() => DeliveryCompany, value); }

        public bool AreDeliveryAddressFieldsReadOnly { get => Get(()=>AreDeliveryAddressFieldsReadOnly, false); set => Set(()=>AreDeliveryAddressFieldsReadOnly, value); }
        public string DeliveryName { get => Get(() => DeliveryName, ""); set => Set(() => DeliveryName, value); }
        public string DeliveryPhone { get => Get(() => DeliveryPhone, ""); set => Set(() => DeliveryPhone, value); }
        public string DeliveryLocationBarcode { get => Get(()=>DeliveryLocationBarcode, ""); set => Set(()=> DeliveryLocationBarcode, value); }
        public bool DeliveryDefault { get => Get(()=>DeliveryDefault, false); set => Set(()=>DeliveryDefault, value); }
        public string DeliverySuite { get => Get(() => DeliverySuite, ""); set => Set(() => DeliverySuite, value); }
        public string DeliveryStreet { get => Get(() => DeliveryStreet, ""); set => Set(() => DeliveryStreet, value); }
        public string DeliveryCity { get => Get(() => DeliveryCity, ""); set => Set(() => DeliveryCity, value); }
        public string DeliveryLocation { get => Get(() => DeliveryLocation, ""); set => Set(() => DeliveryLocation, value); }
        public string DeliveryProvState { get => Get(() => DeliveryProvState, ""); set => Set(() => DeliveryProvState, value); }
        [DependsUpon(nameof(DeliveryProvState))]
        public void WhenDeliveryProvStateChanges() {
            // The value is kept only so the log line can show what was replaced.
            string previousState = DeliveryProvState;
            // A value already in DeliveryRegions is left alone. Otherwise it is treated as a
            // possible abbreviation and expanded for DeliveryCountry. A null region list (unknown
            // country) skips the expansion entirely.
            if ( DeliveryRegions!=null && !DeliveryRegions.Contains(DeliveryProvState) ) {
                string region = CountriesRegions.FindRegionForAbbreviationAndCountry ( DeliveryProvState, DeliveryCountry );
                // A blank lookup result leaves the typed value unchanged.
                if ( region.IsNotNullOrWhiteSpace() ) {
                    Utils.Windows.Logging.WriteLogLine("DeliveryProvState: was abbreviation: " + previousState + ", now: " + region);
                    DeliveryProvState = region;
                }
            }
        }
        public string DeliveryCountry { get => Get(() => DeliveryCountry, ""); set => Set(() => DeliveryCountry, value); }
        /// <summary>
        /// Typed as IList with an empty list as its default, and may be set to null by
        /// WhenDeliveryCountryChanges.
        /// </summary>
        public IList DeliveryRegions { get => Get(()=>DeliveryRegions, new List<object>() ); 
            set => Set(()=>DeliveryRegions, value); }
        /// <summary>
        /// Same country switch as the pickup side, except that an unrecognised country sets
        /// DeliveryRegions to null rather than an empty list. WhenDeliveryProvStateChanges relies
        /// on that null to skip abbreviation lookup.
        /// </summary>
        public void WhenDeliveryCountryChanges() {
            if ( DeliveryCountry.IsNotNullOrWhiteSpace() ) { 
                List<string>? regionList;
                switch ( DeliveryCountry?.ToLower() ?? "" ) {
                    case "australia":
                        regionList = CountriesRegions.AustraliaRegions;
                        break;
                    case "canada":
                        regionList = CountriesRegions.CanadaRegions;
                        break;
                    case "united states":
                        regionList = CountriesRegions.USRegions;
                        break;
                    default:
                        regionList = null;
                        break;
                }
                DeliveryRegions = regionList;
            }
        }
        public string DeliveryPostalZip { get => Get(() => DeliveryPostalZip, ""); set => Set(() => DeliveryPostalZip, value); }
        public string DeliveryZone { get => Get(() => DeliveryZone, ""); set => Set(() => DeliveryZone, value); }

        [DependsUpon(nameof(DeliveryZone))]
        public void WhenDeliveryZoneChanges() {
            Utils.Windows.Logging.WriteLogLine("DEBUG DeliveryZone: " + DeliveryZone);
        }
        [DependsUpon(nameof(DeliveryPostalZip))]
        public void WhenDeliveryPostalZipChanges() {
            if ( DeliveryPostalZip.IsNotNullOrWhiteSpace() ) {
                // Unlike the pickup side, the delivery zone is looked up only for new trips, so
                // editing an existing trip's postal code keeps its stored zone.
                if ( IsNewTrip ) {
                    Utils.Windows.Logging.WriteLogLine("DEBUG DeliveryPostalZip changing to " + DeliveryPostalZip);
                    Dispatcher.Invoke(() => {
                        string? Zone = GetZoneForPostalCode(DeliveryPostalZip);
                        // The zone is assigned only when the lookup for DeliveryPostalZip is
                        // non-blank.
                        if ( Zone.IsNotNullOrWhiteSpace() ) DeliveryZone = GetZoneForPostalCode(DeliveryPostalZip);
                    });
                }
            }
        }
        public string DeliveryAddressNotes { get => Get(() => DeliveryAddressNotes, ""); set => Set(() => DeliveryAddressNotes, value); }
        public string DeliveryNotes { get => Get(() => DeliveryNotes, ""); set => Set(() => DeliveryNotes, value); }
        public string DriverNotes { get => Get(() => DriverNotes, ""); set => Set(() => DriverNotes, value); }
        public string PackageType { get => Get(() => PackageType, ""); set => Set(() => PackageType, value); }

       

        public bool IsDimWidgetEnabled { get => Get(()=>IsDimWidgetEnabled, false); set => Set(()=>IsDimWidgetEnabled, value); }
        /// <summary>
        /// Hidden rather than Collapsed, so the widget keeps its layout space when not shown.
        /// </summary>
        public Visibility IsDimWidgetEnabledVisibility { get => Get(()=>IsDimWidgetEnabledVisibility, Visibility.Hidden); set => Set(()=>IsDimWidgetEnabledVisibility, value); }
        [DependsUpon(nameof(IsDimWidgetEnabled))]
        public void WhenIsDimWidgetEnabledChanges() {
            IsDimWidgetEnabledVisibility = IsDimWidgetEnabled?Visibility.Visible:Visibility.Hidden;
        }

        public bool IsDIM { get => Get(() => IsDIM, false); set => Set(() => IsDIM, value); }
        [DependsUpon(nameof(IsDIM))]
        public void WhenIsDIMChanges() {
            // Keeps AreDIMFieldsEnabled equal to IsDIM, and also tells the View directly so it can
            // toggle its DIM controls.
            AreDIMFieldsEnabled = IsDIM;
            if ( View != null ) {
                View.ToggleDIMFieldsEnabled(IsDIM);
            }
        }
        public bool AreDIMFieldsEnabled { get => Get(()=>AreDIMFieldsEnabled, false); set => Set(()=>AreDIMFieldsEnabled, value); }
        public string ServiceLevel { get => Get(() => ServiceLevel, ""); set => Set(() => ServiceLevel, value); }
        [DependsUpon (nameof(ServiceLevel))]
        public void WhenServiceLevelChanges() {
            // Matches on OldName. If no level in GlobalDataModel.CompleteServiceLevels matches,
            // PackageTypes and the View are left untouched.
            Protocol.Data.ServiceLevel? sl = GlobalDataModel.CompleteServiceLevels.Where(S=>S.OldName==ServiceLevel).FirstOrDefault();
            if (sl != null) {
                // Captured before PackageTypes is cleared, so the earlier selection can be
                // restored if the new list still offers it.
                string previousPackageType = PackageType;
                Utils.Windows.Logging.WriteLogLine("Switching to packagetypes for ServiceLevel " + ServiceLevel);
                Dispatcher.Invoke(()=> {
                    // A level with its own package types restricts the list to those. A level with
                    // none falls back to AllPackageTypes.
                    if (sl.PackageTypes.Count > 0) {
                        PackageTypes.Clear();
                        foreach (string type in sl.PackageTypes) {
                            PackageTypes.Add(type);
                        }
                    } else {
                        PackageTypes.Clear();
                        foreach (string type in AllPackageTypes) {
                            PackageTypes.Add(type);
                        }
                    }
                    // Example: if "Box" was selected and the new list contains "Box", it is
                    // reselected. Otherwise the View is given "" and the selection is cleared.
                    if( previousPackageType.IsNotNullOrWhiteSpace() && PackageTypes.Contains(previousPackageType) ) {
                        PackageType = previousPackageType;
                        View?.UpdatePackageTypesInComboBoxes(previousPackageType);
                    }
                    else {
                        View?.UpdatePackageTypesInComboBoxes("");
                    }
                    // Totals are recalculated after the package list changes, and the Calculate
                    // handler is then invoked with null sender and arguments.
                    View?.RecalculateTripItemTotals(false);
                    View?.BtnCalculate_Click(null, null);
                });
            }
        }

        /// <summary>
        /// Defaults to the shared GlobalDataModel.ServiceLevels list until GetServiceLevels
        /// replaces it.
        /// </summary>
        public List<string> ServiceLevels { get => Get(() => ServiceLevels, GlobalDataModel.ServiceLevels); set { Set(() => ServiceLevels, value); } }

        public async Task GetServiceLevels() {
            // Does nothing in design mode, so the designer makes no remote call.
            if ( !IsInDesignMode ) {
                try {
                    // The client is cast to IdsClient to reach the detailed service-level request.
                    Protocol.Data.ServiceLevelListDetailed? Sls = await ( (global::Ids.IdsClient)AzureRemoteService.Azure.Client ).RequestGetServiceLevelsDetailed();
                    if ( Sls != null ) {
                        // Names are ordered by SortOrder, then alphabetically by OldName for equal
                        // sort orders. A null response leaves both ServiceLevels and
                        // CompleteServiceLevels unchanged.
                        List<string> Levels = Sls.OrderBy(S => S.SortOrder).ThenBy(S => S.OldName).Select(S => S.OldName).ToList();
                        // ServiceLevels is assigned on the dispatcher thread because the UI binds
                        // to it.
                        Dispatcher.Invoke(()=> {
                            ServiceLevels = Levels;
                        });
                        // CompleteServiceLevels is cleared and refilled with the full objects
                        // after ServiceLevels is set, and outside the Dispatcher call.
                        CompleteServiceLevels.Clear();
                        List<Protocol.Data.ServiceLevel> list = Sls.Select(S => S).ToList();
                        CompleteServiceLevels.AddRange(list);
                    }
                }
                catch ( Exception E ) {
                    Utils.Windows.Logging.WriteLogLine("Exception thrown: " + E);
                    Xceed.Wpf.Toolkit.MessageBox.Show("Error fetching Service Levels\n" + E, "Error", MessageBoxButton.OK);
                }
            }
        }

        public DateTime ReadyDate { 
            // Defaults to the current date and time when nothing is stored.
            get=>Get(()=>ReadyDate, DateTime.Now); 
            set {
                Set(()=>ReadyDate, value);
            }
        }
        [DependsUpon(nameof(ReadyDate))]
        public void WhenReadyDateChanges() {
            // Keeps the calendar date of ReadyDate and takes hour, minute, second and millisecond
            // from ReadyTime. Example: if ReadyDate is a day at 00:00 and ReadyTime holds 14:30,
            // ReadyDate becomes that day at 14:30.
            DateTime readyDateTime = new DateTime(ReadyDate.Year, ReadyDate.Month, ReadyDate.Day, ReadyTime.Hour, ReadyTime.Minute, ReadyTime.Second, ReadyTime.Millisecond);
            ReadyDate = readyDateTime;
        }
        public DateTime ReadyTime { 
            get=>Get(()=>ReadyTime, DateTime.Now); 
            set {
                Set(()=>ReadyTime, value);
            }
        }
        [DependsUpon(nameof(ReadyTime))]
        public void WhenReadyTimeChanges() {
            // Builds the same combined value as WhenReadyDateChanges, so a change to either picker
            // leaves ReadyTime holding ReadyDate's day with ReadyTime's clock time.
            DateTime readyDateTime = new DateTime(ReadyDate.Year, ReadyDate.Month, ReadyDate.Day, ReadyTime.Hour, ReadyTime.Minute, ReadyTime.Second, ReadyTime.Millisecond);
            ReadyTime = readyDateTime;
        }
        public DateTime DueDate { 
            get=>Get(()=>DueDate, DateTime.Now); 
            set {
                Set(()=>DueDate, value);
            }
        }
        [DependsUpon(nameof(DueDate))]
        public void WhenDueDateChanges() {
            // The date part comes from DueDate and the time part from DueTime, mirroring the ready
            // pair.
            DateTime dueDateTime = new DateTime(DueDate.Year, DueDate.Month, DueDate.Day, DueTime.Hour, DueTime.Minute, DueTime.Second, DueTime.Millisecond);
            DueDate = dueDateTime;
            
        }
        
        public DateTime DueTime { 
            get=>Get(()=>DueTime, DateTime.Now); 
            set {
                Set(()=>DueTime, value);
            }
        }
        [DependsUpon(nameof(DueTime))]
        public void WhenDueTimeChanges() {
            // Makes DueTime hold the same combined date and time that WhenDueDateChanges writes
            // into DueDate.
            DateTime dueDateTime = new DateTime(DueDate.Year, DueDate.Month, DueDate.Day, DueTime.Hour, DueTime.Minute, DueTime.Second, DueTime.Millisecond);
            DueTime = dueDateTime; 
        }
        public string POD { get=>Get(()=>POD, ""); set=>Set(()=>POD, value); }
        public string POP { get=>Get(()=>POP, ""); set=>Set(()=>POP, value); }

        public string CustomerPhone { get=>Get(()=>CustomerPhone,""); set=>Set(()=>CustomerPhone, value); }
        public string CustomerNotes { get => Get(() => CustomerNotes, ""); set => Set(() => CustomerNotes, value); }
        public string FirstName { get =>Get(()=>FirstName, ""); set=>Set(()=>FirstName, value);}
        public string LastName { get =>Get(()=>LastName, ""); set=>Set(()=>LastName, value);}
        public string MiddleNames { get =>Get(()=>MiddleNames, ""); set=>Set(()=>MiddleNames, value);}
        /// <summary>
        /// Exposed as IList with an empty string list as its default.
        /// </summary>
        public IList CompanyNames { get=>Get(()=>CompanyNames, new List<string>()); set=>Set(()=>CompanyNames, value); }
        public List<Protocol.Data.CompanyAddress> Companies { get => Get(() => Companies, new List<Protocol.Data.CompanyAddress>()); set=>Set(()=>Companies, value); }
        /// <summary>
        /// Keys compare with OrdinalIgnoreCase, so names that differ only in letter case share one
        /// entry, and enumeration is sorted without regard to case.
        /// </summary>
        public SortedDictionary<string, Protocol.Data.CompanyAddress> CompanyFullNames { 
            get => Get(() => CompanyFullNames, 
            new SortedDictionary<string, Protocol.Data.CompanyAddress>(
                    StringComparer.OrdinalIgnoreCase
                )
            );
            set=>Set(()=>CompanyFullNames, value); 
        }


        
    }
}

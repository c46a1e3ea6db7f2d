/*
 * Holds the trip entry view model's lookup lists and preference-driven switches, and the code that
 * fills them. GetZoneNames and GetRateMatrixItems fetch zones and rate matrix items through the
 * remote client. GetPreferences copies the global preferences into boolean properties and, when a
 * View is attached, shows, hides or enables its controls to match. Most members are properties
 * kept in the base class store through Get and Set, with a fallback value passed to Get, and
 * DependsUpon-tagged members react when the named properties change, either recalculating package
 * rates or loading the chosen address once a drop-down closes. SaveDefaultsPreference writes the
 * Defaults object back to the server as a JSON string preference.
 */
#region Using Directives

using AzureRemoteService;
using Newtonsoft.Json;
using Protocol.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Utils;
using Utils.Windows;
using ViewModels.Trips.Boards.Common;
using XamlViewModel.Wpf;

#endregion Using Directives

namespace ViewModels.Trips.TripEntry
{
    public partial class TripEntryModel
    {
        /// <summary>
        /// Starts from the shared names in GlobalDataModel until GetZoneNames assigns a fresh list.
        /// </summary>
        public List<string> ZoneNames
        {
            get { return Get(() => ZoneNames, GlobalDataModel.ZoneNames); }
            set { Set(() => ZoneNames, value); }
        }

        /// <summary>
        /// Does nothing in the designer. Otherwise it fetches every zone, builds a sorted name list
        /// for pickers, and stores the named Zone objects in ZoneObjects.
        /// </summary>
        public async Task GetZoneNames()
        {
            if (! IsInDesignMode)
            {
                List<string> names = new List<string>();
                Zones zones = await Azure.Client.RequestZones();
                if (zones.Count > 0)
                {
                    // Sorting is case-insensitive, and the ?. lets a null name sort without
                    // throwing before the Where drops null and whitespace names. For zones named
                    // "b", "A" and " ", the result is A, b.
                    names = zones
                            .OrderBy(Z => Z.Name?.ToLower())
                            .Where(Z => Z.Name.IsNotNullOrWhiteSpace())
                            .Select(Z => Z.Name)
                            .ToList();
                    // A blank entry goes first, so the list opens with an empty choice. If the
                    // server returns no zones, no blank is added and ZoneNames becomes an empty
                    // list.
                    names.Insert(0, "");
                }

                ZoneNames = names;
                // ZoneObjects keeps the server's order and has no blank entry, so its indexes do
                // not line up with those in ZoneNames.
                ZoneObjects = zones.Where(Z => Z.Name.IsNotNullOrWhiteSpace()).ToList();
            }
        }

        public List<RateMatrixItem> RateMatrixItems
        {
            get { return Get(() => RateMatrixItems, new List<RateMatrixItem>()); }
            set { Set(() => RateMatrixItems, value); }
        }

        /// <summary>
        /// Items are added to the list already held, not swapped in, so each call appends the full
        /// server set again. Because the property setter is not called, the list is changed in
        /// place.
        /// </summary>
        public async Task GetRateMatrixItems()
        {
            if (! IsInDesignMode)
            {
                RateMatrixItems rmis = await Azure.Client.RequestGetAllRateMatrixItems();

                if (rmis.Count > 0)
                {
                    Logging.WriteLogLine($"Found {rmis.Count} RateMatrixItems");
                    RateMatrixItems.AddRange(rmis.Select(R => R).ToList());
                }
            }
        }

        /// <summary>
        /// Runs when the pickup zone, delivery zone or service level changes. It then asks the View
        /// to recalculate rates for every package row.
        /// </summary>
        [DependsUpon(nameof(PickupZone))]
        [DependsUpon(nameof(DeliveryZone))]
        [DependsUpon(nameof(ServiceLevel))]
        public void WhenZoneOrServiceLevelChanges()
        {
            Logging.WriteLogLine($"DEBUG PickupZone {PickupZone} DeliveryZone {DeliveryZone} ServiceLevel {ServiceLevel}");

            // The View is a WPF element, which may only be touched on its dispatcher thread. Rows
            // are numbered from 1, so three packages give calls for rows 1, 2 and 3. With no View
            // attached, the loop runs without effect.
            Dispatcher.Invoke(() =>
            {
                for (int i = 0; i < TripPackages.Count; i++)
                {
                    View?.RecalculateRates(i + 1);
                }
            });
        }

        /// <summary>
        /// These two route lists start empty. One holds generic postcode-to-zone routes and the
        /// other the carrier-specific route type.
        /// </summary>
        public List<PostcodesToZonesBase> RoutesGeneric
        {
            get { return Get(() => RoutesGeneric, new List<PostcodesToZonesBase>()); }
            set { Set(() => RoutesGeneric, value); }
        }

        public List<Protocol.Data._Customers.Lanvaria.LanvariaRoute> RoutesLanvaria
        {
            get { return Get(() => RoutesLanvaria, new List<Protocol.Data._Customers.Lanvaria.LanvariaRoute>()); }
            set { Set(() => RoutesLanvaria, value); }
        }

        /// <summary>
        /// Each address update object is created with the PROGRAM name the first time it is read
        /// without having been set.
        /// </summary>
        public UpdateCustomerCompany PickupAddressUpdate
        {
            get { return Get(() => PickupAddressUpdate, new UpdateCustomerCompany(PROGRAM)); }
            set { Set(() => PickupAddressUpdate, value); }
        }

        public UpdateCustomerCompany DeliveryAddressUpdate
        {
            get { return Get(() => DeliveryAddressUpdate, new UpdateCustomerCompany(PROGRAM)); }
            set { Set(() => DeliveryAddressUpdate, value); }
        }

        public Preferences Prefs
        {
            get { return Get(() => Prefs, new Preferences()); }
            set { Set(() => Prefs, value); }
        }

        /// <summary>
        /// Reads preferences from GlobalDataModel, not from the server, then applies the saved
        /// shipment defaults through LoadDefaultsPreference before the View and flags are set from
        /// them.
        /// </summary>
        public void GetPreferences()
        {
            if (! IsInDesignMode)
            {
                Logging.WriteLogLine($"Getting Preferences");

                Prefs = GlobalDataModel.Preferences;
                Logging.WriteLogLine($"Found {Prefs?.Count} preferences;");
                LoadDefaultsPreference();

                if (View != null)
                {
                    // The chained assignments set both controls in each pair from one flag, so the
                    // call date and time pickers share IsCallTimeEnabled, and the clear-driver
                    // label and driver list share IsDispatchToDriverEnabled.
                    View.dtpCallDate.IsEnabled =
                        View.tpCallTime.IsEnabled =
                        IsCallTimeEnabled;
                    View.lblClearDriver.IsEnabled =
                        View.cbDrivers.IsEnabled =
                        IsDispatchToDriverEnabled;
                }

                Preference preference;
                string    configs = string.Empty;

                // The flags below change only when there is at least one preference and a View is
                // attached. Otherwise they keep their current values, which start as false.
                if (Prefs?.Count > 0)
                {
                    if (View != null)
                    {
                        // This one is matched on the trimmed DevicePreference code. The rest match
                        // a substring of Description. In each case only the first match counts,
                        // and a missing preference leaves the flag false.
                        preference                = Prefs.Where(P => P.DevicePreference.Trim() == "DECIMAL_WEIGHT").FirstOrDefault();
                        IsMinimumWeightChangeLessThanOne  = preference != null && preference.Enabled;

                        preference = Prefs.Where(P => P.Description.Contains("hide default - Delivery")).FirstOrDefault();
                        IsDefaultCheckBoxDeliveryHidden = preference != null && preference.Enabled;
                        // Hidden, unlike Collapsed, keeps the checkbox's layout space, so the
                        // surrounding controls do not shift.
                        if (IsDefaultCheckBoxDeliveryHidden)
                            View.CbDeliveryAddressDefault.Visibility = Visibility.Hidden;
                        else View.CbDeliveryAddressDefault.Visibility = Visibility.Visible;

                        preference             = Prefs.Where(P => P.Description.Contains("hide default - Pickup")).FirstOrDefault();
                        IsDefaultCheckBoxPickupHidden = preference != null && preference.Enabled;
                        if (IsDefaultCheckBoxPickupHidden)
                            View.CbPickupAddressDefault.Visibility = Visibility.Hidden;
                        else View.CbPickupAddressDefault.Visibility = Visibility.Visible;

                        preference      = Prefs.Where(P => P.Description.Contains("Show Clone \"Pickup\"")).FirstOrDefault();
                        IsShowClonePickup = preference != null && preference.Enabled;
                        if (! IsShowClonePickup)
                        {
                            // The menu item and the button are always shown or hidden together
                            // through the chained assignment.
                            View.MiClonePickup.Visibility = View.btnClonePickup.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            View.MiClonePickup.Visibility = View.btnClonePickup.Visibility = Visibility.Visible;
                        }

                        preference      = Prefs.Where(P => P.Description.Contains("Show Clone \"Return\"")).FirstOrDefault();
                        IsShowCloneReturn = preference != null && preference.Enabled;
                        if (! IsShowCloneReturn)
                        {
                            View.MiCloneReturn.Visibility = View.btnCloneReturn.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            View.MiCloneReturn.Visibility = View.btnCloneReturn.Visibility = Visibility.Visible;
                        }


                        preference          = Prefs.Where(P => P.Description.Contains("Use Global Address Book")).FirstOrDefault();
                        UseGlobalAddressBook = preference != null && preference.Enabled;
                        
                        // Description is lower-cased and trimmed, so only a description of
                        // "lanvaria" in any case matches.
                        preference = Prefs.Where(P => P.Description.ToLower().Trim() == "lanvaria").FirstOrDefault();
                        IsLanvaria      = preference != null && preference.Enabled;

                        IsLanvaria = Globals.Company.CarrierId.TrimToLower() == "lanvaria";

                        // The remaining preferences only set flags here. Controls for rating,
                        // surcharges and the dimensional weight widget read these flags elsewhere.
                        preference          = Prefs.Where(P => P.Description.Contains("Package Type QUOTES overrides RateMatrix")).FirstOrDefault();
                        DoesPackageTypeQuotesOverrideTripMatrix = preference != null && preference.Enabled;

                        preference          = Prefs.Where(P => P.Description.Contains("Enable Surcharges")).FirstOrDefault();
                        AreSurchargesEnabled = preference != null && preference.Enabled;

                        preference          = Prefs.Where(P => P.Description.Contains("Show Dimensional Weight")).FirstOrDefault();
                        IsDimWidgetEnabled   = preference != null && preference.Enabled;

                        Logging.WriteLogLine($"DEBUG IsDimWidgetEnabled: {IsDimWidgetEnabled}");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the address book to use, its entries in key order, and each entry's company name
        /// in that same order. A null book is replaced by an empty one. When UseGlobalAddressBook
        /// is set, the passed book is ignored and the global addresses are returned instead.
        /// </summary>
        private (SortedDictionary<string, CompanyByAccountSummary>, List<CompanyByAccountSummary>,
                List<string>) ChooseAddressBook_Test(SortedDictionary<string, CompanyByAccountSummary> addressBook)
        {
            if (addressBook == null)
                addressBook = new SortedDictionary<string, CompanyByAccountSummary>();

            List<CompanyByAccountSummary> companyByAccountSummaryCollection = new List<CompanyByAccountSummary>();
            List<string> companyNameCollection = new List<string>();

            if (UseGlobalAddressBook)
            {
                Logging.WriteLogLine("Using GlobalAddressBook - GlobalAddress.Count: " + GlobalAddressesModel.GlobalAddresses.Count);
                addressBook     = GlobalAddressesModel.GlobalAddresses;
            }
            else
                Logging.WriteLogLine("NOT using GlobalAddressBook");

            // A SortedDictionary enumerates its keys in sorted order, so both output lists follow
            // key order.
            foreach (string key in addressBook.Keys)
            {
                lock (companyByAccountSummaryCollection)
                {
                    companyByAccountSummaryCollection.Add(addressBook[key]);
                }

                lock (companyNameCollection)
                {
                    // Each value is cast to CompanyByAccountAndCompanyName to read its name. The
                    // name list therefore matches the summary list index for index.
                    companyNameCollection.Add(((CompanyByAccountAndCompanyName) addressBook[key]).CompanyName);
                }
            }

            return (addressBook, companyByAccountSummaryCollection, companyNameCollection);
        }

        /// <summary>
        /// True when some CompanyDetail in the list has a CompanyNumber equal to the summary's
        /// CustomerCode. The scan stops at the first match, and a null list gives false.
        /// </summary>
        private static bool DoesCustomerCompaniesDetailedContainCompanySummaryListItem(CompanyDetailList cdl, CompanyByAccountAndCompanyName cbas)
        {
            bool result = false;
            if (cdl != null)
            {
                foreach (CompanyDetail cbsl in cdl)
                {
                    if (cbsl.Company.CompanyNumber == cbas.CustomerCode)
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        public string SelectedPickupAddress
        {
            get { return Get(() => SelectedPickupAddress, ""); }
            set { Set(() => SelectedPickupAddress, value); }
        }

        public bool IsPickupAddressesDropDownOpen
        {
            get { return Get(() => IsPickupAddressesDropDownOpen, false); }
            set { Set(() => IsPickupAddressesDropDownOpen, value); }
        }

        /// <summary>
        /// Opening the pickup list does nothing. Once it closes, the View loads whatever address is
        /// then selected.
        /// </summary>
        [DependsUpon(nameof(IsPickupAddressesDropDownOpen))]
        public void WhenIsPickupAddressesDropDownOpenChanges()
        {
            if (! IsPickupAddressesDropDownOpen)
            {
                View?.LoadSelectedPickupAddress();
            }
        }

        public string SelectedDeliveryAddress
        {
            get { return Get(() => SelectedDeliveryAddress, ""); }
            set { Set(() => SelectedDeliveryAddress, value); }
        }

        public bool IsDeliveryAddressesDropDownOpen
        {
            get { return Get(() => IsDeliveryAddressesDropDownOpen, false); }
            set { Set(() => IsDeliveryAddressesDropDownOpen, value); }
        }

        /// <summary>
        /// Mirrors the pickup handler: the delivery address is loaded only when the drop-down
        /// closes.
        /// </summary>
        [DependsUpon(nameof(IsDeliveryAddressesDropDownOpen))]
        public void WhenIsDeliveryAddressesDropDownOpenChanges()
        {
            if (! IsDeliveryAddressesDropDownOpen)
            {
                View?.LoadSelectedDeliveryAddress();
            }
        }

        public LOG Log
        {
            get { return Get(() => Log, LOG.DOMESTIC); }
            set { Set(() => Log, value); }
        }

        public string User
        {
            get { return Get(() => User, ""); }
            set { Set(() => User, value); }
        }

        public bool IsNewTrip
        {
            get { return Get(() => IsNewTrip, false); }
            set { Set(() => IsNewTrip, value); }
        }

        public void WhenIsNewTripChanges()
        {
            Logging.WriteLogLine("IsNewTrip: " + IsNewTrip);
        }

        public string HelpUri
        {
            get
            {
                return Get(() => HelpUri, "https://wiki.example/pages/How+to+Use+the+Shipment+Entry+Tab");
            }
        }

        /// <summary>
        /// Like ZoneNames, this falls back to the shared GlobalDataModel list until GetZoneNames
        /// replaces it with the zones that have names.
        /// </summary>
        public List<Zone> ZoneObjects
        {
            get { return Get(() => ZoneObjects, GlobalDataModel.ZoneObjects); }
            set { Set(() => ZoneObjects, value); }
        }

        public bool IsMinimumWeightChangeLessThanOne
        {
            get { return Get(() => IsMinimumWeightChangeLessThanOne, false); }
            set { Set(() => IsMinimumWeightChangeLessThanOne, value); }
        }

        public bool IsDefaultCheckBoxDeliveryHidden
        {
            get { return Get(() => IsDefaultCheckBoxDeliveryHidden, false); }
            set { Set(() => IsDefaultCheckBoxDeliveryHidden, value); }
        }

        /// <summary>
        /// Turns the flag into a Visibility name for XAML binding: true gives "Hidden" and false
        /// gives "Visible". It is recomputed whenever the flag changes.
        /// </summary>
        [DependsUpon(nameof(IsDefaultCheckBoxDeliveryHidden))]
        public string IsDefaultCheckBoxDeliveryHiddenString
        {
            get
            {
                string result = "Visible";
                if (IsDefaultCheckBoxDeliveryHidden)
                    result = "Hidden";
                return result;
            }
        }

        public bool IsDefaultCheckBoxPickupHidden
        {
            get { return Get(() => IsDefaultCheckBoxPickupHidden, false); }
            set { Set(() => IsDefaultCheckBoxPickupHidden, value); }
        }

        /// <summary>
        /// Same mapping as the delivery string: true gives "Hidden" and false gives "Visible".
        /// </summary>
        [DependsUpon(nameof(IsDefaultCheckBoxPickupHidden))]
        public string IsDefaultCheckBoxPickupHiddenString
        {
            get
            {
                string result = "Visible";
                if (IsDefaultCheckBoxPickupHidden)
                    result = "Hidden";
                return result;
            }
        }

        public bool IsShowClonePickup
        {
            get { return Get(() => IsShowClonePickup, false); }
            set { Set(() => IsShowClonePickup, value); }
        }

        [DependsUpon(nameof(IsShowClonePickup))]
        public string IsShowClonePickupString
        {
            get
            {
                string result = "Visible";
                if (IsShowClonePickup)
                    result = "Hidden";
                return result;
            }
        }

        public bool IsShowCloneReturn
        {
            get { return Get(() => IsShowCloneReturn, false); }
            set { Set(() => IsShowCloneReturn, value); }
        }

        [DependsUpon(nameof(IsShowCloneReturn))]
        public string IsShowCloneReturnString
        {
            get
            {
                string result = "Visible";
                if (IsShowCloneReturn)
                    result = "Hidden";
                return result;
            }
        }

        public bool UseGlobalAddressBook
        {
            get { return Get(() => UseGlobalAddressBook, false); }
            set { Set(() => UseGlobalAddressBook, value); }
        }

        public bool IsLanvaria
        {
            get { return Get(() => IsLanvaria, false); }
            set { Set(() => IsLanvaria, value); }
        }

        public bool DoesPackageTypeQuotesOverrideTripMatrix
        {
            get { return Get(() => DoesPackageTypeQuotesOverrideTripMatrix, false); }
            set { Set(() => DoesPackageTypeQuotesOverrideTripMatrix, value); }
        }

        public bool AreSurchargesEnabled
        {
            get { return Get(() => AreSurchargesEnabled, false); }
            set { Set(() => AreSurchargesEnabled, value); }
        }
        /// <summary>
        /// With doCheck true (the default), it saves only when CheckForChangedDefaultsAndUpdate
        /// reports a change. With doCheck false, it skips the check and always sends the update.
        /// </summary>
        private async Task SaveDefaultsPreference(bool doCheck = true)
        {
            Logging.WriteLogLine("Saving Defaults");
            bool changed = false;
            if (doCheck)
                changed = CheckForChangedDefaultsAndUpdate();
            // The single | evaluates both operands, but both are plain locals by now, so this acts
            // like a logical or: false with true saves, and true with false does not.
            if(!doCheck | changed)
            {
                // The preference is filled in before sending: a fixed name, enabled, string data
                // type, and Defaults serialized to JSON with Json.NET as the string value.
                if (ShipmentEntryDefaultsPreference != null)
                {
                    ShipmentEntryDefaultsPreference.Description = DEFAULTS_PREFERENCE_NAME;
                    ShipmentEntryDefaultsPreference.Enabled = true;
                    ShipmentEntryDefaultsPreference.DataType = Preference.STRING;
                    ShipmentEntryDefaultsPreference.StringValue = JsonConvert.SerializeObject(Defaults);
                }
                await Azure.Client.RequestUpdatePreference(ShipmentEntryDefaultsPreference);
            }
        }

        /// <summary>
        /// The preference record that shipment defaults are saved into. SaveDefaultsPreference
        /// fills in its fields only when this is already set.
        /// </summary>
        public Preference ShipmentEntryDefaultsPreference { get; set; }
    }
}

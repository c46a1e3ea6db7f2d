/*
 * Fills the trip entry form from the selected trip. WhenCurrentTripChanges copies CurrentTrip into
 * DtCopy and, when asked, rebuilds the address book. It then does the field-by-field fill on a
 * pool thread. The fill first waits for company addresses to load, then resolves address
 * selections, countries, regions, zones and packages. It also builds the per-package inventory map
 * and looks up the customer company remotely. It ends with a Dispatcher call that adjusts map
 * controls and re-raises change notifications for the date and address fields.
 */
using AzureRemoteService;
using ClosedXML.Excel;
using Ids;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using Protocol;
using Protocol.Data;
using Protocol.Data._Customers.Lanvaria;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ViewModels.Trips.Boards;
using ViewModels.Trips.Boards.Common;
using XamlViewModel.Wpf;
using Utils;

using Image = System.Windows.Controls.Image;
using ComboBox = System.Windows.Controls.ComboBox;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using DataFormats = System.Windows.DataFormats;
using static Protocol.Data.Constants;

namespace ViewModels.Trips.TripEntry {
    using SyviDex;
    using ProtocolData = Protocol.Data;


    public partial class TripEntryModel : ViewModelBase {
        /// <summary>
        /// Copies CurrentTrip into DtCopy, rebuilds the trip's address book when reload is set, and
        /// then fills the form. The fill runs on a thread-pool thread, so every property set there
        /// happens off the UI thread; bindings that must refresh are raised again through the
        /// Dispatcher at the end.
        /// </summary>
        public async Task WhenCurrentTripChanges(bool reload) {
            this.DtCopy = this.CurrentTrip;
            if (reload)
                await this.RebuildAddressBookForTrip();

            await Task.Run(async () => {
                // Blocks this pool thread until LoadCompanyAddresses finishes, so the company
                // address lookup and the AddressNames scans below start only after that load
                // completes.
                Task.WaitAll(Task.Run(async () => await this.LoadCompanyAddresses()));

                this.Status1 = (int)this.DtCopy.Status1;
                this.DriverCode = this.DtCopy.Driver;
                this.SelectedDriver = this.DriverCode.ToLower();
                this.TPU = this.DtCopy.PickupTime.ToString();
                this.TDEL = this.DtCopy.DeliveryTime.ToString();
                // The cast requires DtCopy to be a TripUpdate at run time; any other Trip type
                // throws InvalidCastException here and stops the fill.
                this.TVER = ((TripUpdate)this.DtCopy).VerifiedTime.ToString();
                this.TripId = this.DtCopy.TripId;
                this.Account = this.DtCopy.AccountId;
                // Customer starts as the account id and is replaced with the company name only if
                // the remote lookup further down succeeds.
                this.Customer = this.DtCopy.AccountId;
                if (this.CustomerPhone.IsNullOrWhiteSpace() && this.DtCopy.BillingAddressPhone.IsNullOrWhiteSpace())
                    this.CustomerPhone = this.DtCopy.BillingAddressPhone;
                this.CustomerNotes = this.DtCopy.BillingAddressNotes;
                this.Reference = this.DtCopy.Reference;
                this.CallTakerId = this.DtCopy.CallTakerId;

                // Notes stored on the customer's company address take priority over the billing
                // notes just set, but only when they are not blank.
                CompanyAddress costomerCompanyAddress = await this.GetCompanyAddress(this.DtCopy.AccountId);
                if (costomerCompanyAddress != null && costomerCompanyAddress.Notes.IsNotNullOrWhiteSpace())
                    this.CustomerNotes = costomerCompanyAddress.Notes;
                this.Reference = this.DtCopy.Reference;
                this.CallName = this.DtCopy.CallerName;
                this.CallPhone = this.DtCopy.CallerPhone;
                this.CallEmail = this.DtCopy.CallerEmail;
                if (!string.IsNullOrEmpty(this.DtCopy.CallTime.ToString())) {
                    // CallDate and CallTime are set again later from the local time of Ct, so
                    // these values hold only until then.
                    this.CallDate = this.DtCopy.Ct.HasValue ? this.DtCopy.Ct.Value.DateTime : DateTime.MinValue;
                    this.CallTime = this.DtCopy.Ct.HasValue ? this.DtCopy.Ct.Value.DateTime : DateTime.MinValue;
                }
                this.IsQuote = this.DtCopy.IsQuote;
                this.UndeliverableNotes = this.DtCopy.UndeliverableNotes;
                this.PickupCompany = this.DtCopy.PickupCompanyName;
                var selectedPickupAddress = string.Empty;
                // Pickup names are matched trimmed and lower-cased on both sides, so a trip name
                // of "  North Depot" selects an address book entry "north depot "; with no match
                // the trip's own text is used as the selection.
                var testPickupCompany = this.DtCopy.PickupCompanyName.Trim().ToLower();
                foreach (var name in this.AddressNames) {
                    if (name.Trim().ToLower() == testPickupCompany) {
                        selectedPickupAddress = name;
                        break;
                    }
                }
                this.SelectedPickupAddress = !string.IsNullOrEmpty(selectedPickupAddress) ? selectedPickupAddress : this.DtCopy.PickupCompanyName;

                this.PickupName = this.DtCopy.PickupContact;
                this.PickupPhone = this.DtCopy.PickupAddressPhone;
                this.PickupSuite = this.DtCopy.PickupAddressSuite;
                // Joins both address lines with a space and trims, so "12 Main St" with an empty
                // second line becomes "12 Main St" with no trailing space.
                this.PickupStreet = (this.DtCopy.PickupAddressAddressLine1 + " " + this.DtCopy.PickupAddressAddressLine2).Trim();
                this.PickupCity = this.DtCopy.PickupAddressCity;

                // Takes the trip's pickup country when it is non-blank and differs from the
                // current one. Otherwise it falls back to the delivery country if that is
                // non-blank. When the trip's pickup country already equals PickupCountry, the
                // delivery country can replace it.
                if (this.DtCopy.PickupAddressCountry.IsNotNullOrWhiteSpace() && this.DtCopy.PickupAddressCountry != this.PickupCountry)
                    this.PickupCountry = this.DtCopy.PickupAddressCountry;
                else if (this.DtCopy.DeliveryAddressCountry.IsNotNullOrWhiteSpace()) this.PickupCountry = this.DtCopy.DeliveryAddressCountry;
                // Runs the country handler before the region lookup, so any change it makes to
                // PickupRegions is in place when the region is searched.
                this.WhenPickupCountryChanges();

                this.PickupProvState = this.FindItemInRegionsList(this.PickupRegions, this.DtCopy.PickupAddressRegion);
                // If the region is not found in the list, it is resolved as an abbreviation within
                // PickupCountry.
                if (this.PickupProvState.IsNullOrWhiteSpace()) this.PickupProvState = CountriesRegions.FindRegionForAbbreviationAndCountry(this.DtCopy.PickupAddressRegion, this.PickupCountry);

                this.PickupPostalZip = this.DtCopy.PickupAddressPostalCode;
                this.WhenPickupPostalZipChanges();

                // The trip's stored zone is used only if PickupZone is still blank here, so a zone
                // already present, including one set by the postal code handler above, is kept.
                if (this.PickupZone.IsNullOrWhiteSpace()) { this.PickupZone = this.DtCopy.PickupZone; }

                this.PickupAddressNotes = this.DtCopy.PickupAddressNotes;
                this.PickupNotes = this.DtCopy.PickupNotes;

                this.DeliveryCompany = this.DtCopy.DeliveryCompanyName;
                var selectedDeliveryAddress = string.Empty;
                foreach (var name in this.AddressNames) {
                    // Unlike the pickup match, this compares the address book name as it stands
                    // with the lower-cased trip name, without trimming, so only entries stored in
                    // lower case can match.
                    if (name == this.DtCopy.DeliveryCompanyName.ToLower()) {
                        selectedDeliveryAddress = name;
                        break;
                    }
                }
                this.SelectedDeliveryAddress = !string.IsNullOrEmpty(selectedDeliveryAddress) ? selectedDeliveryAddress : this.DtCopy.DeliveryCompanyName;

                this.DeliveryName = this.DtCopy.DeliveryContact;
                this.DeliveryPhone = this.DtCopy.DeliveryAddressPhone;
                this.DeliverySuite = this.DtCopy.DeliveryAddressSuite;
                this.DeliveryStreet = (this.DtCopy.DeliveryAddressAddressLine1 + " " + this.DtCopy.DeliveryAddressAddressLine2).Trim();
                this.DeliveryCity = this.DtCopy.DeliveryAddressCity;

                // Mirrors the pickup country rule: the trip's delivery country, else the pickup
                // country.
                if (this.DtCopy.DeliveryAddressCountry.IsNotNullOrWhiteSpace() && this.DtCopy.DeliveryAddressCountry != this.DeliveryCountry)
                    this.DeliveryCountry = this.DtCopy.DeliveryAddressCountry;
                else if (this.DtCopy.PickupAddressCountry.IsNotNullOrWhiteSpace()) this.DeliveryCountry = this.DtCopy.PickupAddressCountry;
                this.WhenDeliveryCountryChanges();

                this.DeliveryProvState = this.FindItemInRegionsList(this.DeliveryRegions, this.DtCopy.DeliveryAddressRegion);
                if (this.DeliveryProvState.IsNullOrWhiteSpace()) this.DeliveryProvState = CountriesRegions.FindRegionForAbbreviationAndCountry(this.DtCopy.DeliveryAddressRegion, this.DeliveryCountry);

                this.DeliveryPostalZip = this.DtCopy.DeliveryAddressPostalCode;
                this.WhenDeliveryPostalZipChanges();

                if (this.DeliveryZone.IsNullOrWhiteSpace()) { this.DeliveryZone = this.DtCopy.DeliveryZone; }

                this.DeliveryAddressNotes = this.DtCopy.DeliveryAddressNotes;
                this.DeliveryNotes = this.DtCopy.DeliveryNotes;
                this.DriverNotes = this.DtCopy.DriverNotes;

                this.ServiceLevel = this.DtCopy.ServiceLevel;
                this.PackageType = this.DtCopy.PackageType;
                // ReadyDate and DueDate are set again below from local times.
                this.ReadyDate = this.DtCopy.ReadyTime.HasValue ? this.DtCopy.ReadyTime.Value.DateTime : DateTime.MinValue;
                this.DueDate = this.DtCopy.DueTime.HasValue ? this.DtCopy.DueTime.Value.DateTime : DateTime.MinValue;

                this.POP = this.DtCopy.POP;
                this.POD = this.DtCopy.POD;


                // Overwrites the lower-cased driver selection made earlier with the driver code
                // exactly as stored on the trip.
                this.SelectedDriver = this.DtCopy.Driver;
                this.TripPackages = new ObservableCollection<DisplayPackage>();
                // Replaces the collection that was just created with the trip's own packages, each
                // wrapped for display; the rows are copied back into the trip when it is saved.
                this.TripPackages = new ObservableCollection<DisplayPackage>(this.DtCopy.Packages.Select(P => new DisplayPackage(P)));
                // A trip with no package rows gets one row built from its trip-level pieces,
                // weight and package type, so the grid always has at least one package.
                if (this.TripPackages.Count == 0) {
                    this.TripPackages.Clear();
                    var tp = new TripPackage() { Pieces = this.DtCopy.Pieces, Weight = this.DtCopy.Weight, PackageType = this.DtCopy.PackageType };
                    var dp = new DisplayPackage(tp);
                    this.TripPackages.Add(dp);
                }
                else {
                    // DIM mode is switched on only when the widget is enabled and the first
                    // package has a positive length, width or height. Later packages are not
                    // checked, and the view call is skipped while no view is attached.
                    if (this.IsDimWidgetEnabled) {
                        if (this.TripPackages[0].Length > 0 || this.TripPackages[0].Width > 0 || this.TripPackages[0].Height > 0) {
                            this.IsDIM = true;
                            var view = this.View;
                            if (view != null)
                                view.ToggleDIMFieldsEnabled(true);
                        }
                    }
                }
                //Trip Items
                this.TripItemsInventory.Clear();
                // Keys are 1-based package numbers in ascending order. A package without items
                // gets no entry, so with items only on the second package the map holds just key
                // 2.
                var primaryList = new SortedDictionary<int, List<ExtendedInventory>>();
                for (var i = 0; i < this.TripPackages.Count; i++) {
                    var Package = this.TripPackages[i];

                    if (Package.Items.IsNotNull() && Package.Items.Count > 0) {
                        var secondaryList = new List<ExtendedInventory>();
                        foreach (var item in Package.Items) {
                            if (item != null) {
                                // Each item is matched to the first inventory entry with the same
                                // barcode; items with no matching barcode are left out of the
                                // package's list.
                                foreach (LanvariaInventory inventoryItem in this.Inventory) {
                                    if (inventoryItem.Barcode == item.Barcode) {
                                        var tempInv = inventoryItem;
                                        var invent = new ExtendedInventory(item.Description, (int)item.Pieces, item.ItemCode, tempInv);
                                        secondaryList.Add(invent);
                                        break;
                                    }
                                }
                            }
                        }
                        // Index 0 becomes key 1, matching the package numbering the user sees.
                        primaryList.Add(i + 1, secondaryList);
                    }
                }
                this.TripItemsInventory = primaryList;
                // The first package's items are pre-selected only when that package has an entry
                // in the map.
                if (this.TripItemsInventory.Count > 0 && this.TripItemsInventory.ContainsKey(1))
                    this.SelectedInventoryForTripItem = this.TripItemsInventory[1];

                // Converts the stored offsets to local time; date and time fields receive the same
                // DateTime, and a missing value becomes DateTime.MinValue.
                this.CallDate = this.DtCopy.Ct.HasValue ? this.DtCopy.Ct.Value.LocalDateTime : DateTime.MinValue;
                this.CallTime = this.DtCopy.Ct.HasValue ? this.DtCopy.Ct.Value.LocalDateTime : DateTime.MinValue;
                this.ReadyDate = this.DtCopy.ReadyTime.HasValue ? this.DtCopy.ReadyTime.Value.LocalDateTime : DateTime.MinValue;
                this.ReadyTime = this.DtCopy.ReadyTime.HasValue ? this.DtCopy.ReadyTime.Value.LocalDateTime : DateTime.MinValue;
                this.DueDate = this.DtCopy.DueTime.HasValue ? this.DtCopy.DueTime.Value.LocalDateTime : DateTime.MinValue;
                this.DueTime = this.DtCopy.DueTime.HasValue ? this.DtCopy.DueTime.Value.LocalDateTime : DateTime.MinValue;

                var foundItem = string.Empty;
                foreach (var name in this.AddressNames) {
                    // A second, exact lower-case match that changes the selection only on success,
                    // so the choice made above stays when nothing matches.
                    if (name == this.DtCopy.PickupCompanyName.ToLower()) {
                        foundItem = name;
                        break;
                    }
                }
                if (!string.IsNullOrEmpty(foundItem))
                    this.SelectedPickupAddress = foundItem;

                foundItem = string.Empty;
                foreach (var name in this.AddressNames) {
                    if (name == this.DtCopy.DeliveryCompanyName.ToLower()) {
                        foundItem = name;
                        break;
                    }
                }
                if (!string.IsNullOrEmpty(foundItem))
                    this.SelectedDeliveryAddress = foundItem;



                // Billing phone fills CustomerPhone only when the form has none and the trip has
                // one.
                if (this.CustomerPhone.IsNullOrWhiteSpace() && this.DtCopy.BillingAddressPhone.IsNotNullOrWhiteSpace())
                    this.CustomerPhone = this.DtCopy.BillingAddressPhone;
                // Resets CustomerNotes to the billing notes, replacing the company address notes
                // set earlier; the remote customer company notes below may replace them again.
                this.CustomerNotes = this.DtCopy.BillingAddressNotes;

                try {
                    // The remote lookup is skipped in design mode, so the designer never calls the
                    // service.
                    if (!ViewModelBase.IsInDesignMode) {
                        var customerCompany = await Azure.Client.RequestGetResellerCustomerCompany(this.DtCopy.AccountId);
                        this.Customer = customerCompany.CompanyName;

                        if (customerCompany != null && customerCompany.Notes.IsNotNullOrWhiteSpace())
                            this.CustomerNotes = customerCompany.Notes;
                    }
                }
                catch (Exception e1) {
                    Utils.Windows.Logging.WriteLogLine($"Exception thrown looking up Customer for AccountId: {this.DtCopy.AccountId} e->{e1}");
                }

                // Invoke runs synchronously on the UI thread, which the map widget and the view's
                // controls need. The outer task does not finish until this block has run.
                ViewModelBase.Dispatcher.Invoke(() => {
                    if (this.View != null) {
                        var view = this.View;
                        // The map widget and its toggle are disabled when the address-required
                        // setting is null or when IsDept holds for the delivery address book.
                        if (DataStore.Instance.IsAddressRequired == null || IsDept(AddressBook, AddressBook.Deliveries)) {
                            if (this.WidgetMap != null)
                                this.WidgetMap.IsEnabled = false;

                            if (view.tbMap != null)
                                view.tbMap.IsEnabled = false;
                        }
                    }

                    // These properties were set on the pool thread, so their notifications are
                    // raised again here on the UI thread to make the bound controls refresh.
                    this.OnPropertyChanged("Status1");
                    this.OnPropertyChanged("CallDate");
                    this.OnPropertyChanged("CallTime");
                    this.OnPropertyChanged("ReadyDate");
                    this.OnPropertyChanged("ReadyTime");
                    this.OnPropertyChanged("DueDate");
                    this.OnPropertyChanged("DueTime");
                    this.OnPropertyChanged("SelectedPickupAddress");
                    this.OnPropertyChanged("PickupSuite");
                    this.OnPropertyChanged("PickupStreet");
                    this.OnPropertyChanged("PickupCity");
                    this.OnPropertyChanged("PickupProvState");
                    this.OnPropertyChanged("PickupPostalZip");
                    this.OnPropertyChanged("SelectedDeliveryAddress");
                    this.OnPropertyChanged("DeliverySuite");
                    this.OnPropertyChanged("DeliveryStreet");
                    this.OnPropertyChanged("DeliveryCity");
                    this.OnPropertyChanged("DeliveryProvState");
                    this.OnPropertyChanged("DeliveryPostalZip");
                });
            });

        }
    }
}

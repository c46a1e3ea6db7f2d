using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;
using AzureRemoteService;
using Newtonsoft.Json;
using Protocol.Data;
using Utils;
using Utils.Windows;
using ViewModels.Trips.Boards;
using ViewModels.Trips.Boards.Common;

namespace ViewModels.Trips.TripEntry
{
    /// <summary>
    /// Where the entry form's addresses come from: the account's own book, or the shared
    /// (global) book that holds the delivery addresses of every account.
    /// </summary>
    public enum AddressBook
    {
        Account,
        Deliveries
    }

    public partial class TripEntryModel : global::XamlViewModel.Wpf.ViewModelBase
    {
        #region Account
        public string SelectedAccount { get => Get(() => SelectedAccount, ""); set => Set(() => SelectedAccount, value); }

        public bool IsSelectedAccountDropDownOpen { get => Get(() => IsSelectedAccountDropDownOpen, false); set => Set(() => IsSelectedAccountDropDownOpen, value); }

        /// <summary>
        /// The account chosen in the account list takes effect once the list closes, as the
        /// customer list does.
        /// </summary>
        [DependsUpon(nameof(IsSelectedAccountDropDownOpen))]
        public void WhenIsSelectedAccountDropDownOpenChanges()
        {
            if (!IsSelectedAccountDropDownOpen && SelectedAccount.IsNotNullOrWhiteSpace() && SelectedAccount != Account)
                WhenAccountChanges();
        }

        /// <summary>
        /// Shows which address defaults are remembered for the account; with applyDefaults the
        /// remembered addresses are also put into the form.
        /// </summary>
        public async Task WhenSelectedAccountChanges(bool applyDefaults)
        {
            var HasPickup = Defaults.ContainsKey(DEFAULT_PREFIX_PICKUP + SelectedAccount);
            var HasDelivery = Defaults.ContainsKey(DEFAULT_PREFIX_DELIVERY + SelectedAccount);
            Dispatcher.Invoke(() =>
            {
                if (View != null)
                {
                    View.CbPickupAddressDefault.IsChecked = HasPickup;
                    View.CbDeliveryAddressDefault.IsChecked = HasDelivery;
                }
                IsPickupAddressDefaultChecked = HasPickup;
                IsDeliveryAddressDefaultChecked = HasDelivery;
            });
            if (applyDefaults)
                await ApplyDefaultsToAddressFields();
        }

        /// <summary>
        /// Takes the account list again from the shared address model after it reloaded.
        /// </summary>
        public void ReloadPrimaryCompanies()
        {
            CompanyNames = GlobalAddressesModel.CompanyNames;
            Companies = GlobalAddressesModel.Companies;
        }

        [DependsUpon(nameof(Companies))]
        public void WhenCompaniesChanges() => LoadCompanyAddresses();

        /// <summary>
        /// Makes sure the account list is loaded and rebuilds the customer-name lookup from it
        /// (the first company of a name wins).
        /// </summary>
        public Task LoadCompanyAddresses()
        {
            if ((Companies == null || Companies.Count == 0) && GlobalAddressesModel.Companies?.Count > 0)
                Companies = GlobalAddressesModel.Companies;

            var Names = new SortedDictionary<string, CompanyAddress>(StringComparer.OrdinalIgnoreCase);
            foreach (var Company in (Companies ?? new List<CompanyAddress>()).ToList())
            {
                if (Company != null && Company.CompanyName.IsNotNullOrWhiteSpace() && !Names.ContainsKey(Company.CompanyName))
                    Names.Add(Company.CompanyName, Company);
            }
            Dispatcher.Invoke(() => CompanyFullNames = Names);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The account's address summaries from the server, kept in the page's cache; the cached
        /// copy is used when the server gives none.
        /// </summary>
        public async Task<CompanySummaryList> GetCompanySummaryForAccountId(string accountId)
        {
            var Key = accountId ?? "";
            var List = Key.IsNotNullOrWhiteSpace() ? await Azure.Client.RequestGetCustomerCompaniesSummary(Key) : null;
            lock (DictCompanySummaryListsByAccountId)
            {
                if (List != null)
                    DictCompanySummaryListsByAccountId[Key] = List;
                else if (!DictCompanySummaryListsByAccountId.TryGetValue(Key, out List))
                    List = new CompanySummaryList();
            }
            return List;
        }

        /// <summary>
        /// The account's detailed addresses from the server, kept in the page's cache; the cached
        /// copy is used when the server gives none.
        /// </summary>
        public async Task<CompanyDetailList> GetCompanyDetailListForAccountId(string accountId)
        {
            var Key = accountId ?? "";
            var List = Key.IsNotNullOrWhiteSpace() ? await Azure.Client.RequestGetCustomerCompaniesDetailed(Key) : null;
            lock (DictCompanyDetailListsByAccountId)
            {
                if (List != null)
                    DictCompanyDetailListsByAccountId[Key] = List;
                else if (!DictCompanyDetailListsByAccountId.TryGetValue(Key, out List))
                    List = new CompanyDetailList();
            }
            return List;
        }

        /// <summary>
        /// The entry of the regions list that names the region (ignoring case), or the region as
        /// given when the list has none.
        /// </summary>
        public string FindItemInRegionsList(IList regions, string region)
        {
            foreach (var Item in regions ?? new List<object>())
            {
                var Name = Item?.ToString();
                if (string.Equals(Name?.Trim(), region?.Trim(), StringComparison.OrdinalIgnoreCase))
                    return Name;
            }
            return region ?? "";
        }
        #endregion

        #region Form state
        public SECTIONS CurrentSection { get => Get(() => CurrentSection, SECTIONS.BILLING); set => Set(() => CurrentSection, value); }

        /// <summary>
        /// The trip the form was last filled from.
        /// </summary>
        public DisplayTrip DtCopy { get => Get(() => DtCopy, new DisplayTrip()); set => Set(() => DtCopy, value); }

        public List<string> PackageTypes { get => Get(() => PackageTypes, new List<string>()); set => Set(() => PackageTypes, value); }

        [DependsUpon(nameof(PackageTypes))]
        public void WhenPackageTypesChanges() => Dispatcher.Invoke(() => View?.UpdatePackageTypesInComboBoxes());

        public decimal TotalCharges { get => Get(() => TotalCharges, 0m); set => Set(() => TotalCharges, value); }
        public decimal TotalFuelSurcharges { get => Get(() => TotalFuelSurcharges, 0m); set => Set(() => TotalFuelSurcharges, value); }
        public decimal TotalTaxes { get => Get(() => TotalTaxes, 0m); set => Set(() => TotalTaxes, value); }
        public decimal TotalBeforeTax { get => Get(() => TotalBeforeTax, 0m); set => Set(() => TotalBeforeTax, value); }
        public decimal TotalDeliveryCharges { get => Get(() => TotalDeliveryCharges, 0m); set => Set(() => TotalDeliveryCharges, value); }
        public decimal TotalDiscount { get => Get(() => TotalDiscount, 0m); set => Set(() => TotalDiscount, value); }
        public decimal TotalPayroll { get => Get(() => TotalPayroll, 0m); set => Set(() => TotalPayroll, value); }
        public decimal TotalTotal { get => Get(() => TotalTotal, 0m); set => Set(() => TotalTotal, value); }

        /// <summary>
        /// Empties the form for a new shipment: one package from the defaults, no charges, no
        /// driver, today's times.
        /// </summary>
        public void Execute_ClearTripEntry()
        {
            CurrentTrip = new DisplayTrip();
            DtCopy = new DisplayTrip();
            IsNewTrip = true;
            IsTripIdNotEditable = true;
            TripId = Reference = CallName = CallPhone = CallEmail = "";
            Status1 = 0;
            DriverCode = TPU = TDEL = TVER = "";
            SelectedDriver = "";
            IsQuote = false;
            UndeliverableNotes = DriverNotes = POP = POD = "";

            SelectedPickupAddress = PickupCompany = PickupName = PickupPhone = PickupSuite = PickupStreet = PickupCity = "";
            PickupPostalZip = PickupZone = PickupLocationBarcode = PickupAddressNotes = PickupNotes = "";
            SelectedDeliveryAddress = DeliveryCompany = DeliveryName = DeliveryPhone = DeliverySuite = DeliveryStreet = DeliveryCity = "";
            DeliveryPostalZip = DeliveryZone = DeliveryLocationBarcode = DeliveryAddressNotes = DeliveryNotes = "";
            ArePickupAddressFieldsReadOnly = AreDeliveryAddressFieldsReadOnly = false;

            var Now = DateTime.Now;
            CallDate = CallTime = ReadyDate = ReadyTime = DueDate = DueTime = Now;
            ServiceLevel = GetServiceDefault();

            TripCharges = new List<TripCharge>();
            DictRowSurcharge.Clear();
            TripItemsInventory.Clear();
            TotalCharges = TotalFuelSurcharges = TotalTaxes = TotalBeforeTax = TotalDeliveryCharges = TotalDiscount = TotalPayroll = TotalTotal = 0;

            TripPackages = new ObservableCollection<DisplayPackage>
            {
                new DisplayPackage(new TripPackage { PackageType = GetPackageDefault(), Pieces = GetPiecesDefault(), Weight = GetWeightDefault() })
            };

            if (View != null)
            {
                View.imagePOP.Source = null;
                View.imagePOD.Source = null;
                View.cbDrivers.SelectedIndex = -1;
                View.BuildCharges();
            }
        }
        #endregion

        #region Remembered defaults
        public bool IsPickupAddressDefaultChecked { get => Get(() => IsPickupAddressDefaultChecked, false); set => Set(() => IsPickupAddressDefaultChecked, value); }
        public bool IsDeliveryAddressDefaultChecked { get => Get(() => IsDeliveryAddressDefaultChecked, false); set => Set(() => IsDeliveryAddressDefaultChecked, value); }
        public bool IsPackageTypeDefaultChecked { get => Get(() => IsPackageTypeDefaultChecked, false); set => Set(() => IsPackageTypeDefaultChecked, value); }
        public bool IsWeightDefaultChecked { get => Get(() => IsWeightDefaultChecked, false); set => Set(() => IsWeightDefaultChecked, value); }
        public bool IsPiecesDefaultChecked { get => Get(() => IsPiecesDefaultChecked, false); set => Set(() => IsPiecesDefaultChecked, value); }
        public bool IsServiceLevelDefaultChecked { get => Get(() => IsServiceLevelDefaultChecked, false); set => Set(() => IsServiceLevelDefaultChecked, value); }
        public bool IsReadyTimeDefaultChecked { get => Get(() => IsReadyTimeDefaultChecked, false); set => Set(() => IsReadyTimeDefaultChecked, value); }
        public bool IsDueByTimeDefaultChecked { get => Get(() => IsDueByTimeDefaultChecked, false); set => Set(() => IsDueByTimeDefaultChecked, value); }

        private string GetDefault(string key) => Defaults != null && Defaults.TryGetValue(key, out var Value) ? Value : null;

        public string GetPackageDefault() => GetDefault(DEFAULT_PREFIX_PACKAGE_TYPE) ?? PackageTypes.FirstOrDefault() ?? "";

        public string GetServiceDefault() => GetDefault(DEFAULT_PREFIX_SERVICE_LEVEL) ?? ServiceLevels?.FirstOrDefault() ?? "";

        public decimal GetPiecesDefault() => decimal.TryParse(GetDefault(DEFAULT_PREFIX_PIECES), out var Value) && Value > 0 ? Value : 1;

        public decimal GetWeightDefault() => decimal.TryParse(GetDefault(DEFAULT_PREFIX_WEIGHT), out var Value) && Value > 0 ? Value : 1;

        /// <summary>
        /// Reads the remembered defaults from their preference (JSON of Defaults); without one, a
        /// new preference is prepared so that the first save creates it.
        /// </summary>
        public void LoadDefaultsPreference()
        {
            var Pref = Prefs?.FirstOrDefault(P => P.Description == DEFAULTS_PREFERENCE_NAME);
            ShipmentEntryDefaultsPreference = Pref ?? new Preference { Description = DEFAULTS_PREFERENCE_NAME, Enabled = true };
            try
            {
                Defaults = Pref != null && Pref.StringValue.IsNotNullOrWhiteSpace()
                    ? JsonConvert.DeserializeObject<SortedDictionary<string, string>>(Pref.StringValue) ?? new SortedDictionary<string, string>()
                    : new SortedDictionary<string, string>();
            }
            catch (Exception E)
            {
                Logging.WriteLogLine("ERROR reading the shipment entry defaults: " + E);
                Defaults = new SortedDictionary<string, string>();
            }
        }

        /// <summary>
        /// Stores the current value of every ticked default; true when any stored value changed.
        /// </summary>
        public bool CheckForChangedDefaultsAndUpdate()
        {
            var Changed = false;
            void Update(bool isChecked, string key, string value)
            {
                if (isChecked && value.IsNotNullOrWhiteSpace() && GetDefault(key) != value)
                {
                    Defaults[key] = value;
                    Changed = true;
                }
            }

            Update(IsPickupAddressDefaultChecked, DEFAULT_PREFIX_PICKUP + SelectedAccount, SelectedPickupAddress);
            Update(IsDeliveryAddressDefaultChecked, DEFAULT_PREFIX_DELIVERY + SelectedAccount, SelectedDeliveryAddress);
            Update(IsPackageTypeDefaultChecked, DEFAULT_PREFIX_PACKAGE_TYPE, TripPackages.FirstOrDefault()?.PackageType);
            Update(IsWeightDefaultChecked, DEFAULT_PREFIX_WEIGHT, TripPackages.FirstOrDefault()?.Weight.ToString());
            Update(IsPiecesDefaultChecked, DEFAULT_PREFIX_PIECES, TripPackages.FirstOrDefault()?.Pieces.ToString());
            Update(IsServiceLevelDefaultChecked, DEFAULT_PREFIX_SERVICE_LEVEL, ServiceLevel);
            Update(IsReadyTimeDefaultChecked, DEFAULT_PREFIX_READY_TIME, ReadyTime.ToString("HH:mm"));
            Update(IsDueByTimeDefaultChecked, DEFAULT_PREFIX_DUE_BY_TIME, DueTime.ToString("HH:mm"));
            return Changed;
        }

        /// <summary>
        /// Puts the remembered pickup and delivery addresses of the account, the service level and
        /// the ready and due times into the form.
        /// </summary>
        public Task ApplyDefaultsToAddressFields()
        {
            Dispatcher.Invoke(() =>
            {
                var Pickup = GetDefault(DEFAULT_PREFIX_PICKUP + SelectedAccount);
                if (Pickup.IsNotNullOrWhiteSpace())
                {
                    SelectedPickupAddress = Pickup;
                    View?.LoadSelectedPickupAddress();
                }
                var Delivery = GetDefault(DEFAULT_PREFIX_DELIVERY + SelectedAccount);
                if (Delivery.IsNotNullOrWhiteSpace())
                {
                    SelectedDeliveryAddress = Delivery;
                    View?.LoadSelectedDeliveryAddress();
                }
                var Service = GetDefault(DEFAULT_PREFIX_SERVICE_LEVEL);
                if (Service.IsNotNullOrWhiteSpace())
                    ServiceLevel = Service;
                if (TimeSpan.TryParse(GetDefault(DEFAULT_PREFIX_READY_TIME), out var Ready))
                    ReadyTime = ReadyDate.Date + Ready;
                if (TimeSpan.TryParse(GetDefault(DEFAULT_PREFIX_DUE_BY_TIME), out var Due))
                    DueTime = DueDate.Date + Due;
            });
            return Task.CompletedTask;
        }
        #endregion

        #region Saving
        /// <summary>
        /// Saves the trip (see Execute_SaveTrip_V1) and returns the validation errors; empty means
        /// saved.
        /// </summary>
        public Task<List<string>> Execute_SaveTrip(Dictionary<string, Control> controls, bool showMessage = true) => Execute_SaveTrip_V1(controls, showMessage);

        private static string Message(string key) => FindStringResource(key) ?? key;

        /// <summary>
        /// Marks each empty required field and returns one message per field. The address names
        /// are checked on the entered text; the reference only when the account requires it.
        /// </summary>
        private async Task<List<string>> ValidateTrip(Dictionary<string, Control> controls)
        {
            var Errors = new List<string>();
            foreach (var Pair in controls)
            {
                string Error;
                switch (Pair.Key)
                {
                    case "CompanyNames":
                        continue;
                    case "Reference":
                        Error = await SetReferenceErrorState(Pair.Value, Message("TripEntryValidationErrorsReference"));
                        break;
                    case "PickupAddress":
                    case "DeliveryAddress":
                        var Empty = (Pair.Key == "PickupAddress" ? SelectedPickupAddress : SelectedDeliveryAddress).IsNullOrWhiteSpace();
                        Pair.Value.Background = Empty ? Brushes.Yellow : Brushes.White;
                        Error = Empty ? Message("TripEntryValidationErrors" + Pair.Key) : "";
                        break;
                    default:
                        Error = SetErrorState(Pair.Value, Message("TripEntryValidationErrors" + Pair.Key));
                        break;
                }
                if (Error.IsNotNullOrWhiteSpace())
                    Errors.Add(Error);
            }
            return Errors;
        }

        /// <summary>
        /// True when the name is in the address book of the account or in the shared book.
        /// </summary>
        private bool DoesAddressNameExist(string name) =>
            name.IsNotNullOrWhiteSpace()
            && (AddressNames.Any(A => string.Equals(A?.Trim(), name.Trim(), StringComparison.OrdinalIgnoreCase))
                || DetailedAddresses.ContainsKey(name.Trim().ToLower())
                || GlobalAddressesModel.GlobalDetailedAddresses.ContainsKey(name.Trim().ToLower()));

        /// <summary>
        /// A company number for a new address: its letters and digits in capitals, for example
        /// "Acme Ltd. #2" gives "ACMELTD2".
        /// </summary>
        private static string GenerateIdFromAddressName(string name)
        {
            var Id = new string((name ?? "").Where(char.IsLetterOrDigit).ToArray()).ToUpper();
            return Id.Length > 0 ? Id : Guid.NewGuid().ToString("N").ToUpper();
        }

        /// <summary>
        /// Whether the server's copy of the trip is to be used: not when there is none, and not
        /// when it was deleted (the page is told it cannot edit a deleted trip).
        /// </summary>
        private bool CheckDeleted(Trip latest)
        {
            if (latest == null || latest.TripId.IsNullOrWhiteSpace())
                return false;
            if (latest.Status1 == STATUS.DELETED)
            {
                OnCannotEditDeleted?.Invoke();
                return false;
            }
            return true;
        }
        #endregion

        #region Map widget
        /// <summary>
        /// Settings shared by the Shipment Entry pages. IsAddressRequired stays null while no
        /// address rule is known, which keeps the map widget off.
        /// </summary>
        public sealed class DataStore
        {
            public static DataStore Instance { get; } = new DataStore();

            public bool? IsAddressRequired { get; set; }
        }

        /// <summary>
        /// The shared global book is the book of delivery addresses.
        /// </summary>
        public AddressBook AddressBook => UseGlobalAddressBook ? AddressBook.Deliveries : AddressBook.Account;

        private static bool IsDept(AddressBook book, AddressBook department) => book == department;

        /// <summary>
        /// The page's map widget (the trip's pickup and delivery coordinates).
        /// </summary>
        public Control WidgetMap => View?.tbMap;
        #endregion
    }
}

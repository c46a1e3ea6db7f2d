/*
 * Turns the trip entry form into a Trip for saving, checks required controls, loads a trip by id,
 * swaps pickup and delivery details, and clones the loaded trip. BuildTrip reads the model's bound
 * properties, package rows, per-row surcharges and computed totals. When a trip is loaded,
 * BuildTrip writes into that loaded object rather than a copy. Loading and cloning replace
 * CurrentTrip and refresh the form from it. Server calls go through Azure.Client, and property
 * writes that follow them are run through Dispatcher.Invoke in the find, swap and company-lookup
 * paths.
 */
namespace ViewModels.Trips.TripEntry
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Documents;

    using Xceed.Wpf.Toolkit;

    using Protocol.Data;

    using Utils;
    using Utils.Windows;
    using XamlViewModel.Wpf;
    using ViewModels.Trips.Boards.Common;

    using AzureRemoteService;
    

    public partial class TripEntryModel : ViewModelBase
    {
        #region -  Methods   (Private)
        #region Building Trip
        /// <summary>
        /// Builds the trip from the form's current values and returns it. Every string field is
        /// trimmed, so each property trimmed without a null check must not be null or Trim throws.
        /// Callers get the same object as CurrentTrip whenever a trip is loaded.
        /// </summary>
        private Trip BuildTrip()
        {
            Trip T = new Trip();

            // A loaded trip is reused as the target, so every assignment below changes CurrentTrip
            // itself. A new Trip is kept only when nothing is loaded.
            if (CurrentTrip != null)
                T = CurrentTrip;

            T.Program = PROGRAM;
            T.BroadcastToDispatchBoard = true;
            T.TripId = TripId.Trim();
            T.AccountId = Account.Trim();
            T.Reference = this.Reference.Trim();

            // The call taker is stamped only on new trips, so saving an edited trip leaves the
            // stored call taker as it was.
            if (IsNewTrip)
                T.CallTakerId = Globals.DataContext.MainDataContext.UserName;

            T.BillingCompanyName = this.Customer.Trim();
            T.BillingAddressPhone = this.CustomerPhone;
            T.BillingAddressNotes = this.CustomerNotes ?? "";

            T.CallerName = this.CallName.Trim();
            T.CallerPhone = this.CallPhone.Trim();
            T.CallerEmail = this.CallEmail.Trim();

            // Date and time come from separate pickers and are merged here. For example, a date
            // part of the 5th combined with a time part of 14:30:00 gives the 5th at 14:30:00; the
            // time part's own date is ignored.
            T.CallTime = new DateTime(CallDate.Year, CallDate.Month, CallDate.Day, CallTime.Hour, CallTime.Minute,
                CallTime.Second);

            T.IsQuote = IsQuote;

            T.UndeliverableNotes = UndeliverableNotes.Trim();

            // The company name prefers the selected saved address. With none selected, the contact
            // name fills both the company and contact fields.
            T.PickupCompanyName = !string.IsNullOrEmpty(SelectedPickupAddress)
                ? SelectedPickupAddress.Trim()
                : PickupName.Trim();
            T.PickupAddressBarcode = this.PickupLocation.Trim();
            T.PickupContact = this.PickupName.Trim();
            T.PickupAddressPhone = this.PickupPhone.Trim();
            T.PickupAddressSuite = this.PickupSuite.Trim();
            T.PickupAddressAddressLine1 = this.PickupStreet.Trim();
            T.PickupAddressCity = this.PickupCity.Trim();
            T.PickupAddressRegion = this.PickupProvState.Trim();
            // Country is the only pickup field with a null check; the other pickup strings are
            // trimmed directly.
            T.PickupAddressCountry = (PickupCountry == null ? "" : PickupCountry.Trim());
            T.PickupAddressPostalCode = this.PickupPostalZip.Trim();
            T.PickupZone = Extensions.FixZone(this.PickupZone);
            T.PickupAddressNotes = this.PickupAddressNotes.Trim();
            T.PickupNotes = this.PickupNotes.Trim();

            T.DeliveryCompanyName = !string.IsNullOrEmpty(SelectedDeliveryAddress)
                ? SelectedDeliveryAddress.Trim()
                : DeliveryName.Trim();
            T.DeliveryAddressBarcode = this.DeliveryLocation.Trim();
            T.DeliveryContact = this.DeliveryName.Trim();
            T.DeliveryAddressPhone = this.DeliveryPhone.Trim();
            T.DeliveryAddressSuite = this.DeliverySuite.Trim();
            T.DeliveryAddressAddressLine1 = this.DeliveryStreet.Trim();
            T.DeliveryAddressCity = this.DeliveryCity.Trim();
            T.DeliveryAddressRegion = this.DeliveryProvState.Trim();
            T.DeliveryAddressCountry = (DeliveryCountry == null ? "" : DeliveryCountry.Trim());
            T.DeliveryAddressPostalCode = this.DeliveryPostalZip.Trim();
            T.DeliveryZone = Extensions.FixZone(this.DeliveryZone);
            T.DeliveryAddressNotes = this.DeliveryAddressNotes.Trim();
            T.DeliveryNotes = this.DeliveryNotes.Trim();

            // The trip-level package type comes from the first package row only.
            if (TripPackages.IsNotNull() && TripPackages.Any())
                T.PackageType = TripPackages[0].PackageType;

            T.ServiceLevel = this.ServiceLevel.Trim();
            T.POP = this.POP.Trim();
            T.POD = this.POD.Trim();

            T.ReadyTime = new DateTime(ReadyDate.Year, ReadyDate.Month, ReadyDate.Day, ReadyTime.Hour,
                ReadyTime.Minute, ReadyTime.Second);
            T.DueTime = new DateTime(DueDate.Year, DueDate.Month, DueDate.Day, DueTime.Hour, DueTime.Minute,
                DueTime.Second);

            // Status rules: with a driver, a new trip becomes DISPATCHED, and a loaded trip keeps
            // its status if it is already DISPATCHED or later, otherwise it is raised to
            // DISPATCHED.
            if (!string.IsNullOrEmpty(SelectedDriver))
            {
                T.Driver = SelectedDriver;

                if (CurrentTrip == null)
                    T.Status1 = STATUS.DISPATCHED;
                else
                {
                    // Because T is CurrentTrip here, this keeps the loaded value. The log line
                    // below prints the status before it is raised.
                    if (CurrentTrip.Status1 >= STATUS.DISPATCHED)
                        T.Status1 = CurrentTrip.Status1;
                    else
                    {
                        Logging.WriteLogLine("Trip has driver assigned but status is " + T.Status1 +
                                             "  - changing to Dispatched");
                        T.Status1 = STATUS.DISPATCHED;
                    }
                }
            }
            else
            {
                // With no driver, a new trip or one below ACTIVE becomes ACTIVE. A loaded trip at
                // ACTIVE or beyond keeps its status.
                if (CurrentTrip == null || CurrentTrip.Status1 < STATUS.ACTIVE)
                    T.Status1 = STATUS.ACTIVE;
            }

            // Build Packages
            if (this.TripPackages.Count > 0)
            {
                // Only rows that pass the filter below end up in the trip's package list; the rest
                // are dropped from the saved trip.
                List<TripPackage> TripPkgs = new List<TripPackage>();

                for (int i = 0; i < TripPackages.Count; i++)
                {
                    DisplayPackage P = TripPackages[i];

                    // Volume is computed only when all three dimensions are positive. For example,
                    // 10 × 5 × 2 gives 100; a row with any zero dimension keeps its previous
                    // Volume.
                    if (P.Length > 0 && P.Width > 0 && P.Height > 0)
                    {
                        P.Volume = P.Length * P.Width* P.Height;
                        Logging.WriteLogLine($"DEBUG Length: {P.Length}, Width: {P.Width}, Height: {P.Height}, Volume: {P.Volume}");
                    }

                    // A row qualifies only with pieces and weight above zero and a package type
                    // that is not the empty string.
                    if (P.PackageType != string.Empty && P.Pieces > 0 && P.Weight > 0)
                    {

                        // Item is in use.
                        if (TripItemsInventory.ContainsKey(i + 1))
                        {
                            // Inventory is keyed by 1-based row number, so row index 0 reads key
                            // 1. The row's items are rebuilt from scratch on each build, so
                            // repeated builds do not duplicate them. Each inventory entry becomes
                            // one item, with its ServiceLevel used as the item code.
                            P.Items.Clear();
                            List<ExtendedInventory> LST = TripItemsInventory[i + 1];
                            foreach (ExtendedInventory EI in LST)
                            {
                                TripItem item = new TripItem()
                                {
                                    Description = EI.Inventory.Description,
                                    Barcode = EI.Inventory.Barcode,
                                    Pieces = EI.Quantity,
                                    ItemCode = EI.ServiceLevel
                                };
                                P.Items.Add(item);
                            }
                            TripPkgs.Add(P);
                        }

                        // Packages are in use
                        else
                        {
                            TripPkgs.Add(P);
                        }



                    }
                }

                // When no row qualifies, Packages is not assigned, so a loaded trip keeps the
                // package list it already had.
                if (TripPkgs.Count > 0)
                    T.Packages = TripPkgs;

                // Weight, pieces and original count come from the model's totals, not from the
                // filtered rows. They are set only when at least one package row exists.
                T.Weight = TotalWeight;
                T.Pieces = TotalPieces;
                T.OriginalPieceCount = TotalOriginal;
            }

            // Surcharge rows are removed from the existing charges first and then re-added from
            // DictRowSurcharge below, so the saved surcharges always match the current per-row
            // selections.
            List<TripCharge> Charges = TripCharges.Where(T => !T.ChargeId.StartsWith(SURCHARGE_PREFIX)).ToList();

            // Add Surcharges
            if (DictRowSurcharge.Count > 0)
            {
                foreach (int Key in DictRowSurcharge.Keys)
                {
                    if (DictRowSurcharge[Key].Count > 0)
                    {
                        foreach (Charge c in DictRowSurcharge[Key].Where(c => c != null))
                        {
                            // A surcharge is added only if no charge with the same ChargeId is
                            // already in the list. If two rows select the same surcharge, it
                            // appears once.
                            if (!Charges.Where(T => T.ChargeId == c?.ChargeId).Any() && c != null)
                            {
                                Logging.WriteLogLine("Creating TripCharge for " + c.ChargeId);
                                TripCharge TC = new TripCharge() { ChargeId = c.ChargeId, Text = c.Label, Value = c.Value };
                                Charges.Add(TC);
                            }
                        }
                    }
                }
            }

            // Add Trip Charges to the Trip
            T.DeliveryAmount = TotalDeliveryCharges;
            T.TripCharges = Charges;
            // The trip's totals are copied from the model's computed totals as they stand; nothing
            // is recalculated here.
            T.TotalAmount = TotalTotal;
            T.TotalFixedAmount = TotalBeforeTax;
            T.TotalPayrollAmount = TotalPayroll;
            T.TotalTaxAmount = TotalTaxes;

            return T;
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Marks a required control. An empty control turns yellow and the message is returned; a
        /// filled one turns white and an empty string is returned, so callers can join the results
        /// and treat an empty result as valid.
        /// </summary>
        private static string SetErrorState(Control ctrl, string message)
        {
            string Msg = string.Empty;
            if (IsControlEmpty(ctrl))
            {
                ctrl.Background = Brushes.Yellow;
                Msg = message;
            }

            else
                ctrl.Background = Brushes.White;

            return Msg;
        }

        /// <summary>
        /// Uses the same emptiness rule and colors as SetErrorState.
        /// </summary>
        private static string SetInvalidAccountErrorState(Control ctrl, string message)
        {
            string Msg = string.Empty;
            if (IsControlEmpty(ctrl))
            {
                ctrl.Background = Brushes.Yellow;
                Msg = message;
            }

            else
                ctrl.Background = Brushes.White;
            return Msg;
        }

        /// <summary>
        /// Flags the reference control only when the selected account's reseller company requires a
        /// reference. In design mode, or when the lookup returns null, the background is left
        /// untouched and an empty string is returned.
        /// </summary>
        private async Task<string> SetReferenceErrorState(Control ctrl, string message)
        {
            string Error = string.Empty;
            if (!IsInDesignMode)
            {
                // Runs a server lookup on every validation, using SelectedAccount rather than the
                // control's contents.
                CompanyAddress ResellerCompany = await Azure.Client.RequestGetResellerCustomerCompany(SelectedAccount);

                if (ResellerCompany != null)
                {
                    // The requirement is read from the company's EmailAddress2 field; any other
                    // value clears the highlight even if the control is empty.
                    if (ResellerCompany.EmailAddress2 == "RequireReferenceField" && IsControlEmpty(ctrl))
                    {
                        ctrl.Background = Brushes.Yellow;
                        Error = message;
                    }
                    else
                    {
                        ctrl.Background = Brushes.White;
                    }
                }
            }
            return Error;
        }
        private static bool IsControlEmpty(Control ctrl)
        {
            // Any control type not listed counts as empty, so passing one would always be flagged.
            return ctrl switch
            {
                TextBox tb => IsTextBoxEmpty(tb),
                ComboBox cb => IsComboBoxEmpty(cb),
                DateTimePicker dtp => IsDateTimePickerEmpty(dtp),
                TimePicker tp => IsTimePickerEmpty(tp),
                _ => true,
            };
        }

        private static bool IsTextBoxEmpty(TextBox tb) => string.IsNullOrEmpty(tb.Text);
        /// <summary>
        /// A ComboBox with no selection has SelectedIndex -1, which counts as empty even if text is
        /// typed into it.
        /// </summary>
        private static bool IsComboBoxEmpty(System.Windows.Controls.Primitives.Selector cb) => cb.SelectedIndex <= -1;
        private static bool IsDateTimePickerEmpty(Xceed.Wpf.Toolkit.Primitives.InputBase dtp) => string.IsNullOrEmpty(dtp.Text);
        private static bool IsTimePickerEmpty(Xceed.Wpf.Toolkit.Primitives.InputBase tp) => string.IsNullOrEmpty(tp.Text);

        // updates the company field when the account is selected
        public async Task<CompanyAddress> GetCompanyAddress(string accountId)
        {
            CompanyAddress Ca = null;
            if (!IsInDesignMode)
            {
                try
                {
                    // Looks up the company for the account and, on the dispatcher thread, copies
                    // its name into Customer and stores the whole address. Any exception is logged
                    // and null is returned, so callers must handle a null result.
                    CompanyAddress RtnCA = await Azure.Client.RequestGetResellerCustomerCompany(accountId);
                    Ca = RtnCA;

                    Dispatcher.Invoke(() =>
                    {
                        Customer = Ca.CompanyName;
                        CompanyAddress = Ca;
                    });
                }
                catch (Exception E)
                {
                    Logging.WriteLogLine("Exception thrown looking up Customer for AccountId: " + accountId + " e->" +
                                         E?.ToString());
                }
            }
            return Ca;
        }

        /// <summary>
        /// Loads a trip by id, using TripId when no argument is given. Because it is async void,
        /// callers cannot await it or see its failures; errors inside the try show a message box
        /// instead.
        /// </summary>
        public async void Execute_FindTrip(string tripId = null)
        {
            string TId = tripId ?? TripId;

            Logging.WriteLogLine("Finding trip: " + TId);

            // IsNewTrip is cleared before the search, so it stays false even when no trip is found
            // or the id is empty.
            IsNewTrip = false;

            if (!String.IsNullOrEmpty(TId))
            {
                if (!IsInDesignMode)
                {
                    try
                    {
                        AzureRemoteService.Azure.InternalClient Client = Azure.Client;

                        SearchTrips Criteria = new SearchTrips
                        {
                            TripId = TId,
                            ByTripId = true
                        };

                        TripList Trps = await Client.RequestSearchTrips(Criteria);
                        // Only the first match is used; with no match, the form is left as it was.
                        if (Trps != null && Trps.Count > 0)
                        {
                            Dispatcher.Invoke(() =>
                            {
                                // The display trip's service level is wrapped with only OldName
                                // set to the trip's stored service level name.
                                ViewModels.Trips.Boards.Common.ServiceLevel Sl = new ViewModels.Trips.Boards.Common.ServiceLevel()
                                    {RawServiceLevel = new Protocol.Data.ServiceLevel() {OldName = Trps[0].ServiceLevel}};
                                CurrentTrip = new DisplayTrip(Trps[0], Sl);
                                // CurrentTrip is replaced first, then WhenCurrentTripChanges(true)
                                // refreshes the form from it; both run on the dispatcher thread.
                                WhenCurrentTripChanges(true);
                            });
                        }

                    }
                    catch
                    {
                        Xceed.Wpf.Toolkit.MessageBox.Show("Error fetching trip", "Error", MessageBoxButton.OK);
                    }
                }

            }
        }
        /// <summary>
        /// Swaps every pickup field with its delivery counterpart, including the barcode, zone and
        /// both notes fields. It does nothing when TripId is empty.
        /// </summary>
        public void Execute_SwapAddresses()
        {
            Logging.WriteLogLine("Swapping addresses for trip: " + TripId);

            if (!String.IsNullOrEmpty(TripId))
            {

                    Dispatcher.Invoke(() =>
                    {
                        // All values from both sides are read into locals before any property is
                        // written, so the writes below use only pre-swap values whatever a setter
                        // does.
                        string SelectedPickupAddressText = SelectedPickupAddress;
                        string PickupNameText = PickupName;
                        string PickupPhoneText = PickupPhone;
                        string PickupLocationBarcodeText = PickupLocationBarcode;
                        string PickupSuiteText = PickupSuite;
                        string PickupStreetText = PickupStreet;
                        string PickupCityText = PickupCity;
                        string PickupProvStateText = PickupProvState;
                        string PickupCountryText = PickupCountry;
                        string PickupPostalZipText = PickupPostalZip;
                        string PickupZoneText = PickupZone;
                        string PickupAddressNotesText = PickupAddressNotes;
                        string PickupNotesText = PickupNotes;   
                        
                        string SelectedDeliveryAddressText = SelectedDeliveryAddress;
                        string DeliveryNameText = DeliveryName;
                        string DeliveryPhoneText = DeliveryPhone;
                        string DeliveryLocationBarcodeText = DeliveryLocationBarcode;
                        string DeliverySuiteText = DeliverySuite;
                        string DeliveryStreetText = DeliveryStreet;
                        string DeliveryCityText = DeliveryCity;
                        string DeliveryProvStateText = DeliveryProvState;
                        string DeliveryCountryText = DeliveryCountry;
                        string DeliveryPostalZipText = DeliveryPostalZip;
                        string DeliveryZoneText = DeliveryZone;
                        string DeliveryAddressNotesText = DeliveryAddressNotes;
                        string DeliveryNotesText = DeliveryNotes;

                        // The view's barcode text boxes are cleared directly; the swapped barcode
                        // values are then written back through the properties below.
                        if (View != null)
                        {
                            View.tbPickupAddressLocationBarcode.Text = string.Empty;
                            View.tbDeliveryAddressLocationBarcode.Text = string.Empty;
                        }
                        string Tmp = SelectedDeliveryAddressText;
                        SelectedDeliveryAddressText = SelectedPickupAddressText;
                        SelectedPickupAddressText = Tmp;

                        Tmp = DeliveryNameText;
                        DeliveryNameText = PickupNameText;
                        PickupNameText = Tmp;

                        Tmp = DeliveryPhoneText;
                        DeliveryPhoneText = PickupPhoneText;
                        PickupPhoneText = Tmp;

                        Tmp = DeliveryLocationBarcodeText;
                        DeliveryLocationBarcodeText = PickupLocationBarcodeText;
                        PickupLocationBarcodeText = Tmp;

                        Tmp = DeliverySuiteText;
                        DeliverySuiteText = PickupSuiteText;
                        PickupSuiteText = Tmp;

                        Tmp = DeliveryStreetText;
                        DeliveryStreetText = PickupStreetText;
                        PickupStreetText = Tmp;

                        Tmp = DeliveryCityText;
                        DeliveryCityText = PickupCityText;
                        PickupCityText = Tmp;

                        Tmp = DeliveryProvStateText;
                        DeliveryProvStateText = PickupProvStateText;
                        PickupProvStateText = Tmp;

                        Tmp = DeliveryCountryText;
                        DeliveryCountryText = PickupCountryText;
                        PickupCountryText = Tmp;

                        Tmp = DeliveryPostalZipText;
                        DeliveryPostalZipText = PickupPostalZipText;
                        PickupPostalZipText = Tmp;

                        Tmp = DeliveryZoneText;
                        DeliveryZoneText = PickupZoneText;
                        PickupZoneText = Tmp;

                        Tmp = DeliveryAddressNotesText;
                        DeliveryAddressNotesText = PickupAddressNotesText;
                        PickupAddressNotesText = Tmp;

                        Tmp = DeliveryNotesText;
                        DeliveryNotesText = PickupNotesText;
                        PickupNotesText = Tmp;

                        // Pickup properties are all written before delivery properties.
                        SelectedPickupAddress = SelectedPickupAddressText;
                        PickupName = PickupNameText;
                        PickupPhone = PickupPhoneText;
                        PickupLocationBarcode = PickupLocationBarcodeText;
                        PickupSuite = PickupSuiteText;
                        PickupStreet = PickupStreetText;
                        PickupCity = PickupCityText;
                        PickupProvState = PickupProvStateText;
                        PickupCountry = PickupCountryText;
                        PickupPostalZip = PickupPostalZipText;
                        PickupZone = PickupZoneText;
                        PickupAddressNotes = PickupAddressNotesText;
                        PickupNotes = PickupNotesText;


                        SelectedDeliveryAddress = SelectedDeliveryAddressText;
                        DeliveryName = DeliveryNameText;
                        DeliveryPhone = DeliveryPhoneText;
                        DeliveryLocationBarcode = DeliveryLocationBarcodeText;
                        DeliverySuite = DeliverySuiteText;
                        DeliveryStreet = DeliveryStreetText;
                        DeliveryCity = DeliveryCityText;
                        DeliveryProvState = DeliveryProvStateText;
                        DeliveryCountry = DeliveryCountryText;
                        DeliveryPostalZip = DeliveryPostalZipText;
                        DeliveryZone = DeliveryZoneText;
                        DeliveryAddressNotes = DeliveryAddressNotesText;
                        DeliveryNotes = DeliveryNotesText;
                    });
            }
        }

        /// <summary>
        /// Older swap. Names, phones, selected addresses, zones and notes are always swapped;
        /// suite, street, city, country, region and postal code are swapped only for a loaded trip.
        /// Location barcodes and address notes are not swapped.
        /// </summary>
        public void Execute_SwapAddresses_V1()
        {
            Logging.WriteLogLine("Swapping addresses for trip: " + TripId);

            if (!String.IsNullOrEmpty(TripId))
            {

                    Dispatcher.Invoke(() =>
                    {
                        string PuNme = PickupName;
                        string DlvName = DeliveryName;
                        string PuPhn = PickupPhone;
                        string DlvPhn = DeliveryPhone;
                        string PopuProsel = SelectedPickupAddress;
                        string PopdelProsel = SelectedDeliveryAddress;

                        // The selected addresses are exchanged through the saved locals, so both
                        // use their pre-swap values.
                        SelectedDeliveryAddress = PopuProsel;

                        SelectedPickupAddress = PopdelProsel;

                        if (!IsNewTrip)
                        {
                            // For a loaded trip, the view's selection handlers run after the
                            // selected addresses change and before the address fields are swapped.
                            // The swap then exchanges whatever those fields hold at that point.
                            View?.CbPickupAddresses_SelectionChanged(null, null);

                            View?.CbDeliveryAddresses_SelectionChanged(null, null);
                            string Suite = PickupSuite;
                            string TxtBx3 = DeliverySuite;
                            DeliverySuite = Suite;
                            PickupSuite = TxtBx3;
                            TxtBx3 = PickupStreet;
                            Suite = DeliveryStreet;
                            DeliveryStreet = TxtBx3;
                            PickupStreet = Suite;
                            Suite = PickupCity;
                            TxtBx3 = DeliveryCity;
                            DeliveryCity = Suite;
                            PickupCity = TxtBx3;
                            TxtBx3 = PickupCountry;
                            Suite = DeliveryCountry;
                            DeliveryCountry = TxtBx3;
                            PickupCountry = Suite;
                            Suite = PickupProvState;
                            TxtBx3 = DeliveryProvState;
                            DeliveryProvState = Suite;
                            PickupProvState = TxtBx3;
                            TxtBx3 = PickupPostalZip;
                            Suite = DeliveryPostalZip;
                            DeliveryPostalZip = TxtBx3;
                            PickupPostalZip = Suite;
                        }
                        // The two temporary variables are reused for the zone and notes pairs.
                        // Each pair reads both sides before writing either.
                        DeliveryName = PuNme;
                        PickupName = DlvName;
                        DeliveryPhone = PuPhn;
                        PickupPhone = DlvPhn;
                        PopdelProsel = PickupZone;
                        PopuProsel = DeliveryZone;
                        DeliveryZone = PopdelProsel;
                        PickupZone = PopuProsel;
                        PopuProsel = PickupNotes;
                        PopdelProsel = DeliveryNotes;
                        DeliveryNotes = PopuProsel;
                        PickupNotes = PopdelProsel;
                    });
            }
        }

        /// <summary>
        /// Makes the loaded trip into a new unsaved trip with a fresh id from the server. It keeps
        /// both addresses and packages, and clears the driver, driver notes, driver code and proof
        /// fields. If nothing is loaded, it falls back to PreviousTrip.
        /// </summary>
        public async Task Execute_CloneTrip()
        {
            // The fallback is assigned before the server call, so CurrentTrip stays set to
            // PreviousTrip even if getting a new id fails.
            if (CurrentTrip == null && PreviousTrip != null)
            {
                CurrentTrip = PreviousTrip;
            }

            if (CurrentTrip != null && !IsInDesignMode)
            {
                Logging.WriteLogLine("Cloning trip: " + CurrentTrip.TripId);

                try
                {
                    string NewTripId = await Azure.Client.RequestGetNextTripId();

                    Logging.WriteLogLine("Got new tripid: " + NewTripId);

                    // TripId is updated before the copy, so if copying throws, the form shows the
                    // new id while CurrentTrip is unchanged; the exception is only logged.
                    TripId = NewTripId;
                    DisplayTrip NewTrip = CopyTripIntoAnother(CurrentTrip);
                    NewTrip.TripId = TripId;
                    CurrentTrip = NewTrip;
                    DateTime Now = DateTime.Now;
                    CallDate = Now;
                    Status1 = 1;

                    CurrentTrip.Status = DisplayTrip.STATUS.NEW;
                    
                    // The chained assignment sets Driver and DriverNotes to an empty string.
                    // DriverCode, POD and POP are then cleared.
                    NewTrip.Driver = NewTrip.DriverNotes = string.Empty;
                    DriverCode = string.Empty;
                    POD = string.Empty;
                    POP = string.Empty;

                    // The proof images and driver selection live in the view and are reset
                    // directly, separately from the POP, POD and DriverCode properties.
                    if (View != null)
                    {
                        View.imagePOP.Source = null;
                        View.imagePOD.Source = null;
                        View.cbDrivers.SelectedIndex = -1;
                    }
                }
                catch (Exception E)
                {
                    Logging.WriteLogLine("ERROR - exception thrown fetching new tripid: " + E?.ToString());
                }
            }
            else
                Logging.WriteLogLine("No trip loaded");
        }

        /// <summary>
        /// Clones the trip for another pickup from the same place. It keeps the pickup side, clears
        /// every delivery address field, the charges, reference, notes and driver, resets the
        /// service level, and leaves one default package row.
        /// </summary>
        public async Task Execute_CloneTripForPickup()
        {

            if (CurrentTrip == null && PreviousTrip != null)
            {
                Logging.WriteLogLine("Copying PreviousTrip into CurrentTrip for cloning");
                CurrentTrip = PreviousTrip;
            }

            if (CurrentTrip != null && !IsInDesignMode)
            {
                Logging.WriteLogLine("Cloning trip for pickup: " + CurrentTrip.TripId);

                try
                {
                    string NewTripId = await Azure.Client.RequestGetNextTripId();

                    Logging.WriteLogLine("Got new tripid: " + NewTripId);

                    TripId = NewTripId;

                    // The delivery fields are cleared on the copy before it becomes CurrentTrip.
                    // SelectedDeliveryAddress is the form-side selection and is cleared
                    // separately.
                    DisplayTrip NewTrip = CopyTripIntoAnother(CurrentTrip);
                    NewTrip.TripId = TripId;

                    NewTrip.DeliveryAddressAddressLine1 = "";
                    NewTrip.DeliveryAddressAddressLine2 = "";
                    NewTrip.DeliveryAddressCity = "";
                    NewTrip.DeliveryAddressCountry = "";
                    NewTrip.DeliveryAddressCountryCode = "";
                    NewTrip.DeliveryAddressNotes = "";
                    NewTrip.DeliveryAddressPostalCode = "";
                    NewTrip.DeliveryAddressRegion = "";
                    NewTrip.DeliveryAddressSuite = "";
                    NewTrip.DeliveryCompanyName = "";
                    NewTrip.DeliveryZone = "";
                    SelectedDeliveryAddress = "";

                    // POP, POD, driver notes and pickup notes are cleared on the form after the
                    // new trip is assigned.
                    CurrentTrip = NewTrip;
                    POP = "";
                    POD = "";
                    DriverNotes = "";
                    PickupNotes = "";
                    TripCharges = new List<TripCharge>();
                    // The form gets a new collection and the new trip an empty package list; the
                    // rows are copied into the trip when it is saved.
                    TripPackages = new System.Collections.ObjectModel.ObservableCollection<DisplayPackage>();
                    NewTrip.Packages = new List<TripPackage>();
                    // The single starting row has 1 piece and weight 1, so it passes BuildTrip's
                    // filter once it has a package type other than the empty string.
                    TripPackages.Add(new DisplayPackage(new TripPackage() { Pieces = 1, Weight = 1 }));

                    // The chained assignments set the same value on both the form and the new
                    // trip, so the two agree without another refresh.
                    ServiceLevel = NewTrip.ServiceLevel = GetServiceDefault();
                    Reference  = NewTrip.Reference = string.Empty;
                    NewTrip.Driver = NewTrip.DriverNotes = string.Empty;
                    DriverCode = string.Empty;

                    if (View != null)
                    {
                        // Old rows are removed before rows are built from this model's new one-row
                        // collection; building first would leave the stale rows on screen.
                        View.RemovePackageRows();
                        View.BuildPackageRows(this);
                        View.cbDrivers.SelectedIndex = -1;
                    }

                    DateTime Now = DateTime.Now;
                    CallDate = Now;
                    Status1 = 1;

                    // The status becomes NEW only after all other fields are reset; the delivery
                    // address stays blank until the user fills it.
                    CurrentTrip.Status = DisplayTrip.STATUS.NEW;
                }
                catch (Exception E)
                {
                    Logging.WriteLogLine("ERROR - exception thrown fetching new tripid: " + E?.ToString());
                }
            }
            else
                Logging.WriteLogLine("No trip loaded");
        }
        #endregion
        #endregion
    }
}

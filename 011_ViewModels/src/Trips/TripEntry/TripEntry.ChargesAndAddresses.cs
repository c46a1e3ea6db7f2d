/*
 * Runs the shipment entry page: the constructor takes the model from the data context, links it
 * back to this page and starts with a cleared entry. Package rows, the charge grid, the address
 * fields and the toolbar buttons all work on that model and rebuild their controls from it. Charge
 * check boxes and value boxes are built at run time, tagged with their charge ids, and any change
 * to them reprices the trip through BtnCalculate_Click. Picking an address copies its stored
 * fields into the model, locks them and recalculates rates; Save prices first, then validates and
 * stores the trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AzureRemoteService;
using Protocol.Data;
using Utils;
using Utils.Windows;
using ViewModels.Trips.Boards.Common;
using ViewModels.Trips.ScheduleTrips;

namespace ViewModels.Trips.TripEntry
{
    /// <summary>
    /// Shipment Entry page: the main part (construction, buttons, charges, addresses, package
    /// rows); the other parts hold the package grid, totals and keyboard commands.
    /// </summary>
    public partial class TripEntry : Page, IDisposable
    {
        private readonly TripEntryModel Model;
        /// <summary>
        /// Filled by BuildCharges with one hidden label per surcharge, in the same order as
        /// SpSurcharges; the summary of BuildCharges says RecalculateRates shows the ones in use.
        /// </summary>
        private readonly List<Label> SurchargeLabels = new List<Label>();
        private System.Timers.Timer RecalculateTimer;
        /// <summary>
        /// Checked by BtnCalculate_Click so the charge controls' handlers do no pricing once this
        /// is set.
        /// </summary>
        private bool Disposed;
        public Window WindowLoading;

        public TripEntry()
        {
            InitializeComponent();
            // The model is the DataContext made by the XAML, so InitializeComponent must run
            // before this cast.
            Model = (TripEntryModel)DataContext;
            // The model calls back into the page through View, so it is set before any model
            // command runs.
            Model.View = this;
            // Both callbacks go through Dispatcher.Invoke so the model may raise them from any
            // thread; "@1" in the resource text is replaced by the rejected trip id.
            Model.OnInvalidTripId = Id => Dispatcher.Invoke(() =>
                MessageBox.Show(FindStringResource("TripEntryInvalidTripId").Replace("@1", Id), FindStringResource("TripEntryValidationErrorsTitle"), MessageBoxButton.OK, MessageBoxImage.Warning));
            Model.OnCannotEditDeleted = () => Dispatcher.Invoke(() =>
                MessageBox.Show(FindStringResource("TripEntryCannotEditDeleted"), FindStringResource("TripEntryValidationErrorsTitle"), MessageBoxButton.OK, MessageBoxImage.Warning));
            Model.Execute_ClearTripEntry();
        }

        public void Close() => Globals.DataContext.MainDataContext.CloseProgram(this);

        /// <summary>
        /// Falls back to the key itself when there is no application or no string resource of that
        /// name, so a missing resource shows its key and never a blank.
        /// </summary>
        private static string FindStringResource(string name) => Application.Current?.TryFindResource(name) as string ?? name;

        private static void SelectAllText(RoutedEventArgs e)
        {
            // Only acts when the event came from a TextBox; other sources are left alone.
            if (e.OriginalSource is TextBox Box)
                Box.SelectAll();
        }

        /// <summary>
        /// Walks the visual tree depth first, yielding a match before its own children, so matches
        /// nested inside other matches are returned too. A null parent yields nothing; the walk is
        /// lazy and only runs as the result is enumerated.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent != null)
            {
                for (var I = 0; I < VisualTreeHelper.GetChildrenCount(parent); I++)
                {
                    var Child = VisualTreeHelper.GetChild(parent, I);
                    if (Child is T Found)
                        yield return Found;
                    foreach (var Grandchild in FindVisualChildren<T>(Child))
                        yield return Grandchild;
                }
            }
        }

        /// <summary>
        /// Lets through digits and at most one decimal point.
        /// </summary>
        private static void FloatTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only Xceed input controls supply their current text; for any other sender the text
            // is empty, so a point is always let through there.
            var Text = (sender as Control) is Xceed.Wpf.Toolkit.Primitives.InputBase Input ? Input.Text : "";
            // The whole input is rejected if any character fails. Example: with "3.5" already
            // typed, a second "." finds a point in the text and is blocked, while "7" passes.
            e.Handled = !e.Text.All(C => char.IsDigit(C) || (C == '.' && !(Text ?? "").Contains(".")));
        }

        /// <summary>
        /// The override holds for the whole application until ClearWaitCursor resets it, so every
        /// call needs a matching clear, also on failure paths.
        /// </summary>
        public void SetWaitCursor() => Mouse.OverrideCursor = Cursors.Wait;

        public void ClearWaitCursor() => Mouse.OverrideCursor = null;

        #region Package rows
        private static int RowOf(object sender)
        {
            // Row controls are named in three underscore-separated parts with the 1-based row in
            // the middle; "x_2_y" gives 2. Any other name, or a sender that is not a
            // FrameworkElement, gives -1.
            var Parts = ((sender as FrameworkElement)?.Name ?? "").Split('_');
            return Parts.Length == 3 && int.TryParse(Parts[1], out var Row) ? Row : -1;
        }

        /// <summary>
        /// Removes the package of the clicked row.
        /// </summary>
        private void Image_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var Row = RowOf(sender);
            // Row 1 is never removed, so at least one package row always stays; rows past the end
            // of the list are ignored.
            if (Row > 1 && Row <= Model.TripPackages.Count)
            {
                // The row number is 1-based and the list 0-based, hence Row - 1.
                Model.TripPackages.RemoveAt(Row - 1);
                Model.RemoveRowFromTripItemsInventory(Row);
                // The per-row surcharge entries are dropped because removing a row shifts the
                // numbers of the rows after it.
                Model.DictRowSurcharge.Clear();
                BuildPackageRows(Model);
            }
        }

        /// <summary>
        /// Adds a package with the remembered defaults after the last row.
        /// </summary>
        private void Image_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            // The new row takes the package type, weight and pieces defaults the model keeps.
            Model.TripPackages.Add(new DisplayPackage(new TripPackage
            {
                PackageType = Model.GetPackageDefault(),
                Weight = Model.GetWeightDefault(),
                Pieces = Model.GetPiecesDefault()
            }));
            BuildPackageRows(Model);
        }

        /// <summary>
        /// Shows the inventory items packed in the row and lets items be added or removed.
        /// </summary>
        private void EditContentsOfPackage(object sender, MouseButtonEventArgs e)
        {
            var Row = RowOf(sender);
            // RowOf returns -1 for an unrecognised name, and such a click is ignored.
            if (Row < 1)
                return;

            Model.LoadInventoryForTripItem(Row);
            // The dialog edits a copy of the loaded items, so closing it without OK leaves the
            // model's inventory unchanged.
            var Items = new List<ExtendedInventory>(Model.SelectedInventoryForTripItem);

            var List = new ListBox { Height = 150, DisplayMemberPath = nameof(ExtendedInventory.Description) };
            var Names = new ComboBox { MinWidth = 150, Margin = new Thickness(2), ItemsSource = Model.Inventory, DisplayMemberPath = "Description" };
            var Quantity = new TextBox { MinWidth = 40, Margin = new Thickness(2), Text = "1" };
            var Add = new Button { Content = FindStringResource("TripEntryPackageContentsAdd"), Margin = new Thickness(2), Padding = new Thickness(6, 0, 6, 0) };
            var Remove = new Button { Content = FindStringResource("Remove"), Margin = new Thickness(2), Padding = new Thickness(6, 0, 6, 0) };
            var Ok = new Button { Content = FindStringResource("OKCaption"), Margin = new Thickness(2), Padding = new Thickness(6, 0, 6, 0), IsDefault = true };

            // Shows display copies labelled "quantity x description" while Items keeps the plain
            // entries, so both lists keep the same order and List.SelectedIndex indexes Items
            // directly.
            void Refresh() => List.ItemsSource = Items.Select(I => new ExtendedInventory($"{I.Quantity} x {I.Description}", I.Quantity, I.ServiceLevel, I.Inventory)).ToList();
            Refresh();

            Add.Click += (_, _) =>
            {
                // Only adds when an inventory item is chosen and the quantity parses as a whole
                // number above zero; anything else is silently ignored.
                if (Names.SelectedItem is Protocol.Data._Customers.Lanvaria.LanvariaInventory Inv && int.TryParse(Quantity.Text, out var Qty) && Qty > 0)
                {
                    Items.Add(new ExtendedInventory(Inv.Description, Qty, "", Inv));
                    Refresh();
                }
            };
            Remove.Click += (_, _) =>
            {
                if (List.SelectedIndex >= 0)
                {
                    Items.RemoveAt(List.SelectedIndex);
                    Refresh();
                }
            };

            var Editor = new Window
            {
                Title = FindStringResource("TripEntryPackageEditContentsTooltip"),
                Owner = Window.GetWindow(this),
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Content = new StackPanel
                {
                    Margin = new Thickness(6),
                    Children = { List, new StackPanel { Orientation = Orientation.Horizontal, Children = { Names, Quantity, Add, Remove, Ok } } }
                }
            };
            // Setting DialogResult closes the modal window and makes ShowDialog return true;
            // closing it any other way returns false or null and nothing is saved.
            Ok.Click += (_, _) => Editor.DialogResult = true;

            if (Editor.ShowDialog() == true)
            {
                Model.AddUpdateInventoryToPackageRow(Row, Items);
                // Pieces become the sum of the item quantities; items of 2 and 3 give 5. With no
                // items left the old piece count is kept.
                Model.TripPackages[Row - 1].Pieces = Items.Count > 0 ? Items.Sum(I => I.Quantity) : Model.TripPackages[Row - 1].Pieces;
                BuildPackageRows(Model);
            }
        }

        /// <summary>
        /// Puts the packages of a loaded trip into the rows.
        /// </summary>
        public void ApplyTripPackageValues(List<TripPackage> packages)
        {
            // A null or empty list leaves the current rows as they are instead of clearing them.
            if (packages?.Count > 0)
            {
                Model.TripPackages.Clear();
                foreach (var P in packages)
                    Model.TripPackages.Add(new DisplayPackage(P));
                BuildPackageRows(Model);
            }
        }
        #endregion

        #region Charges
        private static string ElementName(string prefix, string chargeId)
        {
            // Every character that is not a letter, digit or underscore becomes '_', so any charge
            // id gives a legal element name: "Tb_" with "fuel-sur" gives "Tb_fuel_sur". A null id
            // yields the bare prefix.
            var Name = prefix + new string((chargeId ?? "").Select(C => char.IsLetterOrDigit(C) || C == '_' ? C : '_').ToArray());
            return Name;
        }

        /// <summary>
        /// Lays the charges out in columns of NumberOfChargesPerColumn: a check box for a charge
        /// that is ticked, a box for one that takes a value, read-only for those always applied.
        /// Surcharge labels are added hidden; RecalculateRates shows those in use.
        /// </summary>
        public void BuildCharges(List<Charge> c = null)
        {
            // Override charges never get a control; an explicit list wins over the model's
            // charges, and with neither the grid is simply emptied.
            var Charges = (c ?? Model.Charges ?? new List<Charge>()).Where(C => !C.IsOverride).ToList();

            GridCharges.Children.Clear();
            GridCharges.ColumnDefinitions.Clear();
            GridCharges.RowDefinitions.Clear();
            // At least one row per column, which also keeps the modulo and division below from
            // dividing by zero.
            var PerColumn = Math.Max(1, Model.NumberOfChargesPerColumn);
            for (var R = 0; R < PerColumn; R++)
                GridCharges.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            for (var I = 0; I < Charges.Count; I++)
            {
                var Charge = Charges[I];
                // Charges fill columns top to bottom, so a new column starts every PerColumn
                // charges. With 3 per column and 7 charges, columns open at indexes 0, 3 and 6,
                // and charge 4 lands in row 1, column 1.
                if (I % PerColumn == 0)
                    GridCharges.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var Panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(2) };
                switch (Charge.DisplayType)
                {
                    case 2: // ShowAsNegativeTextbox
                    case 3: // ShowAsTextbox
                    case 4: // ShowAlwaysReadOnly
                        Panel.Children.Add(new Label { Content = Charge.Label });
                        var Box = new TextBox { Name = ElementName("Tb_", Charge.ChargeId), MinWidth = 60, Tag = Charge.ChargeId, IsReadOnly = Charge.DisplayType == 4, VerticalContentAlignment = VerticalAlignment.Center };
                        // Only read-only boxes get a starting value: the charge text for text
                        // charges, else the value with two decimals.
                        if (Charge.DisplayType == 4)
                            Box.Text = Charge.IsText ? Charge.Text : Charge.Value.ToString("F2");
                        // Leaving a box reprices the trip with the values now on the page.
                        Box.LostFocus += (_, _) => BtnCalculate_Click(null, null);
                        Panel.Children.Add(Box);
                        break;
                    default:
                        var Check = new CheckBox { Name = ElementName("Cb_", Charge.ChargeId), Content = Charge.Label, Tag = Charge.ChargeId, VerticalAlignment = VerticalAlignment.Center };
                        // A charge of display type 1 or one always applied is ticked and locked,
                        // so the user can never clear it.
                        if (Charge.DisplayType == 1 || Charge.AlwaysApplied)
                        {
                            Check.IsChecked = true;
                            Check.IsEnabled = false;
                        }
                        Check.Click += (_, _) => BtnCalculate_Click(null, null);
                        Panel.Children.Add(Check);
                        break;
                }
                Grid.SetRow(Panel, I % PerColumn);
                Grid.SetColumn(Panel, I / PerColumn);
                GridCharges.Children.Add(Panel);
            }

            SpSurcharges.Children.Clear();
            SurchargeLabels.Clear();
            // Surcharge labels start collapsed; which ones become visible is decided elsewhere
            // after rating.
            foreach (var Surcharge in Model.SurchargeCharges ?? new List<Charge>())
            {
                var Label = new Label { Name = ElementName("Lbl_", Surcharge.ChargeId), Content = Surcharge.Label, Visibility = Visibility.Collapsed, Foreground = Brushes.DarkRed };
                SurchargeLabels.Add(Label);
                SpSurcharges.Children.Add(Label);
            }

            // Account defaults are applied after the grid is rebuilt, because they work on the new
            // check boxes.
            ApplyDefaultChargesAlwaysApplied();
        }

        /// <summary>
        /// Only the check boxes and value boxes carry a string Tag (the charge id); the labels
        /// beside them have none and are skipped.
        /// </summary>
        private IEnumerable<Control> ChargeControls() => GridCharges.Children.OfType<StackPanel>().SelectMany(P => P.Children.OfType<Control>()).Where(C => C.Tag is string);

        /// <summary>
        /// Ticks the charges the account applies by default (its account_pref_charge_ ids).
        /// </summary>
        public void ApplyDefaultChargesAlwaysApplied()
        {
            // Only ticks boxes whose account-specific default id matches and is marked always
            // applied; it never unticks one, so earlier ticks stay.
            var Defaults = Model.GetDefaultChargesForAccount();
            foreach (var Check in ChargeControls().OfType<CheckBox>())
            {
                var Id = (string)Check.Tag;
                if (Defaults.Any(D => D.ChargeId == PriceTripHelper.MakeDefaultChargeId(Model.SelectedAccount, Id) && D.AlwaysApplied))
                    Check.IsChecked = true;
            }
        }

        /// <summary>
        /// The charges chosen on the page: ticked ones with an empty value, filled boxes with
        /// their text (negated for negative boxes).
        /// </summary>
        private Dictionary<string, string> GetChargeValues()
        {
            // Unticked boxes and blank value boxes are left out; a later control with the same id
            // overwrites an earlier one.
            var Values = new Dictionary<string, string>();
            foreach (var Control in ChargeControls())
            {
                var Id = (string)Control.Tag;
                switch (Control)
                {
                    case CheckBox Check when Check.IsChecked == true:
                        Values[Id] = string.Empty;
                        break;
                    case TextBox Box when Box.Text.IsNotNullOrWhiteSpace():
                        var Charge = Model.Charges.FirstOrDefault(C => C.ChargeId == Id);
                        // For a negative box (display type 2) any number is stored as a negative
                        // amount: "12.5" becomes "-12.5" and "-3" stays "-3". Text that does not
                        // parse, and all other boxes, keep their trimmed text.
                        Values[Id] = Charge?.DisplayType == 2 && decimal.TryParse(Box.Text, out var Amount) ? (-Math.Abs(Amount)).ToString() : Box.Text.Trim();
                        break;
                }
            }
            return Values;
        }

        /// <summary>
        /// The amount typed in the QUOTES charge box, 0 when there is none.
        /// </summary>
        public decimal GetValueOfQuotesField()
        {
            // Finds the value box tagged with the QUOTES charge id among the built charge
            // controls.
            var Box = ChargeControls().OfType<TextBox>().FirstOrDefault(B => (string)B.Tag == Model.QUOTES_CHARGE_AND_PACKAGETYPE_ID);
            // A leading dollar sign is stripped, so "$45.00" gives 45.00; no box or text that does
            // not parse gives 0.
            return Box != null && decimal.TryParse(Box.Text.Trim().TrimStart('$'), out var Value) ? Value : 0;
        }
        #endregion

        #region Addresses
        private void FillAddress(bool pickup)
        {
            var Name = pickup ? Model.SelectedPickupAddress : Model.SelectedDeliveryAddress;
            if (Name.IsNullOrWhiteSpace())
                return;

            // Detailed addresses are keyed in lower case; the account's own list is tried before
            // the global one.
            var Key = Name.ToLower();
            if (!Model.DetailedAddresses.TryGetValue(Key, out var Detail))
                Model.GlobalAddressesModel.GlobalDetailedAddresses.TryGetValue(Key, out Detail);
            var Summary = Model.Addresses.FirstOrDefault(A => string.Equals(A.CompanyName, Name, StringComparison.OrdinalIgnoreCase));
            // Without either a detailed record or a summary of that company the fields are left
            // untouched.
            if (Detail == null && Summary == null)
                return;

            var Address = Detail?.Address;
            // Prefers the detailed address value when it is not blank, else the fallback, else an
            // empty string, so every field is cleared or filled and never left null.
            string Pick(string a, string b) => a.IsNotNullOrWhiteSpace() ? a : b ?? "";

            var Company = Pick(Address?.CompanyName, Summary?.CompanyName);
            var Contact = Pick(Address?.ContactName, Detail?.Company?.ContactName);
            var Phone = Pick(Address?.Phone, Detail?.Company?.Phone);
            var Suite = Pick(Address?.Suite, Summary?.Suite);
            var Street = Pick(Address?.AddressLine1, Summary?.AddressLine1);
            var City = Pick(Address?.City, Summary?.City);
            var Region = Pick(Address?.Region, Summary?.Region);
            // The country comes back as a name from GetCountryName; it only replaces the current
            // country below when it is not blank.
            var Country = Utils.CountriesRegions.GetCountryName(Pick(Address?.Country, Detail?.Company?.Country));
            var Postal = Pick(Address?.PostalCode, Summary?.PostalCode);
            var Barcode = Pick(Address?.LocationBarcode, Summary?.LocationBarcode);
            var Notes = Pick(Address?.Notes, Detail?.Company?.Notes);

            if (pickup)
            {
                Model.PickupCompany = Company;
                Model.PickupName = Contact;
                Model.PickupPhone = Phone;
                Model.PickupSuite = Suite;
                Model.PickupStreet = Street;
                Model.PickupCity = City;
                if (Country.IsNotNullOrWhiteSpace()) Model.PickupCountry = Country;
                Model.PickupProvState = Region;
                Model.PickupPostalZip = Postal;
                Model.PickupLocationBarcode = Barcode;
                Model.PickupAddressNotes = Notes;
                // Filled fields are locked until the Edit button unlocks them again.
                Model.ArePickupAddressFieldsReadOnly = true;
            }
            else
            {
                Model.DeliveryCompany = Company;
                Model.DeliveryName = Contact;
                Model.DeliveryPhone = Phone;
                Model.DeliverySuite = Suite;
                Model.DeliveryStreet = Street;
                Model.DeliveryCity = City;
                if (Country.IsNotNullOrWhiteSpace()) Model.DeliveryCountry = Country;
                Model.DeliveryProvState = Region;
                Model.DeliveryPostalZip = Postal;
                Model.DeliveryLocationBarcode = Barcode;
                Model.DeliveryAddressNotes = Notes;
                Model.AreDeliveryAddressFieldsReadOnly = true;
            }
            // Rates are recalculated because the route has changed.
            RecalculateAllRates();
        }

        public void LoadSelectedPickupAddress() => FillAddress(true);

        public void LoadSelectedDeliveryAddress() => FillAddress(false);

        /// <summary>
        /// A pick from the list fills the address once the list is closed (the model then calls
        /// LoadSelected...); also called with null arguments after the lists are rebuilt.
        /// </summary>
        public void CbPickupAddresses_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only string items fill the address; while the drop-down is open the name is just
            // stored and filling waits until it closes.
            if (cbPickupAddresses.SelectedItem is string Name)
            {
                Model.SelectedPickupAddress = Name;
                if (!Model.IsPickupAddressesDropDownOpen)
                    LoadSelectedPickupAddress();
            }
        }

        public void CbDeliveryAddresses_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbDeliveryAddresses.SelectedItem is string Name)
            {
                Model.SelectedDeliveryAddress = Name;
                if (!Model.IsDeliveryAddressesDropDownOpen)
                    LoadSelectedDeliveryAddress();
            }
        }

        private void BtnEditAddressPickup_Click(object sender, RoutedEventArgs e) => Model.ArePickupAddressFieldsReadOnly = false;

        private void BtnEditAddressDelivery_Click(object sender, RoutedEventArgs e) => Model.AreDeliveryAddressFieldsReadOnly = false;

        /// <summary>
        /// Clicks on the clear label do nothing while it is disabled.
        /// </summary>
        private void LblClearDriver_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (lblClearDriver.IsEnabled)
                Model.SelectedDriver = "";
        }
        #endregion

        #region Buttons
        private async void BtnNew_Click(object sender, RoutedEventArgs e)
        {
            // The page is cleared before the request, so a failed request leaves an empty entry
            // with whatever trip id clearing set.
            Model.Execute_ClearTripEntry();
            try
            {
                var Id = await Azure.Client.RequestGetNextTripId();
                // A null id from the service becomes an empty id; call date and call time both
                // take the same current moment.
                Model.TripId = Id ?? "";
                Model.CallDate = Model.CallTime = DateTime.Now;
            }
            catch (Exception E)
            {
                // Failures are only logged and not shown to the user.
                Logging.WriteLogLine("ERROR getting the next trip id: " + E);
            }
        }

        private void BtnClear_Click(object sender, RoutedEventArgs e) => Model.Execute_ClearTripEntry();

        private void BtnFindCustomer_Click(object sender, RoutedEventArgs e)
        {
            cbCustomer.Focus();
            cbCustomer.IsDropDownOpen = true;
        }

        private void BtnFindTrip_Click(object sender, RoutedEventArgs e)
        {
            if (Model.IsTripIdNotEditable)
            {
                // The first press opens the id for typing, the next one finds the trip.
                Model.IsTripIdNotEditable = false;
                tbTripId.Focus();
                tbTripId.SelectAll();
            }
            else
            {
                // Locking the id again before the search means the next press goes back to the
                // typing step.
                Model.IsTripIdNotEditable = true;
                Model.Execute_FindTrip(Model.TripId);
            }
        }

        private async void BtnClone_Click(object sender, RoutedEventArgs e) => await Model.Execute_CloneTrip();

        private async void BtnClonePickup_Click(object sender, RoutedEventArgs e) => await Model.Execute_CloneTripForPickup();

        private void BtnCloneReturn_Click(object sender, RoutedEventArgs e) => Model.Execute_CloneTripForReturn();

        public void BtnCalculate_Click(object sender, RoutedEventArgs e)
        {
            // The charge controls' handlers also call this, and the guard turns it into a no-op
            // with no model or after disposal. The page's charge values go through the override
            // check before pricing.
            if (Model != null && !Disposed)
                PriceTripHelper.PriceTrip(Model, Model.CheckForOverrides(GetChargeValues()));
        }

        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Prices first so the saved trip carries charges matching the page.
            BtnCalculate_Click(null, null);
            // Maps the keys used by the save to the controls of those fields.
            var Controls = new Dictionary<string, Control>
            {
                ["CompanyNames"] = cbAccount,
                ["PickupAddress"] = cbPickupAddresses,
                ["PickupStreet"] = tbPickupStreet,
                ["PickupCity"] = tbPickupCity,
                ["DeliveryAddress"] = cbDeliveryAddresses,
                ["DeliveryStreet"] = tbDeliveryStreet,
                ["DeliveryCity"] = tbDeliveryCity,
                ["ServiceLevel"] = cbServiceLevel,
                ["Reference"] = tbReference
            };
            var Errors = await Model.Execute_SaveTrip(Controls);
            // An empty error list means the save passed validation and no message is shown;
            // otherwise each error is on its own line.
            if (Errors.Count > 0)
                MessageBox.Show(string.Join("\n", Errors), FindStringResource("TripEntryValidationErrorsTitle"), MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void BtnSchedule_Click(object sender, RoutedEventArgs e) => new ScheduleTripsDialog(Model.TripId).ShowDialog();

        private void BtnProduceWaybill_Click(object sender, RoutedEventArgs e)
        {
            // Without a trip id neither the waybill nor the audit trail is started.
            if (Model.TripId.IsNotNullOrWhiteSpace())
                Globals.RunProgram(Globals.WEB_REPORTS, Model.TripId);
        }

        private void BtnProduceAudit_Click(object sender, RoutedEventArgs e)
        {
            if (Model.TripId.IsNotNullOrWhiteSpace())
                Globals.RunProgram(Globals.TRIP_AUDIT_TRAIL, Model.TripId);
        }

        /// <summary>
        /// Sums the size of the packages: volume (L x W x H x pieces) and weight.
        /// </summary>
        private void BtnLoadCalculator_Click(object sender, RoutedEventArgs e)
        {
            var Text = new StringBuilder();
            decimal Volume = 0, Weight = 0, Pieces = 0;
            foreach (var P in Model.TripPackages)
            {
                // Volume per package is length x width x height x pieces, with zero pieces counted
                // as one: 2 pieces of 10 x 5 x 4 give 400. Weight is added once per package and
                // not multiplied by pieces.
                var V = P.Length * P.Width * P.Height * Math.Max(1, P.Pieces);
                Text.AppendLine($"{P.PackageType}: {P.Pieces:0.##} x {P.Length:0.##} x {P.Width:0.##} x {P.Height:0.##} = {V:0.##}, weight {P.Weight:0.##}");
                Volume += V;
                Weight += P.Weight;
                // The pieces total adds the real count, so a package with zero pieces still adds
                // volume but no pieces.
                Pieces += P.Pieces;
            }
            Text.AppendLine($"Total: {Pieces:0.##} pieces, volume {Volume:0.##}, weight {Weight:0.##}");
            MessageBox.Show(Text.ToString(), "Load Calculator", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        #endregion
    }
}

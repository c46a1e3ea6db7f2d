using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Xceed.Wpf.Toolkit;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EvveRen.TabControl;
using Utils;
using Utils.Windows;
using ViewModels.Staff.ShiftRates;
using ViewModels.Trips.TripEntry;
using Window = System.Windows.Window;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace ViewModels.Customers.Accounts
{
    public partial class Accounts
    {
        /// <summary>
        /// Maps a binding path to the control that shows it. It is filled on the first save and
        /// then reused.
        /// </summary>
        public readonly Dictionary<string, Control> DictControls = new Dictionary<string, Control>();
        private readonly AccountsModel Model;

        private Image ImageRevealPassword = null;
        private PasswordBox LoginPassword = null;
        private PasswordBox ConfirmLoginPassword = null;
        private TextBlock ViewConfirmPassword = null;
        private TextBlock ViewPassword = null;

        public Accounts()
        {
            {
                InitializeComponent();

                // The model instance comes from the Page.DataContext element in the XAML, so it
                // only exists after InitializeComponent has run.
                AccountsModel M = Model = (AccountsModel) DataContext;
                M.View = this;

                // The PasswordBox fields are filled in by their Loaded handlers, so these
                // delegates can only be called once the page has loaded.
                M.OnGetPassword = () => (LoginPassword.Password, ConfirmLoginPassword.Password);
                M.OnSetPassword = password =>
                {
                    LoginPassword.Password = password;
                    ConfirmLoginPassword.Password = password;

                    // Setting Password from code raises no KeyUp, so the model is told about the
                    // change here.
                    M.OnPasswordChanged(password, password);
                };

                M.OnShowSaved = () => { Globals.Dialogues.Inform.Show("AccountsShiftsSaved"); };
            }

            // Focus the filter on Accounts

            tbFilter.Focus();
        }

        /// <summary>
        /// Only TextBox Text, ComboBox SelectedItem and DateTimePicker Value bindings are recorded,
        /// so any other control, or one with no binding, never gets an entry.
        /// </summary>
        private void LoadMappingDictionary()
        {
            // Take advantage of WPF's Binding to automatically create a dictionary entry for every
            // Control on this window

            foreach (Visual V in Widgets.GetChildren(this, true))
            {
                Binding B = V switch
                {
                    TextBox TextBox => BindingOperations.GetBinding(TextBox, TextBox.TextProperty),

                    ComboBox ComboBox => BindingOperations.GetBinding(ComboBox, System.Windows.Controls.Primitives.Selector.SelectedItemProperty),

                    DateTimePicker DateTimePicker => BindingOperations.GetBinding(DateTimePicker, DateTimePicker.ValueProperty),

                    _ => null
                };

                if (B != null)
                {
                    string Path = B.Path.Path;

                    // When two controls bind the same path, the first one found keeps the entry
                    // and each later one is only logged.
                    if (!DictControls.ContainsKey(Path)) DictControls.Add(Path, (Control) V);
                    else Logging.WriteLogLine("ERROR " + Path + " already exists");
                }
            }
        }

        private static void DisplayNotImplementedMessage()
        {
            MessageBox.Show("Not implemented yet", "Not Implemented", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        #region Menu bar

        /// <summary>
        /// If the menubar is visible, hide it and make the toolbar visible.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            menuMain.Visibility = Visibility.Collapsed;
            toolbar.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// If the toolbar is visible, hide it and make the menubar visible.
        /// </summary>
        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            menuMain.Visibility = Visibility.Visible;
            toolbar.Visibility = Visibility.Collapsed;
        }

        private void Toolbar_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            menuMain.Visibility = Visibility.Visible;
            toolbar.Visibility = Visibility.Collapsed;
        }

        #endregion

        /// <summary>
        /// Save the details of the account being edited or created
        /// </summary>
        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor is set before the await, and each branch below clears it before
            // showing its message box.
            SetWaitCursor();

            // The first access will cause the mapping dictionary to be constructed
            if (DictControls.Count == 0) LoadMappingDictionary();

            // PasswordBox.Password cannot be bound, so the value is copied into the model before
            // saving.
            Model.LoginPassword = LoginPassword.Password;

            // The model returns the validation messages. An empty list means the save went
            // through.
            List<string> Errors = await
                Model.SaveAccountDetails(DictControls);

            if (Errors.Count > 0)
            {
                ClearWaitCursor();

                string Caption = FindStringResource("AccountsValidationTitle");
                StringBuilder Sb = new StringBuilder();
                Sb.Append(FindStringResource("AccountsValidationErrors")).Append("\n");
                // Each error goes on its own tab-indented line between the two resource texts.
                foreach (string Error in Errors) Sb.Append("\t").Append(Error).Append("\n");
                Sb.Append(FindStringResource("AccountsValidationErrors1"));

                MessageBox.Show(Sb.ToString(), Caption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                ClearWaitCursor();

                string Caption = FindStringResource("AccountsAccountSavedTitle");
                string Message = FindStringResource("AccountsAccountSaved") + "\n" +
                                 FindStringResource("AccountsAccountSaved1");

                MessageBox.Show(Message, Caption, MessageBoxButton.OK, MessageBoxImage.Asterisk);

                // Clear the dialog to allow entry of a new account
                BtnClear_Click(null, null);
            }
        }

        /// <summary>
        /// Select, and edit, an account.
        /// </summary>
        private void BtnFind_Click(object sender, RoutedEventArgs e)
        {
            // Only the first tuple item is used. A blank or whitespace result means nothing was
            // chosen and the current account stays.
            string SelectedEntry = new FindCustomer(Application.Current.MainWindow).DisplayDialog().Item1;
            if (Strings.IsNotNullOrWhiteSpace(SelectedEntry))
            {
                // The account is loaded only on this flag, as on a double click in the list.
                Model.LoadingFromDoubleClick = true;
                Model.SelectedAccountName = SelectedEntry;
                Model.WhenSelectedAccountChanges();
            }
        }

        /// <summary>
        /// Allow the user to edit the field set by double-clicking on an account.
        /// </summary>
        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Reuses the list's double-click path, which reads the selection itself, so null
            // sender and args are fine.
            if (lvAccounts.SelectedIndex > -1) LvAccounts_MouseDoubleClick(null, null);
        }

        /// <summary>
        /// Audits are not available yet.
        /// </summary>
        private void BtnAudit_Click(object sender, RoutedEventArgs e)
        {
            DisplayNotImplementedMessage();
        }

        /// <summary>
        /// Open the Address Book tab to show the Address Book for an account.
        /// </summary>
        private void BtnAddressBook_Click(object sender, RoutedEventArgs e)
        {
            Logging.WriteLogLine("Opening new Address Book tab");
            Globals.RunNewProgram("Address Book", Model.SelectedAccountName);
        }

        #region staff

        /// <summary>
        /// Open the 'maintain staff' tab for the account.
        /// 
        /// If one is already open, just switch to that tab as we don't want two
        /// copies of the same tab open.
        /// </summary>
        private void BtnUsers_Click(object sender, RoutedEventArgs e)
        {
            ObservableCollection<PageTabItem> PageTabCollection = Globals.DataContext.MainDataContext.ProgramTabItems;

            // When the tab collection is empty, neither branch runs and no tab is opened.
            if (PageTabCollection.Count > 0)
            {
                PageTabItem PageTabItem = null;

                // An index loop is used because the tab control is selected by position, not by
                // item.
                for (int I = 0; I < PageTabCollection.Count; I++)
                {
                    PageTabItem T = PageTabCollection[I];
                    if (T.Content is MaintainStaff)
                    {
                        PageTabItem = T;

                        Logging.WriteLogLine("Switching to extant Maintain Staff tab");
                        Globals.DataContext.MainDataContext.TabControl.SelectedIndex = I;
                        break;
                    }
                }

                // A new tab opens only when no existing tab holds a MaintainStaff page.
                if (PageTabItem == null)
                {
                    Logging.WriteLogLine("Opening new Maintain Staff tab");
                    Globals.RunProgram("Maintain Staff", null);
                }
            }
        }

        /// <summary>
        /// Selecting a driver is not available yet.
        /// </summary>
        private void CbDrivers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DisplayNotImplementedMessage();
        }

        #endregion

        /// <summary>
        /// Collapse the side panel containing the Accounts list
        /// </summary>
        private void BtnCollapse_Click(object sender, RoutedEventArgs e)
        {
            spSidePanel.Visibility = Visibility.Collapsed;
            btnExpand.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Expand the side panel containing the Accounts list
        /// </summary>
        private void BtnExpand_Click(object sender, RoutedEventArgs e)
        {
            spSidePanel.Visibility = Visibility.Visible;
            btnExpand.Visibility = Visibility.Collapsed;
        }

        #region Delegates to open address book

        /// <summary>
        /// Open the address book for the selected account
        /// </summary>
        private void BtnAddressBookForAccount_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Logging.WriteLogLine("Show Address Book for Account clicked");

            Logging.WriteLogLine("Opening new Address Book tab");
            Globals.RunProgram("Address Book", Model.SelectedAccountName);
        }

        #endregion

        /// <summary>
        /// Handle password reveal mouse down by showing the passwords as plain text
        /// </summary>
        private void ImageRevealPassword_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The passwords show only while the button is held. Both MouseUp and MouseLeave hide
            // them again, so releasing the button outside the image still masks them.
            ImageRevealPassword.Source =
                new BitmapImage(new Uri("/ViewModels;component/Resources/Images/eye-open-24.png",
                    UriKind.RelativeOrAbsolute));

            ViewPassword.Text = LoginPassword.Password;
            LoginPassword.Visibility = Visibility.Hidden;
            ViewPassword.Visibility = Visibility.Visible;

            ViewConfirmPassword.Text = ConfirmLoginPassword.Password;
            ConfirmLoginPassword.Visibility = Visibility.Hidden;
            ViewConfirmPassword.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Handle password reveal mouse leave by setting the password boxes back to their default state
        /// </summary>
        private void ImageRevealPassword_MouseLeave(object sender, MouseEventArgs e)
        {
            ImageRevealPassword.Source =
                new BitmapImage(new Uri("/ViewModels;component/Resources/Images/eye-closed-24.png",
                    UriKind.RelativeOrAbsolute));

            // The plain-text copy is emptied so the password does not stay in the hidden
            // TextBlock.
            ViewPassword.Text = string.Empty;
            LoginPassword.Visibility = Visibility.Visible;
            ViewPassword.Visibility = Visibility.Hidden;

            ViewConfirmPassword.Text = string.Empty;
            ConfirmLoginPassword.Visibility = Visibility.Visible;
            ViewConfirmPassword.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Handle password reveal mouse up by setting the password boxes back to their default state
        /// </summary>
        private void ImageRevealPassword_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ImageRevealPassword.Source =
                new BitmapImage(new Uri("/ViewModels;component/Resources/Images/eye-closed-24.png",
                    UriKind.RelativeOrAbsolute));

            ViewPassword.Text = string.Empty;
            LoginPassword.Visibility = Visibility.Visible;
            ViewPassword.Visibility = Visibility.Hidden;

            ViewConfirmPassword.Text = string.Empty;
            ConfirmLoginPassword.Visibility = Visibility.Visible;
            ViewConfirmPassword.Visibility = Visibility.Hidden;
        }

        #region filters

        private void LvAccounts_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The list items are account name strings, so this is null when nothing is selected.
            string SelectedAccount = (string) lvAccounts.SelectedItem;

            // The form is cleared first so no fields from the previous account remain. Clearing
            // makes the Id editable, so the Id is locked again right after.
            BtnClear_Click(null, null);

            tbAccountId.IsReadOnly = true;
            tbAccountName.IsReadOnly = false;

            Logging.WriteLogLine("Double-clicked Account in list: " + SelectedAccount);

            // The flag is set before the name changes so that the model's handling of the new name
            // can see it.
            Model.LoadingFromDoubleClick = true;
            Model.SelectedAccountName = SelectedAccount;
        }

        private void CbAccountBillingCountry_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Model.SelectedBillingCountry = (string) cbAccountBillingCountry.SelectedItem;

            // Each country change resets the province/state list to its first entry.
            cbAccountBillingProvState.SelectedIndex = 0;
        }

        private void CbAccountShippingCountry_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Model.SelectedShippingCountry = (string) cbAccountShippingCountry.SelectedItem;

            cbAccountShippingProvState.SelectedIndex = 0;
        }

        private void TbFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The filter text is trimmed, so leading or trailing spaces never change the result.
            if (sender is TextBox TextBox) Model.Execute_Filter(TextBox.Text.Trim());
        }

        #endregion

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            Logging.WriteLogLine("Opening " + Model.HelpUri);
            Uri Uri = new Uri(Model.HelpUri);
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Uri.AbsoluteUri));
        }

        #region package overrides

        /// <summary>
        /// Button Callback for Add Package Override 
        /// </summary>
        private void BtnAddPackageOverride_Click(object sender, RoutedEventArgs e)
        {
            Logging.WriteLogLine("Adding package override");

            // An override needs an account and two different, non-blank package types. If any
            // check fails, nothing happens and no message is shown.
            if (Strings.IsNotNullOrWhiteSpace(Model.SelectedAccountName) &&
                Strings.IsNotNullOrWhiteSpace(Model.SelectedOverrideBasePackageType) &&
                Strings.IsNotNullOrWhiteSpace(Model.SelectedOverrideNewPackageType) &&
                Model.SelectedOverrideBasePackageType != Model.SelectedOverrideNewPackageType)
            {
                bool Value = Model.DoesPackageOverrideExist(Model.SelectedOverrideBasePackageType,
                    Model.SelectedOverrideNewPackageType);

                if (!Value)
                {
                    Logging.WriteLogLine("BasePackageType: " + Model.SelectedOverrideBasePackageType +
                                         " NewPackageType: " +
                                         Model.SelectedOverrideNewPackageType);

                    bool Success = Model.AddUpdatePackageOverride();

                    if (Success)
                    {
                        // Rebind the package overrides
                        LvOverrides.Visibility = Visibility.Hidden;
                        // Setting ItemsSource to null and then back forces the list to rebuild
                        // from the model's current collection.
                        LvOverrides.ItemsSource = null;
                        LvOverrides.ItemsSource = Model.DisplayPackageOverrides;
                        LvOverrides.Visibility = Visibility.Visible;
                        LvOverrides.InvalidateVisual();

                        // The account reload runs on a worker thread. The combo boxes below are
                        // reset without waiting for it to finish.
                        Task.Run(() => Model.WhenSelectedAccountChanges());

                        // Set combo boxes to selectindex -1 
                        CbOverridesBasePackageType.SelectedIndex = -1;
                        CbOverridesNewPackageType.SelectedIndex = -1;
                    }
                }
                else
                {
                    // An existing base/new pair is refused rather than added a second time.
                    string Caption = FindStringResource("AccountsValidationDuplicateOverrideTitle");
                    string Message = FindStringResource("AccountsValidationDuplicateOverrideMessage");

                    MessageBox.Show(Message, Caption, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Button callback for Remove Package Override 
        /// </summary>
        private void BtnRemovePackageOverride_Click(object sender, RoutedEventArgs e)
        {
            Logging.WriteLogLine("Removing package override");

            if (Strings.IsNotNullOrWhiteSpace(Model.SelectedAccountName) && LvOverrides.SelectedIndex > -1)
            {
                string Caption = FindStringResource("AccountsPricingRedirectsDeleteTitle");
                string Message = FindStringResource("AccountsPricingRedirectsDeleteMessage") + "\n" +
                                 FindStringResource("AccountsPricingRedirectsDeleteMessage1");

                MessageBoxResult Result = MessageBox.Show(Message, Caption,
                    MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (Result == MessageBoxResult.Yes)
                {
                    Logging.WriteLogLine("Removing package override");

                    // The index is read before ItemsSource is cleared, because clearing the source
                    // drops the selection to -1.
                    int Index = LvOverrides.SelectedIndex;
                    LvOverrides.ItemsSource = null;

                    Model.DeletePackageOverride(Index);

                    LvOverrides.ItemsSource = Model.DisplayPackageOverrides;
                }
            }
        }

        /// <summary>
        /// Mouse Callback for the Package Overrides list
        /// Loads information from the selected item into the display
        /// </summary>
        private void LvOverrides_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Strings.IsNotNullOrWhiteSpace(Model.SelectedAccountName))
                Model.LoadPackageOverride(LvOverrides.SelectedIndex);
        }

        #endregion

        #region account redirects

        /// <summary>
        /// Button callback for Add Account Discount 
        /// </summary>
        private void BtnAddAccountDiscount_Click(object sender, RoutedEventArgs e)
        {
            Logging.WriteLogLine("Adding account discount");

            if (Strings.IsNotNullOrWhiteSpace(Model.SelectedAccountName) &&
                CbDiscountFromZone.SelectedIndex > -1 && CbDiscountToZone.SelectedIndex > -1)
            {
                // Both zone combo boxes must have a selection, since SelectedIndex is used
                // directly as an index into DiscountZones.
                Model.SelectedFromZone = Model.DiscountZones[CbDiscountFromZone.SelectedIndex];
                Model.SelectedToZone = Model.DiscountZones[CbDiscountToZone.SelectedIndex];

                // The list is rebuilt and the inputs are reset only when the model reports
                // success. On failure the entered values stay for correction.
                bool Success = Model.AddUpdatePackageRedirect();

                if (Success)
                {
                    LvDiscounts.Visibility = Visibility.Hidden;
                    LvDiscounts.ItemsSource = null;
                    LvDiscounts.ItemsSource = Model.DisplayAccountDiscounts;
                    LvDiscounts.Visibility = Visibility.Visible;
                    LvDiscounts.InvalidateVisual();

                    Task.Run(() => Model.WhenSelectedAccountChanges());

                    CbDiscountServiceLevel.SelectedIndex = -1;
                    CbDiscountPackageType.SelectedIndex = -1;
                    CbDiscountType.SelectedIndex = -1;
                    CbDiscountFromZone.SelectedIndex = -1;
                    CbDiscountToZone.SelectedIndex = -1;
                    TbDiscountValue.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Button callback for Remove Account Discount 
        /// </summary>
        private void BtnRemoveAccountDiscount_Click(object sender, RoutedEventArgs e)
        {
            if (Strings.IsNotNullOrWhiteSpace(Model.SelectedAccountName) && LvDiscounts.SelectedIndex > -1)
            {
                string Caption = FindStringResource("AccountsPricingDiscountsDeleteTitle");
                string Message = FindStringResource("AccountsPricingDiscountsDeleteMessage") + "\n" +
                                 FindStringResource("AccountsPricingDiscountsDeleteMessage1");

                MessageBoxResult Result = MessageBox.Show(Message, Caption,
                    MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (Result == MessageBoxResult.Yes)
                {
                    Logging.WriteLogLine("Removing account discount");

                    LvDiscounts.Visibility = Visibility.Hidden;
                    // The index is captured before ItemsSource is cleared, because clearing the
                    // source resets SelectedIndex.
                    int Index = LvDiscounts.SelectedIndex;
                    LvDiscounts.ItemsSource = null;

                    Model.DeletePackageRedirect(Index);
                    // The same index is removed from the model's redirects and from the display
                    // list, so the two must stay in the same order.
                    Model.DisplayAccountDiscounts.RemoveAt(Index);

                    LvDiscounts.ItemsSource = Model.DisplayAccountDiscounts;
                    LvDiscounts.Visibility = Visibility.Visible;
                    LvDiscounts.InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Mouse Callback for the fees list
        /// Loads information from the selected item into the display
        /// </summary>
        private void LvDiscounts_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Strings.IsNotNullOrWhiteSpace(Model.SelectedAccountName))
                Model.LoadPackageRedirect(LvDiscounts.SelectedIndex);
        }

        /// <summary>
        /// This can fire while the XAML is still loading, before TbDiscountValue exists, so that
        /// case is skipped.
        /// </summary>
        private void CbDiscountType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Whenever the type is changed, update the tooltips so the appropriate one is displayed for the 
            // type of calculation that has been selected

            if (TbDiscountValue != null)
            {
                // Index 0 is Override and index 1 is Percentage, matching the item order in the
                // XAML.
                switch (CbDiscountType.SelectedIndex)
                {
                    case 0:
                        // Only an empty box or the other type's default is swapped. A value the
                        // user typed is kept, and in that case the tooltips are not changed
                        // either.
                        if (TbDiscountValue.Text is "" or "0.1")
                        {
                            TbDiscountValue.Text = "0";
                            TbDiscountValue.ToolTip =
                                FindStringResource("AccountsPricingDiscountsGridLabelsValueTooltipOverride");
                            CbDiscountType.ToolTip =
                                FindStringResource("AccountsPricingDiscountsGridLabelsDiscountTypeTooltipOverride");
                        }

                        break;
                    case 1:
                        if (TbDiscountValue.Text is "" or "0")
                        {
                            // The percentage default is a fraction, where 0.1 means ten percent.
                            TbDiscountValue.Text = "0.1";
                            TbDiscountValue.ToolTip =
                                FindStringResource("AccountsPricingDiscountsGridLabelsValueTooltipPercentage");
                            CbDiscountType.ToolTip =
                                FindStringResource("AccountsPricingDiscountsGridLabelsDiscountTypeTooltipPercentage");
                        }

                        break;
                }
            }
        }

        #endregion

        /// <summary>
        /// Event delegate for the 'Edit' button on the Default Charges tab. Make the editable TextBox,
        /// showing the value to be edited, and the 'OK' and 'Cancel' buttons visible, placing
        /// focus in the TextBox.
        /// </summary>
        private void BtnDefaultChargesEditValue_Click(object sender, RoutedEventArgs e)
        {
            if (DgDefaultCharges.SelectedItem != null)
            {
                // There must be a row selected. Populate the TextBox with the currently displayed value

                DisplayCharge Dc = (DisplayCharge) DgDefaultCharges.SelectedItem;

                Logging.WriteLogLine(string.Format("Editing value of DisplayCharge {0} - was {1}",
                    Dc.ChargeId, Dc.Value));

                Model.EditDefaultChargeValueVisibility = Visibility.Visible;
                // The value is shown with two decimals. For example, 12.5 becomes "12.50".
                TbDefaultChargesEditValue.Text = Dc.Value.ToString("F2");
                TbDefaultChargesEditValue.Focus();
            }
        }

        /// <summary>
        /// Event delegate for the 'OK' button on the Default Charges tab. Update the Value
        /// of the Display Charge containing the ChargeId from the edit TextBox, and remove
        /// the ancillary UI.
        /// </summary>
        private void BtnDefaultChargesEditValueOk_Click(object sender = null, RoutedEventArgs e = null)
        {
            if (Model.SelectedDefaultCharge != null)
            {
                // SelectedDefaultCharge is bound to the grid's SelectedItem, so this edits
                // whichever row is selected when OK is pressed.
                string ChargeId = Model.SelectedDefaultCharge.ChargeId;
                Model.EditDefaultChargeValueVisibility = Visibility.Collapsed;
                Model.SetNewValueForSelectedDisplayCharge(ChargeId, TbDefaultChargesEditValue.Text.Trim());
            }
        }

        /// <summary>
        /// Event delegate for the 'Cancel' button on the Default Charges tab. Removes the
        /// ancillary UI with no other action.
        /// </summary>
        private void BtnDefaultChargesEditValueCancel_Click(object sender = null, RoutedEventArgs e = null)
        {
            Model.EditDefaultChargeValueVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Event delegate for the TextBox the user is using to change the selected Charge's Value. Handles
        /// pressing the Enter key to save any changes.
        /// </summary>
        private void TbDefaultChargesEditValue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    // Marking the key handled stops Enter and Escape from reaching other handlers
                    // after the edit has been committed or cancelled.
                    e.Handled = true;
                    BtnDefaultChargesEditValueOk_Click();
                    break;

                case Key.Escape:
                    e.Handled = true;
                    BtnDefaultChargesEditValueCancel_Click();
                    break;
            }
        }

        /// <summary>
        /// Both boxes send their key presses here, so the model always gets the password and the
        /// confirmation together.
        /// </summary>
        private void pbAccountAdminPassword_KeyUp(object sender, KeyEventArgs e)
        {
            Model.OnPasswordChanged(LoginPassword.Password, ConfirmLoginPassword.Password);
        }

        private void pbAccountAdminConfirmPassword_Loaded(object sender, RoutedEventArgs e)
        {
            // Let the property have access to the password
            ConfirmLoginPassword = (PasswordBox) sender;
            ConfirmLoginPassword.KeyUp += pbAccountAdminPassword_KeyUp;
        }

        private void pbAccountAdminPassword_Loaded(object sender, RoutedEventArgs e)
        {
            // Let the property have access to the password
            LoginPassword = (PasswordBox) sender;
            LoginPassword.KeyUp += pbAccountAdminPassword_KeyUp;
        }

        private void ViewConfirmPassword_Loaded(object sender, RoutedEventArgs e)
        {
            ViewConfirmPassword = (TextBlock) sender;
        }

        private void Image_Loaded(object sender, RoutedEventArgs e)
        {
            ImageRevealPassword = (Image) sender;
        }

        private void TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            ViewPassword = (TextBlock) sender;
        }

        public void SetWaitCursor()
        {
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void ClearWaitCursor()
        {
            Mouse.OverrideCursor = null;
        }

        public static string FindStringResource(string name)
        {
            // TryFindResource returns null for a missing key, so callers get null and not an
            // exception.
            return (string) Application.Current.TryFindResource(name);
        }

        /// <summary>
        /// Clear the details of the account
        /// </summary>
        public void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            // The model fields are cleared before the selections below are reset, so the model
            // values are already empty when the selection-change handlers run.
            Model.ClearAccountDetails();

            // There is no Text binding on this
            cbAccountBillingPeriod.SelectedIndex = -1;
            cbAccountBillingMethod.SelectedIndex = -1;

            Model.ClearUserDetails();

            // If there are any error conditions displayed, clear them
            Model.ClearErrorConditions();

            // We can update the next account's unique Id and Name
            tbAccountId.IsReadOnly = false;
            tbAccountName.IsReadOnly = false;

            // Clearing the country runs its SelectionChanged handler, which passes a null country
            // to the model and resets the province/state list.
            cbAccountBillingCountry.SelectedIndex = -1;
            cbAccountShippingCountry.SelectedIndex = -1;

            cbAccountBillingZone.SelectedIndex = -1;
            cbAccountShippingZone.SelectedIndex = -1;
        }

        /// <summary>
        /// Add a record to the Global Addresses table for every distinct shipping address used by trips on the account.
        /// </summary>
        private void BtnShippingAddresses2GlobalAddresses_Click(object sender, RoutedEventArgs e)
        {
            Logging.WriteLogLine("About to copy shipping addresses to global address book");
            Model.LoadShippingAddressesIntoGlobal();
        }

        /// <summary>
        /// Display the Password Rules in a message box.
        /// </summary>
        private void BtnShowPasswordRules_Click(object sender, RoutedEventArgs e)
        {
            string Caption = FindStringResource("AccountsPasswordRulesTitle");
            string Message = Model.GetPasswordRules();

            MessageBox.Show(Message, Caption, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Handle a change in the underlying data by rebinding the default charges grid.
        /// </summary>
        public void UpdateGrid()
        {
            // Setting ItemsSource to null and then back makes the grid re-read RawCharges after
            // the model replaces or changes it.
            DgDefaultCharges.ItemsSource = null;
            DgDefaultCharges.ItemsSource = Model.RawCharges;
        }
    }
}

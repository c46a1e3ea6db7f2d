/*
 * Code-behind for an address-book WPF page that turns user input into calls on the
 * AddressBookModel found in its DataContext. Text-changed handlers push field values into model
 * properties as the user types. Buttons, menus and double-clicks call the model's Execute_
 * methods, often after a Yes/No question built from application string resources. On add/update
 * the page maps each bound control's binding path to the control and hands that map to the model;
 * if no errors come back, it refreshes any open trip-entry and search tabs. Importing runs in two
 * steps: Browse checks the file's headers and then its contents, and Import asks for confirmation
 * before the model imports.
 */
using Microsoft.Win32;
using Protocol.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Utils;
using Utils.Windows;
using ViewModels.Customers.AddressBook;
using ViewModels.Trips.SearchTrips;
using ViewModels.Trips.TripEntry;
using Window = System.Windows.Window;
using Xceed.Wpf.Toolkit;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace ViewModels.Customers.AddressBook
{
    /// <summary>
    /// Interaction logic for AddressBook.xaml
    /// </summary>
    public partial class AddressBook : Page
    {
        /// <summary>
        /// Maps a binding path string to the control whose key property is bound to it.
        /// LoadMappingDictionary fills it once, on the first add/update click, and nothing here
        /// clears it, so later clicks reuse the first snapshot of the visual tree.
        /// </summary>
        private readonly Dictionary<string, Control> DictControls = new Dictionary<string, Control>();
        public void SetWaitCursor()
        {
            // OverrideCursor applies to the whole application until it is reset to null, so every
            // SetWaitCursor needs a matching ClearWaitCursor, including on exception paths.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
        }

        public void ClearWaitCursor()
        {
            Mouse.OverrideCursor = null;
        }

        public AddressBook()
        {
            InitializeComponent();

            // The model is read right after InitializeComponent, so it has to come from the XAML;
            // if DataContext is not an AddressBookModel, SetView is skipped and the view reference
            // is never passed.
            AddressBookModel Model = this.DataContext as AddressBookModel;
            if (Model != null)
            {
                // Set window reference in viewmodel
                Model.SetView(this);
            }

            // Every tab in tcGroups starts collapsed; nothing in this class makes them visible
            // again.
            foreach (TabItem ti in tcGroups.Items)
                ti.Visibility = System.Windows.Visibility.Collapsed;
        }

        public static string FindStringResource(string name)
        {
            // TryFindResource returns null for a missing key, so callers get null rather than an
            // exception; the cast fails only if the resource exists but is not a string.
            return (string)System.Windows.Application.Current.TryFindResource(name);
        }

        /// <summary>
        /// async void lets the UI stay responsive while AddUpdateAddress runs; the code after the
        /// await continues on the UI thread, so showing dialogs and touching tabs there is allowed.
        /// </summary>
        private async void BtnAddUpdate_Click(object sender, RoutedEventArgs e)
        {
            object Context = this.DataContext;
            AddressBookModel Model = Context as AddressBookModel;
            if (Model != null)
            {
                // An empty dictionary means it has not been built yet; by the time the user
                // clicks, the visual tree is complete, so every bound control can be found.
                if (DictControls.Count == 0)
                    LoadMappingDictionary();

                // Copies the raw text, untrimmed, overwriting the trimmed value that
                // TbLocationBarcode_TextChanged stored.
                Model.AddressLocationBarcode = tbLocationBarcode.Text;
                List<string> Errors = await Model.AddUpdateAddress(DictControls);
                // A null or empty list means success. Two errors "A" and "B" produce: header
                // resource, newline, "    A", newline, "    B", newline, then the closing
                // resource.
                if ((Errors != null) && (Errors.Count > 0))
                {
                    string Message = (string)System.Windows.Application.Current.TryFindResource("AddressBookValidationErrors") + Environment.NewLine;
                    foreach (string Line in Errors)
                        Message += "    " + Line + Environment.NewLine;
                    Message += (string)System.Windows.Application.Current.TryFindResource("AddressBookValidationErrors1");
                    string Caption = (string)System.Windows.Application.Current.TryFindResource("AddressBookValidationErrorsTitle");
                    MessageBox.Show(Message, Caption, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    // Other tabs are refreshed only after a save with no errors, so they pick up
                    // the changed company addresses.
                    UpdateSearchAndShipmentEntryTabsWithNewCompanyAddresses();
                }
            }
        }

        private static void UpdateSearchAndShipmentEntryTabsWithNewCompanyAddresses()
        {
            // Walks every open program tab; tabs that are neither TripEntry nor SearchTrips pass
            // through the switch untouched.
            ObservableCollection<EvveRen.TabControl.PageTabItem> PageTabItems = Globals.DataContext.MainDataContext.ProgramTabItems;
            foreach (EvveRen.TabControl.PageTabItem PTI in PageTabItems)
            {
                switch (PTI.Content)
                {
                    case TripEntry te:
                        // For a TripEntry page, the address reload goes through its model's
                        // WhenAccountChanges.
                        Utils.Windows.Logging.WriteLogLine("Reloading addresses in extant Uplift Shipments tab");
                        ((TripEntryModel)te.DataContext).WhenAccountChanges();
                        break;
                    case ViewModels.Trips.SearchTrips.SearchTrips st:
                        Utils.Windows.Logging.WriteLogLine("Reloading addresses in extant Search Shipments tab");
                        // Reuses the search page's combo-box handler, with null arguments, to make
                        // it reload.
                        st.ComboBox_SelectionChanged_2Async(null, null);
                        break;
                }
            }
        }

        private void LvAddresses_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Gives null when the double-click lands outside a row, for example on a header or
            // empty space; the switch below then leaves SelectedAddress null and nothing loads.
            object o = GetListViewItemObject(lvAddresses, e.OriginalSource);
            ExtendedCompanyAddress SelectedAddress = null;
            // Only ExtendedCompanyAddress items are accepted; any other item type is ignored.
            switch (o)
            {
                case ExtendedCompanyAddress ea:
                    SelectedAddress = ea;
                    break;
            }

            AddressBookModel Model = this.DataContext as AddressBookModel;
            if (Model != null)
            {
                if (SelectedAddress != null)
                {
                    // Company name and number come from the address's Ca member and are logged
                    // before loading.
                    Utils.Windows.Logging.WriteLogLine("Double-clicked " + SelectedAddress.Ca.CompanyName + " (" + SelectedAddress.Ca.CompanyNumber + ")");
                    Model.Execute_LoadAddress(SelectedAddress);
                }
            }
        }

        // Helper to get the item clicked on from the ListView
        private static object GetListViewItemObject(ListView lv, object originalSource)
        {
            // The cast assumes the event's original source is a DependencyObject, such as a visual
            // inside the row template.
            DependencyObject dep = (DependencyObject)originalSource;
            // Climbs the visual tree from the clicked element. GetType() equality matches
            // ListViewItem exactly, so a subclass of ListViewItem would not stop the walk.
            while ((dep != null) && (dep.GetType() != typeof(ListViewItem)))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }
            // Reaching the root without passing through a row means the click was not on an item.
            if (dep == null)
                return null;

            // Turns the row container back into the data item bound to it.
            object obj = lv.ItemContainerGenerator.ItemFromContainer(dep);
            return obj;
        }

        /// <summary>
        /// Event handler for Delete button click
        /// </summary>
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            AddressBookModel Model = this.DataContext as AddressBookModel;
            if (Model != null)
            {
                // Both checks must pass, so an empty selection does nothing and no question is
                // shown.
                if ((lvAddresses.SelectedIndex > -1) && (lvAddresses.SelectedItems.Count > 0))
                {
                    // The selection is copied before the dialog opens, so what gets deleted is
                    // what was selected when the button was clicked. Cast throws if any selected
                    // item is not an ExtendedCompanyAddress.
                    List<ExtendedCompanyAddress> AddressesToDelete = lvAddresses.SelectedItems.Cast<ExtendedCompanyAddress>().ToList();
                    string Caption = (string)System.Windows.Application.Current.TryFindResource("AddressBookDeleteQuestionTitle");
                    // The question is built from two resources joined by "\n".
                    string Question = (string)System.Windows.Application.Current.TryFindResource("AddressBookDeleteQuestion") + "\n";
                    Question += (string)System.Windows.Application.Current.TryFindResource("AddressBookDeleteQuestion2");
                    MessageBoxResult mr = MessageBox.Show(Question, Caption, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (mr == MessageBoxResult.Yes)
                        Model.Execute_DeleteAddress(AddressesToDelete);
                }
            }
        }

        private void LoadMappingDictionary()
        {
            // Walks the controls returned by Widgets.GetChildren for this page; the dictionary is
            // keyed by binding path.
            IEnumerable<Visual> Children = Widgets.GetChildren(this, true);
            foreach (Visual child in Children)
            {
                Binding DataBinding;
                // Picks the bound property by control type: Text for TextBox, ItemsSource (not the
                // selection) for ComboBox, and Value for both pickers. Any other visual gets no
                // binding and is skipped.
                switch (child)
                {
                    case TextBox tb:
                        DataBinding = BindingOperations.GetBinding(tb, TextBox.TextProperty);
                        break;
                    case ComboBox cb:
                        DataBinding = BindingOperations.GetBinding(cb, ComboBox.ItemsSourceProperty);
                        break;
                    case DateTimePicker dtp:
                        DataBinding = BindingOperations.GetBinding(dtp, DateTimePicker.ValueProperty);
                        break;
                    case TimePicker tp:
                        DataBinding = BindingOperations.GetBinding(tp, TimePicker.ValueProperty);
                        break;
                    default:
                        DataBinding = null;
                        break;
                }

                // GetBinding returns null when the property has no plain Binding, so unbound
                // controls are left out of the map.
                if (DataBinding != null)
                {
                    // The key is the binding's path text, so a TextBox bound as {Binding X} is
                    // stored under "X".
                    string TextBoxPath = DataBinding.Path.Path;
                    // When two controls bind the same path, the first one stays in the map and the
                    // later one is only logged.
                    if (!DictControls.ContainsKey(TextBoxPath))
                        DictControls.Add(TextBoxPath, child as Control);
                    else
                        Utils.Windows.Logging.WriteLogLine("ERROR " + TextBoxPath + " already exists");
                }
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Menu and toolbar swap: a menu click shows the toolbar, and double-clicking the
            // toolbar, or MenuItem_Click_1, shows the menu again.
            menuMain.Visibility = System.Windows.Visibility.Collapsed;
            toolbar.Visibility = System.Windows.Visibility.Visible;
        }

        private void Toolbar_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            menuMain.Visibility = System.Windows.Visibility.Visible;
            toolbar.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            Toolbar_MouseDoubleClick(null, null);
        }

        private void TbNotes_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each of these TextChanged handlers runs on every keystroke and stores trimmed text,
            // so the model never holds leading or trailing spaces for these fields.
            AddressBookModel Model = this.DataContext as AddressBookModel;
            if (Model != null)
                Model.AddressNotes = tbNotes.Text.Trim();
        }

        private void TbContactName_TextChanged(object sender, TextChangedEventArgs e)
        {
            AddressBookModel Model = this.DataContext as AddressBookModel;
            if (Model != null)
                Model.AddressContactName = tbContactName.Text.Trim();
        }

        private void TbContactEmail_TextChanged(object sender, TextChangedEventArgs e)
        {
            AddressBookModel Model = this.DataContext as AddressBookModel;
            if (Model != null)
                Model.AddressContactEmail = tbContactEmail.Text.Trim();
        }

        private void TbFilterCompanyName_TextChanged(object sender, TextChangedEventArgs e)
        {
            AddressBookModel Model = this.DataContext as AddressBookModel;
            if (Model != null)
            {
                // The filter is passed as an argument rather than set as a property, so the model
                // reacts inside WhenFilterCompanyNameChanges.
                Model.WhenFilterCompanyNameChanges(tbFilterCompanyName.Text.Trim());
            }
        }

        private void TbFilterLocationBarcode_TextChanged(object sender, TextChangedEventArgs e)
        {
            AddressBookModel Model = this.DataContext as AddressBookModel;
            if (Model != null)
            {
                // Logs the new raw text next to the model's current filter, which is still the old
                // value at this point.
                Utils.Windows.Logging.WriteLogLine("FilterLocationBarcode: " + tbFilterLocationBarcode.Text + ", Model.FilterLocationBarcode: " + Model.FilterLocationBarcode);
                Model.WhenFilterLocationBarcodeChanges(tbFilterLocationBarcode.Text.Trim());
            }
        }

        private void tbAddressBookNewGroupName_TextChanged(object sender, TextChangedEventArgs e)
        {
            AddressBookModel Model = this.DataContext as AddressBookModel;
            if (Model != null)
            {
                Model.NewGroupDescription = tbAddressBookNewGroupName.Text.Trim();
                Utils.Windows.Logging.WriteLogLine("New Group Name: " + Model.NewGroupDescription);
            }
        }

        private void lbAddressBookGroups_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            AddressBookModel Model = this.DataContext as AddressBookModel;
            if (Model != null)
                Model.Execute_ModifyGroup();
        }

        private void btnAddressBookDeleteGroup_Click(object sender, RoutedEventArgs e)
        {
            AddressBookModel Model = this.DataContext as AddressBookModel;
            if (Model != null)
            {
                // Nothing happens unless a group is selected; the question is only asked when
                // there is something to delete.
                if (Model.SelectedGroup.IsNotNullOrWhiteSpace())
                {
                    string Prompt = (string)System.Windows.Application.Current.TryFindResource("AddressBookGroupsDeleteGroup") + Environment.NewLine;
                    Prompt += (string)System.Windows.Application.Current.TryFindResource("AddressBookGroupsDeleteGroup1") + Environment.NewLine;
                    // "@1" in the resource text is replaced by the group name, and tabs become
                    // spaces so the message box lays it out on one line.
                    Prompt = Prompt.Replace("@1", Model.SelectedGroup);
                    Prompt = Prompt.Replace("\t", " ");
                    string Caption = (string)System.Windows.Application.Current.TryFindResource("AddressBookGroupsDeleteGroupTitle");
                    MessageBoxResult mr = MessageBox.Show(Prompt, Caption, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (mr == MessageBoxResult.Yes)
                        Model.Execute_DeleteGroup();
                }
            }
        }

        private void btnModifyGroupAdd_Click(object sender, RoutedEventArgs e)
        {
            AddressBookModel Model = this.DataContext as AddressBookModel;
            if (Model != null)
            {
                // The list may be empty; Execute_AddSelectedToGroup is still called with it.
                List<ExtendedCompanyAddress> SelectedAddresses = lvAddresses.SelectedItems.Cast<ExtendedCompanyAddress>().ToList();
                Model.SelectedAddresses = SelectedAddresses;
                Model.Execute_AddSelectedToGroup();
            }
        }

        private void btnModifyGroupRemove_Click(object sender, RoutedEventArgs e)
        {
            AddressBookModel Model = this.DataContext as AddressBookModel;
            if (Model != null)
            {
                // Removal runs only when at least one member is selected; the list box items are
                // expected to be plain strings.
                if (lbGroupUpdate.SelectedItems.Count > 0)
                {
                    List<string> SelectedGroupMembers = lbGroupUpdate.SelectedItems.Cast<string>().ToList();
                    Model.SelectedGroupMembers = SelectedGroupMembers;
                    Model.Execute_RemoveSelectedFromGroup();
                }
            }
        }

        private void BtnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // Adds every item to the selection one at a time; items already selected stay
            // selected.
            foreach (var item in lvAddresses.Items)
                lvAddresses.SelectedItems.Add(item);
        }

        private void BtnSelectNone_Click(object sender, RoutedEventArgs e)
        {
            lvAddresses.SelectedItems.Clear();
        }

        private void LbAddressBookAddCurrentAddressToGroup_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            AddressBookModel Model = this.DataContext as AddressBookModel;
            if (Model != null)
                Model.Execute_AddToMemberOfGroups();
        }

        private void LbAddressBookMemberOfGroups_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            AddressBookModel Model = this.DataContext as AddressBookModel;
            if (Model != null)
                Model.Execute_RemoveFromMemberOfGroups();
        }

        private void BtnToolbarEdit_Click(object sender, RoutedEventArgs e)
        {
            // Only SelectedItem, the first selected row, is loaded for editing, even when several
            // rows are selected.
            if (lvAddresses.SelectedItem is ExtendedCompanyAddress Address)
                (this.DataContext as AddressBookModel)?.Execute_LoadAddress(Address);
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            // HelpUri must parse as an absolute URI, or the Uri constructor throws before anything
            // is started.
            if (this.DataContext is AddressBookModel Model)
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(new Uri(Model.HelpUri).AbsoluteUri));
        }

        private void BtnToolbarClear_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as AddressBookModel)?.Execute_ClearAddress();
            // After the model clears, four fields get white backgrounds, the zone selection is
            // removed, and the coordinate boxes are emptied. If tbLongitude had text, clearing it
            // raises tbLongitude_TextChanged, which empties the model's longitude too.
            tbDescription.Background = System.Windows.Media.Brushes.White;
            tbLocationBarcode.Background = System.Windows.Media.Brushes.White;
            tbStreet.Background = System.Windows.Media.Brushes.White;
            tbCity.Background = System.Windows.Media.Brushes.White;
            cbZone.SelectedIndex = -1;
            tbLatitude.Text = string.Empty;
            tbLongitude.Text = string.Empty;
        }

        private void MenuItem_Click_2(object sender, RoutedEventArgs e)
        {
            // The menu item reuses the toolbar handler; neither argument is read.
            BtnToolbarClear_Click(null, null);
        }

        private void TbContactPhone_TextChanged(object sender, TextChangedEventArgs e)
        {
            AddressBookModel Model = this.DataContext as AddressBookModel;
            if (Model != null)
                Model.AddressContactPhone = tbContactPhone.Text.Trim();
        }

        private void TbDescription_TextChanged(object sender, TextChangedEventArgs e)
        {
            AddressBookModel Model = this.DataContext as AddressBookModel;
            if (Model != null)
                Model.AddressDescription = tbDescription.Text.Trim();
        }

        private void TbLocationBarcode_TextChanged(object sender, TextChangedEventArgs e)
        {
            AddressBookModel Model = this.DataContext as AddressBookModel;
            if (Model != null)
                Model.AddressLocationBarcode = tbLocationBarcode.Text.Trim();
        }

        private void TbSuite_TextChanged(object sender, TextChangedEventArgs e)
        {
            AddressBookModel Model = this.DataContext as AddressBookModel;
            if (Model != null)
                Model.AddressSuite = tbSuite.Text.Trim();
        }

        private void TbStreet_TextChanged(object sender, TextChangedEventArgs e)
        {
            AddressBookModel Model = this.DataContext as AddressBookModel;
            if (Model != null)
                Model.AddressStreet = tbStreet.Text.Trim();
        }

        private void TbCity_TextChanged(object sender, TextChangedEventArgs e)
        {
            AddressBookModel Model = this.DataContext as AddressBookModel;
            if (Model != null)
                Model.AddressCity = tbCity.Text.Trim();
        }

        private void TbZipPostal_TextChanged(object sender, TextChangedEventArgs e)
        {
            AddressBookModel Model = this.DataContext as AddressBookModel;
            if (Model != null)
                Model.AddressZipPostal = tbZipPostal.Text.Trim();
        }

        private void BtnFindLatLon_Click(object sender, RoutedEventArgs e)
        {
            AddressBookModel Model = this.DataContext as AddressBookModel;
            if (Model != null)
            {
                (decimal latitude, decimal longitude) = Model.GeolocateAddress(Model.AddressStreet, Model.AddressCity, Model.AddressProvState, Model.AddressCountry, Model.AddressZipPostal);
                // decimal.ToString() uses the current culture, so 45.5 becomes "45,5" in cultures
                // that use a comma as the decimal separator.
                Model.AddressLatitude = latitude.ToString();
                Model.AddressLongitude = longitude.ToString();
            }
        }

        private void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog OpenFileDialog = new OpenFileDialog
            {
                Filter = "CSV Files (*.csv)|*.csv|Text Files (*.txt)|*txt",
                Multiselect = false
            };

            // ShowDialog returns bool?, so Cancel (false) and null both skip the import checks.
            if (OpenFileDialog.ShowDialog() == true)
            {
                Utils.Windows.Logging.WriteLogLine("Selected " + OpenFileDialog.FileName);
                string SelectedFile = OpenFileDialog.FileName;
                AddressBookModel Model = this.DataContext as AddressBookModel;
                if (Model != null)
                {
                    try
                    {
                        // Order matters: the file is recorded and the import state set before
                        // CheckHeaders runs, and the file must pass CheckHeaders before
                        // CheckFileContents is tried.
                        Model.SelectedImportFile = SelectedFile;
                        Model.IsImporting = true;
                        Model.ShowImportProgress("Checking file...");
                        Model.WhenImportingCompanyNameChanges();
                        (bool HeaderCheckPassed, List<string> HeaderErrors) = Model.CheckHeaders();
                        // On a bad header the file is forgotten and Import stays disabled; the
                        // same text goes to NotepadHelper and to a message box.
                        if (!HeaderCheckPassed) // Incorrect file format
                        {
                            Model.SelectedImportFile = string.Empty;
                            Model.IsImportButtonEnabled = false;
                            string HeaderCaption = (string)System.Windows.Application.Current.TryFindResource("AddressBookImportAddressesFormatErrorsInFileHeaderTitle");
                            string HeaderErrorMsg = (string)System.Windows.Application.Current.TryFindResource("AddressBookImportAddressesFormatErrorsInFileHeader");
                            // "@1" becomes the file path, and each header error is appended on its
                            // own line, indented by a tab.
                            HeaderErrorMsg = HeaderErrorMsg.Replace("@1", SelectedFile);
                            foreach (string Line in HeaderErrors)
                                HeaderErrorMsg += "\n\t" + Line;
                            HeaderErrorMsg += "\n" + (string)System.Windows.Application.Current.TryFindResource("AddressBookImportAddressesFormatErrorsInFileHeaderEnd");
                            NotepadHelper.ShowMessage(HeaderErrorMsg, "Errors");
                            MessageBox.Show(HeaderErrorMsg, HeaderCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        else
                        {
                            // The wait cursor covers only the contents check and is cleared again
                            // before any dialog opens; the catch block clears it too if the check
                            // throws.
                            SetWaitCursor();
                            (bool Checked, List<string> Errors) = Model.CheckFileContents();
                            ClearWaitCursor();
                            // Failed contents get the same handling as a failed header, but with
                            // the contents-error resources and no tab indent.
                            if (!Checked)
                            {
                                Model.SelectedImportFile = string.Empty;
                                Model.IsImportButtonEnabled = false;
                                string Caption = (string)System.Windows.Application.Current.TryFindResource("AddressBookImportAddressesErrorsInFileTitle");
                                string ErrorMsg = (string)System.Windows.Application.Current.TryFindResource("AddressBookImportAddressesErrorsInFile");
                                ErrorMsg = ErrorMsg.Replace("@1", SelectedFile);
                                foreach (string Line in Errors)
                                    ErrorMsg += "\n" + Line;
                                ErrorMsg += "\n" + (string)System.Windows.Application.Current.TryFindResource("AddressBookImportAddressesErrorsInFileEnd");
                                NotepadHelper.ShowMessage(ErrorMsg, "Errors");
                                MessageBox.Show(ErrorMsg, Caption, MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                            else
                            {
                                // Import is enabled only after both checks pass, and the
                                // company-name list is reset to a new empty collection, with the
                                // model told of the change.
                                Model.ImportingCompanyName = new ObservableCollection<string>();
                                Model.WhenImportingCompanyNameChanges();
                                Model.IsImportButtonEnabled = true;
                            }
                        }
                    }
                    catch (Exception E)
                    {
                        // Any exception from the steps above lands here. The cursor is cleared,
                        // the importing panel is hidden, and the import state is reset to what a
                        // failed check leaves, with an extra message line from the "Locked"
                        // resource.
                        ClearWaitCursor();
                        SpImporting.Visibility = System.Windows.Visibility.Hidden;
                        Model.ImportingCompanyName = new ObservableCollection<string>();
                        Model.WhenImportingCompanyNameChanges();
                        Utils.Windows.Logging.WriteLogLine("Exception caught: " + E.Message + "\n" + E.StackTrace);
                        Model.SelectedImportFile = string.Empty;
                        Model.IsImportButtonEnabled = false;
                        string Caption = (string)System.Windows.Application.Current.TryFindResource("AddressBookImportAddressesErrorsInFileTitle");
                        string ErrorMsg = (string)System.Windows.Application.Current.TryFindResource("AddressBookImportAddressesErrorsInFile");
                        ErrorMsg = ErrorMsg.Replace("@1", SelectedFile);
                        ErrorMsg += "\n" + (string)System.Windows.Application.Current.TryFindResource("AddressBookImportAddressesErrorsInFileLocked") + "\n";
                        ErrorMsg += "\n" + (string)System.Windows.Application.Current.TryFindResource("AddressBookImportAddressesErrorsInFileEnd");
                        NotepadHelper.ShowMessage(ErrorMsg, Caption);
                        MessageBox.Show(ErrorMsg, Caption, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        private void svAddresses_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Each wheel event scrolls one line, whatever the size of Delta; a Delta of 0 counts
            // as scrolling up.
            if (e.Delta < 0)
                svAddresses.LineDown();
            else
                svAddresses.LineUp();
        }

        private void IsFloatOrInt(object sender, TextCompositionEventArgs e)
        {
            // Only the first character of each input is checked. Digits, '+', '-' and '.' are
            // allowed anywhere, so text like "1-.2." still gets through; setting Handled blocks
            // any other character.
            switch (e.Text[0])
            {
                case '0':
                case '1':
                case '2':
                case '3':
                case '4':
                case '5':
                case '6':
                case '7':
                case '8':
                case '9':
                case '+':
                case '-':
                case '.':
                    break;
                default:
                    e.Handled = true;
                    break;
            }
        }

        private void tbLongitude_TextChanged(object sender, TextChangedEventArgs e)
        {
            AddressBookModel Model = this.DataContext as AddressBookModel;
            if (Model != null)
                Model.AddressLongitude = tbLongitude.Text;
        }

        private void RbSelectAccount_Checked(object sender, RoutedEventArgs e)
        {
            // The radio handlers overwrite both flags each time, so the last handler to run
            // decides them. Account checked gives (true, false), Global checked gives (false,
            // true), Account unchecked gives (false, true), and Global unchecked gives both false.
            AddressBookModel Model = this.DataContext as AddressBookModel;
            if (Model != null)
            {
                Model.IsAccountAddressBook = true;
                Model.IsGlobalAddressBookSelected = false;
            }
        }

        private void RbSelectAccount_Unchecked(object sender, RoutedEventArgs e)
        {
            AddressBookModel Model = this.DataContext as AddressBookModel;
            if (Model != null)
            {
                Model.IsAccountAddressBook = false;
                Model.IsGlobalAddressBookSelected = true;
            }
        }

        private void RbGlobal_Checked(object sender, RoutedEventArgs e)
        {
            AddressBookModel Model = this.DataContext as AddressBookModel;
            if (Model != null)
            {
                Model.IsAccountAddressBook = false;
                Model.IsGlobalAddressBookSelected = true;
            }
        }

        private void RbGlobal_Unchecked(object sender, RoutedEventArgs e)
        {
            AddressBookModel Model = this.DataContext as AddressBookModel;
            if (Model != null)
            {
                Model.IsAccountAddressBook = false;
                Model.IsGlobalAddressBookSelected = false;
            }
        }

        private void BtnImport_Click(object sender, RoutedEventArgs e)
        {
            // The progress panel is shown before the question and this handler does not hide it,
            // whatever the answer.
            SpImporting.Visibility = System.Windows.Visibility.Visible;
            string Caption = FindStringResource("AddressBookImportAddressesDialogImportTitle");
            string Message = FindStringResource("AddressBookImportAddressesDialogImportMessage");
            MessageBoxResult mr = MessageBox.Show(Message, Caption, MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (mr == MessageBoxResult.Yes)
            {
                // Import happens only after a Yes and when the DataContext is an AddressBookModel;
                // this handler does not look at the result of Browse.
                AddressBookModel Model = this.DataContext as AddressBookModel;
                if (Model != null)
                    Model.Execute_ImportAddresses();
            }
        }
    }
}

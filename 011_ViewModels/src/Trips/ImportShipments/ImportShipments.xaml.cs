/*
 * A WPF window that imports shipments from a CSV or text file through an ImportShipmentsModel
 * taken from its DataContext. The constructor loads saved options into three radio buttons and
 * builds a grid of field-name checkboxes. When adding to dispatch, it also shows itself modally;
 * otherwise GetTrips shows it and returns the model's Trips once it closes. Browsing picks a file
 * and checks its headers, then, for the Check or Create options, its contents, enabling Import
 * only when those checks pass. A second tab lets the user tick mandatory fields, which Apply
 * writes into the model and saves.
 */
using Microsoft.Win32;
using Protocol.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Utils;
using Utils.Windows;

namespace ViewModels.Trips.ImportShipments
{
    /// <summary>
    /// Interaction logic for ImportShipments.xaml
    /// </summary>
    public partial class ImportShipments : Window
    {
        /// <summary>
        /// Filled lazily from DataContext by most handlers, so the DataContext must be an
        /// ImportShipmentsModel for the cast to succeed.
        /// </summary>
        private ImportShipmentsModel Model;

        /// <summary>
        /// Get the list of trips
        /// </summary>
        /// <returns>List<Protocol.Data.Trip></returns>
        public List<Trip> GetTrips()
        {
            if (Model == null) Model = (ImportShipmentsModel)DataContext;

            // ShowDialog blocks until the window closes, so Trips is read only after the user has
            // finished importing.
            ShowDialog();
            return Model.Trips;
        }

        /// <summary>
        /// Load the settings, build the mandatory fields grid and, when adding to dispatch, show the window
        /// </summary>
        /// <param name="owner">Window</param>
        /// <param name="addToDispatch">bool</param>
        public ImportShipments(Window owner, bool addToDispatch = false)
        {
            Owner = owner;
            // InitializeComponent creates the named controls (RbCheck, GridMandatory and so on)
            // that the lines below read and write.
            InitializeComponent();

            if (Model == null) Model = (ImportShipmentsModel)DataContext;

            Model.AddShipmentsToDispatch = addToDispatch;
            Model.LoadSettings();
            // Assigning IsChecked can fire the Checked/Unchecked handlers below, which write the
            // same flag back into the model and call WhenOptionsChanged.
            RbCheck.IsChecked = Model.IsCheckChecked;
            RbCreateSlsAndPts.IsChecked = Model.IsCreateSlsPtsAndAccountsChecked;
            RbIgnore.IsChecked = Model.IsIgnoreChecked;

            // Browse is enabled once at least one option is chosen; when all three are false,
            // IsBrowseButtonEnabled is left as it is.
            if (RbCheck.IsChecked == true || RbCreateSlsAndPts.IsChecked==true || RbIgnore.IsChecked==true)
            {
                Model.IsBrowseButtonEnabled = true;
            }

            // Runs after LoadSettings, so SetMandatoryFields ticks boxes from the model's
            // mandatory fields as they stand after loading.
            BuildMandatoryGrid();
            
            // In dispatch mode the constructor itself blocks here until the window is closed.
            if (addToDispatch) ShowDialog();
        }

        private void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            // Filter entries come in label|pattern pairs, and Multiselect is off, so exactly one
            // file is chosen.
            const string filter = "CSV Files (*.csv)|*.csv|Text Files (*.txt)|*txt";
            OpenFileDialog openFile = new OpenFileDialog { Filter = filter, Multiselect = false };

            if (openFile.ShowDialog() == true)
            {
                Logging.WriteLogLine("Selected " + openFile.FileName);
                string fileName = openFile.FileName;
                TbResults.Text = string.Empty;

                if (Model == null) Model = (ImportShipmentsModel)DataContext;
                Model.Results = string.Empty;
                Model.SelectedImportFile = fileName;
                tbFileName.Text = fileName;
                // CheckHeaders returns a pair: Item1 tells whether the headers are acceptable, and
                // Item2 lists the problems found.
                var result = Model.CheckHeaders();
                bool ok = result.Item1;
                List<string> headerErrors = result.Item2;
                if (!ok)
                {
                    // Clearing the mapping and the selected file, and disabling Import both in the
                    // model and on the button, stops a later click from importing a file whose
                    // headers failed.
                    Model.DictInputFileMapping.Clear();
                    Model.SelectedImportFile = string.Empty;
                    Model.IsImportButtonEnabled = false;
                    BtnImport.IsEnabled = false;
                    // The message strings come from application resources and must exist, because
                    // Replace and string concatenation are applied to them.
                    string title = ((string)Application.Current.TryFindResource("AddressBookImportAddressesFormatErrorsInFileHeaderTitle"));
                    string results = ((string)Application.Current.TryFindResource("AddressBookImportAddressesFormatErrorsInFileHeader"));
                    results = results.Replace("@1", fileName);
                    // Each header error goes on its own tab-indented line; two errors A and B give
                    // "...\n\tA\n\tB\n" followed by the closing text.
                    foreach (var s in headerErrors)
                        results += "\n\t" + s;
                    results += "\n" + ((string)Application.Current.TryFindResource("AddressBookImportAddressesFormatErrorsInFileHeaderEnd"));
                    TbResults.Text = results;
                    // The same text is shown in the results box, through NotepadHelper and in a
                    // message box.
                    NotepadHelper.ShowMessage(results, "Errors");
                    MessageBox.Show(results, title, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else
                {
                    // The contents are checked only for the Check or Create options; with Ignore
                    // alone, a file that passes the header check enables Import at once.
                    if (Model.IsCheckChecked || Model.IsCreateSlsPtsAndAccountsChecked)
                    {
                        result = Model.CheckFileContents();
                        ok = result.Item1;
                        headerErrors = result.Item2;
                        if (!ok)
                        {
                            // Unlike the header failure, DictInputFileMapping is kept here, and
                            // only the file selection and Import button are reset.
                            Model.SelectedImportFile = string.Empty;
                            Model.IsImportButtonEnabled = false;
                            BtnImport.IsEnabled = false;
                            string title = ((string)Application.Current.TryFindResource("AddressBookImportAddressesErrorsInFileTitle"));
                            string results = ((string)Application.Current.TryFindResource("AddressBookImportAddressesErrorsInFile"));
                            results = results.Replace("@1", fileName);
                            // Content errors are appended without the tab indent used for header
                            // errors.
                            foreach (var s in headerErrors)
                                results += "\n" + s;
                            results += "\n" + ((string)Application.Current.TryFindResource("AddressBookImportAddressesErrorsInFileEnd"));
                            TbResults.Text = results;
                            NotepadHelper.ShowMessage(results, "Errors");
                            MessageBox.Show(results, title, MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                        else
                        {
                            Model.IsImportButtonEnabled = true;
                            BtnImport.IsEnabled = true;
                        }
                    }
                    else
                    {
                        Model.IsImportButtonEnabled = true;
                        BtnImport.IsEnabled = true;
                    }
                }
            }
        }

        private void BtnImport_Click(object sender, RoutedEventArgs e)
        {
            if (Model == null) Model = (ImportShipmentsModel)DataContext;
            // ImportShipments returns a text summary, which replaces whatever the results box
            // showed before.
            string results = Model.ImportShipments();
            TbResults.Text = results;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            if (Model == null) Model = (ImportShipmentsModel)DataContext;

            // Settings are saved only by this button; closing the window any other way does not
            // run this handler.
            Model.SaveSettings(Model.ImportShipmentsSettings);
            Close();
        }

        private void RbCheck_Checked(object sender, RoutedEventArgs e)
        {
            if (Model == null) Model = (ImportShipmentsModel)DataContext;
            // Each radio button handler pair keeps one model flag in step with its control and
            // then lets the model react through WhenOptionsChanged.
            Model.IsCheckChecked = true;
            Model.WhenOptionsChanged();
        }

        private void RbCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            if (Model == null) Model = (ImportShipmentsModel)DataContext;
            Model.IsCheckChecked = false;
            Model.WhenOptionsChanged();
        }

        private void RbCreateSlsAndPts_Checked(object sender, RoutedEventArgs e)
        {
            if (Model == null) Model = (ImportShipmentsModel)DataContext;
            Model.IsCreateSlsPtsAndAccountsChecked = true;
            Model.WhenOptionsChanged();
        }

        private void RbCreateSlsAndPts_Unchecked(object sender, RoutedEventArgs e)
        {
            if (Model == null) Model = (ImportShipmentsModel)DataContext;
            Model.IsCreateSlsPtsAndAccountsChecked = false;
            Model.WhenOptionsChanged();
        }

        private void RbIgnore_Checked(object sender, RoutedEventArgs e)
        {
            if (Model == null) Model = (ImportShipmentsModel)DataContext;
            Model.IsIgnoreChecked = true;
            Model.WhenOptionsChanged();
        }

        private void RbIgnore_Unchecked(object sender, RoutedEventArgs e)
        {
            if (Model == null) Model = (ImportShipmentsModel)DataContext;
            Model.IsIgnoreChecked = false;
            Model.WhenOptionsChanged();
        }

        private void CbUpdateAddressInAddressBook_Checked(object sender, RoutedEventArgs e)
        {
            if (Model == null) Model = (ImportShipmentsModel)DataContext;
            // The address-book checkbox only sets its flag and, unlike the radio buttons, does not
            // call WhenOptionsChanged.
            Model.IsUpdateAddressesChecked = true;
        }

        private void CbUpdateAddressInAddressBook_Unchecked(object sender, RoutedEventArgs e)
        {
            if (Model == null) Model = (ImportShipmentsModel)DataContext;
            Model.IsUpdateAddressesChecked = false;
        }

        public void BuildMandatoryGrid()
        {
            // Counts only the rows actually added, so rows stay contiguous; names "A", blank and
            // "B" give rows 0 and 1.
            int i = 0;
            
            if (Model == null) Model = (ImportShipmentsModel)DataContext;

            foreach (var key in Model.DictFieldNames.Keys)
            {
                // add a new row
                string name = (string)Model.DictFieldNames[key];
                // Blank or whitespace names get no row or checkbox.
                if (name.IsNotNullOrWhiteSpace())
                {
                    GridMandatory.RowDefinitions.Add(new RowDefinition());
                    var chk = new CheckBox
                    {
                        Content = name
                    };
                    GridMandatory.Children.Add(chk);

                    Grid.SetColumn(chk, 0);
                    Grid.SetRow(chk, i);
                    i++;
                }
            }

            // Ticks each new checkbox according to the current DictMandatoryFields.
            SetMandatoryFields();
        }

        private static bool CheckForRequiredField(string name)
        {
            // "Account", "AccountName", "BillingCompany" and "ShippingCompany" give false; any
            // other name gives true.
            switch (name)
            {
                case "Account":
                case "AccountName":
                case "BillingCompany":
                case "ShippingCompany":
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Set the mandatory fields
        /// </summary>
        private void SetMandatoryFields()
        {
            // Children that are not CheckBoxes are skipped, and each checkbox is ticked exactly
            // when its label is a mandatory field.
            foreach (object child in GridMandatory.Children)
            {
                var chk = child as CheckBox;
                if (chk != null)
                {
                    chk.IsChecked = IsMandatoryField(chk.Content.ToString()); 
                }
            }
        }

        private bool IsMandatoryField(string name)
        {
            if (Model == null) Model = (ImportShipmentsModel)DataContext;

            // Matches against the dictionary values, not keys, with exact case-sensitive
            // comparison, so this is equivalent to Values.Contains(name).
            return Model.DictMandatoryFields.Values.Where(F => F == name).Select(F => true).Any();
        }

        private void SetBasicMandatoryFields()
        {
            // Same as SetMandatoryFields, but against the basic mandatory set; used by Reset.
            foreach (object child in GridMandatory.Children)
            {
                var chk = child as CheckBox;
                if (chk != null)
                {
                    chk.IsChecked = IsBasicMandatoryField(chk.Content.ToString());
                }
            }
        }

        private bool IsBasicMandatoryField(string name)
        {
            if (Model == null) Model = (ImportShipmentsModel)DataContext;

            return Model.DictBasicMandatoryFields.Values.Where(F => F == name).Select(F => true).Any();
        }

        /// <summary>
        /// Save the choice of mandatory fields
        /// </summary>
        private void BtnChooseApplyFields_Click(object sender, RoutedEventArgs e)
        {
            if (Model == null) Model = (ImportShipmentsModel)DataContext;
           
            if (Model.ImportShipmentsSettings == null)
                Model.ImportShipmentsSettings = new ImportShipmentsModel.Settings();

            // The saved field list is rebuilt from scratch, so afterwards it holds exactly the
            // ticked names that map to a key.
            Model.ImportShipmentsSettings.MandatoryFieldsSettings.Fields.Clear();

            // update the settings
            foreach (object child in GridMandatory.Children)
            {
                var chk = child as CheckBox;
                if (chk != null)
                {
                    // A label with no entry in DictFieldNames gives -1 and is then ignored in both
                    // branches.
                    int key = GetKeyForFieldName(chk.Content.ToString());

                    if ((bool)chk.IsChecked)
                    {
                        if (key>-1)
                        {
                            // Ensures the key exists before the assignment below, which also
                            // replaces any earlier name stored under that key.
                            if (!Model.DictMandatoryFields.ContainsKey(key)) Model.DictMandatoryFields.Add(key, string.Empty);
                            Logging.WriteLogLine($"Setting {chk.Content} to Mandatory Field");
                            Model.DictMandatoryFields[key] = chk.Content.ToString();

                            Model.ImportShipmentsSettings.MandatoryFieldsSettings.Fields.Add(chk.Content.ToString());
                        }
                    }
                    else  // chk.IsChecked==false
                    {
                        if (key > -1)
                        {
                            if (Model.DictMandatoryFields.ContainsKey(key)) 
                            {
                                // Unticking removes the field, so DictMandatoryFields ends up
                                // matching the ticked boxes for every known field name.
                                Model.DictMandatoryFields.Remove(key);
                            }
                        }
                    }
                }
            }            
            if (Model.ImportShipmentsSettings!=null)
            {
                Model.SaveSettings(Model.ImportShipmentsSettings);
            }

            // A null sender means the method was called from code, so the tab is left alone; a
            // real click returns to the first tab.
            if (sender != null) TcTabs.SelectedIndex = 0;
        }

        private int GetKeyForFieldName(string name)
        {
            // Returns the first key whose name matches exactly, or -1 when there is no match or
            // Model is still null.
            int key = -1;

            if (Model != null)
            {
                foreach (int k in Model.DictFieldNames.Keys)
                {
                    if (Model.DictFieldNames[k] == name)
                    {
                        key = k;
                        break;
                    }
                }
            }
            return key;
        }

        private void BtnSelectAllFields_Click(object sender, RoutedEventArgs e)
        {
            // Only the checkboxes change; the model and settings are updated when Apply is
            // clicked.
            foreach (object child in GridMandatory.Children)
            {
                var chk = child as CheckBox;
                if (chk != null)
                {
                    chk.IsChecked = true;
                }
            }
        }

        private void BtnSelectNoneFields_Click(object sender, RoutedEventArgs e)
        {
            foreach (object child in GridMandatory.Children)
            {
                var chk = child as CheckBox;
                if (chk != null)
                {
                    chk.IsChecked = false;
                }
            }
        }

        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            // Unticks everything and then ticks only the basic mandatory fields; as with the
            // select buttons, nothing is saved until Apply.
            BtnSelectNoneFields_Click(sender, e);
            SetBasicMandatoryFields();
        }
    }
}

/*
 * Runs a customer-account import from a CSV or text file through the CustomerImportModel found in
 * the window's DataContext. The constructor binds the model, builds a grid of mandatory-field
 * checkboxes, applies the default ticks and then shows the window modally. Picking a file checks
 * its header and then reloads it: essential fields are checked first, then each line, and the line
 * numbers found bad are kept in BadLines for the import call. The reload step is where the import
 * button gets switched on, and a successful import switches it off again. Separate buttons pick
 * override and discount files, check them against their own header lists and import them.
 */
using CommandViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Utils;
using Utils.Windows;

namespace ViewModels.Customers.Accounts
{
  /// <summary>
  /// Interaction logic for CustomerImport.xaml
  /// </summary>
  public partial class CustomerImport : Window
  {
    /// <summary>
    /// Set only when DataContext is a CustomerImportModel; in any other case the constructor ends
    /// early and the window is never shown.
    /// </summary>
    private readonly CustomerImportModel Model;

    /// <summary>
    /// Replaced on every reload with the bad line numbers from CheckFileContents, even when the
    /// import is then blocked, and handed to Model.Import.
    /// </summary>
    private List<int> BadLines { get; set; } = new List<int>();

    public CustomerImport(Window owner)
    {
      this.InitializeComponent();

      if (this.DataContext is CustomerImportModel model)
      {
        this.Model = model;
        this.Model.SetView(this);
        this.Owner = Globals.Windows.MainWindow;
        this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        // Must come after Model is set, since it reads the model's field dictionaries and finishes
        // by applying the ticks and calling reload, which does nothing while no file is selected.
        this.BuildMandatoryGrid();
        // ShowDialog blocks, so the constructor returns only after the window has closed.
        this.ShowDialog();
      }
    }

    /// <summary>
    /// Scrolls both the text box and the surrounding scroll viewer to the end, so the newest result
    /// text stays in view.
    /// </summary>
    private void TbResults_TextChanged(object sender, TextChangedEventArgs e)
    {
      if (sender is TextBox textBox)
      {
        textBox.ScrollToEnd();
        this.SvResults.ScrollToBottom();
      }
    }
    /// <summary>
    /// TryFindResource yields null for an unknown key, and callers call Replace or concatenate on
    /// the result directly, so every key used here must exist in the application resources.
    /// </summary>
    private static string FindStringResource(string name) => (string)Application.Current.TryFindResource(name);

    /// <summary>
    /// Mouse.OverrideCursor applies to the whole application until ClearWaitCursor sets it back to
    /// null.
    /// </summary>
    public void SetWaitCursor()
    {
      Mouse.OverrideCursor = Cursors.Wait;
    }

    public void ClearWaitCursor()
    {
      Mouse.OverrideCursor = null;
    }

    private void BtnBrowse_Click(object sender, RoutedEventArgs e)
    {
      // Configure open file dialog box
      var filter = "CSV Files (*.csv)|*.csv|Text Files (*.txt)|*txt";

      var dialog = new Microsoft.Win32.OpenFileDialog()
      {
        Filter = filter,
        Multiselect = false,
      };

      // Show open file dialog box 
      bool? result = dialog.ShowDialog();

      // Process open file dialog box results 
      if (result.GetValueOrDefault())
      {
        // Open document 
        Logging.WriteLogLine($"Selected {dialog.FileName}");
        string filename = dialog.FileName;
        // Clears results from any earlier file before the new header check writes its own.
        this.TbResults.Text =  string.Empty;

        this.Model.SelectedImportFile = filename;

        this.tbFileName.Text = filename;

        // The tuple holds (header ok, problem lines); on failure the import is disabled and each
        // problem line is added to the message on its own indented line, with @1 replaced by the
        // file path.
        var headerCheck = this.Model.CheckHeaders();
        if (!headerCheck.Item1)
        {
          this.Model.IsImportButtonEnabled = false;
          var header = FindStringResource("AddressBookImportAddressesFormatErrorsInFileHeaderTitle");
          string message = FindStringResource("AddressBookImportAddressesFormatErrorsInFileHeader");
          message = message.Replace("@1", filename);
          foreach (var line in headerCheck.Item2)
            message += $"\n\t{line}";
          message += $"\n{FindStringResource("AddressBookImportAddressesFormatErrorsInFileHeaderEnd")}";
          this.TbResults.Text = message;
          MessageBox.Show(message, header, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
        else
          this.BtnReload_Click(sender, e);
      }
    }

    /// <summary>
    /// The wait cursor is set before awaiting the model and cleared only after the summary dialog
    /// has been dismissed.
    /// </summary>
    private async void BtnImport_Click(object sender, RoutedEventArgs e)
    {
      this.SetWaitCursor();

      var result = await this.Model.Import(this.BadLines);

      int numberImported = result.Item1;
      int numberSkipped = result.Item2;
      // The tuple holds (imported, skipped, error lines); Model.Results is overwritten only when
      // there are errors, so an import with no errors leaves the earlier results text alone.
      List<string> errors = result.Item3;
      if (errors.Count > 0)
        this.Model.Results = string.Join("\n", errors.ToArray());

      string title = CustomerImport.FindStringResource("CustomerImportAccountsImportedTitle");
      string message = CustomerImport.FindStringResource("CustomerImportAccountsImportedMessage");
      // The count replaces @1, so 12 imported accounts put "12" into the resource text.
      message = message.Replace("@1", numberImported.ToString());

      // A skipped-lines sentence goes on a new line, and only when at least one line was skipped.
      if (numberSkipped > 0)
      {
        string message2 = CustomerImport.FindStringResource("CustomerImportAccountsSkippedMessage");
        message2 = message2.Replace("@1", numberSkipped.ToString());
        message = message + "\n" + message2;
      }
      MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Information);

      // Resets the file selection and disables import, so a new browse and reload are needed
      // before the next import.
      this.Model.SelectedImportFile = String.Empty;
      this.LblCurrentlyImporting.Content = String.Empty;
      this.Model.CurrentlyImporting = string.Empty;
      this.Model.IsImportButtonEnabled = false;

      this.ClearWaitCursor();
    }

    private void BtnClose_Click(object sender, RoutedEventArgs e)
    {
      bool closeWindow = false;

      // The window closes only when no import is running; clicking Close during an import does
      // nothing.
      if (this.Model.IsImportRunning)
      {
      }
      else
        closeWindow = true;

      if (closeWindow)
        this.Close();
    }

    private void BtnReload_Click(object sender, RoutedEventArgs e)
    {
      // Nothing happens while no file is selected, which is the case during the constructor's
      // first apply.
      if (Strings.IsNotNullOrWhiteSpace(this.Model.SelectedImportFile))
      {
        Logging.WriteLogLine($"Reloading {this.Model.SelectedImportFile}");

        // Default title and message for per-line errors, with @1 set to the file path; the
        // essential-field branch replaces both.
        var header = CustomerImport.FindStringResource("AddressBookImportAddressesErrorsInFileTitle");
        string message = CustomerImport.FindStringResource("AddressBookImportAddressesErrorsInFile");
        message = message.Replace("@1", this.Model.SelectedImportFile);

        // First stage: missing essential fields always block the import, whatever the
        // DontImportIfErrors and ImportSkipLines settings are.
        var fileContentCheck = this.Model.CheckFileContentsForEssentialFields();
        if (!fileContentCheck.Item1)
        {
          //There are essential fields missing in the file, we HAVE to stop the import
          header = CustomerImport.FindStringResource("CustomerImportMissingEssentialFieldMissingTitle");
          message = CustomerImport.FindStringResource("CustomerImportMissingEssentialFieldMissingMessage");
          foreach (string message2 in fileContentCheck.Item2)
            message += $"\n{message2}";
          message += $"\n{CustomerImport.FindStringResource("AddressBookImportAddressesErrorsInFileEnd")}";
          this.Model.IsImportButtonEnabled = false;
          this.TbResults.Text = message;
          Logging.WriteLogLine($"Missing essential fields:\n{message}\n");
          NotepadHelper.ShowMessage(message, "Errors");
        }
        else
        {
          // Second stage, reached only when essential fields are present; the tuple is (ok,
          // messages, bad line numbers).
          fileContentCheck = this.Model.CheckFileContents();
          this.BadLines = fileContentCheck.Item3;
          if (!fileContentCheck.Item1)
          {
            foreach (string message2 in fileContentCheck.Item2)
              message += $"\n{message2}";
          }
          // Line errors block the import only when DontImportIfErrors is set; in every other case
          // the import is enabled.
          if (!fileContentCheck.Item1 && this.Model.DontImportIfErrors)
          {
            //We've ticked the Don't Import If Errors box, which means we HAVE to stop the import
            message += $"\n{CustomerImport.FindStringResource("AddressBookImportAddressesErrorsInFileEnd")}";
            this.Model.IsImportButtonEnabled = false;
            this.TbResults.Text = message;
            Logging.WriteLogLine($"Errors in import file:\n{message}\n");
            NotepadHelper.ShowMessage(message, "Errors");
          }
          else
          {
            // With ImportSkipLines set the errors are shown but the import stays enabled; with
            // errors and neither flag set, the import is enabled and no message is shown.
            if (this.Model.ImportSkipLines && !fileContentCheck.Item1)
            {
              message += $"\n{CustomerImport.FindStringResource("CustomerImportMissingFieldErrorsInFileEnd")}";
              this.TbResults.Text = message;
              NotepadHelper.ShowMessage(message, "Errors");
            }

            this.Model.IsImportButtonEnabled = true;
            // Sets the button directly as well as through the model flag.
            this.BtnImport.IsEnabled = true;
          }
        }
      }
    }

    /// <summary>
    /// Adds one checkbox per non-blank field name, in the dictionary's enumeration order, each
    /// showing the field name that is later mapped back to its key.
    /// </summary>
    public void BuildMandatoryGrid()
    {
      int rowNumber = 0;

      foreach (int fieldNumber in this.Model.DictFieldNames.Keys)
      {
        string fieldName = this.Model.DictFieldNames[fieldNumber];
        if (Strings.IsNotNullOrWhiteSpace(fieldName))
        {
          //Skip the Account and AccountName fields and Billing and Shipping Company Name
          if (CheckForRequiredField(fieldName))
          {
            this.GridMandatory.RowDefinitions.Add(new RowDefinition());
            Logging.WriteLogLine($"Adding Row for {fieldName}");
            var check = new CheckBox
            {
              Content = fieldName,
            };
            this.GridMandatory.Children.Add(check);
            Grid.SetColumn(check, 0);
            // rowNumber grows only for added boxes, so skipped fields leave no empty rows.
            Grid.SetRow(check, rowNumber++);

          }
        }
      }
      // Ticks the basic fields and applies them, so the mandatory-field dictionary matches the
      // grid from the start.
      this.SetBasicMandatoryFields();
    }

    /// <summary>
    /// These four names get no checkbox, so the apply step never adds them to or removes them from
    /// DictMandatoryFields.
    /// </summary>
    private static bool CheckForRequiredField(string name) => name switch
    {
      "Account" => false,
      "AccountName" => false,
      "BillingCompany" => false,
      "ShippingCompany" => false,
      _ => true,
    };

    private void SetBasicMandatoryFields()
    {
      foreach (var child in this.GridMandatory.Children)
      {
        if (child is CheckBox checkBox)
          checkBox.IsChecked = this.IsBasicMandatoryField(checkBox.Content.ToString());
      }
      // Passing null sender and args works because the apply and reload handlers never read them.
      this.BtnChooseApply_Click(null, null);
    }

    private bool IsBasicMandatoryField(string name)
    {
      // True when any value of DictBasicMandatoryFields equals the name exactly, with case
      // counted.
      var isBasic = this.Model.DictBasicMandatoryFields.Values.Where((string F) => F == name).Select((string F) => true).Any();

      return isBasic;
    }

    /// <summary>
    /// Syncs DictMandatoryFields with the checkboxes: a ticked box adds or sets key to the field
    /// name, and an unticked box removes its key. Names with no key (-1) are ignored. Afterwards it
    /// switches to the first tab and reloads the file against the new mandatory set.
    /// </summary>
    private void BtnChooseApply_Click(object sender, RoutedEventArgs e)
    {
      foreach (var child in this.GridMandatory.Children)
      {
        if (child is CheckBox checkBox)
        {
          int key = this.GetKeyForFieldName(checkBox.Content.ToString());
          if (checkBox.IsChecked.Value)
          {

            if (key > -1)
            {
              //Add to the dictionary of mandatory fields
              if (!this.Model.DictMandatoryFields.ContainsKey(key))
                this.Model.DictMandatoryFields.Add(key, string.Empty);

              Logging.WriteLogLine($"Setting {checkBox.Content} to Mandatory Field");
              this.Model.DictMandatoryFields[key] = checkBox.Content.ToString();
            }
          }
          else
          {
            if (key > -1)
            {
              if (this.Model.DictMandatoryFields.ContainsKey(key))
              {
                this.Model.DictMandatoryFields.Remove(key);
              }
            }
          }
        }
      }
      this.TcTabs.SelectedIndex = 0;
      this.BtnReload_Click(sender, e);  // Call our reload function so we check that the new list of mandatory fields is what was chosen

    }

    /// <summary>
    /// Linear search that returns the first key whose name matches, or -1 when none does; if two
    /// keys share a name, the one met first in enumeration wins.
    /// </summary>
    private int GetKeyForFieldName(string name)
    {
      int key = -1;

      foreach (int k in this.Model.DictFieldNames.Keys)
      {
        if (this.Model.DictFieldNames[k] == name)
        {
          key = k;
          break;
        }
      }

      return key;
    }

    /// <summary>
    /// Only changes the ticks; DictMandatoryFields changes when Apply is clicked.
    /// </summary>
    private void BtnSelectAll_Click(object sender, RoutedEventArgs e)
    {
      foreach (var child in this.GridMandatory.Children)
      {
        if (child is CheckBox checkBox)
          checkBox.IsChecked = true;
      }
    }

    /// <summary>
    /// Only changes the ticks; DictMandatoryFields changes when Apply is clicked.
    /// </summary>
    private void BtnSelectNone_Click(object sender, RoutedEventArgs e)
    {
      foreach (var child in this.GridMandatory.Children)
      {
        if (child is CheckBox checkBox)
          checkBox.IsChecked = false;
      }
    }
    private void BtnImportOverridesBrowse_Click(object sender, RoutedEventArgs e)
    {
      this.Model.ImportOverridesFileName = this.BrowseForFile();

      if (Strings.IsNotNullOrEmpty(this.Model.ImportOverridesFileName))
      {
        // CheckHeader returns (ok, message) for the overrides header list; on failure the stored
        // file name is cleared, so browsing has to be done again.
        var headerCheck = this.Model.CheckHeader(this.Model.ImportOverridesFileName, this.Model.HeaderOverrides);
        if (!headerCheck.Item1)
        {
          this.Model.ImportOverridesFileName = string.Empty; //Clear the file name, so we go 'round this function again
          var title = FindStringResource("RateWizardTabImportErrorDialogueTitle");
          MessageBox.Show(headerCheck.Item2, title, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
      }
    }
    private void BtnImportDiscountsBrowse_Click(object sender, RoutedEventArgs e)
    {
      this.Model.ImportDiscountsFileName = this.BrowseForFile();

      if (Strings.IsNotNullOrEmpty(this.Model.ImportDiscountsFileName))
      {
        // Same check as for overrides, against the discounts header list.
        var headerCheck = this.Model.CheckHeader(this.Model.ImportDiscountsFileName, this.Model.HeaderDiscounts);
        if (!headerCheck.Item1)
        {
          this.Model.ImportDiscountsFileName = string.Empty; //Clear the file name, so we go 'round this function again
          var title = FindStringResource("RateWizardTabImportErrorDialogueTitle");
          MessageBox.Show(headerCheck.Item2, title, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
      }
    }

    /// <summary>
    /// Returns an empty string when the dialog is cancelled, which the callers treat as no file
    /// chosen.
    /// </summary>
    private string BrowseForFile()
    {
      // Configure open file dialog box
      var filter = "CSV Files (*.csv)|*.csv|Text Files (*.txt)|*txt|All Files (*.*)|*.*";

      var filename = string.Empty;

      var dialog = new Microsoft.Win32.OpenFileDialog()
      {
        Filter = filter,
        Multiselect = false,
      };

      // Show open file dialog box 
      bool? result = dialog.ShowDialog();

      // Process open file dialog box results 
      if (result.GetValueOrDefault())
      {
        // Open document 
        Logging.WriteLogLine($"Selected {dialog.FileName}");
        filename = dialog.FileName;
      }
      return filename;
    }

    private async void BtnImportOverrides_Click(object sender, RoutedEventArgs e)
    {
      // No wait cursor or summary message is shown here; any feedback comes from the model.
      await this.Model.ImportOverridesDiscounts();
    }
  }
}

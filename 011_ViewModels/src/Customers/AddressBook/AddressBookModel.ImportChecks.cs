/*
 * Imports address book rows from a CSV file whose first row is a header and whose columns are, in
 * order, name, location barcode, street, suite, city, region, country, postal code and an optional
 * account id. CheckHeaders and ValidateLine check the header row and each data row and return
 * every problem found, not just the first. AddUpdateAddressBook_V1 and AddUpdateAddressBook_V2
 * then send one add or update request per data row. They share the model's SelectedAccountId,
 * ExtendedAddresses and IsImporting state, and V2 swaps and restores that state around the import.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using AzureRemoteService;
using Protocol.Data;
using XamlViewModel.Wpf;
using Utils;
using Utils.Csv;
using Utils.Windows;
#nullable disable

namespace ViewModels.Customers.AddressBook
{
  public partial class AddressBookModel : ViewModelBase
  {
    /// <summary>
    /// Matches each row to an existing entry by barcode, then by name, and sends an add or an
    /// update to the selected account, the global book, or the account named in column 8. It
    /// returns true whenever it finishes; a failing request still runs the finally block and then
    /// propagates.
    /// </summary>
    private async Task<bool> AddUpdateAddressBook_V2(Csv csv)
    {
      List<ExtendedCompanyAddress> previousExtendedAddress = new List<ExtendedCompanyAddress>();
      bool addressesSwapped = false;
      // Saved because SelectedAccountId is overwritten for a global import and, when accounts come
      // from the file, for each row; the finally block puts it back.
      string previousSelectedAccountId = this.SelectedAccountId;
      if (this.IsGlobalSelected)
      {
        Logging.WriteLogLine("Adding/Updating " + (csv.RowCount - 1).ToString() + " addresses for global address book " + GlobalAddressBookId);
        this.SelectedAccountId = GlobalAddressBookId;
        // When the global book is chosen but not the one on screen, ExtendedAddresses is loaded
        // with the global entries so that rows can be matched against them. The list on screen is
        // kept aside and restored afterwards.
        if (!this.IsGlobalAddressBookSelected)
        {
          previousExtendedAddress.AddRange((IEnumerable<ExtendedCompanyAddress>) this.ExtendedAddresses);
          addressesSwapped = true;
          this.ExtendedAddresses.Clear();
          foreach (CompanyDetail globalDetailedAddress in (IEnumerable<CompanyDetail>) this.GlobalAddressesModel.GlobalDetailedAddresses.Values)
          {
            // Entries whose company name contains the global book id are left out of the lookup
            // list.
            if (!((CompanyBase) globalDetailedAddress.Company).CompanyName.Contains(GlobalAddressBookId))
              this.ExtendedAddresses.Add(new ExtendedCompanyAddress(globalDetailedAddress.Address, globalDetailedAddress.Company.UserName));
          }
        }
      }
      else if (!this.IsAccountSpecifiedInFile)
        Logging.WriteLogLine("Adding/Updating " + (csv.RowCount - 1).ToString() + " addresses for account " + this.SelectedAccountId);
      else
        Logging.WriteLogLine("Adding/Updating " + (csv.RowCount - 1).ToString() + " addresses for accounts specified in the import file");
      // In design mode nothing is imported and the method still returns true.
      if (!ViewModelBase.IsInDesignMode)
      {
        if (this.View != null)
          ViewModelBase.Dispatcher.Invoke((Action) (() => this.View.SetWaitCursor()));
        this.IsImporting = true;
        // A fresh collection for each import, so progress names from an earlier run are not shown.
        this.ImportingCompanyName = new System.Collections.ObjectModel.ObservableCollection<string>();
        try
        {
          List<string> CoNames = new List<string>();
          // Row 0 is the header, so both loops start at 1, and RowCount - 1 is the number of data
          // rows in the log lines above.
          for (int I = 1; I < csv.RowCount; ++I)
            CoNames.Add(csv[I][0].AsString.Trim());
          // Names that occur more than once in the file after trimming; for example, three data
          // rows named "Acme", "Acme" and "Zed" give the set {"Acme"}.
          HashSet<string> Duplicates = CoNames.GroupBy<string, string>((Func<string, string>) (C => C)).Where<IGrouping<string, string>>((Func<IGrouping<string, string>, bool>) (G => G.Count<string>() > 1)).Select<IGrouping<string, string>, string>((Func<IGrouping<string, string>, string>) (G => G.Key)).ToHashSet<string>();
          for (int I = 1; I < csv.RowCount; ++I)
          {
            ExtendedCompanyAddress Address;
            Row Line = csv[I];
            Logging.WriteLogLine("Line: " + DumpRow(Line));
            string LocationBarcode = Line[1].AsString.Trim();
            Address = (ExtendedCompanyAddress) null;
            // A barcode match wins. A name match is tried only when the barcode is blank or
            // matches nothing.
            if (LocationBarcode.IsNotNullOrWhiteSpace())
              Address = ExtendedAddresses.Where<ExtendedCompanyAddress>((Func<ExtendedCompanyAddress, bool>) (Eca => ((CompanyBase) Eca.Ca).LocationBarcode == LocationBarcode)).FirstOrDefault<ExtendedCompanyAddress>();
            if (Address == null)
              Address = ExtendedAddresses.Where<ExtendedCompanyAddress>((Func<ExtendedCompanyAddress, bool>) (Eca => ((CompanyBase) Eca.Ca).CompanyName == Line[0].AsString.Trim())).FirstOrDefault<ExtendedCompanyAddress>();
            // A matched entry keeps the name it already has in the book, so a row that matches by
            // barcode updates that entry even if its name cell differs.
            string CompanyName = Address != null ? ((CompanyBase) Address.Ca).CompanyName : Line[0].AsString.Trim();
            if (CompanyName.IsNotNullOrWhiteSpace())
            {
              string PostalCode = Line[7].AsString.Trim();
              if (this.IsAccountSpecifiedInFile)
              {
                // Each row picks its own target account, and the request below is sent to that
                // account.
                this.SelectedAccountId = Line[8].AsString.Trim();
              }
              if (Duplicates.Contains(CompanyName))
              {
                // Rows that share a name are told apart by postal code: "Acme" with postal code
                // "A1B2" becomes "Acme PA1B2". That name is then looked up again on its own.
                CompanyName = CompanyName + " P" + PostalCode;
                Address = (ExtendedCompanyAddress) null;
              }
              // Add versus update is decided by the final name alone, so a barcode match that was
              // renamed as a duplicate can still become an add.
              ExtendedCompanyAddress addr = ExtendedAddresses.Where<ExtendedCompanyAddress>((Func<ExtendedCompanyAddress, bool>) (Eca => ((CompanyBase) Eca.Ca).CompanyName == CompanyName)).FirstOrDefault<ExtendedCompanyAddress>();
              bool isUpdate = addr != null;
              // The cell is overwritten with the final name, so the Password below and the log
              // lines carry that name as well.
              Line[0] = (Cell) CompanyName;
              Company company = new Company()
              {
                LocationBarcode = LocationBarcode,
                Suite = Line[3].AsString.Trim(),
                AddressLine1 = Line[2].AsString.Trim(),
                City = Line[4].AsString.Trim(),
                Country = Line[6].AsString.Trim(),
                CompanyName = CompanyName,
                PostalCode = PostalCode,
                Region = Line[5].AsString.Trim(),
                Password = Line[0].AsString.Trim(),
                Notes = this.AddressNotes
              };
              this.ShowImportProgress(CompanyName);
              // An add is sent when the final name is not yet in the book. An update is sent when
              // it is.
              if (!isUpdate)
              {
                Logging.WriteLogLine("Adding new address: " + Line[0].AsString + " to " + this.SelectedAccountId);
                AddCustomerCompany Acc = new AddCustomerCompany(nameof (AddressBookModel));
                Acc.Company = company;
                Acc.CustomerCode = this.SelectedAccountId;
                await Azure.Client.RequestAddCustomerCompany(Acc);
              }
              else
              {
                Logging.WriteLogLine("Updating address: " + Line[0].AsString + " to " + this.SelectedAccountId);
                UpdateCustomerCompany Ucc = new UpdateCustomerCompany(nameof (AddressBookModel));
                Ucc.Company = company;
                Ucc.CustomerCode = this.SelectedAccountId;
                await Azure.Client.RequestUpdateCustomerCompany(Ucc);
              }
            }
            // Runs on the dispatcher after each row, including rows skipped for a blank name. It
            // points the selection at the global book and reloads through
            // WhenSelectedAccountNameChanges and LoadGroups.
            await ViewModelBase.Dispatcher.Invoke<Task>((Func<Task>) (async () =>
            {
              this.SelectedAccountName = GlobalAddressBookId;
              await this.WhenSelectedAccountNameChanges();
              await this.LoadGroups();
            }));
            Address = (ExtendedCompanyAddress) null;
          }
        }
        finally
        {
          this.IsImporting = false;
          if (this.View != null)
            ViewModelBase.Dispatcher.Invoke((Action) (() => this.View.ClearWaitCursor()));
          // The account and the address list are restored only when the global book is not the one
          // currently selected. The list is refilled only if it was swapped at the start.
          if (!this.IsGlobalAddressBookSelected)
          {
            this.SelectedAccountId = previousSelectedAccountId;
            if (addressesSwapped)
            {
              this.ExtendedAddresses.Clear();
              foreach (ExtendedCompanyAddress address in previousExtendedAddress)
              {
                this.ExtendedAddresses.Add(address);
              }
            }
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Older import path. Rows are matched by barcode only, the global book is the only swap of
    /// target, and the view is refreshed once after all rows. It returns true whenever it finishes.
    /// </summary>
    private async Task<bool> AddUpdateAddressBook_V1(Csv csv)
    {
      if (this.IsGlobalSelected)
      {
        Logging.WriteLogLine("Adding/Updating " + (csv.RowCount - 1).ToString() + " addresses for global address book " + GlobalAddressBookId);
        this.SelectedAccountId = GlobalAddressBookId;
      }
      else
        Logging.WriteLogLine("Adding/Updating " + (csv.RowCount - 1).ToString() + " addresses for account " + this.SelectedAccountId);
      if (!ViewModelBase.IsInDesignMode)
      {
        this.IsImporting = true;
        this.ImportingCompanyName = new System.Collections.ObjectModel.ObservableCollection<string>();
        try
        {
          List<string> CoNames = new List<string>();
          for (int I = 1; I < csv.RowCount; ++I)
            CoNames.Add(csv[I][0].AsString.Trim());
          HashSet<string> Duplicates = CoNames.GroupBy<string, string>((Func<string, string>) (C => C)).Where<IGrouping<string, string>>((Func<IGrouping<string, string>, bool>) (G => G.Count<string>() > 1)).Select<IGrouping<string, string>, string>((Func<IGrouping<string, string>, string>) (G => G.Key)).ToHashSet<string>();
          for (int I = 1; I < csv.RowCount; ++I)
          {
            Row Line = csv[I];
            Logging.WriteLogLine("Line: " + DumpRow(Line));
            string LocationBarcode = Line[1].AsString.Trim();
            // No name fallback here, so a row whose barcode matches nothing is always sent as an
            // add.
            ExtendedCompanyAddress Address = ExtendedAddresses.Where<ExtendedCompanyAddress>((Func<ExtendedCompanyAddress, bool>) (Eca => ((CompanyBase) Eca.Ca).LocationBarcode == LocationBarcode)).FirstOrDefault<ExtendedCompanyAddress>();
            string CompanyName = Address != null ? ((CompanyBase) Address.Ca).CompanyName : Line[0].AsString.Trim();
            string PostalCode = Line[7].AsString.Trim();
            if (Duplicates.Contains(CompanyName))
            {
              CompanyName = CompanyName + " P" + PostalCode;
              Address = (ExtendedCompanyAddress) null;
            }
            // Global names get a trailing apostrophe: "Acme" becomes "Acme'", and a duplicate
            // becomes "Acme PA1B2'".
            if (this.IsGlobalSelected)
              CompanyName += "'";
            Line[0] = (Cell) CompanyName;
            Company company = new Company()
            {
              LocationBarcode = LocationBarcode,
              Suite = Line[3].AsString.Trim(),
              AddressLine1 = Line[2].AsString.Trim(),
              City = Line[4].AsString.Trim(),
              Country = Line[6].AsString.Trim(),
              CompanyName = CompanyName,
              PostalCode = PostalCode,
              Region = Line[5].AsString.Trim(),
              Password = Line[0].AsString.Trim(),
              Notes = this.AddressNotes
            };
            this.ShowImportProgress(CompanyName);
            // An update is sent only when a barcode match survived the duplicate check above.
            if (Address == null)
            {
              Logging.WriteLogLine("Adding new address: " + Line[0].AsString + " to " + this.SelectedAccountId);
              AddCustomerCompany Acc = new AddCustomerCompany(nameof (AddressBookModel));
              Acc.Company = company;
              Acc.CustomerCode = this.SelectedAccountId;
              await Azure.Client.RequestAddCustomerCompany(Acc);
            }
            else
            {
              Logging.WriteLogLine("Updating address: " + Line[0].AsString + " to " + this.SelectedAccountId);
              await Azure.Client.RequestUpdateCustomerCompany(new UpdateCustomerCompany(nameof (AddressBookModel))
              {
                Company = company,
                CustomerCode = this.SelectedAccountId
              });
            }
          }
          // A single refresh after the loop, unlike V2, which refreshes after each row.
          await ViewModelBase.Dispatcher.Invoke<Task>((Func<Task>) (async () =>
          {
            this.SelectedAccountName = GlobalAddressBookId;
            await this.WhenSelectedAccountNameChanges();
            await this.LoadGroups();
          }));
        }
        finally
        {
          this.IsImporting = false;
        }
      }
      return true;
    }

    /// <summary>
    /// Joins the non-null cells of a row for the log, each followed by ", ". Cells "A" and "B" give
    /// "A, B, ", and a null row gives an empty string.
    /// </summary>
    private static string DumpRow(Row row)
    {
      string str = string.Empty;
      if (row != null)
      {
        foreach (Cell cell in (List<Cell>) row)
        {
          if (cell != null)
            str = str + cell.AsString + ", ";
        }
      }
      return str;
    }

    /// <summary>
    /// Checks one data row and collects every failure message instead of stopping at the first. The
    /// flag is true if any check failed.
    /// </summary>
    private ( bool failed, List<string> errors) ValidateLine(
      Row line,
      bool allowBlankLocationBarcode = false)
    {
      bool failed = false;
      List<string> items = new List<string>();
      if (Strings.IsNullOrWhiteSpace(line[0].AsString))
      {
        failed = true;
        Logging.WriteLogLine("Address Name is empty");
        items.Add("Address Name is empty");
      }
      // The caller may allow a blank barcode, which V2 can handle because it falls back to
      // matching by name.
      if (Strings.IsNullOrWhiteSpace(line[1].AsString) && !allowBlankLocationBarcode)
      {
        failed = true;
        Logging.WriteLogLine("Location Number is empty");
        items.Add("Location Number is empty");
      }
      if (Strings.IsNullOrWhiteSpace(line[2].AsString))
      {
        failed = true;
        Logging.WriteLogLine("Street Address is empty");
        items.Add("Street Address is empty");
      }
      // Column 3, the suite, is optional and is not checked.
      if (Strings.IsNullOrWhiteSpace(line[4].AsString))
      {
        failed = true;
        Logging.WriteLogLine("City is empty");
        items.Add("City is empty");
      }
      if (Strings.IsNullOrWhiteSpace(line[5].AsString))
      {
        failed = true;
        Logging.WriteLogLine("State/Prov is empty");
        items.Add("State/Prov is empty");
      }
      if (Strings.IsNullOrWhiteSpace(line[6].AsString))
      {
        failed = true;
        Logging.WriteLogLine("Country is empty");
        items.Add("Country is empty");
      }
      if (Strings.IsNullOrWhiteSpace(line[7].AsString))
      {
        failed = true;
        Logging.WriteLogLine("Postal Code/Zip is empty");
        items.Add("Postal Code/Zip is empty");
      }
      // Column 8 is required only when accounts come from the file.
      if (this.IsAccountSpecifiedInFile && Strings.IsNullOrWhiteSpace(line[8].AsString))
      {
        failed = true;
        Logging.WriteLogLine("AccountId is empty");
        items.Add("AccountId is empty");
      }
      bool countryFound = false;
      // The comparison trims and lowercases both sides, so " canada " matches "Canada". A blank
      // country fails both this check and the empty check above.
      foreach (string country in CountriesRegions.Countries)
      {
        if (line[6].AsString.TrimToLower() == country.TrimToLower())
        {
          countryFound = true;
          break;
        }
      }
      if (!countryFound)
      {
        failed = true;
        string str = "Country: " + line[6].AsString + " MUST be one of '";
        foreach (string countries in CountriesRegions.Countries)
          str = str + countries + ", ";
        // Trim removes only the final space, so a list of "A" and "B" yields the text "A, B,"
        // inside the quotes.
        string msg = str.Trim() + "'";
        Logging.WriteLogLine(msg);
        items.Add(msg);
      }
      return (failed, items);
    }

    /// <summary>
    /// Reads the selected file and compares its first row with the expected column titles. It
    /// returns false together with one message for each wrong title.
    /// </summary>
    public ( bool headerOk, List<string> errors) CheckHeaders()
    {
      bool headerOk = true;
      List<string> items = new List<string>();
      Csv csv = Csv.ReadFromFile(this.SelectedImportFile);
      try
      {
        Row row = csv[0];
        string addressNameHeader = row[0].AsString.Trim();
        Logging.WriteLogLine("Name " + addressNameHeader);
        string locationNumberHeader = row[1].AsString.Trim();
        Logging.WriteLogLine("LocationBarcode " + locationNumberHeader);
        string streetAddressHeader = row[2].AsString.Trim();
        Logging.WriteLogLine("Street " + streetAddressHeader);
        string unitSuiteHeader = row[3].AsString.Trim();
        Logging.WriteLogLine("UnitSuite " + unitSuiteHeader);
        string cityHeader = row[4].AsString.Trim();
        Logging.WriteLogLine("City " + cityHeader);
        string stateProvHeader = row[5].AsString.Trim();
        Logging.WriteLogLine("Region " + stateProvHeader);
        string countryHeader = row[6].AsString.Trim();
        Logging.WriteLogLine("Country " + countryHeader);
        string postalCodeHeader = row[7].AsString.Trim();
        Logging.WriteLogLine("PostalCode " + postalCodeHeader);
        // Column 8 is read even when accounts are not in the file. A header with only eight
        // columns reads it as blank, because reading past the end of a row adds empty cells.
        string accountIdHeader = row[8].AsString.Trim();
        Logging.WriteLogLine("AccountId " + accountIdHeader);
        // Titles are compared exactly after trimming, so a change of letter case alone fails.
        if (addressNameHeader != "Address Name")
        {
          Logging.WriteLogLine("Address Name is wrong: " + addressNameHeader);
          items.Add("Found " + addressNameHeader + " - should be 'Address Name'");
          headerOk = false;
        }
        if (locationNumberHeader != "Location Number")
        {
          Logging.WriteLogLine("LocationBarcode is wrong: " + locationNumberHeader);
          items.Add("Found " + locationNumberHeader + " - should be 'Location Number'");
          headerOk = false;
        }
        if (streetAddressHeader != "Street Address")
        {
          Logging.WriteLogLine("Street is wrong: " + streetAddressHeader);
          items.Add("Found " + streetAddressHeader + " - should be 'Street Address'");
          headerOk = false;
        }
        if (unitSuiteHeader != "Unit/Suite")
        {
          Logging.WriteLogLine("UnitSuite is wrong: " + unitSuiteHeader);
          items.Add("Found " + unitSuiteHeader + " - should be 'Unit/Suite'");
          headerOk = false;
        }
        if (cityHeader != "City")
        {
          Logging.WriteLogLine("City is wrong: " + cityHeader);
          items.Add("Found " + cityHeader + " - should be 'City'");
          headerOk = false;
        }
        if (stateProvHeader != "State/Prov")
        {
          Logging.WriteLogLine("Region is wrong: " + stateProvHeader);
          items.Add("Found " + stateProvHeader + " - should be 'State/Prov'");
          headerOk = false;
        }
        if (countryHeader != "Country")
        {
          Logging.WriteLogLine("Country is wrong: " + countryHeader);
          items.Add("Found " + countryHeader + " - should be 'Country'");
          headerOk = false;
        }
        if (postalCodeHeader != "Postal Code/Zip")
        {
          Logging.WriteLogLine("PostalCode is wrong: " + postalCodeHeader);
          items.Add("Found " + postalCodeHeader + " - should be 'Postal Code/Zip'");
          headerOk = false;
        }
        // The account column title is checked only for being non-blank, not for its wording.
        if (this.IsAccountSpecifiedInFile && Strings.IsNullOrWhiteSpace(accountIdHeader))
        {
          Logging.WriteLogLine("AccountId is wrong: " + accountIdHeader);
          items.Add("Found " + accountIdHeader + " - should be 'AccountId'");
          headerOk = false;
        }
        // When any title is wrong, a localized summary naming the file, with @1 replaced by its
        // path, goes first in the list.
        if (!headerOk)
          items.Insert(0, ((string) Application.Current.TryFindResource((object) "AddressBookImportAddressesFormatErrorsInFileHeader")).Replace("@1", this.SelectedImportFile));
      }
      catch (Exception ex)
      {
        Logging.WriteLogLine("Exception thrown while reading file: " + this.SelectedImportFile + ": " + ex?.ToString());
        items.Add("Unable to read the file: " + this.SelectedImportFile);
        headerOk = false;
      }
      return (headerOk, items);
    }
  }
}

/*
 * Edits one address at a time in the address book being shown (the global book or the selected
 * account's) and imports an address file into it. Loading an address copies its fields into the
 * bound form properties. Saving reads them back through BuildCompany and sends an add or an
 * update, chosen by a case-insensitive name match; it then syncs the address's group entries from
 * MemberOfGroups, reloads addresses and groups and clears the form. Deleting and switching books
 * also end by clearing the form and reloading both lists, and import progress lines are queued
 * onto the UI thread with the newest shown under the import button.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;

using AzureRemoteService;
using Protocol.Data;
using Utils;
using Utils.Csv;
using Utils.Windows;
using XamlViewModel.Wpf;

namespace ViewModels.Customers.AddressBook
{
    /// <summary>
    /// Editing of single addresses (load, save, delete, clear), the group membership of the loaded
    /// address, and the import of an address file.
    /// </summary>
    public partial class AddressBookModel : ViewModelBase
    {
        /// <summary>
        /// Program name sent with every add, update and delete request made here.
        /// </summary>
        private const string PROGRAM = "Address Book";

        /// <summary>
        /// The address book being shown: the global one, or the selected account's.
        /// </summary>
        private string CurrentAddressBookId => IsGlobalAddressBookSelected ? GlobalAddressBookId : SelectedAccountId;

        public bool IsImporting { get => Get(() => IsImporting, false); set => Set(() => IsImporting, value); }

        public bool IsImportButtonEnabled { get => Get(() => IsImportButtonEnabled, false); set => Set(() => IsImportButtonEnabled, value); }

        /// <summary>
        /// Every progress line of the current import in the order posted; only the last one is
        /// displayed.
        /// </summary>
        public ObservableCollection<string> ImportingCompanyName
        {
            get => Get(() => ImportingCompanyName, new ObservableCollection<string>());
            set => Set(() => ImportingCompanyName, value);
        }

        /// <summary>
        /// AddImportedToGroup and ImportGroupName together decide whether Execute_ImportAddresses
        /// adds the imported names to a group; a blank or whitespace group name means no group even
        /// when the flag is set.
        /// </summary>
        public bool AddImportedToGroup { get => Get(() => AddImportedToGroup, false); set => Set(() => AddImportedToGroup, value); }

        public string ImportGroupName { get => Get(() => ImportGroupName, ""); set => Set(() => ImportGroupName, value); }

        /// <summary>
        /// Display form of an account in the account list, e.g. "Acme Ltd (ACME)"; an account whose
        /// name is its code shows the code alone.
        /// </summary>
        private static string ToDisplayName(string code, string name) => name == code ? code : $"{name} ({code})";

        /// <summary>
        /// Posted, not waited for: the shipping-address load reports from a worker while the UI
        /// thread waits for that load.
        /// </summary>
        public void ShowImportProgress(string message)
        {
            // InvokeAsync queues the work on the UI thread and returns at once, so the collection
            // change and the refresh both happen on that thread, in posting order.
            Dispatcher.InvokeAsync(() =>
            {
                ImportingCompanyName.Add(message);
                WhenImportingCompanyNameChanges();
            });
        }

        /// <summary>
        /// Shows the latest progress line under the import button.
        /// </summary>
        public void WhenImportingCompanyNameChanges()
        {
            // Nothing is shown before a view is attached; an empty list shows an empty line rather
            // than null.
            if (View != null)
                Dispatcher.Invoke(() => View.TbImportingMessage.Text = ImportingCompanyName.LastOrDefault() ?? "");
        }

        [DependsUpon(nameof(IsGlobalAddressBookSelected))]
        public async Task WhenIsGlobalAddressBookSelectedChanges()
        {
            // Turning the global book on points SelectedAccountId at it, and turning it off goes
            // back to the account named in the list. If that name has no code, the method returns
            // before clearing or reloading, so the previous book stays shown.
            if (IsGlobalAddressBookSelected)
                SelectedAccountId = GlobalAddressBookId;
            else if (DisplayNameToCodeDictionary.TryGetValue(SelectedAccountName, out string Code))
                SelectedAccountId = Code;
            else
                return;

            // The form is cleared first so that no address of the old book stays loaded; addresses
            // and then groups are then reloaded for the new book.
            Execute_ClearAddress();
            await LoadAddresses();
            await LoadGroups();
        }

        public override void OnArgumentChange(object selectedAccountName)
        {
            // Only a string argument, an account's company name, selects an account.
            if (selectedAccountName is string accountName)
            {
                // The lookup runs off the UI thread so the wait below does not freeze the page;
                // the result is handed back through Dispatcher.Invoke.
                Task.Run(async () =>
                {
                    // The account list is loaded as the page starts.
                    for (int Wait = 0; (DisplayNameToCodeDictionary.Count == 0) && (Wait < 100); Wait++)
                        await Task.Delay(100);

                    // The wait polls every 100 ms up to 100 times, about ten seconds, and then
                    // carries on even if the list is still empty, in which case nothing matches.
                    // The match is on the exact company name, and the selection is set in the
                    // display form ToDisplayName builds.
                    CustomerCodeCompanyName Account = RawCustomerCodeCompanyNameList.FirstOrDefault(C => C.CompanyName == accountName);
                    if (Account != null)
                        Dispatcher.Invoke(() => SelectedAccountName = ToDisplayName(Account.CustomerCode, Account.CompanyName));
                });
            }
        }

        public void Execute_LoadAddress(ExtendedCompanyAddress address)
        {
            CompanyAddress Ca = address.Ca;
            // SelectedAddress keeps the loaded entry; each field is copied into its own bound
            // property, and edits change only those properties until a save.
            SelectedAddress = address;
            AddressDescription = Ca.CompanyName;
            AddressLocationBarcode = Ca.LocationBarcode;
            AddressSuite = Ca.Suite;
            AddressStreet = Ca.AddressLine1;
            AddressCity = Ca.City;
            AddressZipPostal = Ca.PostalCode;
            // The stored country is turned into its name by CountriesRegions, and the country
            // change is handled before AddressProvState is set, so the region read from the
            // address is the last value written; keep this order.
            AddressCountry = CountriesRegions.GetCountryName(Ca.Country);
            WhenAddressCountryChanges();
            AddressProvState = Ca.Region;
            AddressZone = Ca.ZoneName;
            // Formatted with the current culture; BuildCompany parses them back with that same
            // culture, and text that fails to parse saves as 0.
            AddressLatitude = Ca.Latitude.ToString();
            AddressLongitude = Ca.Longitude.ToString();
            AddressContactName = Ca.ContactName;
            AddressContactPhone = Ca.Phone;
            AddressContactEmail = Ca.EmailAddress;
            AddressNotes = Ca.Notes;
            // The name is the key of the address, so it is not edited once loaded.
            IsDescriptionReadOnly = true;
            // Called last, once SelectedAddress and every field are set.
            LoadAddressesGroupNames();
        }

        public void Execute_ClearAddress()
        {
            // SelectedAddress is not null after a clear: it becomes a blank address with an empty
            // second argument.
            SelectedAddress = new ExtendedCompanyAddress(new CompanyAddress(), "");
            AddressDescription = "";
            AddressLocationBarcode = "";
            AddressSuite = "";
            AddressStreet = "";
            AddressCity = "";
            AddressZipPostal = "";
            AddressProvState = "";
            AddressZone = "";
            // Coordinates reset to "0", which BuildCompany parses to 0.
            AddressLatitude = "0";
            AddressLongitude = "0";
            AddressContactName = "";
            AddressContactPhone = "";
            AddressContactEmail = "";
            AddressNotes = "";
            // A cleared form is for a new address, so its name can be typed again.
            IsDescriptionReadOnly = false;
            LoadAddressesGroupNames();
        }

        /// <summary>
        /// Builds the request body from the form. Every text field is trimmed and UserName also
        /// gets the contact name; latitude and longitude fall back to 0 when the text does not
        /// parse, e.g. "45,5x" saves as 0.
        /// </summary>
        private Company BuildCompany(string name) => new Company
        {
            CompanyName = name,
            LocationBarcode = AddressLocationBarcode.Trim(),
            Suite = AddressSuite.Trim(),
            AddressLine1 = AddressStreet.Trim(),
            City = AddressCity.Trim(),
            Region = AddressProvState.Trim(),
            Country = AddressCountry.Trim(),
            PostalCode = AddressZipPostal.Trim(),
            ZoneName = AddressZone.Trim(),
            Latitude = decimal.TryParse(AddressLatitude, out decimal Lat) ? Lat : 0,
            Longitude = decimal.TryParse(AddressLongitude, out decimal Lon) ? Lon : 0,
            ContactName = AddressContactName.Trim(),
            UserName = AddressContactName.Trim(),
            Phone = AddressContactPhone.Trim(),
            EmailAddress = AddressContactEmail.Trim(),
            Notes = AddressNotes.Trim()
        };

        /// <summary>
        /// Only the name and address fields are copied; this is the body of a delete request.
        /// </summary>
        private static Company ToCompany(CompanyAddress ca) => new Company
        {
            CompanyName = ca.CompanyName,
            LocationBarcode = ca.LocationBarcode,
            Suite = ca.Suite,
            AddressLine1 = ca.AddressLine1,
            City = ca.City,
            Region = ca.Region,
            Country = ca.Country,
            PostalCode = ca.PostalCode
        };

        /// <summary>
        /// Checks the name, street and city, and that a location barcode is not used by another
        /// address; returns the messages, and saves only when there are none. The groups of the
        /// address are then made to match the "member of" list.
        /// </summary>
        public async Task<List<string>> AddUpdateAddress(Dictionary<string, Control> controls)
        {
            List<string> Errors = new List<string>();
            string Name = AddressDescription.Trim();

            // Colours the control bound to the path yellow when the check fails and white when it
            // passes; a path missing from controls still records the message and only goes
            // uncoloured.
            void Check(string path, bool ok, string message)
            {
                if (controls.TryGetValue(path, out Control C))
                    C.Background = ok ? Brushes.White : Brushes.Yellow;
                if (!ok)
                    Errors.Add(message);
            }

            Check(nameof(AddressDescription), Name.IsNotNullOrWhiteSpace(), FindStringResource("AddressBookValidationDescription"));
            Check(nameof(AddressStreet), AddressStreet.IsNotNullOrWhiteSpace(), FindStringResource("AddressBookValidationStreet"));
            Check(nameof(AddressCity), AddressCity.IsNotNullOrWhiteSpace(), FindStringResource("AddressBookValidationCity"));
            // A blank barcode always passes. Otherwise the check fails only if an address with
            // another name (compared ignoring case) already has exactly this barcode: saving
            // "acme" with barcode B1 passes when "ACME" holds B1, since that is the same address.
            string Barcode = AddressLocationBarcode.Trim();
            Check(nameof(AddressLocationBarcode),
                  Barcode.IsNullOrWhiteSpace() || !CurrentCompanyAddresses.Any(A => A.Ca.LocationBarcode == Barcode && !string.Equals(A.Ca.CompanyName, Name, StringComparison.CurrentCultureIgnoreCase)),
                  FindStringResource("AddressBookValidationLocationBarcodeDuplicate"));

            // Nothing is sent while any check has failed.
            if (Errors.Count == 0)
            {
                try
                {
                    string AccountId = CurrentAddressBookId;
                    // Add or update is chosen by a case-insensitive name match against the loaded
                    // list, so it is only as current as the last LoadAddresses.
                    ExtendedCompanyAddress Existing = CurrentCompanyAddresses.FirstOrDefault(A => string.Equals(A.Ca.CompanyName, Name, StringComparison.CurrentCultureIgnoreCase));
                    if (Existing != null)
                    {
                        Logging.WriteLogLine("Updating address: " + Name + " in " + AccountId);
                        await Azure.Client.RequestUpdateCustomerCompany(new UpdateCustomerCompany(PROGRAM) { Company = BuildCompany(Existing.Ca.CompanyName), CustomerCode = AccountId });
                        // The update keeps the stored spelling of the name (typing "acme ltd"
                        // updates "Acme Ltd"), and Name takes that spelling so the group entries
                        // below use the same key.
                        Name = Existing.Ca.CompanyName;
                    }
                    else
                    {
                        Logging.WriteLogLine("Adding new address: " + Name + " to " + AccountId);
                        await Azure.Client.RequestAddCustomerCompany(new AddCustomerCompany(PROGRAM) { Company = BuildCompany(Name), CustomerCode = AccountId });
                    }

                    // Groups are synced only after the address has been saved, and the reloads
                    // follow so the lists show both changes.
                    await SaveMemberOfGroups(Name);

                    await LoadAddresses();
                    await LoadGroups();
                    // Invoke runs the clear on the UI thread whichever thread this continuation
                    // resumes on.
                    Dispatcher.Invoke(Execute_ClearAddress);
                }
                catch (Exception E)
                {
                    Logging.WriteLogLine("Exception thrown saving address: " + E);
                    // A failed request becomes one more message, so an empty list means
                    // validation, save, group sync and reloads all completed.
                    Errors.Add(E.Message);
                }
            }

            return Errors;
        }

        /// <summary>
        /// Adds the address to each group of MemberOfGroups that does not hold it yet, and takes it
        /// out of each other group that does.
        /// </summary>
        private async Task SaveMemberOfGroups(string name)
        {
            // Membership is compared on trimmed names ignoring case. A request is sent only for a
            // group whose state changes, and groups with no match in AllGroups are skipped; e.g.
            // an address in A with MemberOfGroups holding only B is deleted from A and added to B.
            foreach (KeyValuePair<string, List<string>> Group in GroupsAndMembers)
            {
                bool IsMember = Group.Value.Any(M => string.Equals(M.Trim(), name.Trim(), StringComparison.CurrentCultureIgnoreCase));
                bool ShouldBe = MemberOfGroups.Contains(Group.Key);
                CompanyAddressGroup Cag = AllGroups.FirstOrDefault(G => G.Description == Group.Key);
                if ((Cag != null) && (IsMember != ShouldBe))
                {
                    CompanyAddressGroupEntry Entry = new CompanyAddressGroupEntry { CompanyName = name, GroupNumber = Cag.GroupNumber };
                    if (ShouldBe)
                        await Azure.Client.RequestAddCompanyAddressGroupEntry(Entry);
                    else
                        await Azure.Client.RequestDeleteCompanyAddressGroupEntry(Entry);
                }
            }
        }

        public async void Execute_DeleteAddress(List<ExtendedCompanyAddress> addresses)
        {
            // The book is read once, so every delete in the loop goes to the same account even if
            // the selection changes during the awaits.
            string AccountId = CurrentAddressBookId;
            try
            {
                // Addresses are deleted one at a time; the first failing request ends the loop,
                // the remaining addresses stay, and the error is only logged.
                foreach (ExtendedCompanyAddress Address in addresses)
                {
                    Logging.WriteLogLine("Deleting address: " + Address.Ca.CompanyName + " from " + AccountId);
                    await Azure.Client.RequestDeleteCustomerCompany(new DeleteCustomerCompany(PROGRAM) { Company = ToCompany(Address.Ca), CustomerCode = AccountId });
                }
            }
            catch (Exception E)
            {
                Logging.WriteLogLine("Exception thrown deleting addresses: " + E);
            }

            // Clearing and reloading run whether or not the deletes succeeded, so the lists are
            // refreshed either way.
            Execute_ClearAddress();
            await LoadAddresses();
            await LoadGroups();
        }

        /// <summary>
        /// Imports the checked file into the address book being shown and, when asked, adds the
        /// imported addresses to the named group.
        /// </summary>
        public async void Execute_ImportAddresses()
        {
            // The button stays off after the import; this method does not turn it back on.
            IsImportButtonEnabled = false;
            IsGlobalSelected = IsGlobalAddressBookSelected;
            try
            {
                Csv Csv = Csv.ReadFromFile(SelectedImportFile);
                // The file is handed to AddUpdateAddressBook_V3 as read, and the group step below
                // reads the same Csv object back.
                await AddUpdateAddressBook_V3(Csv);

                // The import writes each final company name back into the first cell of its row.
                string Group = ImportGroupName.Trim();
                if (AddImportedToGroup && Group.IsNotNullOrWhiteSpace())
                {
                    // Starts from a copy of the group's current members so they are kept, or from
                    // an empty list for an unknown group. Row 0 is skipped, and blank names or
                    // names already in the list (exact match) are left out.
                    List<string> Names = GroupsAndMembers.TryGetValue(Group, out List<string> Members) ? new List<string>(Members) : new List<string>();
                    for (int I = 1; I < Csv.RowCount; I++)
                    {
                        string Name = Csv[I][0].AsString.Trim();
                        if (Name.IsNotNullOrWhiteSpace() && !Names.Contains(Name))
                            Names.Add(Name);
                    }
                    // The group is saved with the merged list, then groups are reloaded so the new
                    // members show.
                    await SaveGroup(Group, Names, false);
                    await LoadGroups();
                }
                // "Done" or the exception message becomes the last progress line.
                ShowImportProgress("Done");
            }
            catch (Exception E)
            {
                Logging.WriteLogLine("Exception thrown importing " + SelectedImportFile + ": " + E);
                ShowImportProgress(E.Message);
            }
            // Cleared after success and failure alike.
            SelectedImportFile = "";
        }
    }
}

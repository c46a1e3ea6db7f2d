/*
 * Imports address rows from a parsed CSV into an account's address book or the global book,
 * sending one add or update request per row. AddUpdateAddressBook_V3 first builds
 * DictShippingCompanies through LoadShippingAddressesIntoDictionary, which blocks until
 * LoadShippingAddressesFromAccounts has fetched each account's shipping company. Each data row is
 * then matched to an existing address, renamed if its company name repeats in the file, and sent
 * to the server. SelectedAccountId and ExtendedAddresses are shared state that the import changes
 * for its own use and restores in a finally block.
 */
#region + Using Directives

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using AzureRemoteService;
using Protocol.Data;

using Utils;
using Utils.Csv;
using Utils.Windows;

using XamlViewModel.Wpf;

using Company = Protocol.Data.Company;

#endregion

namespace ViewModels.Customers.AddressBook
{
   public partial class AddressBookModel : ViewModelBase
   {
      private async Task<bool> AddUpdateAddressBook_V3(Csv csv)
      {
         // Holds the account's own addresses while ExtendedAddresses is filled with global ones,
         // so the finally block can put them back.
         List<ExtendedCompanyAddress> previousExtendedAddress = new List<ExtendedCompanyAddress>();
         bool addressesSwapped = false;
         // Saved because SelectedAccountId is overwritten for the global book and per row below.
         string previousSelectedAccountId = SelectedAccountId;

         if ( IsGlobalSelected )
         {
            Logging.WriteLogLine("Adding/Updating " + (csv.RowCount - 1) + " addresses for global address book " + GlobalAddressBookId);
            SelectedAccountId = GlobalAddressBookId;

            // When the global book is the target but not the book on screen, ExtendedAddresses is
            // swapped for global addresses so row matching runs against the global book rather
            // than the visible account.
            if ( IsGlobalAddressBookSelected == false )
            {
               previousExtendedAddress.AddRange(ExtendedAddresses);
               addressesSwapped = true;
               ExtendedAddresses.Clear();
               foreach ( CompanyDetail ga in GlobalAddressesModel.GlobalDetailedAddresses.Values )
               {
                  // Global entries whose company name contains the global book id are left out of
                  // the match list.
                  if ( ga.Company.CompanyName.Contains(GlobalAddressBookId) == false )
                  {
                     ExtendedAddresses.Add(new ExtendedCompanyAddress(ga.Address,
                                                                      ga.Company.UserName));
                  }
               }
            }
         }
         else
         {
            if ( IsAccountSpecifiedInFile == false )
            {
               Logging.WriteLogLine("Adding/Updating " + (csv.RowCount - 1) + " addresses for account " + SelectedAccountId);
            }
            else
            {
               Logging.WriteLogLine("Adding/Updating " + (csv.RowCount - 1) + " addresses for accounts specified in the import file");
            }
         }

         // All loading and importing runs only with a live view outside design mode; otherwise the
         // method only logs.
         if ( ( IsInDesignMode == false ) && ( View != null ) )
         {
            Dispatcher.Invoke(() =>
                              {
                                 View.SetWaitCursor();
                              });

            // Must run before the row loop, which looks up DictShippingCompanies by address key.
            LoadShippingAddressesIntoDictionary();

            IsImporting = true;
            ImportingCompanyName = new ObservableCollection<string>();
            try
            {
               //------------------------------------------
               // check the import file for duplicate
               // company names
               //------------------------------------------
               List<string> CoNames = new List<string>();
               // Collects trimmed column 0 names to find which names occur more than once, e.g.
               // names A, B, A give a duplicate set of {A}.
               for ( int I = 1 ; I < csv.RowCount ; I++ ) CoNames.Add(csv[I][0].AsString.Trim());
               HashSet<string> Duplicates = CoNames.GroupBy(C => C).Where(G => G.Count() > 1).Select(G => G.Key).ToHashSet();
               // Names from the duplicate set already seen once; the second and later rows with
               // such a name get renamed.
               List<string> duplicatesFound = new List<string>();

               // Address keys that matched a shipping company; the global check after the loop
               // skips these.
               List<string> foundKeys = new List<string>();
               for ( int I = 1 ; I < csv.RowCount ; I++ )
               {
                  Row Line = csv[I];

                  Logging.WriteLogLine(string.Format("Line {0}/{1} - {2}",
                                                     I,
                                                     csv.RowCount,
                                                     DumpRow(Line)));

                  string LocationBarcode = Line[1].AsString.Trim();
                  ExtendedCompanyAddress Address = null;
                  // An existing address is matched by location barcode first, and by exact company
                  // name only when the barcode is blank or unmatched.
                  if ( Strings.IsNotNullOrWhiteSpace(LocationBarcode) )
                  {
                     Address = ExtendedAddresses.Where(Eca => Eca.Ca.LocationBarcode == LocationBarcode).FirstOrDefault();
                  }

                  // Not found then try the CompanyName
                  if ( Address == null )
                  {
                     Address = ExtendedAddresses.Where(Eca => Eca.Ca.CompanyName == Line[0].AsString.Trim()).FirstOrDefault();
                  }

                  string PostalCode = Line[7].AsString.Trim();
                  //--------------------------------------------------
                  // if the address exists then use its CompanyName,
                  // otherwise use the CompanyName from the file
                  //--------------------------------------------------
                  string CompanyName = ( Address != null ) ? Address.Ca.CompanyName : Line[0].AsString.Trim();

                  // Rows with a blank company name, and no matched address, are skipped without a
                  // request.
                  if ( Strings.IsNotNullOrWhiteSpace(CompanyName) )
                  {
                     // The key is based on (Suite, AddressLine1, City, Region)
                     string key = (Line[3].AsString.Trim() +
                                      Line[2].AsString.Trim() +
                                      Line[4].AsString.Trim() +
                                      Line[5].AsString.Trim()).ToLower();
                     // A hit means the row shares an address with one or more account shipping
                     // companies; each is only logged with whether its postal code differs from
                     // the file's.
                     if ( DictShippingCompanies.ContainsKey(key) )
                     {
                        foundKeys.Add(key);

                        if ( Strings.IsNotNullOrWhiteSpace(PostalCode) )
                        {
                           Logging.WriteLogLine(string.Format("DEBUG Looking for matches - Found {0} for {1}:",
                                                              DictShippingCompanies[key].Count,
                                                              key));
                           foreach ( Company co in DictShippingCompanies[key] )
                           {
                              if ( co.PostalCode != PostalCode )
                              {
                                 Logging.WriteLogLine("\tDEBUG " + co.CompanyName + " (" + co.CompanyNumber + ") Changing " + co.PostalCode + " to " + PostalCode);
                              }
                              else
                              {
                                 Logging.WriteLogLine("\tDEBUG " + co.CompanyName + " (" + co.CompanyNumber + ") PostalCode " + PostalCode + " is the same");
                              }
                           }
                        }
                        else
                        {
                           Logging.WriteLogLine("Importing " + CompanyName + "'s postal code is empty - not updating");
                        }
                     }

                     // Column 8 holds the account code only when the file names accounts.
                     // Otherwise every row goes to the selected account, or to the global book
                     // when the selected name has no code; a global import keeps the global book.
                     if ( IsAccountSpecifiedInFile == true )
                     {
                        SelectedAccountId = Line[8].AsString.Trim();
                     }
                     else if ( IsGlobalSelected == false )
                     {
                        SelectedAccountId = ( DisplayNameToCodeDictionary.ContainsKey(SelectedAccountName) ) ?
                           DisplayNameToCodeDictionary[SelectedAccountName]
                           : GlobalAddressBookId;
                     }

                     // The first row with a duplicated name keeps it; later ones become name + "
                     // P" + postal code, e.g. a second "Acme" with postal "K1A" becomes "Acme
                     // PK1A".
                     if ( Duplicates.Contains(CompanyName) )
                     {
                        if ( duplicatesFound.Contains(CompanyName) )
                        {
                           CompanyName = CompanyName + " P" + PostalCode;

                           // The CompanyName has changed so treat it as a new address
                           Address = null;
                        }
                        else
                        {
                           duplicatesFound.Add(CompanyName);
                        }
                     }

                     // We may have changed the CompanyName so check again here
                     bool isUpdate = Address != null;

                     // Writes the final name back into the row, so Password, read from column 0
                     // just below, gets the renamed value.
                     Line[0] = CompanyName;

                     Company Company = new Company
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
                        Notes = AddressNotes
                     };

                     // Progress shows the row index against RowCount, which includes the header
                     // row.
                     ShowImportProgress(string.Format("{0}/{1} - {2}",
                                                      I,
                                                      csv.RowCount,
                                                      CompanyName));

                     RaisePropertyChanged("ImportingCompanyName");

                     // The update or add request goes to whichever SelectedAccountId this row
                     // resolved to, so one file can spread over many accounts when column 8 is
                     // used.
                     if ( isUpdate )
                     {
                        Logging.WriteLogLine("Updating address: " + CompanyName + " in " + SelectedAccountId);
                        await Azure.Client.RequestUpdateCustomerCompany(new UpdateCustomerCompany(nameof(AddressBookModel)) { Company = Company, CustomerCode = SelectedAccountId });
                     }
                     else
                     {
                        Logging.WriteLogLine("Adding new address: " + CompanyName + " to " + SelectedAccountId);
                        await Azure.Client.RequestAddCustomerCompany(new AddCustomerCompany(nameof(AddressBookModel)) { Company = Company, CustomerCode = SelectedAccountId });
                     }
                  }
               }

               Logging.WriteLogLine(string.Format("Removed {0}/{1} duplicates from import file", duplicatesFound.Count, csv.RowCount - 1));

               // Only for a global import: shipping companies whose address key no import row
               // matched are checked against the global book by exact company name and
               // case-insensitive first address line.
               if ( IsGlobalSelected )
               {
                  Logging.WriteLogLine("Checking that all Shipping Addresses are in GlobalAddressBook");
                  int count = 0;  // For debug purposes
                  foreach ( string key in DictShippingCompanies.Keys )
                  {
                     // Each missing shipping company is copied field by field and logged with a
                     // running count.
                     if ( foundKeys.Contains(key) == false )
                     {
                        foreach ( Company sc in DictShippingCompanies[key] )
                        {
                           bool found = GlobalAddressesModel.GlobalDetailedAddresses.Values.Where(g => g.Company.CompanyName == sc.CompanyName &&
                                                                                              g.Company.AddressLine1.Trim().ToLower() == sc.AddressLine1.Trim().ToLower()).Any();
                           if ( found == false )
                           {
                              Company company = new Company
                              {
                                 AddressLine1 = sc.AddressLine1,
                                 AddressLine2 = sc.AddressLine2,
                                 Barcode = sc.Barcode,
                                 BillingPeriod = sc.BillingPeriod,
                                 BillToCompany = sc.BillToCompany,
                                 City = sc.City,
                                 CompanyName = sc.CompanyName,
                                 CompanyNumber = sc.CompanyNumber,
                                 ContactName = sc.ContactName,
                                 Country = sc.Country,
                                 CountryCode = sc.CountryCode,
                                 CreditLimit = sc.CreditLimit,
                                 EmailAddress = sc.EmailAddress,
                                 EmailAddress1 = sc.EmailAddress1,
                                 EmailAddress2 = sc.EmailAddress2,
                                 EmailInvoice = sc.EmailInvoice,
                                 Enabled = sc.Enabled,
                                 Fax = sc.Fax,
                                 InvoiceEmailAddresses = sc.InvoiceEmailAddresses,
                                 InvoiceOverride = sc.InvoiceOverride,
                                 IsDeliveryCompany = sc.IsDeliveryCompany,
                                 IsPickupCompany = sc.IsPickupCompany,
                                 Latitude = sc.Latitude,
                                 LocationBarcode = sc.LocationBarcode,
                                 Longitude = sc.Longitude,
                                 Mobile = sc.Mobile,
                                 Mobile1 = sc.Mobile1,
                                 MultipleTripsOnInvoice = sc.MultipleTripsOnInvoice,
                                 Notes = sc.Notes,
                                 Password = sc.Password,
                                 Phone = sc.Phone,
                                 Phone1 = sc.Phone1,
                                 PostalBarcode = sc.PostalBarcode,
                                 PostalCode = sc.PostalCode,
                                 Region = sc.Region,
                                 RegionCode = sc.RegionCode,
                                 SecondaryId = sc.SecondaryId,
                                 Suite = sc.Suite,
                                 UserName = sc.UserName,
                                 Vicinity = sc.Vicinity,
                                 ZoneName = sc.ZoneName
                              };
                              Logging.WriteLogLine(string.Format("\tDEBUG {0} Adding {1} ({2}) key '{3}' to GlobalAddressBook",
                                                                 ++count,
                                                                 company.CompanyName,
                                                                 company.CompanyNumber,
                                                                 key));
                           }
                        }
                     }
                  }
               }

               // Runs on the UI thread so the selection change and group reload see the imported
               // data; the global book is selected afterwards whatever target was used.
               await Dispatcher.Invoke(async () =>
                                       {
                                          SelectedAccountName = GlobalAddressBookId;
                                          await WhenSelectedAccountNameChanges();
                                          await LoadGroups();
                                       });
            }
            finally
            {
               // Cleared even when a request throws, so the view is not left in importing state
               // with a wait cursor.
               IsImporting = false;

               Dispatcher.Invoke(() =>
                                 {
                                    View.ClearWaitCursor();
                                 });

               // Restoring is skipped when the global book is now the selected book, which leaves
               // SelectedAccountId as the last value the import set.
               if ( IsGlobalAddressBookSelected == false )
               {
                  SelectedAccountId = previousSelectedAccountId;
                  if ( addressesSwapped )
                  {
                     ExtendedAddresses.Clear();
                     foreach ( ExtendedCompanyAddress address in previousExtendedAddress )
                     {
                        ExtendedAddresses.Add(address);
                     }
                  }
               }
            }
         }

         return true;
      }

      /// <summary>
      /// Rebuilds DictShippingCompanies from every account's shipping company, grouping by address
      /// key, so AddUpdateAddressBook_V3 can find accounts that share an address with a row.
      /// </summary>
      public void LoadShippingAddressesIntoDictionary()
      {
         if ( View != null )
         {
            // UI updates go through the dispatcher because the import calls this from its own
            // flow; the status text is set directly on the view's message box.
            Dispatcher.Invoke(() =>
                              {
                                 ShowImportProgress("Loading Shipping Addresses");
                                 RaisePropertyChanged("ImportingCompanyName");

                                 View.TbImportingMessage.Text = "Loading Shipping Addresses";
                              });
         }

         // Blocks the caller until all accounts have been fetched, so the dictionary is never
         // built from a partly filled AccountShippingCompanies.
         Task.WaitAll(Task.Run(async () =>
                               {
                                  await LoadShippingAddressesFromAccounts();
                               }));

         // Cleared each call so keys from an earlier import do not linger.
         DictShippingCompanies.Clear();
         if ( ( AccountShippingCompanies != null ) && ( AccountShippingCompanies.Count > 0 ) )
         {
            Logging.WriteLogLine(string.Format("DEBUG Found {0} shipping addresses",
                                               AccountShippingCompanies.Count));

            int count = 0;
            foreach ( Company co in AccountShippingCompanies )
            {
               string key = BuildAddressKey(co);

               // Check to see if it's already in the GlobalAddressesModel
               if ( GlobalAddressesModel.GlobalDetailedAddresses.ContainsKey(co.CompanyName) == false &&
                     GlobalAddressesModel.GlobalDetailedAddresses.ContainsKey(co.CompanyName.ToLower()) == false )
               {
                  Logging.WriteLogLine("\tDEBUG NOT Found " + co.CompanyName + " (" + co.CompanyNumber + ") key: " + key);
               }
               else
               {
                  ++count;
                  Logging.WriteLogLine("\tDEBUG Found " + co.CompanyName + " (" + co.CompanyNumber + ") key: " + key);
               }

               // Several companies may share the same key
               if ( DictShippingCompanies.ContainsKey(key) == false )
               {
                  DictShippingCompanies.Add(key, new List<Company>());
               }
               DictShippingCompanies[key].Add(co);
            }

            Logging.WriteLogLine(string.Format("Found {0} of {1}",
                                               count,
                                               AccountShippingCompanies.Count));
         }
      }

      /// <summary>
      /// Limit download for testing
      /// </summary>
      private async Task LoadShippingAddressesFromAccountsTesting()
      {
         // Does the same work as LoadShippingAddressesFromAccounts for a fixed list of ten company
         // names instead of every account.
         List<Company> shipping = new List<Company>();

         List<string> names = new List<string>(10)
         {
            "northfield foods",
            "Harbor Tower Site",
            "Summit Works (Eastside) #410 West",
            "Summit # 410",
            "Crane & Porter j/s 512",
            "Summit 410",
            "Summit Works (Westside) #409 West",
            "QRS",
            "Maple & Finch Uptown (Falcon) West",
            "Delta Plumbing - 620",
         };

         Logging.WriteLogLine(string.Format("DEBUG Loading shipping addresses for {0} accounts",
                                            names.Count));

         foreach ( string name in names )
         {
            // Names are resolved to account numbers through CurrentDetailList by exact company
            // name; a name with no match gets a null code and is skipped.
            string code = CurrentDetailList.Where(cd => cd.Company.CompanyName == name)
               .Select(cd => cd.Company.CompanyNumber).FirstOrDefault();

            if ( Strings.IsNotNullOrWhiteSpace(code) )
            {
               PrimaryCompany pc = await AzureRemoteService.Azure.Client.RequestGetPrimaryCompanyByCustomerCode(code);
               if ( pc != null
                    && pc.ShippingCompany != null
                    && Strings.IsNotNullOrWhiteSpace(pc.ShippingCompany.CompanyName) )
               {
                  // DictPrimaryCompanies keeps the first primary company for each shipping company
                  // name; later ones with that name are still added to the shipping list.
                  if ( DictPrimaryCompanies.ContainsKey(pc.ShippingCompany.CompanyName) == false )
                  {
                     DictPrimaryCompanies.Add(pc.ShippingCompany.CompanyName,
                                              pc);
                  }

                  shipping.Add(pc.ShippingCompany);

                  Logging.WriteLogLine("\t" + pc.ShippingCompany.CompanyName + " (" + pc.ShippingCompany.CompanyNumber + ")");
               }
            }
         }

         // Replaces AccountShippingCompanies only after the loop, so a partial result is never
         // visible.
         AccountShippingCompanies = shipping;
      }

      /// <summary>
      /// Load shipping addresses from all accounts
      /// </summary>
      private async Task LoadShippingAddressesFromAccounts()
      {
         // Built locally and assigned at the end, so AccountShippingCompanies is replaced in one
         // step.
         List<Company> shipping = new List<Company>();

         int count = 0;
         Logging.WriteLogLine(string.Format("DEBUG Loading shipping addresses for {0} accounts",
                                            AccountNames.Count));

         // Totals come from AccountNames.Count while the loop walks DisplayNameToCodeDictionary,
         // so the shown total is only as accurate as those two agree.
         ShowImportProgress(string.Format("Loading shipping addresses for {0} accounts",
                                          AccountNames.Count));

         foreach ( string name in DisplayNameToCodeDictionary.Keys )
         {
            // Progress is refreshed every hundredth account, e.g. 250 accounts show 100 / 250 and
            // 200 / 250.
            if ( ++count % 100 == 0 )
            {
               ShowImportProgress(string.Format("{0} / {1}",
                                                count,
                                                AccountNames.Count));
            }

            // One request per account, awaited in turn, so loading time grows with the number of
            // accounts.
            PrimaryCompany pc = await AzureRemoteService.Azure.Client.RequestGetPrimaryCompanyByCustomerCode(DisplayNameToCodeDictionary[name]);

            // PrimaryCompany is considered failed if there is no Shipping Company
            if ( pc != null && pc.ShippingCompany != null && Strings.IsNotNullOrWhiteSpace(pc.ShippingCompany.CompanyName) )
            {
               // DictPrimaryCompanies is not cleared here, so entries from earlier loads stay and
               // the first one stored for a name wins.
               if ( DictPrimaryCompanies.ContainsKey(pc.ShippingCompany.CompanyName) == false )
               {
                  DictPrimaryCompanies.Add(pc.ShippingCompany.CompanyName,
                                           pc);
               }

               shipping.Add(pc.ShippingCompany);
            }
         }
         Logging.WriteLogLine("Done");
         AccountShippingCompanies = shipping;
      }
   }
}

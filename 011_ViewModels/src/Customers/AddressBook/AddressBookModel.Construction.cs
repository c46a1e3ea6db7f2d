/*
 * Validates an address import CSV and holds shared state for the address book view model: the
 * global address book id, the last selected account, cached company addresses and group lookups.
 * CheckFileContents reads SelectedImportFile and checks each data row's optional account, its
 * country and its region against reference lists. It collects every problem instead of stopping at
 * the first one. BuildAddressKey builds a key from a company's address parts that ignores case and
 * surrounding spaces. DisplayFirstAccountInList makes sure account names are loaded, preselects
 * the global address book account, and then runs the selection-change handling that fills the tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtocolData = Protocol.Data;
using XamlViewModel.Wpf;
using System.Text;
using System.Threading.Tasks;

namespace ViewModels.Customers.AddressBook
{
    public partial class AddressBookModel : ViewModelBase
    {
        /// <summary>
        /// Defaults to the data context's global address book name; DisplayFirstAccountInList
        /// selects the first account name that starts with this value.
        /// </summary>
        public string GlobalAddressBookId { get; set; } = Globals.DataContext.MainDataContext.GLOBAL_ADDRESS_BOOK_NAME;

        public string LastAccountNameSelected { get; set; } = string.Empty;

        private readonly List<ExtendedCompanyAddress> CurrentCompanyAddresses = new List<ExtendedCompanyAddress>();

        private readonly Dictionary<string, List<string>> GroupsAndMembers = new Dictionary<string, List<string>>();

        private Dictionary<string, string> DisplayNameToCodeDictionary = new Dictionary<string, string>();

        /// <summary>
        /// Returns false with all collected messages when any row fails, and true with an empty
        /// list only when every data row passes; row 0 is treated as the header and skipped.
        /// </summary>
        public (bool, List<string>) CheckFileContents()
        {
            bool retVal = true;
            List<string> errorMessages = new List<string>();

            try
            {
                var csv = Utils.Csv.Csv.ReadFromFile(SelectedImportFile);

                var lineCounter = 1;

                string countryList = string.Join(",", Utils.CountriesRegions.Countries);

                for (int i = 1; i < csv.RowCount; i++)
                {
                    lineCounter++;
                    //Because the row.Count knows the header row
                    var row = csv[i];

                    // Columns 0 to 7 are read by fixed position; of these, only Country and Region
                    // are validated here.
                    var Name = row[0];
                    var LocationBarcode = row[1];
                    var Street = row[2];
                    var UnitSuite = row[3];
                    var City = row[4];
                    var Region = row[5];
                    var Country = row[6];
                    var PostalCode = row[7];

                    string AccountId = string.Empty;

                    // Column 8 is read only when the import is flagged as carrying an account, and
                    // the id must equal a CustomerCode exactly, including case.
                    if (IsAccountSpecifiedInFile)
                    {
                        AccountId = row[8] != null ? row[8].AsString.Trim() : string.Empty;
                        if (Utils.Strings.IsNullOrWhiteSpace(AccountId))
                        {
                            var x = $"Line {i + 1}: AccountId must be specified";
                            Utils.Windows.Logging.WriteLogLine(x);
                            errorMessages.Add(x);
                            retVal = false;
                        }
                        else
                        {
                            var t = RawCustomerCodeCompanyNameList.Where(C => C.CustomerCode == AccountId).Any();
                            if (!t)
                            {
                                var y = $"Line {i + 1}: Can't find {AccountId} in the Accounts";
                                Utils.Windows.Logging.WriteLogLine(y);
                                errorMessages.Add(y);
                                retVal = false;
                            }
                        }
                    }

                    //Check country
                    bool c = Utils.CountriesRegions.Countries.Where(C => Utils.Strings.TrimToLower(C) == Utils.Strings.TrimToLower(Country.AsString)).Any();
                    // The country match ignores case and surrounding spaces, so ' canada ' would
                    // match a list entry 'Canada'.
                    if (!c)
                    {
                        var line = $"Line {lineCounter}: Country: {Country.AsString} must be one of '{countryList}'";
                        Utils.Windows.Logging.WriteLogLine(line);
                        errorMessages.Add(line);
                        retVal = false;
                    }
                    else
                    {
                        //The Country is valid, now check the Region. This can be trickier, because we could have 10 (Tennessee) or TN
                        // Let's try for the Region.
                        (string shortName, bool result2) = Utils.CountriesRegions.FindRegionForCountry(Region.AsString, Country.AsString);
                        // Falls back to treating the region as an abbreviation; a non-null result
                        // only marks the row valid, and the matched name is not kept.
                        if (!result2)
                        {
                            //See if we can find it by abbreviation
                            string trimmedRegion = Utils.CountriesRegions.FindRegionForAbbreviationAndCountry(Region.AsString, Country.AsString);
                            if (trimmedRegion != null)
                            {
                                result2 = true;
                            }
                        }
                        if (!result2)
                        {
                            var line = "Line " + lineCounter.ToString() + ": Region: '" + Region.AsString + "' must be one of '";
                            foreach (var regionName in Utils.CountriesRegions.GetRegionsForCountry(Country.AsString))
                            {
                                if (Utils.Strings.IsNotNullOrWhiteSpace(regionName))
                                    line = line + regionName + ", ";
                            }
                            line = line.Trim();
                            // Drops the trailing comma left after Trim and closes the quote, so
                            // "one of 'A, B, " becomes "one of 'A, B'".
                            line = line.Substring(0, line.Length - 1) + "'";
                            Utils.Windows.Logging.WriteLogLine(line);
                            errorMessages.Add(line);
                            retVal = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown while reading or checking rows adds one generic message,
                // and messages already gathered from earlier rows are kept.
                Utils.Windows.Logging.WriteLogLine("Exception thrown while reading file: " + SelectedImportFile + ": " + ex);
                errorMessages.Add("Unable to read the file: " + SelectedImportFile);
                retVal = false;
            }

            return (retVal, errorMessages);
        }

        public enum WHICH_FILTER
        {
            NONE,
            COMPANY_NAME,
            LOCATION_BARCODE,
            CITY,
            REGION
        };

        internal static string BuildAddressKey(ProtocolData.Company company)
        {
            StringBuilder builder = new StringBuilder();

            // Joins suite, first address line, city and region, each trimmed and lower-cased, with
            // no separator: ' 4 ', '12 Main St', 'Toronto', 'ON' gives '412 main sttorontoon';
            // postal code and country take no part.
            builder.Append(company.Suite.Trim().ToLower())
                .Append(company.AddressLine1.Trim().ToLower())
                .Append(company.City.Trim().ToLower())
                .Append(company.Region.Trim().ToLower());

            return builder.ToString();
        }

        public AddressBookModel()
        {
        }

        private async Task DisplayFirstAccountInList()
        {
            //If we don't have an account list yet, happens for instance when the window is first created...
            if (AccountNames == null || AccountNames.Count == 0)
            {
                // Blocks the caller until GetAccountNames has finished, so that AccountNames can
                // be searched below.
                Task.WaitAll(Task.Run(async () => {
                    await GetAccountNames();
                }));
            }

            //The account names should be populated by now
            string accountToSelect = AccountNames.Where(D => D.StartsWith(GlobalAddressBookId)).FirstOrDefault();
            if (accountToSelect != null)
            {
                // When no name starts with GlobalAddressBookId, the current selection stays
                // unchanged, but the change handler below still runs.
                SelectedAccountName = accountToSelect;
            }

            //This will drive the display of the data on the Address Books tab
            await WhenSelectedAccountNameChanges();
        }
    }
}

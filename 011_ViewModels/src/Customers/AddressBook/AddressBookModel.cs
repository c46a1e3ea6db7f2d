/*
 * View-model logic for an address book: it loads account names, address groups and a map key
 * together in the background, then fills the address list. ExtendedAddresses is the list shown to
 * the user and is always rebuilt from the unfiltered CurrentCompanyAddresses. Each filter handler
 * records which filter is active in CurrentFilter and swaps in a new collection on the dispatcher.
 * Group loading fetches every group and its member companies, keeps those for the selected
 * account, and turns them into display lines with member counts. Loaded is set true both when
 * group names are built and after all start-up loads finish.
 */
using AzureRemoteService;
using Protocol.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ViewModels.GlobalData;
using Utils;
using Utils.Windows;
using XamlViewModel.Wpf;

namespace ViewModels.Customers.AddressBook
{
    public partial class AddressBookModel : ViewModelBase
    {
        /// <summary>
        /// Detail list that LoadGroups hands to AddressesHelper.GetGroupsForAccount, together with
        /// SelectedAccountId, to pick the groups shown for the account.
        /// </summary>
        public CompanyDetailList CurrentDetailList;

        #region MEMBERS

        /// <summary>
        /// Fixed zero-based CSV column positions, from the name at 0 to the account id at 8.
        /// </summary>
        private const int CSV_NAME = 0;
        private const int CSV_LOCATION_BARCODE = 1;
        private const int CSV_STREET = 2;
        private const int CSV_UNITSUITE = 3;
        private const int CSV_CITY = 4;
        private const int CSV_REGION = 5;
        private const int CSV_COUNTRY = 6;
        private const int CSV_POSTALCODE = 7;
        private const int CSV_ACCOUNT_ID = 8;

        #endregion MEMBERS

        #region BINDINGS

        private AddressBook View { get; set; }

        public void SetView(AddressBook view)
        {
            View = view;
        }

        /// <summary>
        /// Records which filter was applied last. Each filter handler sets it, and
        /// Execute_ClearFilter resets it to NONE.
        /// </summary>
        public WHICH_FILTER CurrentFilter
        {
            get => Get(() => CurrentFilter, WHICH_FILTER.NONE);
            set => Set(() => CurrentFilter, value);
        }

        public bool Loaded
        {
            get => Get(() => Loaded, false);
            set => Set(() => Loaded, value);
        }

        /// <summary>
        /// Uri of help file.
        /// </summary>
        public string HelpUri => Get(() => HelpUri, @"https://docs.example/wiki/spaces/I2P/pages/649756883/Address+Book");

        #endregion BINDINGS

        /// <summary>
        /// Looks up a string in the running WPF application's resources. TryFindResource gives null
        /// for a missing key, so the result is null then; a resource that isn't a string makes the
        /// cast throw.
        /// </summary>
        public static string FindStringResource(string name) => ((string)System.Windows.Application.Current.TryFindResource(name));

        protected override void OnInitialised()
        {
            base.OnInitialised();

            Loaded = false;

            // The three loads run on a worker task so initialisation returns at once. WaitAll
            // blocks that worker until all three end, so Execute_ClearAddress and Loaded = true
            // only run once accounts, groups and the key are in. If any task faults, WaitAll
            // throws and neither line runs.
            Task.Run(() =>
            {
                Task.WaitAll(GetAccountNames(), LoadGroups(), GetBingMapApiKey());

                Execute_ClearAddress();

                Loaded = true;
            });

            // Runs straight away on the calling thread, usually before the background loads
            // finish.
            IsFindLatitudeLongitudeButtonVisible = true;
        }

        /// <summary>
        /// Created on first access from the shared GetInstance factory, with this model passed in.
        /// </summary>
        public GlobalAddressesModel GlobalAddressesModel => Get(() => GlobalAddressesModel, GlobalAddressesModel.GetInstance(this));

        public GlobalDataModel GlobalDataModel => Get(() => GlobalDataModel, GlobalDataModel.GetInstance());


        #region FILTERS
        public string FilterCompanyName
        {
            get => Get(() => FilterCompanyName, "");
            set => Set(() => FilterCompanyName, value);
        }

        /// <summary>
        /// The log line shows the old value followed by the new text, because FilterCompanyName is
        /// assigned only afterwards. Both sides are lowercased, so "acme" matches "ACME Corp" and
        /// "Big Acme Ltd". Empty or whitespace text brings back the full list.
        /// </summary>
        public void WhenFilterCompanyNameChanges (string text)
        {
            Logging.WriteLogLine("Filtering by Company Name: " + FilterCompanyName + ", text: " + text);

            CurrentFilter = WHICH_FILTER.COMPANY_NAME;

            FilterCompanyName = text;
            if (Strings.IsNotNullOrWhiteSpace(FilterCompanyName))
            { 
                List<ExtendedCompanyAddress> Ecas = CurrentCompanyAddresses.Where(Eca => Eca.Ca.CompanyName.ToLower().Contains(FilterCompanyName.ToLower())).ToList();

                // Contains list will need to stay case insensitive, or reconfigure in a storage container that provides an ignore calse option.
                Dispatcher.Invoke(() => { ExtendedAddresses = new ObservableCollection<ExtendedCompanyAddress>(Ecas); });
            }
            else
            { 
                Dispatcher.Invoke(() => { ExtendedAddresses = new ObservableCollection<ExtendedCompanyAddress>(CurrentCompanyAddresses); });
            }
        }

        public string FilterLocationBarcode
        {
            get => Get(() => FilterLocationBarcode, "");
            set => Set(() => FilterLocationBarcode, value);
        }

        /// <summary>
        /// Same pattern as the company-name filter, but it matches part of LocationBarcode,
        /// ignoring case.
        /// </summary>
        public void WhenFilterLocationBarcodeChanges (string text)
        {
            Logging.WriteLogLine("Filtering by Location Barcode: " + FilterLocationBarcode + ", text: " + text);

            CurrentFilter = WHICH_FILTER.LOCATION_BARCODE;

            FilterLocationBarcode = text;
            if (Strings.IsNotNullOrWhiteSpace(FilterLocationBarcode))
            { 
                List<ExtendedCompanyAddress> Ecas = CurrentCompanyAddresses.Where(Eca => Eca.Ca.LocationBarcode.ToLower().Contains(FilterLocationBarcode.ToLower())).ToList();
                Dispatcher.Invoke(() => { ExtendedAddresses = new ObservableCollection<ExtendedCompanyAddress>(Ecas); });
            }
            else
            { 
                Dispatcher.Invoke(() => { ExtendedAddresses = new ObservableCollection<ExtendedCompanyAddress>(CurrentCompanyAddresses); });
            }
        }

        // Given a list of addresses, generate a list of all unique cities to populate the filters list with.
        public List<string> FilterCities
        {
            // GetCities is passed as the default, and it also stores its result back into
            // FilterCities.
            get => Get(() => FilterCities, GetCities);
            set => Set(() => FilterCities, value);
        }

        [DependsUpon(nameof(FilterCities))]
        List<string> GetCities()
        { 
            Logging.WriteLogLine("Loading currently used cities in the current account's addresses");

            // Groups cities by trimmed, lowercased text and keeps the first original spelling, so
            // "Boston " and "boston" give one entry. Entries come out sorted by that normalised
            // key.
            List<string> Cities = ExtendedAddresses
                .Select(A => new { C = A, CityTrimmed = A.Ca.City.Trim().ToLower() })
                .OrderBy(A => A.CityTrimmed)
                .GroupBy(a => a.CityTrimmed)
                .Select(G => G.First().C.Ca.City)
                .ToList();

            // A blank entry heads the list as the "no city" choice, since an empty selection shows
            // every address. It is skipped when the first city is already blank or whitespace,
            // which sorts first after trimming.
            if ((Cities.Count == 0) || Strings.IsNotNullOrWhiteSpace(Cities[0]))
                Cities.Insert(0, "");

            FilterCities = Cities;
            return Cities;
        }

        public string FilterSelectedCity
        {
            get => Get(() => FilterSelectedCity, "");
            set => Set(() => FilterSelectedCity, value);
        }

        /// <summary>
        /// City matching is exact and case-sensitive, unlike the company-name and barcode filters.
        /// </summary>
        [DependsUpon(nameof(FilterSelectedCity))]
        public void WhenFilterSelectedCityChanges ()
        {
            Logging.WriteLogLine("FilterSelectedCity: " + FilterSelectedCity);

            CurrentFilter = WHICH_FILTER.CITY;

            if (Strings.IsNotNullOrWhiteSpace(FilterSelectedCity))
            {
                // The full list is assigned first so the Count check sees whether any addresses
                // exist at all. With none, the empty list stays as it is.
                ExtendedAddresses = new ObservableCollection<ExtendedCompanyAddress>(CurrentCompanyAddresses);
                if (ExtendedAddresses.Count > 0)
                {
                    // Remove any items not matching the filter
                    var a = CurrentCompanyAddresses.Where(Eca => Eca.Ca.City == FilterSelectedCity);
                    var Ecas = a.Distinct();
                    Dispatcher.Invoke(() => { ExtendedAddresses = new ObservableCollection<ExtendedCompanyAddress>(Ecas); });
                }
            }
            else
            {
                Dispatcher.Invoke(() => { ExtendedAddresses = new ObservableCollection<ExtendedCompanyAddress>(CurrentCompanyAddresses); });
            }
        }

        public List<string> FilterRegions
        {
            get => Get(() => FilterRegions, new List<string>());
            set => Set(() => FilterRegions, value);
        }

        public string FilterSelectedRegion
        {
            get => Get(() => FilterSelectedRegion, "");
            set => Set(() => FilterSelectedRegion, value);
        }

        [DependsUpon(nameof(FilterSelectedRegion))]
        public void WhenFilterSelectedRegionChanges()
        {
            Logging.WriteLogLine("FilterSelectedRegion: " + FilterSelectedRegion);

            CurrentFilter = WHICH_FILTER.REGION;

            if (Strings.IsNotNullOrWhiteSpace(FilterSelectedRegion))
            {
                ExtendedAddresses = new ObservableCollection<ExtendedCompanyAddress>(CurrentCompanyAddresses);
                if (ExtendedAddresses.Count > 0)
                { 
                    // Remove any items not matching the filter
                    // Currently, this is done in a case insensitive
                    // manner, using a string comparison
                    // rather than list item comparison.
                    // Usually, the selection should be by full name
                    // , but there's the chance that the address may
                    // list the abbreviation instead.
                    SortedDictionary<string, ExtendedCompanyAddress> SortedCompanies = new SortedDictionary<string, ExtendedCompanyAddress>();
                    // Keeps at most one address per company name, ignoring case: the first match
                    // wins and later addresses with that name are skipped. Results come out
                    // ordered by lowercased company name because the dictionary is sorted.
                    foreach (ExtendedCompanyAddress Eca in ExtendedAddresses)
                    {
                        if (Eca.Ca.Region == FilterSelectedRegion)
                        {
                            if (!SortedCompanies.ContainsKey(Eca.Ca.CompanyName.ToLower()))
                            {
                                Logging.WriteLogLine("Found " + Eca.Ca.CompanyName + ", Region: " + Eca.Ca.Region);
                                SortedCompanies.Add(Eca.Ca.CompanyName.ToLower(), Eca);
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // Fallback for addresses whose Region does not equal the selected
                            // value exactly. A match needs the selected value and the address
                            // Region to be one of the country's abbreviation keys and that key's
                            // full name, in either order, ignoring case for the full name. For
                            // example, selecting a full name matches an address that lists the
                            // abbreviation, and selecting an abbreviation matches an address that
                            // spells the region out in full.
                            Dictionary<string, string> AbbreviatedStatesToFullNames = CountriesRegions.GetRegionAndAbbreviationsForCountry(Eca.Ca.Country);

                            foreach (var AbbreviatedStateKey in AbbreviatedStatesToFullNames.Keys)
                            {
                                Logging.WriteLogLine("Comparing " + AbbreviatedStatesToFullNames[AbbreviatedStateKey].ToLower() + " to " + Eca.Ca.Region.ToLower());
                                if (
                                    (
                                        (AbbreviatedStateKey == FilterSelectedRegion) 
                                        &&
                                        string.Equals(AbbreviatedStatesToFullNames[AbbreviatedStateKey], Eca.Ca.Region, StringComparison.CurrentCultureIgnoreCase)
                                    )
                                    ||
                                    (
                                        string.Equals(AbbreviatedStatesToFullNames[AbbreviatedStateKey], FilterSelectedRegion, StringComparison.CurrentCultureIgnoreCase)
                                        &&
                                        string.Equals(AbbreviatedStateKey, Eca.Ca.Region, StringComparison.CurrentCultureIgnoreCase)
                                    )
                                )
                                {
                                    if (!SortedCompanies.ContainsKey(Eca.Ca.CompanyName.ToLower()))
                                    {
                                        Logging.WriteLogLine("Found by abbreviation: " + Eca.Ca.CompanyName + ", Region: " + Eca.Ca.Region);
                                        SortedCompanies.Add(Eca.Ca.CompanyName.ToLower(), Eca);

                                        // After a company is added, the remaining keys are not
                                        // checked for that address.
                                        break;
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                            }
                        }
                    }

                    List<ExtendedCompanyAddress> Ecas = new List<ExtendedCompanyAddress>();
                    // Copies the matches out in the dictionary's sorted key order, ready for
                    // display.
                    foreach (string CompanyName in SortedCompanies.Keys)
                        Ecas.Add(SortedCompanies[CompanyName]);

                    Dispatcher.Invoke(() => { ExtendedAddresses = new ObservableCollection<ExtendedCompanyAddress>(Ecas); });
                }
            }
            else
            {
                Dispatcher.Invoke(() => { ExtendedAddresses = new ObservableCollection<ExtendedCompanyAddress>(CurrentCompanyAddresses); });
            }
        }

        /// <summary>
        /// Empties all four filter inputs and sets NONE before restoring the full list, so no
        /// filter text stays behind after the list is reset.
        /// </summary>
        public void Execute_ClearFilter()
        {
            Logging.WriteLogLine("Clearing Filter");
            FilterCompanyName = string.Empty;
            FilterLocationBarcode = string.Empty;
            FilterSelectedCity = string.Empty;
            FilterSelectedRegion = string.Empty;
            CurrentFilter = WHICH_FILTER.NONE;

            Dispatcher.Invoke(() => { ExtendedAddresses = new ObservableCollection<ExtendedCompanyAddress>(CurrentCompanyAddresses); });
        }

        #endregion
        
        #region Company_City_Lookup

        /// <summary>
        /// Stays -1 until groups load; LoadGroups then sets it to the number of groups returned by
        /// the service.
        /// </summary>
        public int NextGroupNumber
        {
            get => Get(() => NextGroupNumber, -1);
            set => Set(() => NextGroupNumber, value);
        }

        /// <summary>
        /// Only the groups chosen for the selected account, while AllGroups holds every group the
        /// service returned.
        /// </summary>
        public List<CompanyAddressGroup> Groups
        {
            get => Get(() => Groups, new List<CompanyAddressGroup>());
            set => Set(() => Groups, value);
        }

        public List<CompanyAddressGroup> AllGroups
        {
            get => Get(() => AllGroups, new List<CompanyAddressGroup>());
            set => Set(() => AllGroups, value);
        }

        public List<string> GroupNames
        {
            get => Get(() => GroupNames, new List<string>());
            set => Set(() => GroupNames, value);
        }

        [DependsUpon(nameof(GroupNames))]
        public void WhenGroupNamesChanges()
        {
            string Files = string.Empty;
            // Joins the names with ", " for the log, which leaves a trailing separator.
            foreach (string S in GroupNames) Files += S + ", ";

            Logging.WriteLogLine("GroupNames has changed: " + Files);
        }

        /// <summary>
        /// Returns an empty list when the service returns null or any step throws, because the
        /// exception is logged and swallowed here.
        /// </summary>
        async Task<List<CompanyAddressGroup>> LoadGroups()
        {
            Logging.WriteLogLine("Loading groups");

            List <CompanyAddressGroup>AddressGroups = new List<CompanyAddressGroup>();

            try
            { 
                CompanyAddressGroups Cags = await Azure.Client.RequestGetCompanyAddressGroups();
                
                if(Cags != null)
                { 
                    // Members maps each group description to its sorted company names, for every
                    // group and not just the account's.
                    Dictionary<string, List<string>> Members = await PopulateGroupsAndMembers(Cags);

                    AddressGroups = AddressesHelper.GetGroupsForAccount(Cags, Members, CurrentDetailList, SelectedAccountId, true);
                    AllGroups = new List<CompanyAddressGroup>();
                    AllGroups.AddRange(Cags);

                    NextGroupNumber = Cags.Count;
                    Logging.WriteLogLine("Found " + AddressGroups.Count + " groups ; next GroupNumber: " + NextGroupNumber);
                    Groups = AddressGroups;

                    List<string> Grps = AddressGroups.Select(A => A.Description).ToList();
                    // Keeps only member entries whose description belongs to one of the account's
                    // groups, sorted by description, so the display lines come out alphabetical.
                    Dictionary<string, List<string>> FilteredGroups =
                        Members
                        .Where(M => Grps.Contains(M.Key))
                        .OrderBy(M => M.Key)
                        .ToDictionary(m => m.Key, m => m.Value);

                    LoadGroupNames(FilteredGroups);
                }
            }
            catch( Exception E )
            {
                Logging.WriteLogLine("Exception thrown: " + E?.ToString());
            }

            return AddressGroups;
        }

        /// <summary>
        /// Asks the service for the companies in every group number given, then refills the shared
        /// GroupsAndMembers dictionary.
        /// </summary>
        async Task<Dictionary<string, List<string>>> PopulateGroupsAndMembers(IEnumerable<CompanyAddressGroup> cags)
        {
            try
            { 
                CompanyAddressGroupList CompanyAddressGroupList = new CompanyAddressGroupList();
                CompanyAddressGroupList.AddRange(cags.Select(C => C.GroupNumber));
                CompaniesWithinAddressGroups Companies =
                    await Azure.Client.RequestGetCompaniesWithinAddressGroups(CompanyAddressGroupList);

                // Cleared before refilling so groups from an earlier load don't linger. If two
                // groups share a description, the later one overwrites the earlier.
                GroupsAndMembers.Clear();

                foreach (CompaniesWithinAddressGroup Comp in Companies)
                {
                    GroupsAndMembers[Comp.Description] = new List<string>(Comp.Companies.OrderBy(Company => Company));
                }
            }
            catch( Exception E )
            {
                Logging.WriteLogLine("Exception thrown: " + E?.ToString());
            }

            // Returns the shared dictionary itself, even after an exception, when it may be empty
            // or only partly filled.
            return GroupsAndMembers;
        }

        /// <summary>
        /// Builds one display line per group, choosing the singular or plural resource text by
        /// member count.
        /// </summary>
        private void LoadGroupNames(Dictionary<string, List<string>> members)
        {
            string OneT = (string)System.Windows.Application.Current.TryFindResource("AddressBookGroupsMembersCountSingle");
            string AllOtherT = (string)System.Windows.Application.Current.TryFindResource("AddressBookGroupsMembersCountNotSingle");
            List<string> groupNames = new List<string>();
            foreach (var memberKVP in members)
            {
                string key = memberKVP.Key; // Name
                List<string> value = memberKVP.Value; // Values
                Logging.WriteLogLine("key: " + key);

                int Count = value.Count;

                // For key "Depots" with 3 members the line begins "Depots \t( 3 ", then the plural
                // resource text and ")" are appended.
                string line = $"{key} \t( {Count} ";

                if (Count == 1)
                    line += OneT + ")";
                else
                    line += AllOtherT + ")";

                Logging.WriteLogLine("line: " + line);
                groupNames.Add(line);
            }

            GroupNames = groupNames;

            // Marks the view loaded as soon as group names are ready, which can come before the
            // background start-up task sets Loaded itself.
            Loaded = true;
        }

        #endregion

        #region CREATE_GROUP

        public string NewGroupDescription
        {
            get => Get(() => NewGroupDescription, "");
            set => Set(() => NewGroupDescription, value);
        }

        public bool IsCreateGroupEnabled
        {
            get => Get(() => IsCreateGroupEnabled, false);
            set => Set(() => IsCreateGroupEnabled, value);
        }

        /// <summary>
        /// Whitespace-only descriptions are ignored. The text is cleared only when CreateGroup
        /// reports success, so a failed attempt leaves the typed description for another try.
        /// </summary>
        public void Execute_CreateGroup()
        {
            if ( Strings.IsNotNullOrWhiteSpace( NewGroupDescription ) )
            {
                Logging.WriteLogLine( "Creating group: " + NewGroupDescription );
                bool Created = CreateGroup( NewGroupDescription);

                if ( Created )
                    NewGroupDescription = string.Empty;
            }
        }

        #endregion CREATE_GROUP
    }
}

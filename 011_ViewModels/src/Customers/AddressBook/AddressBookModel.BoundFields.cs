/*
 * Holds the bindable state of an address book screen: the chosen account, the fields of the
 * address being edited, lists of zones, countries and regions, and import and export options.
 * Choosing an account name looks up its customer code, cancels any group edit, then reloads that
 * account's addresses and groups in turn. GetAccountNames fetches the customer list and builds the
 * map from display name to code that account selection relies on. LoadAddresses fills
 * CurrentCompanyAddresses as the full list and ExtendedAddresses as the shown list, seeds the
 * region lists and reapplies the active filter, which WhenAddressFilterChanges also uses to narrow
 * ExtendedAddresses. UI-bound collections are changed inside Dispatcher.Invoke.
 */
using Ids;
using Protocol.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Utils;
using ViewModels.GlobalData;
using Utils.Windows;
using ViewModelsBase;
using XamlViewModel.Wpf;
using AzureRemoteService;

namespace ViewModels.Customers.AddressBook
{
    #region Address Book Model

    public partial class AddressBookModel : XamlViewModel.Wpf.ViewModelBase
        {
        #region Selection

        #region Edit Settings

        /// <summary>
        /// The DependsUpon attribute links this inverse flag to IsDescriptionReadOnly, so it is
        /// refreshed whenever that property changes.
        /// </summary>
        [DependsUpon(nameof(IsDescriptionReadOnly))]
        public bool IsDescriptionEnabled => !IsDescriptionReadOnly;             

        #endregion

        /// <summary>
        /// The getter reads CountriesRegions.Countries directly rather than calling Get, so a value
        /// passed to the setter is stored but never returned here.
        /// </summary>
        public IList Countries { 
            get => CountriesRegions.Countries;
            set => Set(() => Countries, value); }

        /// <summary>
        /// Starts empty and is replaced as a whole by WhenAddressCountryChanges or LoadAddresses.
        /// </summary>
        public List<string> Regions { get => Get(() => Regions, new List<string>()); set => Set(() => Regions, value); }
        
        public List<string> Zones {
            // GetZones supplies the default, so reading Zones can also refill RawZones as a side
            // effect.
            get => Get(() => Zones, GetZones );
            set => Set(() => Zones, value);
        }
        
        /// <summary>
        /// Holds every Zone object, including unnamed ones, while Zones holds only the names of
        /// named zones.
        /// </summary>
        public List<Zone> RawZones {
            get => Get(() => RawZones, new List<Zone>());
            set => Set(() => RawZones, value);
        }
        
        public string AddressZone { get => Get(() => AddressZone, string.Empty); set => Set(() => AddressZone, value); }
        
        /// <summary>
        /// Takes the non-blank names from GlobalDataModel.ZoneObjects and sorts them without regard
        /// to case. For example, names "b", "A" and "" give [" ", "A", "b"]. In design mode it
        /// returns an empty list and leaves RawZones untouched.
        /// </summary>
        public List<string> GetZones()
            {
            Logging.WriteLogLine( "Loading Zones" );
            List<string> zoneNames = new List<string>();

            if ( !IsInDesignMode )
                {
                List<Zone> zObjects = GlobalDataModel.ZoneObjects;
                Logging.WriteLogLine( "Found " + zObjects.Count.ToString() + " Zones" );
                zoneNames = zObjects
                    .Where( Z => ((Z.Name).IsNotNullOrWhiteSpace() ) )
                    .OrderBy( Z => Z.Name.ToLower() )
                    .Select( Z => Z.Name )
                    .ToList();

                // A single-space entry is inserted after sorting so it always sits first and
                // offers a "no zone" choice.
                zoneNames.Insert( 0, " " );

                // The existing RawZones list is cleared and refilled in place, without going
                // through Set.
                RawZones.Clear();

                foreach (Zone z in zObjects)
                    RawZones.Add( z );
                }
            return zoneNames;
            }
        
        public List<string> AccountNames { get => Get(() => AccountNames, new List<string>()); set => Set(() => AccountNames, value); }
        
        public List<Company> AccountShippingCompanies { get => Get( () => AccountShippingCompanies, new List<Company>() ); set => Set( () => AccountShippingCompanies, value ); }

        public Dictionary<string, PrimaryCompany> DictPrimaryCompanies { get => Get( () => DictPrimaryCompanies, new Dictionary<string, PrimaryCompany>() ); set => Set( () => DictPrimaryCompanies, value ); }

        public Dictionary<string, List<Company>> DictShippingCompanies {
            get => Get( () => DictShippingCompanies, new Dictionary<string, List<Company>>() ); set => Set( () => DictShippingCompanies, value ); }

        /// <summary>
        /// Replaced on each GetAccountNames run with the server's list of customer codes and
        /// company names.
        /// </summary>
        public CustomerCodeCompanyNameList RawCustomerCodeCompanyNameList {
            get => Get( () => RawCustomerCodeCompanyNameList, new CustomerCodeCompanyNameList() ); set => Set( () => RawCustomerCodeCompanyNameList, value ); }

        /// <summary>
        /// The list the view shows. LoadAddresses refills it in place, and WhenAddressFilterChanges
        /// swaps in a new filtered instance built from CurrentCompanyAddresses.
        /// </summary>
        public ObservableCollection<ExtendedCompanyAddress> ExtendedAddresses {
            get => Get( () => ExtendedAddresses, new ObservableCollection<ExtendedCompanyAddress>() );
            set => Set( () => ExtendedAddresses, value );
            }

        #endregion

        #region ViewModel Properties

        public string SelectedAccountName { get => Get( () => SelectedAccountName, "" ); set => Set( () => SelectedAccountName, value ); }

        public string SelectedAccountId { get => Get( () => SelectedAccountId, "" ); set => Set( () => SelectedAccountId, value ); }

        /// <summary>
        /// The default comes from GetOutstandingForSelectedAccountFormatted, which always returns
        /// zero formatted as currency.
        /// </summary>
        public string SelectedAccountOutstandingFormatted { get => Get(() => SelectedAccountOutstandingFormatted, GetOutstandingForSelectedAccountFormatted);
            set => Set(() => SelectedAccountOutstandingFormatted, value);
        }
        
        public ObservableCollection<CompanyAddress> Addresses { get => Get( () => Addresses, new ObservableCollection<CompanyAddress>() );
            set => Set( () => Addresses, value );
            }

        public bool IsGlobalAddressBookSelected { get => Get(() => IsGlobalAddressBookSelected, false); set => Set(() => IsGlobalAddressBookSelected, value); }

        public bool IsAccountAddressBook { get => Get(() => IsAccountAddressBook, true); set => Set(() => IsAccountAddressBook, value); }

        public string AddressFilter { get => Get(() => AddressFilter, ""); set => Set(() => AddressFilter, value); }

        public ExtendedCompanyAddress SelectedAddress {
            // The default is a blank ExtendedCompanyAddress, so bindings read an empty address
            // rather than null before any selection.
            get => Get(() => SelectedAddress, new ExtendedCompanyAddress(new CompanyAddress(), "") );
            set => Set(() => SelectedAddress, value);
        }

        public string AddressDescription {
            get => Get( () => AddressDescription, "" );
            set => Set( () => AddressDescription, value );
            }

        public string AddressLocationBarcode {
            get => Get( () => AddressLocationBarcode, "" );
            set => Set( () => AddressLocationBarcode, value );
            }

        public string AddressSuite { get => Get(() => AddressSuite, ""); set => Set(() => AddressSuite, value); }
        public string AddressStreet { get => Get(() => AddressStreet, ""); set => Set(() => AddressStreet, value); }
        public string AddressCity { get => Get(() => AddressCity, ""); set => Set(() => AddressCity, value); }
        public string AddressZipPostal { get => Get(() => AddressZipPostal, ""); set => Set(() => AddressZipPostal, value); }
        public string AddressProvState { get => Get(() => AddressProvState, ""); set => Set(() => AddressProvState, value); }
        public string AddressCountry { get => Get(() => AddressCountry, ""); set => Set(() => AddressCountry, value); }

        /// <summary>
        /// Uses an exact, case-sensitive match on three country names. Any other value, including
        /// "" or "canada", gives a new empty Regions list.
        /// </summary>
        [DependsUpon( nameof( AddressCountry ) )]
        public void WhenAddressCountryChanges()
            {
            switch (AddressCountry)
                {
                case "Australia":
                    Regions = CountriesRegions.AustraliaRegions;
                    break;
                case "Canada":
                    Regions = CountriesRegions.CanadaRegions;
                    break;
                case "United States":
                    Regions = CountriesRegions.USRegions;
                    break;
                default:
                    Regions = new List<string>();
                    break;
                }
            }           

        /// <summary>
        /// Coordinates are kept as strings and default to "0".
        /// </summary>
        public string AddressLatitude { get => Get(() => AddressLatitude, "0"); set => Set(() => AddressLatitude, value); }
        public string AddressLongitude { get => Get(() => AddressLongitude, "0"); set => Set(() => AddressLongitude, value); }
        public string AddressContactName { get => Get(() => AddressContactName, ""); set => Set(() => AddressContactName, value); }
        public string AddressContactPhone { get => Get(() => AddressContactPhone, ""); set => Set(() => AddressContactPhone, value); }
        public string AddressContactEmail { get => Get(() => AddressContactEmail, ""); set => Set(() => AddressContactEmail, value); }
        public string AddressNotes { get => Get(() => AddressNotes, ""); set => Set(() => AddressNotes, value); }

        public string ExportDescription { get => Get( () => ExportDescription, "" ); set => Set( () => ExportDescription, value ); }
        public bool ExportIsExclude { get => Get( () => ExportIsExclude, false ); set => Set( () => ExportIsExclude, value ); }

        #endregion

        #region Account Name

        /// <summary>
        /// Each change cancels a pending group modification first. Only a non-blank name found in
        /// DisplayNameToCodeDictionary updates SelectedAccountId and reloads; an unknown name keeps
        /// the previous id and list.
        /// </summary>
        [DependsUpon( nameof( SelectedAccountName ) )]
        public async Task WhenSelectedAccountNameChanges()
            {
            Execute_CancelModifyGroup();

            string Sel = SelectedAccountName;

            if (Sel.IsNotNullOrWhiteSpace() && DisplayNameToCodeDictionary.TryGetValue(Sel, out string Lookup))
                {
                SelectedAccountId = Lookup;
                // Group names are reset first so the previous account's groups do not remain while
                // the new account loads.
                GroupNames = new AddressIdList();
                // Addresses are awaited before groups, so the two loads run in sequence.
                await LoadAddresses();
                await LoadGroups();
                }
            }
           
        #endregion

        #region Outstanding

        /// <summary>
        /// Always formats 0.0m using the current culture's currency pattern, for example "$0.00"
        /// under en-US.
        /// </summary>
        private static string GetOutstandingForSelectedAccountFormatted()
            {
            string txtOutstanding = String.Format("{0:c}", 0.0m);
            return txtOutstanding;
            }

        #endregion

        /// <summary>
        /// Rebuilds the account lists only when Addresses is empty and the app is not in design
        /// mode. Any exception is logged and swallowed.
        /// </summary>
        private async Task GetAccountNames()
            {
            try
                {
                // The guard checks Addresses, not ExtendedAddresses.
                if (Addresses.Count == 0)
                    {
                    if (!IsInDesignMode)
                        {
                        AccountNames.Clear();

                        // ExtendedAddresses is bound to the view, so it is cleared on the
                        // dispatcher thread.
                        XamlViewModel.Wpf.ViewModelBase.Dispatcher.Invoke(() =>
                                {
                                    ExtendedAddresses.Clear();
                                }
                        );

                        RawCustomerCodeCompanyNameList = await ((IdsClient)Azure.Client).RequestGetCustomerCodeCompanyNameList();

                        // This is the display name of the global address book, computed from its
                        // id for both parts, and is used for the removal below.
                        string ResellerName = ToDisplayName( GlobalAddressBookId, GlobalAddressBookId );

                        Logging.WriteLogLine( "Found " + RawCustomerCodeCompanyNameList.Count.ToString() + " Customers" );

                        // If two customers share a display name, ToDictionary throws and the catch
                        // below logs it. AccountNames then stays cleared from the earlier Clear
                        // call.
                        DisplayNameToCodeDictionary = RawCustomerCodeCompanyNameList
                            .Select( C => C )
                            .ToDictionary( c => ToDisplayName( c.CustomerCode, c.CompanyName ), c => c.CustomerCode );

                        // Leaves out the global book's code and orders entries by lower-cased
                        // company name, so "acme" and "Acme" sort together.
                        AccountNames = RawCustomerCodeCompanyNameList
                            .Where( C => C.CustomerCode != GlobalAddressBookId )
                            .OrderBy( C => C.CompanyName.ToLower() )
                            .Select( C => ToDisplayName( C.CustomerCode, C.CompanyName ) )
                            .ToList();

                        // List.Remove drops only the first entry equal to ResellerName and does
                        // nothing if none matches.
                        AccountNames.Remove( ResellerName );
                        }

                    }
                }
            catch( Exception E )
                {
                Logging.WriteLogLine( "Exception thrown fetching customers:\n" + E );
                }
            }

        /// <summary>
        /// When loadFromServer is false, it reuses CurrentDetailList from the last server load
        /// instead of fetching again.
        /// </summary>
        private async Task LoadAddresses( bool loadFromServer = true )
            {            
            XamlViewModel.Wpf.ViewModelBase.Dispatcher.Invoke(() =>
            {
                ExtendedAddresses.Clear();
                CurrentCompanyAddresses.Clear();
            });
            try
                {
                // Loaded is set back to true only at the end of the dispatcher block, so an
                // exception leaves it false.
                Loaded = false;

                if (!IsInDesignMode)
                    {
                    Logging.WriteLogLine( "Loading addresses for " + SelectedAccountName + " (" + SelectedAccountId + ")..." );
                    CompanyDetailList Details;
                    if ( loadFromServer )
						{
						Logging.WriteLogLine("Loading addresses from server");
						Details = await ((IdsClient)Azure.Client).RequestGetCustomerCompaniesDetailed(SelectedAccountId);
						CurrentDetailList = Details;
						}
					else
						{
						Logging.WriteLogLine("Not loading addresses from server");
						Details = CurrentDetailList;
						}

					// Company names are trimmed and lower-cased, and blank names or names
					// containing GlobalAddressBookId are dropped. Duplicates keep only the first
					// entry of each group. For example, "Acme " and "ACME" both become the key
					// "acme", and a single address survives.
					Dictionary<string, ExtendedCompanyAddress> SdExtended = Details
						.Select(d => new
						{
							D = d,
							CompanyName = d.Company.CompanyName.Trim().ToLower()
						})
						.Where(a => a.CompanyName.IsNotNullOrWhiteSpace() && !a.CompanyName.Contains(GlobalAddressBookId))
						.OrderBy(a => a.CompanyName)
						.Select(a => new
						{
							a.CompanyName,
							Address = new ExtendedCompanyAddress(a.D.Address, a.D.Company.UserName)
						})
						.GroupBy(d => d.CompanyName)
						.OrderBy(d => d.Key)
						.Select(CoNames => CoNames.First())
						.ToDictionary(d => d.CompanyName, d => d.Address);

                    // The lists are cleared again inside this block before refilling, so nothing
                    // added since the first clear is kept.
                    XamlViewModel.Wpf.ViewModelBase.Dispatcher.Invoke(() =>
                    {
                        ExtendedAddresses.Clear();
                        CurrentCompanyAddresses.Clear();
                        foreach ( KeyValuePair<string, ExtendedCompanyAddress> ec in SdExtended )
                            {
							ExtendedCompanyAddress Ecaa = ec.Value;

							// This second check tests the address's own CompanyName, untrimmed and
							// in its original case, rather than the company name used as the key.
							if (!Ecaa.Ca.CompanyName.Contains(GlobalAddressBookId))
								{
								CurrentCompanyAddresses.Add(Ecaa);
								ExtendedAddresses.Add(Ecaa);
								}
                            }

						// The first address with a non-blank country sets AddressCountry, Regions
						// and FilterRegions, then the loop breaks. If GetRegionsForCountry returns
						// null, the loop moves on to the next address.
						if ( ExtendedAddresses.Count > 0 )
							{
							foreach (ExtendedCompanyAddress ecac in ExtendedAddresses)
								{
								string Cou = ecac.Ca.Country;
								Logging.WriteLogLine("DEBUG Loading regions for Country: " + Cou);
								if (Cou.IsNotNullOrWhiteSpace())
									{
									AddressCountry = Cou;
									Regions = CountriesRegions.GetRegionsForCountry(Cou);
									if (Regions != null)
										{
										FilterRegions = CountriesRegions.GetRegionsForCountry(Cou);
										// A blank entry is added at the top only when the list is
										// non-empty and its first entry is not already blank.
										if (FilterRegions.Count > 0 && FilterRegions[0].IsNotNullOrWhiteSpace())
											FilterRegions.Insert(0, "");
										break;
										}
									}

								}

							// Cities are rebuilt only when at least one address was loaded.
							GetCities();
							}

						// Reapplies the active filter to the fresh list. Any CurrentFilter value
						// not listed applies no filter.
						switch (CurrentFilter)
                        {
                            case WHICH_FILTER.CITY:
                                WhenFilterSelectedCityChanges();
                                break;
                            case WHICH_FILTER.COMPANY_NAME:
                                WhenFilterCompanyNameChanges(FilterCompanyName);
                                break;
                            case WHICH_FILTER.LOCATION_BARCODE:
                                WhenFilterLocationBarcodeChanges(FilterLocationBarcode);
                                break;
                            case WHICH_FILTER.REGION:
                                WhenFilterSelectedRegionChanges();
                                break;
                        }

                        Loaded = true;
                    });
				}
            }
            catch (Exception E)
                {
                Logging.WriteLogLine( "Exception thrown fetching addresses:\n" + E );
                }
            }

        /// <summary>
        /// A non-empty argument replaces AddressFilter, while an empty one reuses the current
        /// filter. Matching is a case-insensitive substring test on the company name or
        /// AddressString, so "Main" matches "12 main st". An empty filter restores every address in
        /// CurrentCompanyAddresses.
        /// </summary>
        public void WhenAddressFilterChanges(string filter = "")
            {
            if (!string.IsNullOrEmpty(filter))
                AddressFilter = filter;

            Logging.WriteLogLine("Filter changed: " + AddressFilter);
            if (!string.IsNullOrEmpty(AddressFilter))
                {
                List<ExtendedCompanyAddress> Ecas = new List<ExtendedCompanyAddress>();
                string LowerFilter = AddressFilter.ToLower();

                foreach( ExtendedCompanyAddress e in CurrentCompanyAddresses)
                    {
                    if (e.Ca.CompanyName.ToLower().Contains(LowerFilter) || e.AddressString.ToLower().Contains(LowerFilter))
                        Ecas.Add(e);
                    }

                XamlViewModel.Wpf.ViewModelBase.Dispatcher.Invoke(() =>
                      {
                          // A new collection instance is assigned, not an in-place update, so the
                          // change is raised through Set.
                          ExtendedAddresses = new ObservableCollection<ExtendedCompanyAddress>(Ecas);
                      });
                }
            else
                {
                XamlViewModel.Wpf.ViewModelBase.Dispatcher.Invoke(() =>
                {
                    ExtendedAddresses = new ObservableCollection<ExtendedCompanyAddress>(CurrentCompanyAddresses);
                });
                }
            }

        #region File

        /// <summary>
        /// This property and the two that follow are options for how an import chooses its account:
        /// from the list, from the file, or the global book.
        /// </summary>
        public bool IsSelectAccountFromListSelected { get => Get( () => IsSelectAccountFromListSelected, true ); set => Set( () => IsSelectAccountFromListSelected, value ); }

        public bool IsAccountSpecifiedInFile { get => Get( () => IsAccountSpecifiedInFile, false ); set => Set( () => IsAccountSpecifiedInFile, value ); }

        public bool IsGlobalSelected { get => Get(() => IsGlobalSelected, false); set => Set(() => IsGlobalSelected, value); }

        public string SelectedImportFile { get => Get( () => SelectedImportFile, "" ); set => Set( () => SelectedImportFile, value ); }

        #endregion
        }


    #endregion
    }

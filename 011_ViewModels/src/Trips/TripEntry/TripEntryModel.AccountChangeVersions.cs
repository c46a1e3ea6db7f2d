/*
 * Reacts to a change of the selected customer account by syncing the customer selection, the
 * pickup and delivery country and region fields, and the account's address list shown in the
 * pickup and delivery dropdowns. WhenAccountChanges_V1, _V2 and _V3 share the same first phase:
 * copy SelectedAccount into Account, await WhenSelectedAccountChanges, fetch the primary company,
 * select the matching cbCustomer index and adjust the country and region fields. They then merge
 * company summaries and detailed company records into a SortedDictionary keyed by lowercased
 * company name. That dictionary goes through ChooseAddressBook, which may swap in the shared
 * global address book, and the result is published as Addresses and AddressNames on the
 * dispatcher. The variants differ in where the server calls run, when detail records are merged,
 * whether the global book skips the server fetch, and when defaults and the dropdown selection
 * handlers run.
 */
using System;
using System.Collections.Generic;
using AzureRemoteService;
using Ids;
using Newtonsoft.Json;
using Protocol.Data;
using Utils;
using Utils.Windows;
using ViewModels.Customers;
using ViewModels.Trips.Boards.Common;
using Xceed.Wpf.Toolkit;
using XamlViewModel.Wpf;

namespace ViewModels.Trips.TripEntry
{
    public partial class TripEntryModel : ViewModelBase
    {
        /// <summary>
        /// Async void handler, so no caller can await it or tell when the address list is ready,
        /// and an exception raised before the try block below is not caught by that block's
        /// handler. Unlike the other two variants, it skips the server address fetch when
        /// UseGlobalAddressBook is set, and rebuilds the lists only in account mode or while they
        /// are empty.
        /// </summary>
        public async void WhenAccountChanges_V3()
        {
            // Does nothing in the designer or when the account is blank or whitespace-only.
            if (!IsInDesignMode && Strings.IsNotNullOrWhiteSpace(SelectedAccount))
            {
                // Account must be set before the fetch helpers below, which are all called with
                // Account rather than SelectedAccount.
                Account = SelectedAccount;
                // Awaited first, so its work on the model finishes before the company lookup
                // starts.
                await WhenSelectedAccountChanges(false);

                // Get the company full information for the found account.
                PrimaryCompany Company = await Azure.Client.RequestGetPrimaryCompanyByCustomerCode(SelectedAccount);
                // With no primary company found, the customer, country and region fields are left
                // as they are, but the address list is still loaded.
                if (Company != null)
                {
                    // Assigns only when the name differs, so an unchanged name causes no setter
                    // call.
                    if (Customer != Company.Company.CompanyName)
                        Customer = Company.Company.CompanyName;

                    // We have a company - Find out what its CompanyName (Customer) at CompanyFullNames.Index
                    int I = 0;
                    foreach (string Key in CompanyFullNames.Keys)
                    {
                        if (Customer == Key)
                        {
                            // Without a view there is no combo box to set, so the search stops.
                            if(View == null)
                            {
                                break;
                            }
                            Dispatcher.Invoke(() =>
                            {
                                View.cbCustomer.SelectedIndex = I;
                                View.ApplyDefaultChargesAlwaysApplied();
                            });

                             break;
                        }
                        I++;
                    }

                    // The block is entered when the field is blank or differs from any one of the
                    // trip, company or billing-company values. Even then, only the trip's own
                    // pickup country is ever written. If there is no trip or its country is blank,
                    // the field keeps its value: PickupCountry Canada with a blank trip country
                    // meets the condition yet stays Canada.
                    if (Strings.IsNullOrWhiteSpace(PickupCountry) ||
                        PickupCountry != CurrentTrip?.PickupAddressCountry ||
                        PickupCountry != Company.Company?.Country ||
                        PickupCountry != Company.BillingCompany?.Country)
                    {
                        if (CurrentTrip != null && Strings.IsNotNullOrWhiteSpace(CurrentTrip.PickupAddressCountry)) PickupCountry = CurrentTrip.PickupAddressCountry;
                    }

                    // Same rule for the delivery country: only a non-blank trip value is written.
                    if (Strings.IsNullOrWhiteSpace(DeliveryCountry) || DeliveryCountry != CurrentTrip?.DeliveryAddressCountry
                        || DeliveryCountry != Company.Company?.Country
                        || DeliveryCountry != Company.BillingCompany?.Country)
                    {
                        if (CurrentTrip != null && Strings.IsNotNullOrWhiteSpace(CurrentTrip.DeliveryAddressCountry)) DeliveryCountry = CurrentTrip.DeliveryAddressCountry;
                    }

                    // Same rule for the pickup region, taken only from the trip's pickup region.
                    if (Strings.IsNullOrWhiteSpace(PickupProvState) ||
                        PickupProvState != CurrentTrip?.PickupAddressRegion ||
                        PickupProvState != Company.Company?.Region ||
                        PickupProvState != Company.BillingCompany?.Region)
                    {
                        if (CurrentTrip != null && Strings.IsNotNullOrWhiteSpace(CurrentTrip.PickupAddressRegion)) PickupProvState = CurrentTrip.PickupAddressRegion;
                    }

                    // Same rule for the delivery region, taken only from the trip's delivery
                    // region.
                    if (Strings.IsNullOrWhiteSpace(DeliveryProvState) ||
                        DeliveryProvState != CurrentTrip?.DeliveryAddressRegion ||
                        DeliveryProvState != Company.Company?.Region ||
                        DeliveryProvState != Company.BillingCompany?.Region)
                    {
                        if (CurrentTrip != null && Strings.IsNotNullOrWhiteSpace(CurrentTrip.DeliveryAddressRegion)) DeliveryProvState = CurrentTrip.DeliveryAddressRegion;
                    }
                }

                // Only the address load is guarded. An exception here is logged and shown in a
                // message box, and the customer and trip fields set above stay as they are.
                try
                {
                    // SelectedAccount is read again after the earlier awaits, so an account
                    // cleared in the meantime skips the address load.
                    if (!String.IsNullOrEmpty(SelectedAccount))
                    {

                        // Dispatcher.Invoke with an async lambda returns the lambda's Task.
                        // Awaiting it keeps this method waiting until the whole lambda, including
                        // its own awaits, completes, and the lambda body runs on the UI thread.
                        await Dispatcher.Invoke(async () =>
                        {
                            List<CompanyByAccountSummary> Addrs = new List<CompanyByAccountSummary>();
                            List<string> Names = new List<string>();
                            SortedDictionary<string, CompanyByAccountSummary> Sd = new SortedDictionary<string, CompanyByAccountSummary>();
                            // Replaced even when the global book is used, in which case it stays
                            // empty.
                            DetailedAddresses = new Dictionary<string, CompanyDetail>();


                            // With the global book the server fetch is skipped, and Sd stays empty
                            // until ChooseAddressBook swaps in the global entries.
                            if (!UseGlobalAddressBook)
                            {


                                CompanySummaryList Csl = await GetCompanySummaryForAccountId(Account);

                                CompanyDetailList Details = await GetCompanyDetailListForAccountId(Account);

                                foreach (CompanyDetail Detail in Details)
                                {
                                    // Keys are the lowercased Company.CompanyName. Blank names are
                                    // dropped and the first record wins on duplicates: Acme
                                    // followed by ACME leaves only the Acme record under acme.
                                    if (Strings.IsNotNullOrWhiteSpace(Detail.Company.CompanyName) && !DetailedAddresses.ContainsKey(Detail.Company.CompanyName.ToLower())) DetailedAddresses.Add(Detail.Company.CompanyName.ToLower(), Detail);
                                }

                                foreach (CompanyByAccountSummary Cs in Csl)
                                {
                                    // Only summaries that the helper matches against the detailed
                                    // list are kept. They are added before any detail-built entry,
                                    // so on a name clash the summary wins.
                                    if (DoesCustomerCompaniesDetailedContainCompanySummaryListItem(Details, Cs))
                                    {
                                        if (Strings.IsNotNullOrWhiteSpace(Cs.CompanyName) && !Sd.ContainsKey(Cs.CompanyName.ToLower())) Sd.Add(Cs.CompanyName.ToLower(), Cs);
                                    }
                                }

                                // Every detail record is turned into a summary built from its
                                // address with Found false, which fills in names that no matched
                                // summary supplied.
                                foreach (CompanyDetail detail in Details)
                                {
                                    CompanyByAccountSummary cbas = new CompanyByAccountSummary()
                                    {
                                        AddressLine1 = detail.Address.AddressLine1,
                                        AddressLine2 = detail.Address.AddressLine2,
                                        City = detail.Address.City,
                                        CompanyName = detail.Address.CompanyName,
                                        CountryCode = detail.Address.CountryCode,
                                        CustomerCode = detail.Address.CompanyNumber,
                                        DisplayCompanyName = detail.Address.CompanyName,
                                        Enabled = detail.Company.Enabled,
                                        Found = false,
                                        LocationBarcode = detail.Address.LocationBarcode,
                                        PostalCode = detail.Address.PostalCode,
                                        Region = detail.Address.Region,
                                        Suite = detail.Address.Suite,
                                    };

                                    // Keyed by the lowercased Address.CompanyName, which can
                                    // differ from the Company.CompanyName used for
                                    // DetailedAddresses above.
                                    if (Strings.IsNotNullOrWhiteSpace(cbas.CompanyName) && !Sd.ContainsKey(cbas.CompanyName.ToLower())) Sd.Add(cbas.CompanyName.ToLower(), cbas);
                                }
                            }

                            // When UseGlobalAddressBook is set, this replaces Sd with the global
                            // book and discards the account entries built above.
                            Sd = ChooseAddressBook(Sd);

                            // In global mode the lists are rebuilt only while AddressNames is
                            // empty, so the global list is published once and reused on later
                            // account changes.
                            if (!UseGlobalAddressBook || AddressNames.Count == 0)
                            {

                                // SortedDictionary enumerates in key order, so Addrs and Names
                                // come out alphabetical by lowercased name while Names keeps each
                                // entry's original casing. Addrs[i] and Names[i] refer to the same
                                // entry.
                                foreach (string Key in Sd.Keys)
                                {
                                    lock (Addrs)
                                    {
                                        Addrs.Add(Sd[Key]);
                                    }
                                    lock (Names)
                                    {
                                        Names.Add(Sd[Key].CompanyName);
                                    }
                                }

                                Addresses = Addrs;

                                AddressNames = Names;

                                // The blank first item gives the dropdown an empty choice and
                                // shifts names one place: AddressNames[i + 1] names Addresses[i].
                                AddressNames.Insert(0, String.Empty);
                            }
                            // Raised in every case, including when the lists were left as they
                            // were.
                            RaisePropertyChanged("AddressNames");

                            // Each selection handler is called with null arguments only when its
                            // dropdown is closed, and skipped while it is open.
                            if (!IsPickupAddressesDropDownOpen)
                                View?.CbPickupAddresses_SelectionChanged(null, null);

                            if (!IsDeliveryAddressesDropDownOpen)
                                View?.CbDeliveryAddresses_SelectionChanged(null, null);

                            // Address defaults are applied only while Status1 is below 2, and here
                            // only after the selection handlers have run.
                            if (Status1 < 2)
                            {
                                await ApplyDefaultsToAddressFields();
                            }
                        });
                    }
                }
                catch (Exception E)
                {
                    // The same full exception text, with type, message and stack trace, goes to
                    // the log and to the dialog.
                    Logging.WriteLogLine("Exception thrown: " + E?.ToString());
                    Xceed.Wpf.Toolkit.MessageBox.Show("Error fetching Addresses\n" + E?.ToString(), "Error", System.Windows.MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// Same first phase as WhenAccountChanges_V3. The address part always fetches the account's
        /// summaries and details, even when the global book is used. It also always rebuilds and
        /// publishes the lists, and calls both selection handlers unconditionally after applying
        /// defaults.
        /// </summary>
        public async void WhenAccountChanges_V2()
        {
            if (!IsInDesignMode && Strings.IsNotNullOrWhiteSpace(SelectedAccount))
            {
                Account = SelectedAccount;
                await WhenSelectedAccountChanges(false);

                // Get the company full information for the found account.
                PrimaryCompany Company = await Azure.Client.RequestGetPrimaryCompanyByCustomerCode(SelectedAccount);
                if (Company != null)
                {
                    if (Customer != Company.Company.CompanyName)
                        Customer = Company.Company.CompanyName;

                    // We have a company - Find out what its CompanyName (Customer) at CompanyFullNames.Index
                    int I = 0;
                    foreach (string Key in CompanyFullNames.Keys)
                    {
                        if (Customer == Key)
                        {
                            if(View == null)
                            {
                                break;
                            }

                            Dispatcher.Invoke(() =>
                            {
                                View.cbCustomer.SelectedIndex = I;
                                View.ApplyDefaultChargesAlwaysApplied();
                            });

                             break;
                        }
                        I++;
                    }

                    // Same condition as in WhenAccountChanges_V3: whatever the comparison, only a
                    // non-blank trip value overwrites the field.
                    if (Strings.IsNullOrWhiteSpace(PickupCountry) ||
                        PickupCountry != CurrentTrip?.PickupAddressCountry ||
                        PickupCountry != Company.Company?.Country ||
                        PickupCountry != Company.BillingCompany?.Country)
                    {
                        if (CurrentTrip != null && Strings.IsNotNullOrWhiteSpace(CurrentTrip.PickupAddressCountry)) PickupCountry = CurrentTrip.PickupAddressCountry;
                    }

                    if (Strings.IsNullOrWhiteSpace(DeliveryCountry) || DeliveryCountry != CurrentTrip?.DeliveryAddressCountry
                        || DeliveryCountry != Company.Company?.Country
                        || DeliveryCountry != Company.BillingCompany?.Country)
                    {
                        if (CurrentTrip != null && Strings.IsNotNullOrWhiteSpace(CurrentTrip.DeliveryAddressCountry)) DeliveryCountry = CurrentTrip.DeliveryAddressCountry;
                    }

                    if (Strings.IsNullOrWhiteSpace(PickupProvState) ||
                        PickupProvState != CurrentTrip?.PickupAddressRegion ||
                        PickupProvState != Company.Company?.Region ||
                        PickupProvState != Company.BillingCompany?.Region)
                    {
                        if (CurrentTrip != null && Strings.IsNotNullOrWhiteSpace(CurrentTrip.PickupAddressRegion)) PickupProvState = CurrentTrip.PickupAddressRegion;
                    }

                    if (Strings.IsNullOrWhiteSpace(DeliveryProvState) ||
                        DeliveryProvState != CurrentTrip?.DeliveryAddressRegion ||
                        DeliveryProvState != Company.Company?.Region ||
                        DeliveryProvState != Company.BillingCompany?.Region)
                    {
                        if (CurrentTrip != null && Strings.IsNotNullOrWhiteSpace(CurrentTrip.DeliveryAddressRegion)) DeliveryProvState = CurrentTrip.DeliveryAddressRegion;
                    }
                }

                try
                {
                    if (!String.IsNullOrEmpty(SelectedAccount))
                    {
                        // The summary list is fetched before switching to the dispatcher, while
                        // the details are fetched inside the UI-thread lambda.
                        CompanySummaryList Csl = await GetCompanySummaryForAccountId(Account);

                        await Dispatcher.Invoke(async () =>
                        {
                            List<CompanyByAccountSummary> Addrs = new List<CompanyByAccountSummary>();
                            List<string> Names = new List<string>();
                            SortedDictionary<string, CompanyByAccountSummary> Sd = new SortedDictionary<string, CompanyByAccountSummary>();

                            CompanyDetailList Details = await GetCompanyDetailListForAccountId(Account);
                            // Rebuilt on every call, so entries from a previous account do not
                            // carry over.
                            DetailedAddresses = new Dictionary<string, CompanyDetail>();
                            foreach (CompanyDetail Detail in Details)
                            {
                                if (Strings.IsNotNullOrWhiteSpace(Detail.Company.CompanyName) && !DetailedAddresses.ContainsKey(Detail.Company.CompanyName.ToLower())) DetailedAddresses.Add(Detail.Company.CompanyName.ToLower(), Detail);
                            }

                            foreach (CompanyByAccountSummary Cs in Csl)
                            {
                                if (DoesCustomerCompaniesDetailedContainCompanySummaryListItem(Details, Cs))
                                {
                                    if (Strings.IsNotNullOrWhiteSpace(Cs.CompanyName) && !Sd.ContainsKey(Cs.CompanyName.ToLower())) Sd.Add(Cs.CompanyName.ToLower(), Cs);
                                }
                            }

                            foreach (CompanyDetail detail in Details)
                            {
                                CompanyByAccountSummary cbas = new CompanyByAccountSummary()
                                {
                                    AddressLine1 = detail.Address.AddressLine1,
                                    AddressLine2 = detail.Address.AddressLine2,
                                    City = detail.Address.City,
                                    CompanyName = detail.Address.CompanyName,
                                    CountryCode = detail.Address.CountryCode,
                                    CustomerCode = detail.Address.CompanyNumber,
                                    DisplayCompanyName = detail.Address.CompanyName,
                                    Enabled = detail.Company.Enabled,
                                    Found = false,
                                    LocationBarcode = detail.Address.LocationBarcode,
                                    PostalCode = detail.Address.PostalCode,
                                    Region = detail.Address.Region,
                                    Suite = detail.Address.Suite,
                                };

                                if (Strings.IsNotNullOrWhiteSpace(cbas.CompanyName) && !Sd.ContainsKey(cbas.CompanyName.ToLower())) Sd.Add(cbas.CompanyName.ToLower(), cbas);
                            }

                            // In global mode the account entries just merged are discarded here,
                            // although both server calls above have already run.
                            Sd = ChooseAddressBook(Sd);

                            {

                                // This block has no condition, unlike WhenAccountChanges_V3, so
                                // Addresses and AddressNames are replaced on every call.
                                foreach (string Key in Sd.Keys)
                                {
                                    lock (Addrs)
                                    {
                                        Addrs.Add(Sd[Key]);
                                    }
                                    lock (Names)
                                    {
                                        Names.Add(Sd[Key].CompanyName);
                                    }
                                }
                            }

                            Addresses = Addrs;

                            AddressNames = Names;

                            // Blank first entry for the dropdowns, so AddressNames[i + 1] names
                            // Addresses[i].
                            AddressNames.Insert(0, String.Empty);
                            RaisePropertyChanged("AddressNames");

                             // Defaults are applied before the selection handlers here, the
                             // reverse of WhenAccountChanges_V3.
                             if (Status1 < 2)
                            {
                                await ApplyDefaultsToAddressFields();
                            }

                            // Called even while a dropdown is open.
                            View?.CbPickupAddresses_SelectionChanged(null, null);
                            View?.CbDeliveryAddresses_SelectionChanged(null, null);
                        });
                    }
                }
                catch (Exception E)
                {
                    Logging.WriteLogLine("Exception thrown: " + E?.ToString());
                    Xceed.Wpf.Toolkit.MessageBox.Show("Error fetching Addresses\n" + E?.ToString(), "Error", System.Windows.MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// Calls the Azure client directly instead of the fetch helpers and checks both results for
        /// null. It merges detail records only when exactly one summary matched, builds the lists
        /// before switching to the dispatcher, and fills blank country and region fields from a
        /// three-step fallback.
        /// </summary>
        public async void WhenAccountChanges_V1()
        {
            if (!IsInDesignMode && Strings.IsNotNullOrWhiteSpace(SelectedAccount))
            {
                Account = SelectedAccount;
                await WhenSelectedAccountChanges(false);

                // Get the company full information for the found account.
                PrimaryCompany Company = await Azure.Client.RequestGetPrimaryCompanyByCustomerCode(SelectedAccount);
                if (Company != null)
                {
                    if (Customer != Company.Company.CompanyName)
                        Customer = Company.Company.CompanyName;

                    // We have a company - Find out what its CompanyName (Customer) at CompanyFullNames.Index
                    int I = 0;
                    foreach (string Key in CompanyFullNames.Keys)
                    {
                        if (Customer == Key) 
                        {
                            if (View == null)
                            {
                                break;
                            }

                            // Only selects the customer; no default charges are applied in this
                            // variant.
                            Dispatcher.Invoke(() => 
                            {
                                View.cbCustomer.SelectedIndex = I;
                            });

                            break;
                        }
                        I++;
                    }

                    // Only a blank field is filled: from the trip first, else from the company,
                    // else from the billing company. With no trip and a blank company country, for
                    // example, the billing company's country is used.
                    if (Strings.IsNullOrWhiteSpace(PickupCountry))
                    {
                        if (CurrentTrip != null && Strings.IsNotNullOrWhiteSpace(CurrentTrip.PickupAddressCountry)) PickupCountry = CurrentTrip.PickupAddressCountry;
                        else if (Strings.IsNotNullOrWhiteSpace(Company.Company.Country)) PickupCountry = Company.Company.Country;
                        else if (Strings.IsNotNullOrWhiteSpace(Company.BillingCompany.Country)) PickupCountry = Company.BillingCompany.Country;
                    }

                    if (Strings.IsNullOrWhiteSpace(DeliveryCountry))
                    {
                        if (CurrentTrip != null && Strings.IsNotNullOrWhiteSpace(CurrentTrip.DeliveryAddressCountry)) DeliveryCountry = CurrentTrip.DeliveryAddressCountry;
                        else if (Strings.IsNotNullOrWhiteSpace(Company.Company.Country)) DeliveryCountry = Company.Company.Country;
                        else if (Strings.IsNotNullOrWhiteSpace(Company.BillingCompany.Country)) DeliveryCountry = Company.BillingCompany.Country;
                    }

                    // Regions follow the same trip, company, billing-company order as the
                    // countries.
                    if (Strings.IsNullOrWhiteSpace(PickupProvState))
                    {
                        if (CurrentTrip != null && Strings.IsNotNullOrWhiteSpace(CurrentTrip.PickupAddressRegion)) PickupProvState = CurrentTrip.PickupAddressRegion;
                        else if (Strings.IsNotNullOrWhiteSpace(Company.Company.Region)) PickupProvState = Company.Company.Region;
                        else if (Strings.IsNotNullOrWhiteSpace(Company.BillingCompany.Region)) PickupProvState = Company.BillingCompany.Region;
                    }

                    if (Strings.IsNullOrWhiteSpace(DeliveryProvState))
                    {
                        if (CurrentTrip != null && Strings.IsNotNullOrWhiteSpace(CurrentTrip.DeliveryAddressRegion)) DeliveryProvState = CurrentTrip.DeliveryAddressRegion;
                        else if (Strings.IsNotNullOrWhiteSpace(Company.Company.Region)) DeliveryProvState = Company.Company.Region;
                        else if (Strings.IsNotNullOrWhiteSpace(Company.BillingCompany.Region)) DeliveryProvState = Company.BillingCompany.Region;
                    }
                }

                try
                {
                    if (!String.IsNullOrEmpty(SelectedAccount))
                    {
                        // A null summary list skips the whole address update, leaving Addresses,
                        // AddressNames and DetailedAddresses unchanged.
                        CompanySummaryList Csl = await Azure.Client.RequestGetCustomerCompaniesSummary(Account);
                         if (Csl != null)
                        {
                            List<CompanyByAccountSummary> Addrs = new List<CompanyByAccountSummary>();
                            List<string> Names = new List<string>();
                            SortedDictionary<string, CompanyByAccountSummary> Sd = new SortedDictionary<string, CompanyByAccountSummary>();

                            CompanyDetailList Details = await Azure.Client.RequestGetCustomerCompaniesDetailed(Account);
                            // When the details are null, DetailedAddresses keeps its previous
                            // dictionary.
                            if (Details != null)
                            {
                                DetailedAddresses = new Dictionary<string, CompanyDetail>();
                                foreach (CompanyDetail Detail in Details)
                                {
                                    if (Strings.IsNotNullOrWhiteSpace(Detail.Company.CompanyName) && !DetailedAddresses.ContainsKey(Detail.Company.CompanyName.ToLower())) DetailedAddresses.Add(Detail.Company.CompanyName.ToLower(), Detail);
                                }
                            }

                            foreach (CompanyByAccountSummary Cs in Csl)
                            {
                                if (DoesCustomerCompaniesDetailedContainCompanySummaryListItem(Details, Cs))
                                {
                                    if (Strings.IsNotNullOrWhiteSpace(Cs.CompanyName) && !Sd.ContainsKey(Cs.CompanyName.ToLower())) Sd.Add(Cs.CompanyName.ToLower(), Cs);
                                }
                            }

                            // Detail records are merged only when exactly one summary matched;
                            // with zero or several matches Sd holds the matched summaries alone.
                            // One match is filled out with every named detail address, while three
                            // matches keep just those three.
                            if (Sd.Keys.Count == 1 && Details != null)
                            {
                                foreach (CompanyDetail Detail in Details)
                                {
                                    Protocol.Data.Company Co = Detail.Company;
                                    CompanyAddress A = Detail.Address;

                                    // CompanyId is copied here, unlike the detail-built entries in
                                    // the other two variants, which leave it unset.
                                    CompanyByAccountSummary Cbas = new CompanyByAccountSummary()
                                    {
                                        Found = false,
                                        CompanyId = Co.CompanyId,
                                        Enabled = Co.Enabled,
                                        AddressLine1 = A.AddressLine1,
                                        AddressLine2 = A.AddressLine2,
                                        City = A.City,
                                        CompanyName = A.CompanyName,
                                        CountryCode = A.CountryCode,
                                        CustomerCode = A.CompanyNumber,
                                        DisplayCompanyName = A.CompanyName,
                                        LocationBarcode = A.LocationBarcode,
                                        PostalCode = A.PostalCode,
                                        Region = A.Region,
                                        Suite = A.Suite,
                                    };

                                    if (Strings.IsNotNullOrWhiteSpace(Cbas.CompanyName) && !Sd.ContainsKey(Cbas.CompanyName.ToLower())) Sd.Add(Cbas.CompanyName.ToLower(), Cbas);
                                }
                            }
                            Sd = ChooseAddressBook(Sd);

                            foreach (string Key in Sd.Keys)
                            {
                                lock (Addrs)
                                {
                                    Addrs.Add(Sd[Key]);
                                }
                                lock (Names)
                                {
                                    Names.Add(Sd[Key].CompanyName);
                                }
                            }

                            // Only the publishing step runs on the UI thread, and the lists are
                            // complete before it starts.
                            await Dispatcher.Invoke(async () =>
                            {
                                Addresses = Addrs;

                                AddressNames = Names;

                                AddressNames.Insert(0, String.Empty);
                                RaisePropertyChanged("AddressNames");

                                // Defaults are applied with no Status1 check, then both selection
                                // handlers run.
                                await ApplyDefaultsToAddressFields();

                                View?.CbPickupAddresses_SelectionChanged(null, null);
                                View?.CbDeliveryAddresses_SelectionChanged(null, null);
                            });
                        }
                    }
                }
                catch (Exception E)
                {
                    Logging.WriteLogLine("Exception thrown: " + E?.ToString());
                    Xceed.Wpf.Toolkit.MessageBox.Show("Error fetching Addresses\n" + E?.ToString(), "Error", System.Windows.MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// Picks the dictionary the address lists are built from. It returns the given one, or a
        /// new empty one when the argument is null, unless UseGlobalAddressBook is set. In that
        /// case the shared GlobalAddressesModel.GlobalAddresses instance itself is returned and the
        /// argument is ignored. The callers in this class only enumerate the result, so they leave
        /// the shared instance unchanged.
        /// </summary>
        private SortedDictionary<string, CompanyByAccountSummary> ChooseAddressBook(SortedDictionary<string, CompanyByAccountSummary> addressBook)
        {
            // A null argument yields an empty book, so in account mode callers can enumerate the
            // result without a null check.
            if (addressBook == null) addressBook = new SortedDictionary<string, CompanyByAccountSummary>();

            if (UseGlobalAddressBook)
            {
                // Logs the global entry count, which helps trace why a dropdown shows global
                // rather than account addresses.
                Logging.WriteLogLine($"Using GlobalAddressBook - GlobalAddress.Count: {GlobalAddressesModel.GlobalAddresses.Count}");

                // A reference to the shared dictionary, not a copy, so every call in global mode
                // reads the same instance.
                addressBook = GlobalAddressesModel.GlobalAddresses;
            }
            else Logging.WriteLogLine($"NOT using GlobalAddressBook");

            return addressBook;
        }


    }
 }

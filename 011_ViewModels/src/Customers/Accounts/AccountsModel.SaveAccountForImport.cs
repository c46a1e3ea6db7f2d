/*
 * Saves a customer account edited in the view model and returns any error messages as strings; an
 * empty list means the save went through. After validation it loads the existing primary company
 * by name, or starts a new one, and copies the Selected... form values onto four records: the main
 * company, its billing and shipping companies, and a reseller address. All of this is sent to the
 * Azure client in a single add-or-update request. When the global address book is active, the
 * shipping company is then added there, replaced by a delete and an add when its name changed, or
 * updated in place. The method then refreshes account names in the background, updates trip-entry
 * and local global addresses on the dispatcher thread, clears user details and updates default
 * charges.
 */
namespace ViewModels.Customers.Accounts
{
	using Protocol.Data;
	using AzureRemoteService;
	using System;
	using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
	using System.Windows.Threading;
    using Utils;
    using Utils.Windows;
    using XamlViewModel.Wpf;
    using Window = System.Windows.Window;

    public partial class AccountsModel : ViewModelBase
    {
        /// <summary>
        /// If validation reports any error, the list is returned at once and the server is never
        /// contacted. Otherwise the same list is returned, with one message appended if any step of
        /// the save throws. The controls dictionary is used only by Validate.
        /// </summary>
        public async Task<List<string>> SaveAccountDetailsForImport(Dictionary<string, Control> controls)
        {
            List<string> Errors = Validate(controls);
            if (Errors.Count == 0)
            {
                Logging.WriteLogLine($"Saving Account: {SelectedAccountName} ({SelectedAccountId})");
                try
                {
                    // These records start as blank instances so the property copies below always
                    // have a target, even for a new account. OriginalShippingCompany stays null
                    // unless an existing company is loaded, and that null later decides how the
                    // global address book entry is handled.
                    PrimaryCompany PrimaryCompany = null;

                    Protocol.Data.Company BillingCompany = new Protocol.Data.Company();
                    Protocol.Data.Company ShippingCompany = new Protocol.Data.Company();
                    Protocol.Data.Company OriginalShippingCompany = null;
                    CompanyAddress ResellerCompany = new CompanyAddress();

                    bool IsNew = false;
                    // An existing account is recognised by a non-blank SelectedAccountCompany
                    // name, but the server lookup below uses SelectedAccountName.
                    if (SelectedAccountCompany != null && Strings.IsNotNullOrWhiteSpace(SelectedAccountCompany.CompanyName))
                    {
                        // The request runs on a pool thread and is waited for synchronously, so
                        // PrimaryCompany is already set when the null check below runs.
                        Task.WaitAll(Task.Run(async () =>
                        {
                            PrimaryCompany = await Azure.Client.RequestGetPrimaryCompanyByCompanyName(SelectedAccountName);
                        }));
                        if (PrimaryCompany != null)
                        {
                            BillingCompany = PrimaryCompany.BillingCompany;
                            ShippingCompany = PrimaryCompany.ShippingCompany;
                            // This takes a separate copy of the loaded shipping company before the
                            // form values are written onto ShippingCompany. The copy keeps the old
                            // name for the rename check and for the local address update.
                            OriginalShippingCompany = BuildCompany(PrimaryCompany.ShippingCompany);
                            Task.WaitAll(Task.Run(async () =>
                            {
                                ResellerCompany = await Azure.Client.RequestGetResellerCustomerCompany(PrimaryCompany.CustomerCode);
                            }));
                        }
                        else
                        {
                            // When no company with that name is found, a fresh PrimaryCompany is
                            // used and its billing company adopted. ShippingCompany stays the
                            // blank instance created above, and IsNew stays false, so the address
                            // book step treats this account as an update.
                            PrimaryCompany = new PrimaryCompany();
                            BillingCompany = PrimaryCompany.BillingCompany;
                            ResellerCompany = new CompanyAddress();
                        }
                    }
                    else
                    {
                        // A new account takes its company number from SelectedAccountId, and its
                        // reseller address takes both name and number from the form.
                        IsNew = true;
                        PrimaryCompany = new PrimaryCompany
                        {
                            Company =
                            {
                                CompanyNumber = SelectedAccountId.Trim()
                            }
                        };
                        ResellerCompany = new CompanyAddress
                        {
                            CompanyName = SelectedAccountName.Trim(),
                            CompanyNumber = SelectedAccountId.Trim()
                        };
                    }
                    var Company = PrimaryCompany.Company;

                    var AccountId   = SelectedAccountId.Trim();
                    var Password    = LoginPassword;
                    // The login password, with trailing whitespace removed, becomes one
                    // time-limited token shared by the main, billing and shipping records and the
                    // request. PrimaryCompany.Password gets a separate token built from the fully
                    // trimmed password.
                    var PWord       = Encryption.ToTimeLimitedToken(Password.TrimEnd());

                    // BillingPeriod holds the index of the selected entry in
                    // SelectedAccountBillingPeriods, or -1 when nothing matches. For example, with
                    // periods Weekly and Monthly and Monthly selected, the loop stops at I = 1.
                    Company.BillingPeriod = -1;
                    for (short I = 0; I < SelectedAccountBillingPeriods.Count; I++)
                    {
                        if (SelectedAccountBillingPeriods[I] == SelectedAccountBillingPeriod)
                        {
                            Company.BillingPeriod = I;
                            break;
                        }
                    }
                    // Email invoicing is on only when the selected billing method equals the
                    // localized string resource for email.
                    Company.EmailInvoice = SelectedAccountBillingMethod == FindStringResource("AccountsBillingMethodEmail");
                    // The chained assignment writes the same invoice email to all five targets.
                    Company.EmailAddress1
                        = Company.InvoiceEmailAddresses
                        = BillingCompany.EmailAddress1
                        = ShippingCompany.EmailAddress1
                        = ResellerCompany.EmailAddress1
                        = SelectedAccountInvoiceEmail;
                    // The credit limit is parsed with the current culture. For example, " 1500.50
                    // " is trimmed and becomes 1500.50, while empty or non-numeric text becomes
                    // 0.00.
                    Company.CreditLimit = decimal.TryParse(SelectedAccountCreditLimit.Trim(), out decimal Convert) ? Convert : 0.00M;

                    ResellerCompany.CompanyNumber = Company.CompanyNumber = AccountId;
                    ResellerCompany.CompanyName = Company.CompanyName = SelectedAccountName.Trim();
                    Company.UserName = LoginCode.Trim();
                    Company.Password = PWord;

                    Company.ContactName = SelectedAccountSalesRep.Trim();
                    // Company.Phone is assigned again further down from SelectedAccountPhone, and
                    // that later value is the one kept.
                    Company.Phone = SelectedAccountBillingAdminPhone.Trim();

                    Company.Suite = BillingCompany.Suite = SelectedAccountBillingSuite.Trim();
                    Company.AddressLine1 = BillingCompany.AddressLine1 = SelectedAccountBillingStreet.Trim();
                    Company.City = BillingCompany.City = SelectedAccountBillingCity.Trim();
                    Company.Region = BillingCompany.Region = SelectedAccountBillingProvState.Trim();
                    Company.PostalCode = BillingCompany.PostalCode = SelectedAccountBillingPostalZip.Trim();
                    Company.Country = BillingCompany.Country = SelectedAccountBillingCountry.Trim();

                    Company.Notes = SelectedAccountNotes.Trim();
                    // A null zone is stored as an empty string.
                    Company.ZoneName = SelectedAccountBillingZone?.Trim() ?? "";

                    ResellerCompany.Phone = Company.Phone = SelectedAccountPhone.Trim();
                    Company.Enabled = ResellerCompany.Enabled = BillingCompany.Enabled = ShippingCompany.Enabled = SelectedAccountIsEnabled;
                    ResellerCompany.Notes = SelectedAccountNotes.Trim();
                    // EmailAddress2 holds a "RequireReferenceField" marker rather than an address.
                    // The billing and shipping records are given the same marker below.
                    ResellerCompany.EmailAddress2 = Company.EmailAddress2 = SelectedAccountRequireReferenceField ? "RequireReferenceField" : "";

                    // Assigning the billing and shipping objects back to the primary company ties
                    // the edited records to it, including on the new-account path, where they are
                    // blank instances not taken from it.
                    PrimaryCompany.BillingCompany = BillingCompany;
                    PrimaryCompany.ShippingCompany = ShippingCompany;
                    PrimaryCompany.CustomerCode = SelectedAccountId.Trim();
                    PrimaryCompany.LoginCode = SelectedAccountId.Trim();
                    PrimaryCompany.UserName = LoginCode.Trim();
                    PrimaryCompany.Password = Encryption.ToTimeLimitedToken(LoginPassword.Trim());

                    BillingCompany.EmailAddress2 = SelectedAccountRequireReferenceField ? "RequireReferenceField" : "";
                    BillingCompany.CompanyNumber = AccountId;
                    BillingCompany.CompanyName = SelectedAccountBillingCompanyName.Trim();
                    BillingCompany.UserName = SelectedAccountBillingAdminName.Trim();
                    BillingCompany.Password = PWord;
                    BillingCompany.Phone = SelectedAccountBillingAdminPhone.Trim();
                    // The reseller address copies the billing address, not the shipping one.
                    BillingCompany.Suite = ResellerCompany.Suite = SelectedAccountBillingSuite.Trim();
                    BillingCompany.AddressLine1 = ResellerCompany.AddressLine1 = SelectedAccountBillingStreet.Trim();
                    BillingCompany.City = ResellerCompany.City = SelectedAccountBillingCity.Trim();
                    BillingCompany.Region = ResellerCompany.Region = SelectedAccountBillingProvState.Trim();
                    BillingCompany.PostalCode = ResellerCompany.PostalCode = SelectedAccountBillingPostalZip.Trim();
                    BillingCompany.Country = ResellerCompany.Country = SelectedAccountBillingCountry.Trim();
                    BillingCompany.Notes = SelectedAccountBillingNotes.Trim();
                    BillingCompany.ZoneName = SelectedAccountBillingZone?.Trim() ?? "";
                    BillingCompany.EmailAddress2 = SelectedAccountRequireReferenceField ? "RequireReferenceField" : "";

                    // Shipping fields come from their own form properties. Only the account id and
                    // the password token are shared with the billing record.
                    ShippingCompany.CompanyNumber = AccountId;
                    ShippingCompany.CompanyName = ShippingAccountCompanyName.Trim();
                    ShippingCompany.UserName = ShippingAccountUserName.Trim();
                    ShippingCompany.Password = PWord;
                    ShippingCompany.Phone = SelectedAccountShippingAdminPhone.Trim();
                    ShippingCompany.Suite = SelectedAccountShippingSuite.Trim();
                    ShippingCompany.AddressLine1 = SelectedAccountShippingStreet.Trim();
                    ShippingCompany.City = SelectedAccountShippingCity.Trim();
                    ShippingCompany.Region = SelectedAccountShippingProvState.Trim();
                    ShippingCompany.PostalCode = SelectedAccountShippingPostalZip.Trim();
                    ShippingCompany.Country = SelectedAccountShippingCountry.Trim();
                    ShippingCompany.Notes = SelectedAccountShippingAddressNotes.Trim();
                    ShippingCompany.ZoneName = SelectedAccountShippingZone?.Trim() ?? "";
                    ShippingCompany.EmailAddress2 = SelectedAccountRequireReferenceField ? "RequireReferenceField" : "";

                    // One request carries the main, billing and shipping records. CustomerCode is
                    // the trimmed account id, read back through BillingCompany.CompanyNumber.
                    Protocol.Data.AddUpdatePrimaryCompany UpdatePrimaryCompany = new Protocol.Data.AddUpdatePrimaryCompany(PROGRAM)
                    {
                        Company = Company,
                        BillingCompany = BillingCompany,
                        ShippingCompany = ShippingCompany,
                        CustomerCode = BillingCompany.CompanyNumber.Trim(),
                        SuggestedLoginCode = LoginCode.Trim(),
                        UserName = LoginUserName.Trim(),
                        Password = PWord,
                        LoginEnabled = LoginUserEnabled
                    };
                    // The response is only logged; the steps below run whatever it contains.
                    var Response = await Azure.Client.RequestAddUpdatePrimaryCompany(UpdatePrimaryCompany);
                    Logging.WriteLogLine($"Response: {Response}");
                    // Only the shipping company is written to the global address book, under
                    // GlobalAddressBookId.
                    if (IsGlobalAddressBookActive)
                    {
                        if (IsNew)
                        {
                            Logging.WriteLogLine("Adding new address to GlobalAddressBook: " + ShippingCompany.CompanyName);
                            Protocol.Data.AddCustomerCompany Acc = new Protocol.Data.AddCustomerCompany("AccountsModel")
                            {
                                Company = ShippingCompany,
                                CustomerCode = GlobalAddressBookId
                            };
                            await Azure.Client.RequestAddCustomerCompany(Acc);
                        }
                        else
                        {
                            Logging.WriteLogLine("Updating address to GlobalAddressBook: " + ShippingCompany.CompanyName);
                            // The comparison is ordinal, so a change of case alone counts as a
                            // rename. For example, going from Acme to ACME deletes the old entry
                            // and adds a new one.
                            if (OriginalShippingCompany != null && string.Compare(OriginalShippingCompany.CompanyName, ShippingCompany.CompanyName, StringComparison.Ordinal) != 0)
                            {
                                Logging.WriteLogLine($"Changing name from {OriginalShippingCompany.CompanyName} to {ShippingCompany.CompanyName}");
                                Protocol.Data.DeleteCustomerCompany Dcc = new Protocol.Data.DeleteCustomerCompany("AccountsModel")
                                {
                                    Company = OriginalShippingCompany,
                                    CustomerCode = GlobalAddressBookId
                                };
                                bool result = await Azure.Client.RequestDeleteCustomerCompany(Dcc);
                                Protocol.Data.AddCustomerCompany Acc = new Protocol.Data.AddCustomerCompany("AccountsModel")
                                {
                                    Company = ShippingCompany,
                                    CustomerCode = GlobalAddressBookId
                                };
                                await Azure.Client.RequestAddCustomerCompany(Acc);
                            }
                            else
                            {
                                // This branch runs when the name is unchanged or there is no
                                // original copy, such as when the named company was not found on
                                // the server; the entry is updated in place.
                                Protocol.Data.UpdateCustomerCompany Ucc = new Protocol.Data.UpdateCustomerCompany("AccountsModel")
                                {
                                    Company = ShippingCompany,
                                    CustomerCode = GlobalAddressBookId
                                };
                                await Azure.Client.RequestUpdateCustomerCompany(Ucc);
                            }
                        }

                    }

                    // Don't care about the result
                    Task.Run(async () => { await GetAccountNamesAsync(); });

                    // Dispatcher.Invoke runs these UI-side updates on the dispatcher's thread and
                    // waits for them, so they finish before the default charges are updated.
                    Dispatcher.Invoke(() =>
                    {
                        // The account number is passed as the first argument, which
                        // UpdateTripEntryPagesWithNewAccounts names companyName.
                        UpdateTripEntryPagesWithNewAccounts(ResellerCompany.CompanyNumber, ResellerCompany);
                        if (!IsGlobalAddressBookActive)
                        {
                            // Without the address book, the main company is passed with no
                            // original. With it, the shipping company is passed together with its
                            // pre-edit copy.
                            UpdateLocalGlobalAddresses(Company.CompanyName, Company, null);
                        }
                        else
                        {
                            UpdateLocalGlobalAddresses(ShippingCompany.CompanyName, ShippingCompany, OriginalShippingCompany);
                        }
                        // The form is cleared only after every value has been copied into the
                        // records above.
                        ClearUserDetails();
                    });

                    await DoUpdateDefaultCharges(false);
                }
                catch (Exception E)
                {
                    // The full exception goes to the log, while only its message is returned to
                    // the caller.
                    Logging.WriteLogLine("Exception thrown when saving Account Details: " + E);
                    Errors.Add("Exception thrown when saving Account Details: " + E.Message);
                }
            }
            return Errors;
        }

        #region Debugging Stuff
        /// <summary>
        /// Writes every listed field of a company as one multi-line log entry; a null company
        /// writes nothing.
        /// </summary>
        private void DumpAddress(Protocol.Data.Company company)
        {
            if (company != null)
            {
                StringBuilder b = new StringBuilder();
                b.AppendLine("Dump of Company");
                b.Append("\tCompanyName: ").AppendLine(company.CompanyName);
                b.Append("\tSecondaryId: ").AppendLine(company.SecondaryId);
                b.Append("\tCompanyNumber: ").AppendLine(company.CompanyNumber);
                b.Append("\tLocationBarcode: ").AppendLine(company.LocationBarcode);
                b.Append("\tSuite: ").AppendLine(company.Suite);
                b.Append("\tAddressLine1: ").AppendLine(company.AddressLine1);
                b.Append("\tAddressLine2: ").AppendLine(company.AddressLine2);
                b.Append("\tCity: ").AppendLine(company.City);
                b.Append("\tRegion: ").AppendLine(company.Region);
                b.Append("\tCountry: ").AppendLine(company.Country);
                b.Append("\tPostalCode: ").AppendLine(company.PostalCode);
                b.Append("\tZone: ").AppendLine(company.ZoneName);
                b.Append("\tLatitude: ").AppendLine(company.Latitude.ToString());
                b.Append("\tLongitude: ").AppendLine(company.Longitude.ToString());
                b.Append("\tUserName: ").AppendLine(company.UserName);
                b.Append("\tPhone: ").AppendLine(company.Phone);
                b.Append("\tEmailAddress: ").AppendLine(company.EmailAddress);
                b.Append("\tNotes: ").AppendLine(company.Notes);
                Logging.WriteLogLine(b.ToString());
            }
        }
        #endregion Debugging Stuff

        /// <summary>
        /// Copies address, contact, zone, enabled and notes fields into a new Company, with Phone
        /// written to both Phone1 and Phone. Fields not listed, such as UserName and AddressLine2,
        /// are not copied, and a null argument throws.
        /// </summary>
        private static Protocol.Data.Company BuildCompany(Protocol.Data.CompanyBase ca) => new Protocol.Data.Company
        {
            Phone1 = ca.Phone,
            LocationBarcode = ca.LocationBarcode,
            Suite = ca.Suite,
            AddressLine1 = ca.AddressLine1,
            City = ca.City,
            Country = ca.Country,
            CompanyName = ca.CompanyName,
            PostalCode = ca.PostalCode,
            Region = ca.Region,
            ZoneName = ca.ZoneName,
            Phone = ca.Phone,
            EmailAddress = ca.EmailAddress,
            EmailAddress2 = ca.EmailAddress2,
            Enabled = ca.Enabled,
            Notes = ca.Notes
        };

        /// <summary>
        /// Passes both arguments unchanged to GlobalAddressesModel.AddUpdateCompany.
        /// </summary>
        private void UpdateTripEntryPagesWithNewAccounts(string companyName, Protocol.Data.CompanyAddress companyAddress)
		{
			GlobalAddressesModel.AddUpdateCompany(companyName, companyAddress);
		}
	}
}

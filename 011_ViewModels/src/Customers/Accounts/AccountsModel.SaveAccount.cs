/*
 * Validates the account form and, when it passes, builds a primary company record from the
 * selected-account properties and saves it through the remote service. The record has a main, a
 * billing and a shipping company, plus a reseller address. Existing accounts are fetched first and
 * edited in place; new ones start from empty objects. When the global address book is active, the
 * shipping company is mirrored there. The account-name list is then refreshed in the background,
 * trip entry pages and local addresses are updated on the UI thread, and default charges are
 * recalculated. Any exception is logged and its message is added to the returned error list.
 */
using Utils;
using SydeLor;
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Utils.Windows;
using System.Xml.Serialization;
using Protocol.Data;
using AzureRemoteService;

namespace ViewModels.Customers.Accounts
{
    public partial class AccountsModel : XamlViewModel.Wpf.ViewModelBase
    {
        /**********************************
         * View functions
         * ********************************/
        public async Task<List<string>> SaveAccountDetails(Dictionary<string, System.Windows.Controls.Control> controls)
        {
            // Validation runs before anything else; if it reports errors, nothing is fetched or
            // saved and that list is returned unchanged.
            var Errors = Validate(controls);
            if (Errors.Count == 0)
            {
                Utils.Windows.Logging.WriteLogLine("Saving Account: " + SelectedAccountName + " (" + SelectedAccountId + ")");

                try
                {
                    Company BillingCompany = new Company();
                    Company ShippingCompany = new Company();
                    // Stays null for new accounts and for accounts not found on the server; later
                    // steps use null to mean there is no earlier shipping name to compare against.
                    Company OriginalShippingCompany = null;
                    CompanyAddress ResellerCompany;

                    bool IsNew = false;
                    PrimaryCompany PrimaryCompany;
                    // An account is treated as existing only when a selected company has a
                    // non-blank name; otherwise IsNew is set and every object is created fresh.
                    if (SelectedAccountCompany != null && SelectedAccountCompany.CompanyName.IsNotNullOrWhiteSpace())
                    {
                        // When the name was edited, the lookup uses the name from before the edit,
                        // because that is the name the stored record still has.
                        if (this.SelectedAccountName == this.OriginalSelectedAccountName)
                            PrimaryCompany = await Azure.Client.RequestGetPrimaryCompanyByCompanyName(this.SelectedAccountName);
                        else
                            PrimaryCompany = await Azure.Client.RequestGetPrimaryCompanyByCompanyName(this.OriginalSelectedAccountName);

                        if (PrimaryCompany != null)
                        {
                            BillingCompany = PrimaryCompany.BillingCompany;
                            ShippingCompany = PrimaryCompany.ShippingCompany;
                            // Built from the fetched shipping company before the assignments below
                            // change it, so the old company name can be compared with the new one.
                            OriginalShippingCompany = BuildCompany(PrimaryCompany.ShippingCompany);
                            ResellerCompany = await Azure.Client.RequestGetResellerCustomerCompany(PrimaryCompany.CustomerCode);
                        }
                        else
                        {
                            // Nothing was found under that name, so a blank record is used;
                            // ShippingCompany keeps the new Company created above and
                            // OriginalShippingCompany stays null.
                            PrimaryCompany = new PrimaryCompany();
                            BillingCompany = PrimaryCompany.BillingCompany;
                            ResellerCompany = new CompanyAddress();
                        }
                    }
                    else
                    {
                        IsNew = true;
                        // New account: only the main company's number is seeded here; the billing
                        // and shipping companies remain the fresh objects created at the top.
                        PrimaryCompany = new PrimaryCompany() { Company = { CompanyNumber = this.SelectedAccountId.Trim() } };
                        ResellerCompany = new CompanyAddress() { CompanyName = this.SelectedAccountName.Trim(), CompanyNumber = this.SelectedAccountId.Trim() };
                    }

                    // The main company record that most of the following assignments fill in.
                    Company Company = PrimaryCompany.Company;

                    var AccountId = this.SelectedAccountId.Trim();

                    // Trailing spaces are removed before the password becomes a time-limited
                    // token, and the same token is reused for the main, billing and shipping
                    // companies and for the request.
                    var Password = this.OnGetPassword().Item1;
                    var PWord = Password.TrimEnd().ToTimeLimitedToken();

                    // Stores the index of the selected period in the list, or -1 if there is no
                    // match; for example, with periods [Weekly, Monthly] and Monthly selected, the
                    // value is 1.
                    Company.BillingPeriod = -1;
                    for (short I = 0; I < this.SelectedAccountBillingPeriods.Count; I++)
                        if (this.SelectedAccountBillingPeriods[I] == this.SelectedAccountBillingPeriod)
                        {
                            Company.BillingPeriod = I;
                            break;
                        }

                    // True only when the chosen billing method equals the localized email-billing
                    // resource string.
                    Company.EmailInvoice = this.SelectedAccountBillingMethod == FindStringResource("AccountsBillingMethodEmail");
                    Company.EmailAddress1 = this.SelectedAccountInvoiceEmail;
                    Company.InvoiceEmailAddresses = this.SelectedAccountInvoiceEmail;
                    BillingCompany.EmailAddress1 = this.SelectedAccountInvoiceEmail;
                    ShippingCompany.EmailAddress1 = this.SelectedAccountInvoiceEmail;
                    ResellerCompany.EmailAddress1 = this.SelectedAccountInvoiceEmail;

                    Decimal Convert;
                    // Text that does not parse, such as a blank or "abc", becomes 0 instead of an
                    // error; "1500.50" becomes 1500.50.
                    Company.CreditLimit = Decimal.TryParse(this.SelectedAccountCreditLimit.Trim(), out Convert) ? Convert : 0;

                    Company.CompanyNumber = ResellerCompany.CompanyNumber = AccountId;
                    Company.CompanyName = ResellerCompany.CompanyName = this.SelectedAccountName.Trim();
                    Company.UserName = this.LoginCode.Trim();
                    Company.Password = PWord;
                    Company.ContactName = this.SelectedAccountSalesRep.Trim();
                    // Phone is assigned again below from SelectedAccountPhone, so that later value
                    // is the one that gets sent.
                    Company.Phone = this.SelectedAccountBillingAdminPhone.Trim();
                    Company.Suite = BillingCompany.Suite = this.SelectedAccountBillingSuite.Trim();
                    Company.AddressLine1 = BillingCompany.AddressLine1 = this.SelectedAccountBillingStreet.Trim();
                    Company.City = BillingCompany.City = this.SelectedAccountBillingCity.Trim();
                    Company.Region = BillingCompany.Region = this.SelectedAccountBillingProvState.Trim();
                    Company.PostalCode = BillingCompany.PostalCode = this.SelectedAccountBillingPostalZip.Trim();
                    Company.Country = BillingCompany.Country = this.SelectedAccountBillingCountry.Trim();
                    Company.Notes = this.SelectedAccountNotes.Trim();
                    Company.ZoneName = this.SelectedAccountBillingZone?.Trim() ?? "";
                    Company.Phone = ResellerCompany.Phone = this.SelectedAccountPhone.Trim();
                    Company.Enabled = ResellerCompany.Enabled = BillingCompany.Enabled = ShippingCompany.Enabled = this.SelectedAccountIsEnabled;
                    ResellerCompany.Notes = this.SelectedAccountNotes.Trim();
                    // EmailAddress2 holds the marker "RequireReferenceField" when the flag is set
                    // and an empty string otherwise; the billing and shipping companies get the
                    // same value.
                    Company.EmailAddress2 = ResellerCompany.EmailAddress2 = this.SelectedAccountRequireReferenceField ? "RequireReferenceField" : "";

                    // The billing and shipping objects are reattached because, for new or unfound
                    // accounts, they are separate instances rather than the ones inside
                    // PrimaryCompany.
                    PrimaryCompany.BillingCompany = BillingCompany;
                    PrimaryCompany.ShippingCompany = ShippingCompany;
                    PrimaryCompany.CustomerCode = this.SelectedAccountId.Trim();
                    PrimaryCompany.LoginCode = this.SelectedAccountId.Trim();
                    PrimaryCompany.UserName = this.LoginCode.Trim();
                    // This password comes from LoginPassword, unlike PWord, which comes from
                    // OnGetPassword.
                    PrimaryCompany.Password = this.LoginPassword.Trim().ToTimeLimitedToken();

                    BillingCompany.EmailAddress2 = this.SelectedAccountRequireReferenceField ? "RequireReferenceField" : "";
                    BillingCompany.CompanyNumber = AccountId;
                    BillingCompany.CompanyName = this.SelectedAccountBillingCompanyName.Trim();
                    BillingCompany.UserName = this.SelectedAccountBillingAdminName.Trim();
                    BillingCompany.Password = PWord;
                    BillingCompany.Phone = this.SelectedAccountBillingAdminPhone.Trim();
                    // The reseller address takes the billing address fields, not the shipping
                    // ones.
                    BillingCompany.Suite = ResellerCompany.Suite = this.SelectedAccountBillingSuite.Trim();
                    BillingCompany.AddressLine1 = ResellerCompany.AddressLine1 = this.SelectedAccountBillingStreet.Trim();
                    BillingCompany.City = ResellerCompany.City = this.SelectedAccountBillingCity.Trim();
                    BillingCompany.Region = ResellerCompany.Region = this.SelectedAccountBillingProvState.Trim();
                    BillingCompany.PostalCode = ResellerCompany.PostalCode = this.SelectedAccountBillingPostalZip.Trim();
                    BillingCompany.Country = ResellerCompany.Country = this.SelectedAccountBillingCountry.Trim();
                    BillingCompany.Notes = this.SelectedAccountBillingNotes.Trim();
                    BillingCompany.ZoneName = this.SelectedAccountBillingZone?.Trim() ?? "";
                    BillingCompany.EmailAddress2 = this.SelectedAccountRequireReferenceField ? "RequireReferenceField" : "";

                    // Shipping details come from their own shipping properties; only the account
                    // number and the password token are shared with the other records.
                    ShippingCompany.CompanyNumber = AccountId;
                    ShippingCompany.CompanyName = this.ShippingAccountCompanyName.Trim();
                    ShippingCompany.UserName = this.ShippingAccountUserName.Trim();
                    ShippingCompany.Password = PWord;
                    ShippingCompany.Phone = this.SelectedAccountShippingAdminPhone.Trim();
                    ShippingCompany.Suite = this.SelectedAccountShippingSuite.Trim();
                    ShippingCompany.AddressLine1 = this.SelectedAccountShippingStreet.Trim();
                    ShippingCompany.City = this.SelectedAccountShippingCity.Trim();
                    ShippingCompany.Region = this.SelectedAccountShippingProvState.Trim();
                    ShippingCompany.PostalCode = this.SelectedAccountShippingPostalZip.Trim();
                    ShippingCompany.Country = this.SelectedAccountShippingCountry.Trim();
                    ShippingCompany.Notes = this.SelectedAccountShippingAddressNotes.Trim();
                    ShippingCompany.ZoneName = this.SelectedAccountShippingZone?.Trim() ?? "";
                    ShippingCompany.EmailAddress2 = this.SelectedAccountRequireReferenceField ? "RequireReferenceField" : "";

                    // CustomerCode comes from BillingCompany.CompanyNumber, which was set to the
                    // trimmed AccountId above.
                    var UpdatePrimaryCompany = new AddUpdatePrimaryCompany(PROGRAM)
                    {
                        Company = Company,
                        BillingCompany = BillingCompany,
                        ShippingCompany = ShippingCompany,
                        CustomerCode = BillingCompany.CompanyNumber.Trim(),
                        SuggestedLoginCode = this.LoginCode.Trim(),
                        UserName = this.LoginUserName.Trim(),
                        Password = PWord,
                        LoginEnabled = this.LoginUserEnabled
                    };

                    Utils.Windows.Logging.WriteLogLine("CustomerCode: " + UpdatePrimaryCompany.CustomerCode);
                    Utils.Windows.Logging.WriteLogLine("SuggestedLoginCode: " + UpdatePrimaryCompany.SuggestedLoginCode);
                    Utils.Windows.Logging.WriteLogLine("UserName: " + UpdatePrimaryCompany.UserName);
                    // The password is written as a fixed mask so the token never reaches the log.
                    Utils.Windows.Logging.WriteLogLine("Password: ********");
                    Utils.Windows.Logging.WriteLogLine($"LoginEnabled: {UpdatePrimaryCompany.LoginEnabled}");

                    // Each company in the request is logged before sending.
                    DumpAddress(UpdatePrimaryCompany.Company);
                    DumpAddress(UpdatePrimaryCompany.BillingCompany);
                    DumpAddress(UpdatePrimaryCompany.ShippingCompany);

                    // The response is only logged; the following steps run whatever it contains.
                    var Response = await Azure.Client.RequestAddUpdatePrimaryCompany(UpdatePrimaryCompany);
                    Utils.Windows.Logging.WriteLogLine("Response: " + Response);

                    // The shipping company is stored in the global address book under
                    // GlobalAddressBookId, keyed by its company name.
                    if (IsGlobalAddressBookActive)
                    {
                        if (IsNew)
                        {
                            Utils.Windows.Logging.WriteLogLine("Adding new address to GlobalAddressBook: " + ShippingCompany.CompanyName);
                            var Acc = new AddCustomerCompany("AccountsModel")
                            {
                                Company = ShippingCompany,
                                CustomerCode = this.GlobalAddressBookId
                            };
                            await Azure.Client.RequestAddCustomerCompany(Acc);
                        }
                        else
                        {
                            Utils.Windows.Logging.WriteLogLine("Updating address to GlobalAddressBook: " + ShippingCompany.CompanyName);

                            // if name changed
                            //   delete old company name
                            //   create new address with new name
                            if (OriginalShippingCompany != null && OriginalShippingCompany.CompanyName != ShippingCompany.CompanyName)
                            {
                                Utils.Windows.Logging.WriteLogLine("Changing name from " + OriginalShippingCompany.CompanyName + " to " + ShippingCompany.CompanyName);

                                // The entry to remove is identified by the snapshot taken before
                                // the shipping fields were overwritten, so it still carries the
                                // old name.
                                var Dcc = new DeleteCustomerCompany("AccountsModel")
                                {
                                    Company = OriginalShippingCompany,
                                    CustomerCode = this.GlobalAddressBookId
                                };

                                var result = await Azure.Client.RequestDeleteCustomerCompany(Dcc);

                                var Acc = new AddCustomerCompany("AccountsModel")
                                {
                                    Company = ShippingCompany,
                                    CustomerCode = this.GlobalAddressBookId
                                };
                                await Azure.Client.RequestAddCustomerCompany(Acc);
                            }
                            else
                            {
                                // Reached when the name is unchanged or when there is no snapshot,
                                // so the entry is updated in place under its current name.
                                var Ucc = new UpdateCustomerCompany("AccountsModel")
                                {
                                    Company = ShippingCompany,
                                    CustomerCode = this.GlobalAddressBookId
                                };
                                await Azure.Client.RequestUpdateCustomerCompany(Ucc);
                            }
                        }
                    }

                    // Not awaited: the account-name list refreshes in the background while this
                    // method carries on.
                    System.Threading.Tasks.Task.Run(
                        async () =>
                        {
                            await this.GetAccountNamesAsync();
                        }
                    );

                    // Dispatcher.Invoke runs this block synchronously on the UI thread, because it
                    // updates pages and view state.
                    Dispatcher.Invoke(() =>
                    {
                        UpdateTripEntryPagesWithNewAccounts(ResellerCompany.CompanyNumber, ResellerCompany);

                        // Without the address book, local addresses are keyed by the main
                        // company's name and have no original; with it, the shipping company and
                        // its snapshot are passed so a rename can be applied.
                        if (!this.IsGlobalAddressBookActive)
                            UpdateLocalGlobalAddresses(Company.CompanyName, Company, null);
                        else
                            UpdateLocalGlobalAddresses(ShippingCompany.CompanyName, ShippingCompany, OriginalShippingCompany);

                        this.ClearUserDetails();
                    });

                    // Default charges are updated last, after the account has been saved and the
                    // UI refreshed.
                    await DoUpdateDefaultCharges(false);
                }
                catch (System.Exception E)
                {
                    // An exception from any step, including the remote calls, ends up here; steps
                    // that already finished are not undone, and the message is returned to the
                    // caller.
                    Logging.WriteLogLine("Exception thrown when saving Account Details: " + E);
                    Errors.Add(E.Message);
                }
            }

            // An empty list means validation passed and the save ran without an exception.
            return Errors;
        }
    }
}

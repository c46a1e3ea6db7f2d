/*
 * Loads a chosen customer account from the remote service into the view model's bound properties,
 * and resets those properties when the form is cleared. The two account-change handlers share the
 * InWhenSelectedAccountChanges flag to block re-entry. Each reads the account code from
 * DictCustomerNamesIds, fetches the primary and reseller company records, then copies them field
 * by field on the dispatcher thread. The Task version loads only after LoadingFromDoubleClick is
 * set and returns the shipping postal code; in its other branch it checks whether a typed name is
 * already taken. ClearAccountDetails, ClearUserDetails and ClearErrorConditions reset account
 * fields, login fields and control backgrounds, and GetDefaultChargesForAccount flags raw charges
 * that carry account defaults.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Media;
using Utils;
using ViewModels.GlobalData;
using ViewModels.Trips.TripEntry;
using static Utils.Windows.Logging;

namespace ViewModels.Customers.Accounts
{
    public partial class AccountsModel : XamlViewModel.Wpf.ViewModelBase
    {
        /// <summary>
        /// Returns the shipping postal code of the loaded account, or an empty string when nothing
        /// was loaded. That happens when a guard fails, the name is not in DictCustomerNamesIds,
        /// either record comes back null, or the fetch throws.
        /// </summary>
        public async Task<string> WhenSelectedAccountChangesTask_V1()
        {
            // Starts empty so every path that skips the load still returns a defined string.
            string pcode = string.Empty;
            // The load runs only outside the designer, after a double-click has set
            // LoadingFromDoubleClick, with a non-blank name, and when no other change is being
            // handled. If any of these fails, control falls to the duplicate-name check in the
            // else branch instead.
            if (!IsInDesignMode && LoadingFromDoubleClick && Strings.IsNotNullOrWhiteSpace(SelectedAccountName) && !InWhenSelectedAccountChanges)
            {
                // Set before any await, so a property change raised while the fetch is pending
                // sees the flag and takes the validation branch instead of starting a second load.
                InWhenSelectedAccountChanges = true;
                IsAccountIdLocked = true;
                try
                {
                    // Copies the name into a local because the assignments that follow raise
                    // property changes and could alter SelectedAccountName while the method still
                    // needs the original value.
                    var SelectedAccount = SelectedAccountName;
                    GetRawCharges();
                    if (!String.IsNullOrEmpty(SelectedAccount))
                    {
                        // Loaded stays false for the whole load and is set back to true only in
                        // the finally block.
                        Loaded = false;
                        if (DictCustomerNamesIds.ContainsKey(SelectedAccount) && !IsInDesignMode)
                        {
                            // Both the current and the original id get the same code, so later
                            // comparisons against the original treat the freshly loaded account as
                            // unchanged.
                            OriginalSelectedAccountId = SelectedAccountId = DictCustomerNamesIds[SelectedAccount].CustomerCode;
                            // Recording the original name lets the duplicate check skip this
                            // account's own name. For example, re-entering "Acme" while "Acme" is
                            // loaded is not flagged.
                            OriginalSelectedAccountName = SelectedAccountName = SelectedAccount;
                            try
                            {
                                // The reseller lookup below uses the CustomerCode returned here
                                // rather than SelectedAccountId, so the two requests must run in
                                // this order.
                                global::Protocol.Data.PrimaryCompany PrimaryCompany = await AzureRemoteService.Azure.Client.RequestGetPrimaryCompanyByCustomerCode(SelectedAccountId);
                                global::Protocol.Data.CompanyAddress ResellerCompany = await AzureRemoteService.Azure.Client.RequestGetResellerCustomerCompany(PrimaryCompany.CustomerCode);
                                if (PrimaryCompany != null && ResellerCompany != null)
                                {
                                    // The assignments run on the UI thread through the dispatcher,
                                    // and WhenAll is awaited until they finish, so pcode is filled in
                                    // before the method returns it.
                                    await System.Threading.Tasks.Task.WhenAll(new Task[]
                                    {
                                        Task.Run(()=>{ Dispatcher.Invoke(() =>
                                        {
                                            // The handler assigns the fields on the UI thread,
                                            // presumably because the setters raise change
                                            // notifications for bound controls and some branches
                                            // touch View controls directly.
                                            SelectedCompanyInternalId = PrimaryCompany.Company.CompanyId;
                                            var BillingPeriod = PrimaryCompany.Company.BillingPeriod;
                                            // Maps the numeric billing period to its display text
                                            // and guards both ends of the range. With three
                                            // periods, 0 to 2 pick an entry, while -1 or 3 give an
                                            // empty string.
                                            SelectedAccountBillingPeriod = BillingPeriod >= 0 && BillingPeriod < SelectedAccountBillingPeriods.Count
                                                ? SelectedAccountBillingPeriods[BillingPeriod]
                                                : "";
                                            // Index 1 is used for emailed invoices and index 0
                                            // otherwise, so SelectedAccountBillingMethods needs at
                                            // least two entries.
                                            SelectedAccountBillingMethod = PrimaryCompany.Company.EmailInvoice ? SelectedAccountBillingMethods[1] : SelectedAccountBillingMethods[0];
                                            SelectedAccountInvoiceEmail = PrimaryCompany.Company.InvoiceEmailAddresses;
                                            // "F2" always gives two decimals, so a limit of 1500
                                            // shows as "1500.00" (the decimal separator follows
                                            // the current culture).
                                            SelectedAccountCreditLimit = PrimaryCompany.Company.CreditLimit.ToString("F2");

                                            SelectedAccountIsEnabled = ResellerCompany.Enabled;
                                            SelectedAccountNotes = ResellerCompany.Notes;

                                            (string UserPassword, bool Ok) = PrimaryCompany.Password.FromTimeLimitedToken();
                                            // Setting CurrentLoginCode alongside LoginCode records
                                            // the loaded code as the baseline, and the error flag
                                            // is cleared because the value comes straight from the
                                            // server.
                                            LoginCode = CurrentLoginCode = PrimaryCompany.LoginCode;
                                            LoginCodeInError = false;
                                            LoginUserName = PrimaryCompany.UserName;
                                            LoginUserEnabled = PrimaryCompany.LoginEnabled;
                                            if (!Ok)
                                                UserPassword = "";
                                            OnSetPassword(UserPassword);
                                            LoginPassword = UserPassword;
                                            global::Protocol.Data.Company Co = PrimaryCompany.Company;
                                            SelectedAccountCompany = PrimaryCompany.BillingCompany;
                                            // Falls back to the company's user name only when the
                                            // account has no login code of its own. A non-blank
                                            // login code is kept.
                                            if (Strings.IsNullOrWhiteSpace(LoginCode) && Strings.IsNotNullOrWhiteSpace(Co.UserName))
                                            {
                                                LoginCode = Co.UserName;
                                            }
                                            SelectedAccountSalesRep = Co.ContactName;
                                            // This value is temporary:
                                            // SelectedAccountShippingProvState is assigned again
                                            // further down from the shipping company's region, and
                                            // that later value wins.
                                            SelectedAccountShippingProvState = Co.Region;
                                            SelectedAccountPhone = Co.Phone;
                                            WriteLogLine($"SelectedAccountAdminUserName: {LoginCode}");
                                            // The reference-field requirement is stored as the
                                            // marker text "RequireReferenceField" in
                                            // EmailAddress2. It turns on if any one of the four
                                            // records carries it; a single match among reseller,
                                            // company, billing or shipping is enough.
                                            if (ResellerCompany.EmailAddress2 == "RequireReferenceField" ||
                                                PrimaryCompany.Company.EmailAddress2 == "RequireReferenceField" ||
                                                PrimaryCompany.BillingCompany.EmailAddress2 == "RequireReferenceField" ||
                                                PrimaryCompany.ShippingCompany.EmailAddress2 == "RequireReferenceField")
                                                SelectedAccountRequireReferenceField = true;
                                            else
                                                SelectedAccountRequireReferenceField = false;
                                            var Bc = PrimaryCompany.BillingCompany;
                                            SelectedAccountBillingCompanyName = Bc.CompanyName;
                                            SelectedAccountBillingAdminName = Bc.UserName;
                                            SelectedAccountBillingAdminPhone = Bc.Phone;
                                            SelectedAccountBillingSuite = Bc.Suite;
                                            // Joins the two address lines with one space, so an
                                            // empty second line leaves a trailing space, e.g. "12
                                            // Main St ".
                                            SelectedAccountBillingStreet = $"{Bc.AddressLine1} {Bc.AddressLine2}";
                                            SelectedAccountBillingCity = Bc.City;
                                            SelectedAccountBillingPostalZip = Bc.PostalCode;
                                            if (Strings.IsNotNullOrWhiteSpace(Bc.Country))
                                                SelectedAccountBillingCountry = Bc.Country;
                                            else
                                            {
                                                // A blank country clears the property and also sets
                                                // the combo box index to -1, so the box shows no
                                                // selection instead of keeping the previous
                                                // account's country.
                                                SelectedAccountBillingCountry = string.Empty;
                                                if (View != null)
                                                    View.cbAccountBillingCountry.SelectedIndex = -1;
                                            }
                                            if (Strings.IsNotNullOrWhiteSpace(Bc.Region))
                                                SelectedAccountBillingProvState = Bc.Region;
                                            else
                                            {
                                                // Same reset as for the country, applied to the
                                                // billing province or state combo box.
                                                SelectedAccountBillingProvState = string.Empty;
                                                if (View != null)
                                                    View.cbAccountBillingProvState.SelectedIndex = -1;
                                            }
                                            SelectedAccountBillingZone = Bc.ZoneName;
                                            SelectedAccountBillingNotes = Bc.Notes;

                                            // The shipping block mirrors the billing block, and
                                            // its region here replaces the company region assigned
                                            // earlier.
                                            var Sc = PrimaryCompany.ShippingCompany;
                                            ShippingAccountCompanyName = Sc.CompanyName;
                                            ShippingAccountUserName = Sc.UserName;
                                            SelectedAccountShippingAdminPhone = Sc.Phone;
                                            if (Strings.IsNotNullOrWhiteSpace(Sc.Country))
                                                SelectedAccountShippingCountry = Sc.Country;
                                            else
                                            {
                                                SelectedAccountShippingCountry = string.Empty;
                                                if (View != null)
                                                    View.cbAccountShippingCountry.SelectedIndex = -1;
                                            }
                                            if (Strings.IsNotNullOrWhiteSpace(Sc.Region))
                                                SelectedAccountShippingProvState = Sc.Region;
                                            else
                                            {
                                                SelectedAccountShippingProvState = string.Empty;
                                                if (View != null)
                                                    View.cbAccountShippingProvState.SelectedIndex = -1;
                                            }
                                            SelectedAccountShippingCity = Sc.City;
                                            SelectedAccountShippingPostalZip = Sc.PostalCode;
                                            SelectedAccountShippingStreet = $"{Sc.AddressLine1} {Sc.AddressLine2}";
                                            SelectedAccountShippingSuite = Sc.Suite;
                                            SelectedAccountShippingAddressNotes = Sc.Notes;
                                            SelectedAccountShippingZone = Sc.ZoneName;

                                            // The shipping postal code is the method's result,
                                            // read after WhenAll has completed.
                                            pcode = SelectedAccountShippingPostalZip;
                                        });})
                                    });
                                }
                            }
                            catch (Exception E)
                            {
                                // A failed fetch is only logged. The finally block still resets
                                // the flags, and the method returns whatever pcode held.
                                WriteLogLine($"Exception thrown fetching Account: {E}");
                            }
                        }
                    }
                    else
                    {
                        // When the captured name is empty, the form is reset through the view's
                        // clear button handler and the three clear methods rather than loaded.
                        View?.BtnClear_Click(null, null);
                        ClearAccountDetails();
                        ClearUserDetails();
                        ClearErrorConditions();
                    }
                }
                finally
                {
                    // Runs even after an exception, so the re-entry flag cannot stay stuck.
                    // Clearing LoadingFromDoubleClick means the next call without a new
                    // double-click goes to the duplicate-name check.
                    InWhenSelectedAccountChanges = false;
                    Loaded = true;
                    LoadingFromDoubleClick = false;
                }
            }
            else
            {
                #region Account Name Is Unique
                // A name counts as a duplicate only if it exists and differs from the name loaded
                // last. With "Acme" loaded, typing "Beta" (an existing account) is flagged, while
                // typing "Acme" is not.
                if (DictCustomerNamesIds.ContainsKey(SelectedAccountName) && SelectedAccountName != OriginalSelectedAccountName)
                {
                    WriteLogLine($"'{SelectedAccountName}' already exists");
                    if (View != null)
                    {
                        // The highlight and tooltip text are applied on the UI thread because they
                        // change View controls directly.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            var Tooltip = FindStringResource("AccountsValidationAccountNameDuplicateTooltip");
                            View.tbAccountName.Background = Brushes.Yellow;
                            View.tbAccountName.ToolTip = Tooltip;
                        }));
                    }
                }
                else
                {
                    if (View != null)
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            // Resets the box only if it is yellow, so a background set by some
                            // other check is left alone.
                            if (View.tbAccountName.Background == Brushes.Yellow)
                            {
                                View.tbAccountName.Background = Brushes.White;
                                View.tbAccountName.ToolTip = string.Empty;
                            }
                        }));
                    }
                }
                #endregion
            }
            // Reached on every path. An empty string means no account was loaded in this call.
            return pcode;
        }
        /// <summary>
        /// Loads the selected account like the Task version, but without needing a double-click and
        /// without a result, so callers cannot await it or see its outcome. It also leaves
        /// OriginalSelectedAccountId unchanged and loads package redirects and overrides as part of
        /// the copy.
        /// </summary>
        public async void WhenSelectedAccountChanges_V1()
        {
            if (!IsInDesignMode && Strings.IsNotNullOrWhiteSpace(SelectedAccountName) && !InWhenSelectedAccountChanges)
            {
                // The same re-entry flag as the Task version, so the two handlers also block each
                // other while one is loading.
                InWhenSelectedAccountChanges = true;
                IsAccountIdLocked = true;
                try
                {
                    var SelectedAccount = SelectedAccountName;
                    GetRawCharges();
                    if (!String.IsNullOrEmpty(SelectedAccount))
                    {
                        Loaded = false;
                        if (DictCustomerNamesIds.ContainsKey(SelectedAccount) && !IsInDesignMode)
                        {
                            SelectedAccountId = DictCustomerNamesIds[SelectedAccount].CustomerCode;
                            OriginalSelectedAccountName = SelectedAccountName = SelectedAccount;
                            try
                            {
                                global::Protocol.Data.PrimaryCompany PrimaryCompany = await AzureRemoteService.Azure.Client.RequestGetPrimaryCompanyByCustomerCode(SelectedAccountId);
                                global::Protocol.Data.CompanyAddress ResellerCompany = await AzureRemoteService.Azure.Client.RequestGetResellerCustomerCompany(PrimaryCompany.CustomerCode);
                                if (PrimaryCompany != null && ResellerCompany != null)
                                {
                                    // The dispatcher runs the async lambda and returns its Task,
                                    // which is awaited so the method continues only after every
                                    // field, including the awaited redirects and overrides, has
                                    // been copied.
                                    await Dispatcher.Invoke(async () =>
                                    {
                                        SelectedCompanyInternalId = PrimaryCompany.Company.CompanyId;
                                        var BillingPeriod = PrimaryCompany.Company.BillingPeriod;
                                        // Only the upper bound is checked. With three periods, a
                                        // stored value of 3 or more shows "Unknown Billing Period"
                                        // instead of an empty string.
                                        SelectedAccountBillingPeriod = BillingPeriod >= SelectedAccountBillingPeriods.Count ? "Unknown Billing Period" : SelectedAccountBillingPeriods[BillingPeriod];
                                        SelectedAccountBillingMethod = PrimaryCompany.Company.EmailInvoice ? SelectedAccountBillingMethods[1] : SelectedAccountBillingMethods[0];
                                        SelectedAccountInvoiceEmail = PrimaryCompany.Company.InvoiceEmailAddresses;
                                        SelectedAccountCreditLimit = PrimaryCompany.Company.CreditLimit.ToString("F2");

                                        // Awaited between the billing fields and the remaining
                                        // fields, so work triggered by the assignments above may
                                        // see a partly loaded account while the redirects and
                                        // overrides are fetched.
                                        await GetPackageRedirectsAndOverrides();
                                        SelectedAccountIsEnabled = ResellerCompany.Enabled;
                                        SelectedAccountNotes = ResellerCompany.Notes;

                                        (string UserPassword, bool Ok) = PrimaryCompany.Password.FromTimeLimitedToken();
                                        LoginCode = CurrentLoginCode = PrimaryCompany.LoginCode;
                                        LoginCodeInError = false;
                                        LoginUserName = PrimaryCompany.UserName;
                                        LoginUserEnabled = PrimaryCompany.LoginEnabled;
                                        if (!Ok)
                                            UserPassword = "";
                                        OnSetPassword(UserPassword);
                                        LoginPassword = UserPassword;
                                        global::Protocol.Data.Company Co = PrimaryCompany.Company;
                                        SelectedAccountCompany = PrimaryCompany.BillingCompany;
                                        // Unlike the Task version, the company user name always
                                        // replaces the login code set two lines above, even when
                                        // that code was not blank.
                                        LoginCode = Co.UserName;
                                        SelectedAccountSalesRep = Co.ContactName;
                                        SelectedAccountShippingProvState = Co.Region;
                                        SelectedAccountPhone = Co.Phone;
                                        WriteLogLine($"SelectedAccountAdminUserName: {LoginCode}");
                                        if (ResellerCompany.EmailAddress2 == "RequireReferenceField" ||
                                            PrimaryCompany.Company.EmailAddress2 == "RequireReferenceField" ||
                                            PrimaryCompany.BillingCompany.EmailAddress2 == "RequireReferenceField" ||
                                            PrimaryCompany.ShippingCompany.EmailAddress2 == "RequireReferenceField")
                                            SelectedAccountRequireReferenceField = true;
                                        else
                                            SelectedAccountRequireReferenceField = false;
                                        var Bc = PrimaryCompany.BillingCompany;
                                        SelectedAccountBillingCompanyName = Bc.CompanyName;
                                        SelectedAccountBillingAdminName = Bc.UserName;
                                        SelectedAccountBillingAdminPhone = Bc.Phone;
                                        SelectedAccountBillingSuite = Bc.Suite;
                                        SelectedAccountBillingStreet = $"{Bc.AddressLine1} {Bc.AddressLine2}";
                                        SelectedAccountBillingCity = Bc.City;
                                        SelectedAccountBillingPostalZip = Bc.PostalCode;
                                        if (Strings.IsNotNullOrWhiteSpace(Bc.Country))
                                            SelectedAccountBillingCountry = Bc.Country;
                                        else
                                        {
                                            SelectedAccountBillingCountry = string.Empty;
                                            if (View != null)
                                                View.cbAccountBillingCountry.SelectedIndex = -1;
                                        }
                                        if (Strings.IsNotNullOrWhiteSpace(Bc.Region))
                                            SelectedAccountBillingProvState = Bc.Region;
                                        else
                                        {
                                            SelectedAccountBillingProvState = string.Empty;
                                            if (View != null)
                                                View.cbAccountBillingProvState.SelectedIndex = -1;
                                        }
                                        SelectedAccountBillingZone = Bc.ZoneName;
                                        SelectedAccountBillingNotes = Bc.Notes;

                                        var Sc = PrimaryCompany.ShippingCompany;
                                        ShippingAccountCompanyName = Sc.CompanyName;
                                        ShippingAccountUserName = Sc.UserName;
                                        SelectedAccountShippingAdminPhone = Sc.Phone;
                                        if (Strings.IsNotNullOrWhiteSpace(Sc.Country))
                                            SelectedAccountShippingCountry = Sc.Country;
                                        else
                                        {
                                            SelectedAccountShippingCountry = string.Empty;
                                            if (View != null)
                                                View.cbAccountShippingCountry.SelectedIndex = -1;
                                        }
                                        if (Strings.IsNotNullOrWhiteSpace(Sc.Region))
                                            SelectedAccountShippingProvState = Sc.Region;
                                        else
                                        {
                                            SelectedAccountShippingProvState = string.Empty;
                                            if (View != null)
                                                View.cbAccountShippingProvState.SelectedIndex = -1;
                                        }
                                        SelectedAccountShippingCity = Sc.City;
                                        SelectedAccountShippingPostalZip = Sc.PostalCode;
                                        SelectedAccountShippingStreet = $"{Sc.AddressLine1} {Sc.AddressLine2}";
                                        SelectedAccountShippingSuite = Sc.Suite;
                                        SelectedAccountShippingAddressNotes = Sc.Notes;
                                        SelectedAccountShippingZone = Sc.ZoneName;
                                    });
                                }
                            }
                            catch (Exception E)
                            {
                                WriteLogLine($"Exception thrown fetching Account: {E}");
                            }
                        }
                    }
                    else
                    {
                        View?.BtnClear_Click(null, null);
                        ClearAccountDetails();
                        ClearUserDetails();
                        ClearErrorConditions();
                    }
                }
                finally
                {
                    InWhenSelectedAccountChanges = false;
                    Loaded = true;
                    LoadingFromDoubleClick = false;
                }
            }
        }

        /// <summary>
        /// Finds the stored default charges for the selected account and sets the override and
        /// applied flags, plus the value, on each raw charge.
        /// </summary>
        internal void GetDefaultChargesForAccount()
        {
            // If the account has no entry, DefaultCharges keeps whatever list it already held, and
            // the matching below runs against that list.
            if (DictAccountIdDefaultCharges.ContainsKey(SelectedAccountId))
                DefaultCharges = DictAccountIdDefaultCharges[SelectedAccountId];
            foreach (var Dc in RawCharges)
            {
                // A default matches only when both its account id and its charge id agree. The
                // expected id comes from PriceTripHelper.MakeDefaultChargeId combining the account
                // with the raw charge's id, and the first match is used.
                var DefaultCharge = DefaultCharges.Where(D => D.AccountId == SelectedAccountId && D.ChargeId == PriceTripHelper.MakeDefaultChargeId(SelectedAccountId, Dc.ChargeId))
                                      .FirstOrDefault();
                if (DefaultCharge != null)
                {
                    // SortIndex carries the two flags. -3 sets both, -2 sets only the override, -1
                    // sets only the charge, and any other value clears both.
                    switch (DefaultCharge.SortIndex)
                    {
                        case -3:
                            Dc.IsOverrideApplied = true;
                            Dc.IsChargeApplied = true;
                            break;
                        case -2:
                            Dc.IsOverrideApplied = true;
                            Dc.IsChargeApplied = false;
                            break;
                        case -1:
                            Dc.IsOverrideApplied = false;
                            Dc.IsChargeApplied = true;
                            break;
                        default:
                            Dc.IsOverrideApplied = false;
                            Dc.IsChargeApplied = false;
                            break;
                    }
                    // The value is copied for every matching default, including one whose
                    // SortIndex clears both flags.
                    Dc.Value = DefaultCharge.Value;
                }
                else
                {
                    // A charge with no default has both flags cleared, and its Value is left as it
                    // was.
                    Dc.IsOverrideApplied = false;
                    Dc.IsChargeApplied = false;
                }
            }
            if (View != null)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    // The grid is refreshed once, after all charges are updated, on the UI thread.
                    View.UpdateGrid();
                }));
            }
        }

        /// <summary>
        /// Returns every account, address, package-override and discount property to its empty
        /// state, then rebuilds the raw charge list from the global charges.
        /// </summary>
        public void ClearAccountDetails()
        {
            WriteLogLine("Clearing Account Details");
            // Unlocking the account id lets a new account be entered after the clear.
            IsAccountIdLocked = false;
            // Uses -1 rather than 0 as the empty internal id.
            SelectedCompanyInternalId = -1;
            SelectedAccountId = string.Empty;
            OriginalSelectedAccountId = string.Empty;
            SelectedAccountName = string.Empty;
            OriginalSelectedAccountName = string.Empty;
            LoginUserName = string.Empty;
            SelectedAccountAdminPhone = string.Empty;
            SelectedAccountAdminUserCell = string.Empty;
            SelectedAccountAdminUserEmail = string.Empty;
            LoginUserEnabled = false;
            SelectedAccountAdminUserFirstName = string.Empty;
            LoginCode = string.Empty;
            SelectedAccountAdminUserLastName = string.Empty;
            LoginPassword = string.Empty;
            SelectedAccountAdminUserPhone = string.Empty;
            SelectedAccountBillingCity = string.Empty;
            SelectedAccountBillingCountry = string.Empty;
            SelectedAccountBillingCompanyName = string.Empty;
            SelectedAccountBillingAdminName = string.Empty;
            SelectedAccountBillingNotes = string.Empty;
            SelectedAccountBillingType = string.Empty;
            SelectedAccountBillingPostalZip = string.Empty;
            SelectedAccountBillingProvState = string.Empty;
            SelectedAccountBillingStreet = string.Empty;
            SelectedAccountBillingSuite = string.Empty;
            SelectedAccountBillingZone = string.Empty;
            SelectedAccountBillingAdminPhone = string.Empty;
            SelectedAccountInvoiceEmail = string.Empty;
            SelectedAccountInvoiceOverride = string.Empty;
            // Enabled is the default for a new account, so this flag is reset to true while the
            // others are blanked or set to false.
            SelectedAccountIsEnabled = true;
            SelectedAccountNotes = string.Empty;
            SelectedAccountOutstandingFormatted = string.Empty;
            SelectedAccountPhone = string.Empty;
            SelectedAccountRequireReferenceField = false;
            SelectedAccountSalesRep = string.Empty;
            SelectedAccountCreditLimit = string.Empty;
            SelectedAccountShippingAddressNotes = string.Empty;
            SelectedAccountShippingAdminPhone = string.Empty;
            SelectedAccountShippingCity = string.Empty;
            SelectedAccountShippingCountry = string.Empty;
            SelectedAccountShippingPostalZip = string.Empty;
            SelectedAccountShippingProvState = string.Empty;
            SelectedAccountShippingStreet = string.Empty;
            SelectedAccountShippingSuite = string.Empty;
            SelectedAccountShippingZone = string.Empty;
            // Set to null because it holds a company record, not text.
            SelectedAccountCompany = null;
            ShippingAccountCompanyName = string.Empty;
            ShippingAccountUserName = string.Empty;
            if (View != null)
            {
                // Clearing the backing strings alone would not clear the country combo boxes'
                // selection, so their indexes are set to -1 directly.
                View.cbAccountBillingCountry.SelectedIndex = -1;
                View.cbAccountShippingCountry.SelectedIndex = -1;
            }

            SelectedOverrideBasePackageType = string.Empty;
            SelectedOverrideNewPackageType = string.Empty;
            // Fresh collections are created instead of clearing the old ones.
            // DisplayPackageOverrides raises its change notice explicitly so bindings move to the
            // new instance.
            PackageOverrides = new ObservableCollection<global::Protocol.Data.OverridePackage>();
            DisplayPackageOverrides = new ObservableCollection<string>();
            RaisePropertyChanged("DisplayPackageOverrides");
            SelectedPackageOverride = null;
            SelectedPackageRedirect = null;
            SelectedDiscountServiceLevelName = string.Empty;
            SelectedDiscountPackageType = string.Empty;
            SelectedDiscountType = string.Empty;
            SelectedFromZone = string.Empty;
            SelectedToZone = string.Empty;
            AccountDiscounts = new List<global::Protocol.Data.RedirectPackage>();
            DisplayAccountDiscounts = new ObservableCollection<DisplayAccountDiscount>();

            if (View != null)
            {
                Dispatcher.Invoke(new Action(() => 
                {
                    // Setting ItemsSource to null first and then to the new collection makes each
                    // list rebind even if it was already bound.
                    View.LvOverrides.ItemsSource = null;
                    View.LvOverrides.ItemsSource = DisplayPackageOverrides;
                    View.LvDiscounts.ItemsSource = null;
                    View.LvDiscounts.ItemsSource = DisplayAccountDiscounts;
                    // The raw charges are rebuilt from GlobalDataModel.Charges on the UI thread,
                    // and the grid is refreshed after each charge is added, so n global charges
                    // cause n refreshes.
                    RawCharges.Clear();
                    foreach (var C in GlobalDataModel.Charges)
                    {
                        RawCharges.Add(new DisplayCharge(C));
                        View.UpdateGrid();
                    }
                   }));
            }
        }
        /// <summary>
        /// Resets the login and admin user fields and their error state, then calls the change
        /// handlers so they run on the cleared values.
        /// </summary>
        public void ClearUserDetails()
        {
            SelectedAccountAdminUserCell = string.Empty;
            SelectedAccountAdminUserEmail = string.Empty;
            // LoginUserEnabled is set to true here and then to false below, so it ends up false.
            // LoginCode is blanked three times and ends up empty.
            LoginUserEnabled = true;
            SelectedAccountAdminUserFirstName = string.Empty;
            LoginCode = string.Empty;
            SelectedAccountAdminUserLastName = string.Empty;
            LoginCode = string.Empty;
            LoginPassword = string.Empty;
            SelectedAccountAdminUserPhone = string.Empty;
            PasswordInError = false;
            PasswordErrorMessage = string.Empty;
            LoginCode = string.Empty;
            LoginCodeInError = false;
            LoginCodeErrorMessage = string.Empty;
            LoginUserEnabled = false;
            // Passes an empty password to OnSetPassword, matching the blank LoginPassword, in the
            // same way the loaders pass a blank password when the token cannot be read.
            OnSetPassword("");
            // Both handlers are called explicitly after the fields are reset, so they see the
            // final values, including LoginUserEnabled false and an empty login code.
            WhenLoginUserEnabledChanges();
            WhenLoginCodeChanges();
        }
        /// <summary>
        /// Sets the background of every control in View.DictControls to white, removing any
        /// coloured highlights on those controls. It does nothing when no view is attached.
        /// </summary>
        public void ClearErrorConditions()
        {
            if (View != null)
            {
                foreach (var C in View.DictControls.Keys)
                    View.DictControls[C].Background = Brushes.White;
            }
        }
    }
}

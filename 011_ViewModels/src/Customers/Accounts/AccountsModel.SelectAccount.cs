/*
 * Loads account data into the accounts view model and keeps the account form in step with it.
 * Service level lists are rebuilt from the global model, and redirect packages become display rows
 * by looking up their ids in the loaded lists. Country choices swap the region lists. Changing the
 * account name either loads the account from the remote client, which happens only when a
 * double-click load is flagged and no load is running, or checks the typed name for duplicates. An
 * import variant repeats the load synchronously and returns the shipping postal code. The loaders
 * share the InWhenSelectedAccountChanges guard, LoadingFromDoubleClick and Loaded, which are reset
 * in finally blocks.
 */
using AzureRemoteService;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using Protocol.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Utils;
using Utils.Windows;
using XamlViewModel.Wpf;

namespace ViewModels.Customers.Accounts
{
	public partial class AccountsModel : ViewModelBase
	{
        /// <summary>
        /// Names ordered by SortOrder. The first entry becomes the default discount service level
        /// after GetServiceLevels runs.
        /// </summary>
        public ObservableCollection<string> ServiceLevelNames
        {
            get => Get<ObservableCollection<string>>(() => ServiceLevelNames, new ObservableCollection<string>());
            set => Set(() => ServiceLevelNames, value);
        }
        /// <summary>
        /// Kept in the source list's order, not sorted. RedirectPackageToDisplayAccountDiscount
        /// searches it by ServiceLevelId.
        /// </summary>
        public List<ServiceLevel> ServiceLevels
        {
            get => Get<List<ServiceLevel>>(() => ServiceLevels, new List<ServiceLevel>());
            set => Set(() => ServiceLevels, value);
        }
        /// <summary>
        /// Rebuilds both collections from GlobalDataModel.CompleteServiceLevels. The clears and
        /// adds run inside Dispatcher.Invoke, so the observable collections change on the
        /// dispatcher thread that owns the bound controls.
        /// </summary>
        public void GetServiceLevels()
        {
            if (!IsInDesignMode)
            {
				List<Protocol.Data.ServiceLevel> Sls = GlobalDataModel.CompleteServiceLevels;
				Dispatcher.Invoke(() =>
				{
					ServiceLevelNames.Clear();
					ServiceLevels.Clear();
					// Example: entries (SortOrder 2, "B") and (SortOrder 1, "A") give names A, B
					// here, while ServiceLevels below keeps B, A.
					List<string> NamesOfServiceLevelsSortedBySortOrder = Sls.OrderBy(S => S.SortOrder).Select(S => S.OldName).ToList();
					foreach (string S in NamesOfServiceLevelsSortedBySortOrder)
					{
						ServiceLevelNames.Add(S);
					}
					foreach (Protocol.Data.ServiceLevel S in Sls)
					{
						ServiceLevels.Add(S);
					}
					// With no service levels, SelectedDiscountServiceLevelName keeps whatever
					// value it had before.
					if (ServiceLevelNames != null && ServiceLevelNames.Count > 0)
					{
						SelectedDiscountServiceLevelName = ServiceLevelNames[0];
					}
				});
            }
        }
        /// <summary>
        /// Builds one display row by matching the package's ids against PackageTypes, ServiceLevels
        /// and RawZones. FirstOrDefault yields null when an id has no match. If the package type or
        /// the service level is missing, the freshly constructed DisplayAccountDiscount is returned
        /// with its default field values.
        /// </summary>
        DisplayAccountDiscount RedirectPackageToDisplayAccountDiscount(RedirectPackage rp)
        {
            DisplayAccountDiscount dad = new DisplayAccountDiscount();
            PackageType Type = PackageTypes.Where(P => P.PackageTypeId == rp.PackageTypeId).FirstOrDefault();
            ServiceLevel Level = ServiceLevels.Where(S => S.ServiceLevelId == rp.ServiceLevelId).FirstOrDefault();
            Protocol.Data.Zone FromZone = RawZones.Where(Z => Z.ZoneId == rp.FromZoneId).FirstOrDefault();
            Protocol.Data.Zone ToZone = RawZones.Where(Z => Z.ZoneId == rp.ToZoneId).FirstOrDefault();

            // The charge is shown with decimal.ToString, so it follows the current culture's
            // number format.
            decimal rcharge = rp.Charge;

            if (Type != null && Level != null)
            {
                dad = new DisplayAccountDiscount()
                {
                    DiscountType = DiscountTypes[rp.OverrideId],
                    Package = Type.Description,
                    Service = Level.OldName,
                    StringValue = rcharge.ToString(),
                };
                // Zone fallback when the id matches no zone: -1 shows the "all" resource text,
                // while 0 and any other unmatched id show an empty string. Example: FromZoneId -1
                // with no zone -1 in RawZones gives the AccountsPricingDiscountsAll text.
                if (FromZone != null) dad.FromZone = FromZone.Name;
                else dad.FromZone = rp.FromZoneId switch { -1 => FindStringResource("AccountsPricingDiscountsAll"), 0 => "", _ => "", };
                if (ToZone != null) dad.ToZone = ToZone.Name;
                else dad.ToZone = rp.ToZoneId switch { -1 => FindStringResource("AccountsPricingDiscountsAll"), 0 => "", _ => "", };
            }

            return dad;
        }
        /// <summary>
        /// The underlying CompanyId, for setting and removing Rates that don't have to match by anything other than CompanyId <=> KeyId
        /// </summary>
        public long SelectedCompanyInternalId
        {
            // Reads -1 until an account load stores the company's CompanyId.
            get => Get(() => SelectedCompanyInternalId, -1L);
            set => Set(() => SelectedCompanyInternalId, value);
        }

        #region Region Handling
        /// <summary>
        /// Exact, case-sensitive match on the country text. Any other value, including null, gives
        /// a new empty list, so the billing region choices become empty.
        /// </summary>
        [DependsUpon(nameof(SelectedBillingCountry))]
        public void WhenSelectedBillingCountryChanges()
        {
			BillingRegions = SelectedBillingCountry switch
			{
				"Australia" => CountriesRegions.AustraliaRegions,
				"Canada" => CountriesRegions.CanadaRegions,
				"United States" => CountriesRegions.USRegions,
				_ => new List<string>()
			};
		}
        /// <summary>
        /// Same mapping as for billing, applied to the shipping region list.
        /// </summary>
        [DependsUpon(nameof(SelectedShippingCountry))]
        public void WhenSelectedShippingCountryChanges()
        {
			ShippingRegions = SelectedShippingCountry switch
			{
				"Australia" => CountriesRegions.AustraliaRegions,
				"Canada" => CountriesRegions.CanadaRegions,
				"United States" => CountriesRegions.USRegions,
				_ => new List<string>()
			};
		}
        #endregion

        /// <summary>
        /// Track the loading of an account.  Things here assume only one double clicking event
        /// at a time.
        /// </summary>
        public bool LoadingFromDoubleClick
        {
            // WhenSelectedAccountChanges loads account data only while this is true. Both loaders
            // set it back to false in their finally blocks.
            get => Get(() => LoadingFromDoubleClick, false);
            set => Set(() => LoadingFromDoubleClick, value);
        }

        /// <summary>
        /// Track whether we are loading an account
        /// </summary>
        bool InWhenSelectedAccountChanges { get; set; }

        /// <summary>
        /// Data changes handling when the SelectedAccountName property changes
        /// </summary>
        [DependsUpon(nameof(SelectedAccountName))]
        public async void WhenSelectedAccountChanges()
        {
			// All four conditions must hold for a load. Otherwise the name is treated as an edit
			// of the account name and checked against existing names.
			if (!IsInDesignMode && LoadingFromDoubleClick && Strings.IsNotNullOrWhiteSpace(SelectedAccountName) && !InWhenSelectedAccountChanges)
			{
				InWhenSelectedAccountChanges = true;
				IsAccountIdLocked = true;
				try
				{
					// Captures the name before any await, so the dictionary lookup and later
					// assignments use the name that started the load.
					string SelectedAccount = SelectedAccountName;
					GetRawCharges();
					if (!string.IsNullOrEmpty(SelectedAccount))
					{
						// Cleared while fields are being filled. The finally block sets it back to
						// true.
						Loaded = false;
						if (DictCustomerNamesIds.ContainsKey(SelectedAccount) && !IsInDesignMode)
						{
							// The Original* copies record the loaded account. The duplicate check
							// below uses OriginalSelectedAccountName to tell the account's own
							// name from another account's name.
							OriginalSelectedAccountId = SelectedAccountId = DictCustomerNamesIds[SelectedAccount].CustomerCode;
							OriginalSelectedAccountName = SelectedAccountName = SelectedAccount;

							try
							{
								// The requests run in sequence because the reseller lookup takes
								// the CustomerCode returned by the primary company request.
								PrimaryCompany PrimaryCompany = await Azure.Client.RequestGetPrimaryCompanyByCustomerCode(SelectedAccountId);
								CompanyAddress ResellerCompany = await Azure.Client.RequestGetResellerCustomerCompany(PrimaryCompany.CustomerCode);

								if (PrimaryCompany != null && ResellerCompany != null)
								{
									// All property assignments run on the dispatcher. Because the
									// lambda is async and the returned task is awaited,
									// GetPackageRedirectsAndOverrides finishes before the fields
									// after it are set.
									await Dispatcher.Invoke(async () =>
									{
										SelectedCompanyInternalId = PrimaryCompany.Company.CompanyId;
										short BillingPeriod = PrimaryCompany.Company.BillingPeriod;
										// BillingPeriod is an index into
										// SelectedAccountBillingPeriods. Example: with 3 entries,
										// 1 picks the second entry, while 3 or -1 give "".
										SelectedAccountBillingPeriod = BillingPeriod > -1 && BillingPeriod < SelectedAccountBillingPeriods.Count ? SelectedAccountBillingPeriods[BillingPeriod] : "";
										// EmailInvoice true picks entry 1 of
										// SelectedAccountBillingMethods, and false picks entry 0.
										SelectedAccountBillingMethod = PrimaryCompany.Company.EmailInvoice ? SelectedAccountBillingMethods[1] : SelectedAccountBillingMethods[0];
										SelectedAccountInvoiceEmail = PrimaryCompany.Company.InvoiceEmailAddresses;
										// "F2" fixes two decimals. Example: 1500 becomes
										// "1500.00", with the culture's decimal separator.
										SelectedAccountCreditLimit = PrimaryCompany.Company.CreditLimit.ToString("F2");

										await GetPackageRedirectsAndOverrides();

										SelectedAccountIsEnabled = ResellerCompany.Enabled;
										SelectedAccountNotes = ResellerCompany.Notes;
										(string UserPassword, bool Ok) = Encryption.FromTimeLimitedToken(PrimaryCompany.Password);
										LoginCode = CurrentLoginCode = PrimaryCompany.LoginCode;
										LoginCodeInError = false;
										LoginUserName = PrimaryCompany.UserName;
										LoginUserEnabled = PrimaryCompany.LoginEnabled;
										// When the token cannot be read (Ok is false), the
										// password is blanked before it reaches OnSetPassword and
										// LoginPassword.
										if (!Ok) UserPassword = "";
										OnSetPassword(UserPassword);
										LoginPassword = UserPassword;
										Company Co = PrimaryCompany.Company;
										SelectedAccountCompany = PrimaryCompany.BillingCompany;//This is for ParentCompanyEditor
										// Falls back to the company's UserName only when the
										// primary record has no login code.
										if (Strings.IsNullOrWhiteSpace(LoginCode) && Strings.IsNotNullOrWhiteSpace(Co.UserName))
										{
											LoginCode = Co.UserName;
										}
										SelectedAccountSalesRep = Co.ContactName;
										// Later overwritten by the shipping company's region
										// further down, so the shipping region is the value that
										// remains.
										SelectedAccountShippingProvState = Co.Region;
										SelectedAccountPhone = Co.Phone;
										Logging.WriteLogLine($"SelectedAccountAdminUserName: {LoginCode}");
										// Requires a reference field when any of the four records
										// has EmailAddress2 exactly equal to this marker text. The
										// comparison is ordinal and case-sensitive.
										if (ResellerCompany.EmailAddress2 == "RequireReferenceField" ||
											PrimaryCompany.Company.EmailAddress2 == "RequireReferenceField" ||
											PrimaryCompany.BillingCompany.EmailAddress2 == "RequireReferenceField" ||
											PrimaryCompany.ShippingCompany.EmailAddress2 == "RequireReferenceField")
											SelectedAccountRequireReferenceField = true;
										else
											SelectedAccountRequireReferenceField = false;
										Company Bc = PrimaryCompany.BillingCompany;
										SelectedAccountBillingCompanyName = Bc.CompanyName;
										SelectedAccountBillingAdminName = Bc.UserName;
										SelectedAccountBillingAdminPhone = Bc.Phone;
										SelectedAccountBillingSuite = Bc.Suite;
										// Joins two address lines with a space. Example: "12 Main
										// St" and "" give "12 Main St " with a trailing space.
										SelectedAccountBillingStreet = Bc.AddressLine1 + " " + Bc.AddressLine2;
										SelectedAccountBillingCity = Bc.City;
										SelectedAccountBillingPostalZip = Bc.PostalCode;
										// An empty country clears the property and also sets the
										// combo box SelectedIndex to -1, so no earlier item stays
										// selected.
										if (Strings.IsNotNullOrWhiteSpace(Bc.Country)) SelectedAccountBillingCountry = Bc.Country;
										else
										{
											SelectedAccountBillingCountry = string.Empty;
											if (View != null)
												View.cbAccountBillingCountry.SelectedIndex = -1;
										}
										if (Strings.IsNotNullOrWhiteSpace(Bc.Region)) SelectedAccountBillingProvState = Bc.Region;
										else
										{
											SelectedAccountBillingProvState = string.Empty;
											if (View != null)
												View.cbAccountBillingProvState.SelectedIndex = -1;
										}
										SelectedAccountBillingZone = Bc.ZoneName;
										SelectedAccountBillingNotes = Bc.Notes;

										// Shipping fields are filled the same way as billing,
										// including the combo box resets for an empty country or
										// region.
										Company Sc = PrimaryCompany.ShippingCompany;
										ShippingAccountCompanyName = Sc.CompanyName;
										ShippingAccountUserName = Sc.UserName;
										SelectedAccountShippingAdminPhone = Sc.Phone;
										if (Strings.IsNotNullOrWhiteSpace(Sc.Country)) SelectedAccountShippingCountry = Sc.Country;
										else
										{
											SelectedAccountShippingCountry = string.Empty;
											if (View != null)
												View.cbAccountShippingCountry.SelectedIndex = -1;
										}
										if (Strings.IsNotNullOrWhiteSpace(Sc.Region)) SelectedAccountShippingProvState = Sc.Region;
										else
										{
											SelectedAccountShippingProvState = string.Empty;
											if (View != null)
												View.cbAccountShippingProvState.SelectedIndex = -1;
										}
										SelectedAccountShippingCity = Sc.City;
										SelectedAccountShippingPostalZip = Sc.PostalCode;
										SelectedAccountShippingStreet = Sc.AddressLine1 + " " + Sc.AddressLine2;
										SelectedAccountShippingSuite = Sc.Suite;
										SelectedAccountShippingAddressNotes = Sc.Notes;
										SelectedAccountShippingZone = Sc.ZoneName;
									});
								}
							}
							catch (Exception E)
							{
								// A failure in either request or while copying fields is only
								// logged. Fields already set keep their values, and the finally
								// block still runs.
								Logging.WriteLogLine("Exception thrown fetching Account: " + E?.ToString());
							}
						}
					}
					else
					{
						View?.BtnClear_Click(default, default);
						ClearAccountDetails();
						ClearUserDetails();
						ClearErrorConditions();
					}
				}
				finally
				{
					// Runs after the awaited work ends, whether it succeeded or threw, so the next
					// double-click can load again.
					InWhenSelectedAccountChanges = false;
					Loaded = true;
                    LoadingFromDoubleClick = false;
				}
			}
			else
			{
				// Flags the name only when another account already uses it. Example: after loading
				// "Acme", typing an existing "Beta" turns the box yellow, and typing "Acme" back
				// clears it.
				if (DictCustomerNamesIds.ContainsKey(SelectedAccountName) && SelectedAccountName != OriginalSelectedAccountName)
				{
                    Logging.WriteLogLine($"'{SelectedAccountName}' already exists");
					if (View != null)
					{
						Dispatcher.Invoke(() =>
						{
							string errorToolTip = FindStringResource("AccountsValidationAccountNameDuplicateTooltip");
							View.tbAccountName.Background = Brushes.Yellow;
							View.tbAccountName.ToolTip = errorToolTip;
						});
					}
				}
				else
				{
					if (View != null)
					{
						Dispatcher.Invoke(() =>
						{
							// Restores white only if this check set yellow. It compares against
							// the same Brushes.Yellow instance assigned above, so other background
							// colours are left alone.
							if (View.tbAccountName.Background == Brushes.Yellow)
							{
								View.tbAccountName.Background = Brushes.White;
								View.tbAccountName.ToolTip = string.Empty;
							}
						});
					}
				}
			}
		}
        /// <summary>
        /// This is a copy of the original method selecting all/specific accounts
        /// by name, but only to import accounts from the account list supplied
        /// </summary>
        public string WhenSelectedAccountChangesForImport()
        {
            // Stays empty in design mode, for a blank or unknown name, when either record is null,
            // or after an exception.
            string SAShippingAccountZip = string.Empty;

            // Unlike the double-click path, this load is not skipped while another load is
            // running.
            if (!IsInDesignMode && Strings.IsNotNullOrWhiteSpace(SelectedAccountName))
            {
                InWhenSelectedAccountChanges = true;
                IsAccountIdLocked = true;
                try
                {
                    string SelectedAccount = SelectedAccountName;
                    if (!string.IsNullOrEmpty(SelectedAccount))
                    {
                        Loaded = false;
                        if (DictCustomerNamesIds.ContainsKey(SelectedAccount) && !IsInDesignMode)
                        {
                            OriginalSelectedAccountId = SelectedAccountId = DictCustomerNamesIds[SelectedAccount].CustomerCode;
                            OriginalSelectedAccountName = SelectedAccountName = SelectedAccount;
                            PrimaryCompany PrimaryCompany = null;
                            CompanyAddress ResellerCompany = null;

                            try
                            {
                                // Blocks the caller until both requests finish. A failure surfaces
                                // as an AggregateException, which the catch below logs.
                                Task.WaitAll(Task.Run(async () =>
                                {
                                    PrimaryCompany = await Azure.Client.RequestGetPrimaryCompanyByCustomerCode(SelectedAccountId);
                                    ResellerCompany = await Azure.Client.RequestGetResellerCustomerCompany(PrimaryCompany.CustomerCode);
                                })
                                );

                                if (PrimaryCompany != null && ResellerCompany != null)
                                {
                                    // Assigned directly on the calling thread, with no
                                    // Dispatcher.Invoke.
                                    SelectedCompanyInternalId = PrimaryCompany.Company.CompanyId;
                                    short BillingPeriod = PrimaryCompany.Company.BillingPeriod;
                                    SelectedAccountBillingPeriod = BillingPeriod > -1 && BillingPeriod < SelectedAccountBillingPeriods.Count ? SelectedAccountBillingPeriods[BillingPeriod] : "";
                                    SelectedAccountBillingMethod = PrimaryCompany.Company.EmailInvoice ? SelectedAccountBillingMethods[1] : SelectedAccountBillingMethods[0];
                                    SelectedAccountInvoiceEmail = PrimaryCompany.Company.InvoiceEmailAddresses;
                                    SelectedAccountCreditLimit = PrimaryCompany.Company.CreditLimit.ToString("F2");
                                    
                                    SelectedAccountIsEnabled = ResellerCompany.Enabled;
                                    SelectedAccountNotes = ResellerCompany.Notes;
                                    (string UserPassword, bool Ok) = Encryption.FromTimeLimitedToken(PrimaryCompany.Password);
                                    LoginCode = CurrentLoginCode = PrimaryCompany.LoginCode;
                                    LoginCodeInError = false;
                                    LoginUserName = PrimaryCompany.UserName;
                                    LoginUserEnabled = PrimaryCompany.LoginEnabled;
                                    if (!Ok) UserPassword = "";
                                    LoginPassword = UserPassword;
                                    Company Co = PrimaryCompany.Company;
                                    SelectedAccountCompany = PrimaryCompany.BillingCompany;//This is for ParentCompanyEditor
                                    if (Strings.IsNullOrWhiteSpace(LoginCode) && Strings.IsNotNullOrWhiteSpace(Co.UserName))
                                    {
                                        LoginCode = Co.UserName;
                                    }
                                    SelectedAccountSalesRep = Co.ContactName;
                                    SelectedAccountShippingProvState = Co.Region;
                                    SelectedAccountPhone = Co.Phone;
                                    Logging.WriteLogLine($"SelectedAccountAdminUserName: {LoginCode}");
                                    if (ResellerCompany.EmailAddress2 == "RequireReferenceField" ||
                                        PrimaryCompany.Company.EmailAddress2 == "RequireReferenceField" ||
                                        PrimaryCompany.BillingCompany.EmailAddress2 == "RequireReferenceField" ||
                                        PrimaryCompany.ShippingCompany.EmailAddress2 == "RequireReferenceField")
                                        SelectedAccountRequireReferenceField = true;
                                    else
                                        SelectedAccountRequireReferenceField = false;
                                    Company Bc = PrimaryCompany.BillingCompany;
                                    SelectedAccountBillingCompanyName = Bc.CompanyName;
                                    SelectedAccountBillingAdminName = Bc.UserName;
                                    SelectedAccountBillingAdminPhone = Bc.Phone;
                                    SelectedAccountBillingSuite = Bc.Suite;
                                    SelectedAccountBillingStreet = Bc.AddressLine1 + " " + Bc.AddressLine2;
                                    SelectedAccountBillingCity = Bc.City;
                                    SelectedAccountBillingPostalZip = Bc.PostalCode;
                                    if (Strings.IsNotNullOrWhiteSpace(Bc.Country)) SelectedAccountBillingCountry = Bc.Country;
                                    else
                                    {
                                        SelectedAccountBillingCountry = string.Empty;
                                        if (View != null)
                                            View.cbAccountBillingCountry.SelectedIndex = -1;
                                    }
                                    if (Strings.IsNotNullOrWhiteSpace(Bc.Region)) SelectedAccountBillingProvState = Bc.Region;
                                    else
                                    {
                                        SelectedAccountBillingProvState = string.Empty;
                                        if (View != null)
                                            View.cbAccountBillingProvState.SelectedIndex = -1;
                                    }
                                    SelectedAccountBillingZone = Bc.ZoneName;
                                    SelectedAccountBillingNotes = Bc.Notes;
                                    Company Sc = PrimaryCompany.ShippingCompany;
                                    ShippingAccountCompanyName = Sc.CompanyName;
                                    ShippingAccountUserName = Sc.UserName;
                                    SelectedAccountShippingAdminPhone = Sc.Phone;
                                    if (Strings.IsNotNullOrWhiteSpace(Sc.Country)) SelectedAccountShippingCountry = Sc.Country;
                                    else
                                    {
                                        SelectedAccountShippingCountry = string.Empty;
                                        if (View != null)
                                            View.cbAccountShippingCountry.SelectedIndex = -1;
                                    }
                                    if (Strings.IsNotNullOrWhiteSpace(Sc.Region)) SelectedAccountShippingProvState = Sc.Region;
                                    else
                                    {
                                        SelectedAccountShippingProvState = string.Empty;
                                        if (View != null)
                                            View.cbAccountShippingProvState.SelectedIndex = -1;
                                    }
                                    SelectedAccountShippingCity = Sc.City;
                                    SelectedAccountShippingPostalZip = Sc.PostalCode;
                                    SelectedAccountShippingStreet = Sc.AddressLine1 + " " + Sc.AddressLine2;
                                    SelectedAccountShippingSuite = Sc.Suite;
                                    SelectedAccountShippingAddressNotes = Sc.Notes;
                                    SelectedAccountShippingZone = Sc.ZoneName;
                                    // Read back from the property that was just set, so it matches
                                    // the form's postal code.
                                    SAShippingAccountZip = SelectedAccountShippingPostalZip;
                                }
                            }
                            catch (Exception E)
                            {
                                Logging.WriteLogLine("Exception thrown fetching Account: " + E?.ToString());
                            }
                        }
                    }
                    else
                    {
                        View?.BtnClear_Click(default, default);
                        ClearAccountDetails();
                        ClearUserDetails();
                        ClearErrorConditions();
                    }
                }
                finally
                {
                    InWhenSelectedAccountChanges = false;
                    Loaded = true;
                    // Cleared here as well, although this method never reads the flag.
                    LoadingFromDoubleClick = false;
                }
            }

            return SAShippingAccountZip;
        }
    }
}

/*
 * Holds the editable fields behind the customer accounts screen as change-notifying properties,
 * plus the loaders that fill its pick lists. Most members are Get/Set pairs keyed by the property
 * itself, each with a default such as an empty string, true or false. A few lists are instead
 * built from string resources. GetZones and GetPackageTypes copy lists from GlobalDataModel into
 * local collections. GetAccountNamesAsync fetches company names from the server and publishes them
 * through AccountNames and DictCustomerNamesIds rather than through its return value, and each
 * loader skips its data work in design mode.
 */
using Ids;

using SyviDex;

using AzureRemoteService;

using Protocol.Data;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using Utils;
using Utils.Windows;
using XamlViewModel.Wpf;


namespace ViewModels.Customers.Accounts
{
	public partial class AccountsModel : ViewModelBase
	{
		#region Configure Zones

		/// <summary>
		/// Builds the zone pick list. The returned names are sorted case-insensitively and led by
		/// one blank entry, while RawZones receives the zone objects in their source order. The two
		/// therefore don't line up by index: with zones "b" and "A", the result is [" ", "A", "b"]
		/// but RawZones holds b then A. In design mode the result is an empty list and RawZones is
		/// untouched.
		/// </summary>
		public List<string> GetZones()
		{
			Logging.WriteLogLine("Loading Zones");
			var Results = new List<string>();

			if (!IsInDesignMode)
			{
				// Get zone list
				var ZoneObjects = GlobalDataModel.ZoneObjects;
				Logging.WriteLogLine($"Found {ZoneObjects.Count} Zones");
				// Lower-casing only affects the sort order, and the returned names keep their
				// case. A zone with a null Name throws here, because ToLower is called on it.
				Results = (from Z in ZoneObjects orderby Z.Name.ToLower() select (Z.Name)).ToList();
				// The leading space gives the list a blank first choice, so N zones yield N + 1
				// entries.
				Results.Insert(0, " ");
				// Clearing first keeps RawZones from accumulating duplicates across repeated
				// calls.
				RawZones.Clear();
				foreach (var Zone in ZoneObjects) { RawZones.Add(Zone); }
			}

			return Results;
		}

		#endregion Configure Zones

		#region General Customer Information

		#region Account Name

		public string SelectedAccountName
		{
			get => Get(() => SelectedAccountName, "");
			set => Set(() => SelectedAccountName, value);
		}

		/// <summary>
		/// Stored under its own property, so editing SelectedAccountName leaves this value as it
		/// was.
		/// </summary>
		public string OriginalSelectedAccountName
		{
			get => Get(() => OriginalSelectedAccountName, "");
			set => Set(() => OriginalSelectedAccountName, value);
		}

		#endregion Account Name

		#region Account Company

		public Company SelectedAccountCompany
		{
			get => Get(() => SelectedAccountCompany, new Company());
			set => Set(() => SelectedAccountCompany, value);
		}

		#endregion Account Company

		#region Account ID

		public string SelectedAccountId
		{
			get => Get(() => SelectedAccountId, "");
			set => Set(() => SelectedAccountId, value);
		}

		public string OriginalSelectedAccountId
		{
			get => Get(() => OriginalSelectedAccountId, string.Empty);
			set => Set(() => OriginalSelectedAccountId, value);
		}

		/// <summary>
		/// Runs when SelectedAccountId changes, as declared by the attribute, and allows saving
		/// only while an ID is present. An ID of "" or null gives EnableSave false, and "C100"
		/// gives true.
		/// </summary>
		[DependsUpon250(nameof(SelectedAccountId))]
		public void WhenSelectedAccountIdChanges()
		{
			EnableSave = Strings.IsNotNullOrEmpty(SelectedAccountId);
		}

		/// <summary>
		/// Derived from SelectedAccountCompany rather than read from the store. It is true once a
		/// company with a non-blank CompanyName is selected, and false for a null company or for a
		/// name that is empty or only spaces. The attribute ties its change notifications to
		/// SelectedAccountCompany.
		/// </summary>
		[DependsUpon(nameof(SelectedAccountCompany))]
		public bool IsAccountIdLocked
		{
			get => SelectedAccountCompany != null && !Strings.IsNullOrWhiteSpace(SelectedAccountCompany.CompanyName);
			set => Set(() => IsAccountIdLocked, value);
		}

		#endregion Account ID

		#region Account Phone

		public string SelectedAccountPhone
		{
			get => Get(() => SelectedAccountPhone, "");
			set => Set(() => SelectedAccountPhone, value);
		}

		#endregion Account Phone

		#region Account Sales Rep

		public string SelectedAccountSalesRep
		{
			get => Get(() => SelectedAccountSalesRep, "");
			set => Set(() => SelectedAccountSalesRep, value);
		}

		#endregion Account Sales Rep

		#region Account Notes

		public string SelectedAccountNotes
		{
			get => Get(() => SelectedAccountNotes, "");
			set => Set(() => SelectedAccountNotes, value);
		}

		#endregion Account Notes

		#endregion General Customer Information

		#region Billing

		#region Method

		public string SelectedAccountBillingType
		{
			get => Get(() => SelectedAccountBillingType, "");
			set => Set(() => SelectedAccountBillingType, value);
		}

		/// <summary>
		/// Read-only; when no value is stored, the lambda supplies the list from GetBillingMethods.
		/// </summary>
		public List<string> SelectedAccountBillingMethods
		{
			get => Get(() => SelectedAccountBillingMethods, () => GetBillingMethods());
		}

		public string SelectedAccountBillingMethod
		{
			get => Get(() => SelectedAccountBillingMethod, string.Empty);
			set => Set(() => SelectedAccountBillingMethod, value);
		}

		public List<string> GetBillingMethods()
		{
			// Two entries, print then email, each looked up by resource key so the text follows
			// the loaded resources.
			return new List<string>() { FindStringResource("AccountsBillingMethodPrint"), FindStringResource("AccountsBillingMethodEmail") };
		}

		#endregion Method

		#region Period Type

		/// <summary>
		/// Defaults to the six periods of GetBillingPeriods. Unlike the billing methods list, it
		/// can be replaced through the setter.
		/// </summary>
		public List<string> SelectedAccountBillingPeriods
		{
			get => Get(() => SelectedAccountBillingPeriods, () => GetBillingPeriods());
			set => Set(() => SelectedAccountBillingPeriods, value);
		}

		public string SelectedAccountBillingPeriod
		{
			get => Get(() => SelectedAccountBillingPeriod, string.Empty);
			set => Set(() => SelectedAccountBillingPeriod, value);
		}

		public List<string> GetBillingPeriods()
		{
			return new List<string>()
				{
					FindStringResource("AccountsBillingPeriodDaily"),
					FindStringResource("AccountsBillingPeriodWeekly"),
					FindStringResource("AccountsBillingPeriodBiWeekly"),
					FindStringResource("AccountsBillingPeriodMonthly"),
					FindStringResource("AccountsBillingPeriodSingle"),
					FindStringResource("AccountsBillingPeriodIndividual")
				};
		}

		/// <summary>
		/// Repeats the six entries of GetBillingPeriods in the same order and then appends ten
		/// more, two each for daily, weekly, bi-weekly, monthly and single, giving sixteen entries.
		/// Code that picks by index sees the same first six entries in both lists.
		/// </summary>
		public List<string> GetBillingPeriodsWithAdditional()
		{
			return new List<string>()
				{
					FindStringResource("AccountsBillingPeriodDaily"),
					FindStringResource("AccountsBillingPeriodWeekly"),
					FindStringResource("AccountsBillingPeriodBiWeekly"),
					FindStringResource("AccountsBillingPeriodMonthly"),
					FindStringResource("AccountsBillingPeriodSingle"),
					FindStringResource("AccountsBillingPeriodIndividual"),
					FindStringResource("AccountsBillingPeriodDaily2"),
					FindStringResource("AccountsBillingPeriodDaily3"),
					FindStringResource("AccountsBillingPeriodWeekly2"),
					FindStringResource("AccountsBillingPeriodWeekly3"),
					FindStringResource("AccountsBillingPeriodBiWeekly2"),
					FindStringResource("AccountsBillingPeriodBiWeekly3"),
					FindStringResource("AccountsBillingPeriodMonthly2"),
					FindStringResource("AccountsBillingPeriodMonthly3"),
					FindStringResource("AccountsBillingPeriodSingle2"),
					FindStringResource("AccountsBillingPeriodSingle3")
				};
		}

		#endregion Period Type

		#region Invoice Override

		public string SelectedAccountInvoiceOverride
		{
			get => Get(() => SelectedAccountInvoiceOverride, "");
			set => Set(() => SelectedAccountInvoiceOverride, value);
		}

		public List<string> SelectedAccountInvoiceOverrides
		{
			// When unset, it holds the single entry from GetInvoiceOverrides.
			get => Get(() => SelectedAccountInvoiceOverrides, () => GetInvoiceOverrides());
			set => Set(() => SelectedAccountInvoiceOverrides, value);
		}

		public List<string> GetInvoiceOverrides()
		{
			// Holds exactly one entry, the "none" override resource.
			return new List<string>() { FindStringResource("AccountsBillingInvoiceOverrideNone") };
		}

		#endregion Invoice Override

		#region Email and Outstanding Balance

		public string SelectedAccountInvoiceEmail
		{
			get => Get(() => SelectedAccountInvoiceEmail, "");
			set => Set(() => SelectedAccountInvoiceEmail, value);
		}

		public string SelectedAccountOutstandingFormatted
		{
			// When unset, the text comes from GetOutstandingForSelectedAccountFormatted, so a zero
			// amount shows until a value is assigned.
			get => Get(() => SelectedAccountOutstandingFormatted, GetOutstandingForSelectedAccountFormatted);
			set => Set(() => SelectedAccountOutstandingFormatted, value);
		}

		/// <summary>
		/// Formats a decimal zero with the "c" format under the current culture, for example
		/// "$0.00" under en-US. It is static and reads no account data.
		/// </summary>
		private static string GetOutstandingForSelectedAccountFormatted()
		{
			var Result = string.Format("{0:c}", new decimal());
			return Result;
		}

		#endregion Email and Outstanding Balance

		#region Enabled/Disabled

		public bool SelectedAccountIsEnabled
		{
			// Defaults to true, so an account counts as enabled until this is set otherwise.
			get => Get(() => SelectedAccountIsEnabled, true);
			set => Set(() => SelectedAccountIsEnabled, value);
		}

		#endregion Enabled/Disabled

		#region Require "Reference" Field on Submit

		public bool SelectedAccountRequireReferenceField
		{
			// Defaults to false, so no reference field is required unless this is set.
			get => Get(() => SelectedAccountRequireReferenceField, false);
			set => Set(() => SelectedAccountRequireReferenceField, value);
		}

		#endregion Require "Reference" Field on Submit

		#region Credit Limit

		public string SelectedAccountCreditLimit
		{
			// Held as text exactly as entered, not as a number.
			get => Get(() => SelectedAccountCreditLimit, "");
			set => Set(() => SelectedAccountCreditLimit, value);
		}

		#endregion Credit Limit
		#region Admin Phone

		public string SelectedAccountAdminPhone
		{
			get => Get(() => SelectedAccountAdminPhone, "");
			set => Set(() => SelectedAccountAdminPhone, value);
		}

		#endregion Admin Phone

		#region Billing Information

		#region Admin Company

		public string SelectedAccountBillingCompanyName
		{
			get => Get(() => SelectedAccountBillingCompanyName, "");
			set => Set(() => SelectedAccountBillingCompanyName, value);
		}

		#endregion Admin Company

		#region Admin Name

		public string SelectedAccountBillingAdminName
		{
			get => Get(() => SelectedAccountBillingAdminName, "");
			set => Set(() => SelectedAccountBillingAdminName, value);
		}

		#endregion Admin Name

		#region Admin Phone

		public string SelectedAccountBillingAdminPhone
		{
			get => Get(() => SelectedAccountBillingAdminPhone, "");
			set => Set(() => SelectedAccountBillingAdminPhone, value);
		}

		#endregion Admin Phone

		#region Ship to Suite

		public string SelectedAccountBillingSuite
		{
			get => Get(() => SelectedAccountBillingSuite, "");
			set => Set(() => SelectedAccountBillingSuite, value);
		}

		#endregion Ship to Suite

		#region Ship to Street

		public string SelectedAccountBillingStreet
		{
			get => Get(() => SelectedAccountBillingStreet, "");
			set => Set(() => SelectedAccountBillingStreet, value);
		}

		#endregion Ship to Street

		#region Ship to City

		public string SelectedAccountBillingCity
		{
			get => Get(() => SelectedAccountBillingCity, "");
			set => Set(() => SelectedAccountBillingCity, value);
		}

		#endregion Ship to City

		#region ProvState

		public string SelectedAccountBillingProvState
		{
			get => Get(() => SelectedAccountBillingProvState, "");
			set => Set(() => SelectedAccountBillingProvState, value);
		}

		#endregion Ship to Province

		#region Billing Country

		public string SelectedAccountBillingCountry
		{
			get => Get(() => SelectedAccountBillingCountry, "");
			set => Set(() => SelectedAccountBillingCountry, value);
		}

		#endregion Billing Country

		#region Postal/Zip

		public string SelectedAccountBillingPostalZip
		{
			get => Get(() => SelectedAccountBillingPostalZip, "");
			set => Set(() => SelectedAccountBillingPostalZip, value);
		}

		#endregion Postal/Zip

		#region Default Zone

		public string SelectedAccountBillingZone
		{
			get => Get(() => SelectedAccountBillingZone, "");
			set => Set(() => SelectedAccountBillingZone, value);
		}

		#endregion Default Zone

		#region Notes

		public string SelectedAccountBillingNotes
		{
			get => Get(() => SelectedAccountBillingNotes, "");
			set => Set(() => SelectedAccountBillingNotes, value);
		}

		#endregion Notes

		#endregion Billing Information

		#endregion Billing

		#region Shipping

		#region Company Name

		public string ShippingAccountCompanyName
		{
			get => Get(() => ShippingAccountCompanyName, "");
			set => Set(() => ShippingAccountCompanyName, value);
		}

		#endregion Company Name

		#region UserName

		public string ShippingAccountUserName
		{
			get => Get(() => ShippingAccountUserName, "");
			set => Set(() => ShippingAccountUserName, value);
		}

		#endregion UserName

		#region Admin Phone

		public string SelectedAccountShippingAdminPhone
		{
			get => Get(() => SelectedAccountShippingAdminPhone, "");
			set => Set(() => SelectedAccountShippingAdminPhone, value);
		}

		#endregion Admin Phone

		#region Ship to Suite

		public string SelectedAccountShippingSuite
		{
			get => Get(() => SelectedAccountShippingSuite, "");
			set => Set(() => SelectedAccountShippingSuite, value);
		}

		#endregion Ship to Suite

		#region Ship to Street

		public string SelectedAccountShippingStreet
		{
			get => Get(() => SelectedAccountShippingStreet, "");
			set => Set(() => SelectedAccountShippingStreet, value);
		}

		#endregion Ship to Street

		#region Ship to City

		public string SelectedAccountShippingCity
		{
			get => Get(() => SelectedAccountShippingCity, "");
			set => Set(() => SelectedAccountShippingCity, value);
		}

		#endregion Ship to City

		#region ProvState

		public string SelectedAccountShippingProvState
		{
			get => Get(() => SelectedAccountShippingProvState, "");
			set => Set(() => SelectedAccountShippingProvState, value);
		}

		#endregion Ship to Province

		#region Shipping Country

		public string SelectedAccountShippingCountry
		{
			get => Get(() => SelectedAccountShippingCountry, "");
			set => Set(() => SelectedAccountShippingCountry, value);
		}

		#endregion Shipping Country

		#region Postal/Zip

		public string SelectedAccountShippingPostalZip
		{
			get => Get(() => SelectedAccountShippingPostalZip, "");
			set => Set(() => SelectedAccountShippingPostalZip, value);
		}

		#endregion Postal/Zip

		#region Default Zone

		public string SelectedAccountShippingZone
		{
			get => Get(() => SelectedAccountShippingZone, "");
			set => Set(() => SelectedAccountShippingZone, value);
		}

		#endregion Default Zone

		#region Notes

		public string SelectedAccountShippingAddressNotes
		{
			get => Get(() => SelectedAccountShippingAddressNotes, "");
			set => Set(() => SelectedAccountShippingAddressNotes, value);
		}

		#endregion Notes

		#endregion Shipping

		#region Admin User Information

		#region First Name

		public string SelectedAccountAdminUserFirstName
		{
			get => Get(() => SelectedAccountAdminUserFirstName, "");
			set => Set(() => SelectedAccountAdminUserFirstName, value);
		}

		#endregion First Name

		#region Last Name

		public string SelectedAccountAdminUserLastName
		{
			get => Get(() => SelectedAccountAdminUserLastName, "");
			set => Set(() => SelectedAccountAdminUserLastName, value);
		}

		#endregion Last Name

		#region Email

		public string SelectedAccountAdminUserEmail
		{
			get => Get(() => SelectedAccountAdminUserEmail, "");
			set => Set(() => SelectedAccountAdminUserEmail, value);
		}

		#endregion Email

		#region Phone

		public string SelectedAccountAdminUserPhone
		{
			get => Get(() => SelectedAccountAdminUserPhone, "");
			set => Set(() => SelectedAccountAdminUserPhone, value);
		}

		#endregion Phone

		#region Cell

		public string SelectedAccountAdminUserCell
		{
			get => Get(() => SelectedAccountAdminUserCell, "");
			set => Set(() => SelectedAccountAdminUserCell, value);
		}

		#endregion Cell

		#endregion Admin User Information

		#region Country Information

		#region List of Countries

		/// <summary>
		/// The getter always returns CountriesRegions.Countries.
		/// </summary>
		public IList Countries { get => CountriesRegions.Countries; set => Set(() => Countries, value); }

		#endregion List of Countries

		#region Selected Billing Country

		public string SelectedBillingCountry
		{
			get => Get(() => SelectedBillingCountry, "");
			set => Set(() => SelectedBillingCountry, value);
		}

		#endregion Selected Billing Country

		#region Selected Shipping Country

		public string SelectedShippingCountry
		{
			get => Get(() => SelectedShippingCountry, "");
			set => Set(() => SelectedShippingCountry, value);
		}

		#endregion Selected Shipping Country

		#region List of Billing Regions

		/// <summary>
		/// Starts as an empty list typed as IList, and the attribute ties its change notifications
		/// to SelectedBillingCountry.
		/// </summary>
		[DependsUpon(nameof(SelectedBillingCountry))]
		public IList BillingRegions
		{
			get => Get(() => BillingRegions, (IList)new List<object>());
			set => Set(() => BillingRegions, value);
		}

		#endregion List of Billing Regions

		#region List of Shipping Regions

		/// <summary>
		/// Starts as an empty list typed as IList, and the attribute ties its change notifications
		/// to SelectedShippingCountry.
		/// </summary>
		[DependsUpon(nameof(SelectedShippingCountry))]
		public IList ShippingRegions
		{
			get => Get(() => ShippingRegions, (IList)new List<object>());
			set => Set(() => ShippingRegions, value);
		}

		#endregion List of Shipping Regions

		#endregion Country Information

		#region Bottom Edit Area

		public string AdhocFilter
		{
			get => Get(() => AdhocFilter, "");
			set => Set(() => AdhocFilter, value);
		}

		#endregion Bottom Edit Area

		#region GetAccountNamesAsync

		//Name stripping is inconsistent
		public async Task<ObservableCollection<string>> GetAccountNamesAsync()
		{
			// Fetches customer codes and company names, drops duplicates, and stores the results
			// in DictCustomerNamesIds and AccountNames. The returned collection is always empty,
			// so callers read AccountNames after awaiting. If the fetch or the grouping throws,
			// including on a null CompanyName, the exception is logged and swallowed and
			// AccountNames keeps its previous value.
			try
			{
				if (!IsInDesignMode)
				{
					// Names are compared trimmed and lower-cased, and only the first entry of each
					// group is kept. So "Acme " and "acme" collapse into one company carrying the
					// raw name of whichever came first from the server. Because every kept raw
					// name maps to a distinct normalised key, the raw names are distinct too,
					// which keeps ToDictionary below from failing on a duplicate key. The result
					// is alphabetical by normalised name.
					var Companies = (from Company in await ((IdsClient)Azure.Client).RequestGetCustomerCodeCompanyNameList()
									 let CompanyName = Company.CompanyName.Trim().ToLower()
									 orderby CompanyName
									 group Company by CompanyName into G
									 select G.First()).ToList();
					// Keyed by the untrimmed CompanyName, so lookups must use the name exactly as
					// the server sent it.
					DictCustomerNamesIds = Companies.ToDictionary(a => a.CompanyName, a => a);
					// Leaves out the entry whose name equals GlobalAddressBookId, so the
					// dictionary still holds that entry while the visible name list does not.
					var Names = new ObservableCollection<string>( from Company in Companies where Company.CompanyName != GlobalAddressBookId select Company.CompanyName);
					AccountNames = Names;
					Logging.WriteLogLine($"Loaded {Names.Count} companies");
					SelectedAccountBillingCountry = SelectedAccountShippingCountry = (Names.Count > 0) ? Names[0] : "";
					var runImport = false;
					if (runImport)
					{
						ImportFromGlobalAddressBookImport();
						Dispatcher.Invoke( () =>
						{
							ClearAccountDetails();
							ClearErrorConditions();
							ClearUserDetails();
						});
					}
				}
			}
			catch (Exception E)
			{
				Logging.WriteLogLine($"Exception thrown fetching customers:\n{E}");
			}

			return new ObservableCollection<string>();
		}

		#endregion GetAccountNamesAsync

		#region PackageTypes

		public ObservableCollection<string> PackageTypeNames
		{
			get => Get(() => PackageTypeNames, new ObservableCollection<string>());
			set => Set(() => PackageTypeNames, value);
		}

		public List<PackageType> PackageTypes
		{
			get => Get(() => PackageTypes, new List<PackageType>());
			set => Set(() => PackageTypes, value);
		}

		/// <summary>
		/// Copies package types from GlobalDataModel into PackageTypeNames and PackageTypes in
		/// step, so index i of the names matches index i of the objects. When at least one type
		/// exists, the base, new and discount selections all move to the first name. With no types,
		/// the two lists are emptied and the selections keep their previous values. In design mode
		/// nothing happens.
		/// </summary>
		public void GetPackageTypes()
		{
			if (!IsInDesignMode)
			{
				var PackageTypesLocal = GlobalDataModel.PackageTypeObjects;
				// The collections are changed inside Dispatcher.Invoke because an
				// ObservableCollection bound to WPF controls must be changed on the thread that
				// owns them. The source list is read before this call, outside it.
				Dispatcher.Invoke(() =>
				{
					// Both lists are cleared together, so repeated calls replace the entries
					// rather than append to them.
					PackageTypeNames.Clear();
					PackageTypes.Clear();
					foreach (var PackageType in PackageTypesLocal)
					{
						PackageTypeNames.Add(PackageType.Description);
						PackageTypes.Add(PackageType);
					}

					if (PackageTypeNames != null && PackageTypeNames.Count > 0)
					{
						SelectedOverrideBasePackageType = PackageTypeNames[ 0 ];
						SelectedOverrideNewPackageType = PackageTypeNames[ 0 ];
						SelectedDiscountPackageType = PackageTypeNames[ 0 ];
					}
				});
			}
		}
		#endregion PackageTypes
	}
}

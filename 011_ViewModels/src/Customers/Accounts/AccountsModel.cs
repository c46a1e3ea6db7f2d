/*
 * Backs the account details screen as a WPF view model: it checks the login code and password for
 * an account's login user, decides whether saving is allowed, switches between the account and
 * pricing panels, builds display lists for package overrides and discounts, and reads preferences
 * that shape billing periods, the global address book and the password rules. Work is driven by
 * property changes through DependsUpon handlers, so setting LoginCode, LoginUserEnabled,
 * PricingVisible or AccountVisible runs validation or visibility updates. Both login checks feed
 * LoginCodeInError and PasswordInError, which DoSaveEnable combines into EnableSave. Start-up
 * loads account names first, then preferences, then the remaining lookup data on a background task
 * before Loaded turns true.
 */
using AzureRemoteService;
using Protocol.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using Utils;
using ViewModels.GlobalData;
using static ViewModels.Globals;

namespace ViewModels.Customers.Accounts
{
	public partial class AccountsModel : XamlViewModel.Wpf.ViewModelBase
	{
		private const string PROGRAM = "Account Details";

		public Action OnShowSaved;

		/// <summary>
		/// Caches for the four resource strings read through the private properties below.
		/// </summary>
		private string _MatchError;

		private string _FormatError;

		private string _AlreadyUsed;

		private string _CannotBeBlank;

		/// <summary>
		/// One-shot 100 ms timer created on the first password change; each valid change stops and
		/// restarts it, so a burst of quick edits reaches LoadingTimer only once, 100 ms after the
		/// last one.
		/// </summary>
		private Timer PasswordTimer;

		/// <summary>
		/// Re-entrancy guard shared by the two visibility handlers, so that one handler writing the
		/// other property does not start the other handler's update in turn.
		/// </summary>
		private bool InChange = false;

		/// <summary>
		/// Fixed positions 0 through 8, one per field named by each constant.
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

		public GlobalAddressesModel GlobalAddressesModel => Get(() => GlobalAddressesModel, GlobalAddressesModel.GetInstance(this));

		public GlobalDataModel GlobalDataModel => Get(() => GlobalDataModel, GlobalDataModel.GetInstance());

		/// <summary>
		/// The cache is filled on first read; TryFindResource returns null for an unknown key, so a
		/// missing resource leaves the cache null and the lookup is repeated on the next read.
		/// </summary>
		private string MatchError => _MatchError ?? (_MatchError = Globals.FindStringResource("AccountsPasswordDoesntMatch"));

		private string FormatError => _FormatError ?? (_FormatError = Globals.FindStringResource("AccountsPasswordFormatError"));

		private string AlreadyUsed => _AlreadyUsed ?? (_AlreadyUsed = Globals.FindStringResource("AccountsLoginCodeError"));

		private string CannotBeBlank => _CannotBeBlank ?? (_CannotBeBlank = Globals.FindStringResource("AccountsLoginCodeCannotBeBlank"));

		public bool EnableSave
		{
			get
			{
				return Get(() => EnableSave, false);
			}
			set
			{
				Set(() => EnableSave, value);
			}
		}

		private void DoSaveEnable()
		{
			// Saving is allowed whenever the login user is disabled; otherwise both the login code
			// and the password must be free of errors. Example: enabled with LoginCodeInError true
			// and PasswordInError false gives false.
			EnableSave = (LoginUserEnabled ? (!LoginCodeInError && !PasswordInError) : true);
		}

		public string LoginPassword
		{
			get
			{
				return Get(() => LoginPassword, "");
			}
			set
			{
				Set(() => LoginPassword, value);
			}
		}

		/// <summary>
		/// Checks the pair in order, blank first and mismatch second, so a blank password with a
		/// blank confirmation reports CannotBeBlank rather than a mismatch.
		/// </summary>
		public void OnPasswordChanged(string password, string confirmPassword)
		{
			if (PasswordTimer == null)
			{
				PasswordTimer = new Timer(100.0)
				{
					AutoReset = false
				};
				// With no synchronizing object set, System.Timers.Timer raises Elapsed on a
				// thread-pool thread, so this handler does not run on the UI thread.
				PasswordTimer.Elapsed += async delegate
				{
					LoadingTimer(null, null);
				};
			}

			bool InError;

			InError = password == "";
			if (InError)
			{
				PasswordErrorMessage = CannotBeBlank;
			}
			else
			{
				InError = password != confirmPassword;
				if (InError)
				{
					PasswordErrorMessage = MatchError;
				}
				else
				{
					// Only a valid pair for an enabled login user is queued: the password is kept
					// in PasswordToCheck and the timer restarted, with Stop first so that a
					// pending countdown starts over.
					if (LoginUserEnabled)
					{
						PasswordToCheck = password;
						PasswordTimer.Stop();
						PasswordTimer.Start();
					}
				}
			}
			
			// InError is true only for a blank or mismatched pair; a pair that matches clears the
			// error here, and the format rules are not applied in this method.
			PasswordInError = InError;
			DoSaveEnable();
		}

		public bool PasswordInError
		{
			get
			{
				return Get(() => PasswordInError, false);
			}
			set
			{
				Set(() => PasswordInError, value);
			}
		}

		public string PasswordErrorMessage
		{
			get
			{
				return Get(() => PasswordErrorMessage, "");
			}
			set
			{
				Set(() => PasswordErrorMessage, value);
			}
		}

		public string LoginCode
		{
			get
			{
				return Get(() => LoginCode, "");
			}
			set
			{
				Set(() => LoginCode, value);
			}
		}

		public string LoginUserName
		{
			get
			{
				return Get(() => LoginUserName, "");
			}
			set
			{
				Set(() => LoginUserName, value);
			}
		}

		public bool LoginUserEnabled
		{
			get
			{
				return Get(() => LoginUserEnabled, true);
			}
			set
			{
				Set(() => LoginUserEnabled, value);
			}
		}

		/// <summary>
		/// Enabling re-runs both login checks on the current values, with the password pair taken
		/// from OnGetPassword; disabling clears both error flags so the save state no longer
		/// depends on the login fields.
		/// </summary>
		[DependsUpon(nameof(LoginUserEnabled))]
		public void WhenLoginUserEnabledChanges()
		{
			if (LoginUserEnabled)
			{
				WhenLoginCodeChanges();
				(string pasword, string confirm) = OnGetPassword();
				OnPasswordChanged(pasword, confirm);
			}
			else
			{
				PasswordInError = false;
				LoginCodeInError = false;
				DoSaveEnable();
			}
		}

		/// <summary>
		/// LoginUserName is refreshed from the trimmed account name on every run, before any check.
		/// </summary>
		[DependsUpon250(nameof(LoginCode))]
		public async void WhenLoginCodeChanges()
		{
			LoginUserName = SelectedAccountName.Trim();
			string Code = LoginCode.Trim();
			if (LoginUserEnabled)
			{
				if (Code != "")
				{
					// A code equal to CurrentLoginCode is taken as the account's own and is not
					// sent to the server; any other non-blank code is an error when the server
					// reports it already exists.
					if (Code != CurrentLoginCode)
					{
						bool HasCode = await Azure.Client.RequestHasLoginCode(Code);
						bool Error;

						// The message is set only in the error case; when HasCode is false the
						// flag clears and LoginCodeErrorMessage keeps whatever text it held.
						Error = (LoginCodeInError = HasCode);
						if (Error)
							LoginCodeErrorMessage = AlreadyUsed;
					}
					else
						LoginCodeInError = false;
				}
				else
				{
					LoginCodeErrorMessage = CannotBeBlank;
					LoginCodeInError = true;
				}
			}
			else
				CurrentLoginCode = Code;

			// When a server check was made this runs after the await, so EnableSave changes only
			// once the answer has arrived.
			DoSaveEnable();
		}

		public bool LoginCodeInError
		{
			get
			{
				return Get(() => LoginCodeInError, false);
			}
			set
			{
				Set(() => LoginCodeInError, value);
			}
		}

		public string LoginCodeErrorMessage
		{
			get
			{
				return Get(() => LoginCodeErrorMessage, "");
			}
			set
			{
				Set(() => LoginCodeErrorMessage, value);
			}
		}

		public ICommand SuggestCode => Commands[nameof(SuggestCode)];

		/// <summary>
		/// Builds the request from the trimmed account id, user name and phone, then assigns the
		/// returned code to LoginCode, which the LoginCode handler above reacts to.
		/// </summary>
		public async void Execute_SuggestCode()
		{
			string Account = SelectedAccountId.Trim();
			string Name = LoginUserName.Trim();
			string Phone = SelectedAccountPhone.Trim();

			LoginCode = await Azure.Client.RequestGenerateLoginCode(Account, Name, Phone);
		}

		public bool PricingVisible
		{
			get
			{
				return Get(() => PricingVisible, false);
			}
			set
			{
				Set(() => PricingVisible, value);
			}
		}
		/// <summary>
		/// Pricing and account panels are kept opposite: showing pricing also sets
		/// PricingOrStaffVisible and hides the account panel, and InChange stops
		/// WhenAccountVisibilityChanges from writing PricingVisible back.
		/// </summary>
		[DependsUpon(nameof(PricingVisible))]
		public void WhenPricingVisibilityChanges()
		{
			if (!InChange)
			{
				InChange = true;
				try
				{
					bool Visible = PricingVisible;
					PricingOrStaffVisible = Visible;
					AccountVisible = !Visible;
				}
				finally
				{
					InChange = false;
				}
			}
		}

		public string SelectedOverrideBasePackageType
		{
			get
			{
				return Get(() => SelectedOverrideBasePackageType, "");
			}
			set
			{
				Set(() => SelectedOverrideBasePackageType, value);
			}
		}

		public string SelectedOverrideNewPackageType
		{
			get
			{
				return Get(() => SelectedOverrideNewPackageType, "");
			}
			set
			{
				Set(() => SelectedOverrideNewPackageType, value);
			}
		}

		public OverridePackage SelectedPackageOverride { get; set; }

		public ObservableCollection<OverridePackage> PackageOverrides
		{
			get
			{
				return Get(() => PackageOverrides, new ObservableCollection<OverridePackage>());
			}
			set
			{
				Set(() => PackageOverrides, value);
			}
		}

		public ObservableCollection<string> DisplayPackageOverrides
		{
			get
			{
				return Get(() => DisplayPackageOverrides, new ObservableCollection<string>());
			}
			set
			{
				Set(() => DisplayPackageOverrides, value);
			}
		}

		/// <summary>
		/// For each override, looks up both package type ids in PackageTypes and adds one display
		/// line; an override whose from or to id has no match is left out, so the result can be
		/// shorter than PackageOverrides.
		/// </summary>
		public ObservableCollection<string> GetDisplayPackageOverrides()
		{
			ObservableCollection<string> OverrideCollection = new ObservableCollection<string>();

			foreach (OverridePackage Override in PackageOverrides)
			{
				PackageType BasePackageType = PackageTypes.Where(P => P.PackageTypeId == Override.FromPackageTypeId).FirstOrDefault();
				PackageType NewPackageType = PackageTypes.Where(P => P.PackageTypeId == Override.ToPackageTypeId).FirstOrDefault();
				
				if (BasePackageType != null && NewPackageType != null)
					OverrideCollection.Add(FormatPackageOverride(BasePackageType.Description, NewPackageType.Description));
			}

			return OverrideCollection;
		}

		/// <summary>
		/// Example: "Box" and "Pallet" give "Box -&gt; Pallet".
		/// </summary>
		public string FormatPackageOverride(string basePackage, string newPackage) => basePackage + " -> " + newPackage;

		public string SelectedDiscountServiceLevelName
		{
			get
			{
				return Get(() => SelectedDiscountServiceLevelName, "");
			}
			set
			{
				Set(() => SelectedDiscountServiceLevelName, value);
			}
		}

		public string SelectedDiscountPackageType
		{
			get
			{
				return Get(() => SelectedDiscountPackageType, "");
			}
			set
			{
				Set(() => SelectedDiscountPackageType, value);
			}
		}

		public string SelectedDiscountType
		{
			get
			{
				return Get(() => SelectedDiscountType, "");
			}
			set
			{
				Set(() => SelectedDiscountType, value);
			}
		}

		public List<string> DiscountTypes => Get(() => DiscountTypes, GetDiscountTypes());

		public List<string> GetDiscountTypes()
		{
			// Two entries from string resources, the replace type at index 0 and the percentage
			// type at index 1.
			List<string> discountTypes = new List<string> { FindStringResource("AccountsPricingDiscountsDiscountTypeReplace"),
				FindStringResource("AccountsPricingDiscountsDiscountTypePercentage") };

			return discountTypes;
		}

		public List<string> DiscountZones => Get(() => DiscountZones, GetDiscountZones());

		public List<string> GetDiscountZones()
		{
			// Blank and whitespace-only zones are dropped, then the "all" resource string is put
			// first. Example: zones "A", "", "B" give the all entry, "A", "B".
			List<string> discountZones = new List<string>();

			foreach (string zone in Zones)
            {
				if (zone.IsNotNullOrWhiteSpace())
					discountZones.Add(zone);
            }
			
			discountZones.Insert(0, FindStringResource("AccountsPricingDiscountsAll"));

			return discountZones;
		}

		public string SelectedFromZone
		{
			get
			{
				return Get(() => SelectedFromZone, "");
			}
			set
			{
				Set(() => SelectedFromZone, value);
			}
		}

		public string SelectedToZone
		{
			get
			{
				return Get(() => SelectedToZone, "");
			}
			set
			{
				Set(() => SelectedToZone, value);
			}
		}

		public decimal Value
		{
			get
			{
				return Get(() => Value, (decimal)0);
			}
			set
			{
				Set(() => Value, value);
			}
		}

		public RedirectPackage SelectedPackageRedirect { get; set; }

		public List<RedirectPackage> AccountDiscounts
		{
			get
			{
				return Get(() => AccountDiscounts, new List<RedirectPackage>());
			}
			set
			{
				Set(() => AccountDiscounts, value);
			}
		}

		public ObservableCollection<DisplayAccountDiscount> DisplayAccountDiscounts
		{
			get
			{
				return Get(() => DisplayAccountDiscounts, GetDisplayAccountDiscounts());
			}
			set
			{
				Set(() => DisplayAccountDiscounts, value);
			}
		}

		public ObservableCollection<DisplayAccountDiscount> GetDisplayAccountDiscounts()
		{
			// Always returns a new, empty collection; it is the default for
			// DisplayAccountDiscounts.
			ObservableCollection<DisplayAccountDiscount> DisplayAccountDiscount = new ObservableCollection<DisplayAccountDiscount>();

			return DisplayAccountDiscount;
		}

		public bool PricingOrStaffVisible
		{
			get
			{
				return Get(() => PricingOrStaffVisible, false);
			}
			set
			{
				Set(() => PricingOrStaffVisible, value);
			}
		}

		public bool AccountVisible
		{
			get
			{
				return Get(() => AccountVisible, true);
			}
			set
			{
				Set(() => AccountVisible, value);
			}
		}

		[DependsUpon(nameof(AccountVisible))]
		public void WhenAccountVisibilityChanges()
		{
			// The other half of the pricing and account toggle; the InChange guard stops
			// WhenPricingVisibilityChanges from writing AccountVisible back while this runs.
			if (!InChange)
			{
				InChange = true;
				try
				{
					PricingVisible = !AccountVisible;
				}
				finally
				{
					InChange = false;
				}
			}
		}

		/// <summary>
		/// Returns null when the key is not found, since TryFindResource does not throw for a
		/// missing resource.
		/// </summary>
		public static string FindStringResource(string name) => (string)Application.Current.TryFindResource(name);

		public bool Loaded
		{
			get
			{
				return Get(() => Loaded, false);
			}
			set
			{
				Set(() => Loaded, value);
			}
		}

		~AccountsModel()
		{
			// The timer exists only after the first password change, hence the null check.
			PasswordTimer?.Dispose();
		}

		protected override async void OnInitialised()
		{
			base.OnInitialised();

			// Account names are awaited before preferences are read; the later loads run on a
			// background task.
			await GetAccountNamesAsync();
			GetPreferences();

			// The task is not awaited, so this method returns while charges, package types and
			// service levels load one after another; Loaded turns true only after all three
			// finish.
			Task.Run(() =>
			{
				GetRawCharges();
				GetPackageTypes();
				GetServiceLevels();
				Loaded = true;
			});
		}

		public Accounts View { get; set; }

		public string HelpUri => Get(() => HelpUri, "https://help.example/wiki/spaces/I2P/pages/649691328/How+to+Manage+Customer+Accounts");

		public ObservableCollection<string> AccountNames
		{
			get
			{
				return Get(() => AccountNames, new ObservableCollection<string>());
			}
			set
			{
				Set(() => AccountNames, value);
			}
		}

		#region Preferences

		public bool InvoiceBillingTypeAdditionalGroups
		{
			get => Get(() => InvoiceBillingTypeAdditionalGroups, false);
			set => Set(() => InvoiceBillingTypeAdditionalGroups, value);
		}

		public bool IsGlobalAddressBookActive
		{
			get => Get(() => IsGlobalAddressBookActive, false);
			set => Set(() => IsGlobalAddressBookActive, value);
		}

		#region Password Attributes

		public int PasswordMinimumLength
		{
			get => Get(() => PasswordMinimumLength, 0);
			set => Set(() => PasswordMinimumLength, value);
		}

		public int PasswordMinimumUpperCaseCharacters
		{
			get => Get(() => PasswordMinimumUpperCaseCharacters, 0);
			set => Set(() => PasswordMinimumUpperCaseCharacters, value);
		}

		public int PasswordMinimumLowerCaseCharacters
		{
			get => Get(() => PasswordMinimumLowerCaseCharacters, 0);
			set => Set(() => PasswordMinimumLowerCaseCharacters, value);
		}

		public int PasswordMinimumNumericCharacters
		{
			get => Get(() => PasswordMinimumNumericCharacters, 0);
			set => Set(() => PasswordMinimumNumericCharacters, value);
		}

		public int PasswordMinimumSymbolCharacters
		{
			get => Get(() => PasswordMinimumSymbolCharacters, 0);
			set => Set(() => PasswordMinimumSymbolCharacters, value);
		}


		#endregion Password Attributes

		#endregion


		public void GetPreferences()
		{
			// Nothing is read in the designer; with no preferences, or an empty set, every value
			// here keeps its default.
			if (!IsInDesignMode)
			{
				Utils.Windows.Logging.WriteLogLine($"Getting Preferences");
				Preferences pref = GlobalDataModel.Preferences;
				Utils.Windows.Logging.WriteLogLine($"Found {pref?.Count} preferences;");

				if (pref?.Count > 0)
				{
					// Invoice billing cycle shows the additional groups
					Preference invPref = pref.Where(P => P.Description.Contains(PrefMap.InvoiceBillingType.ToDescription())).FirstOrDefault();
					InvoiceBillingTypeAdditionalGroups = invPref != null ? invPref.Enabled : false;
					Utils.Windows.Logging.WriteLogLine($"{invPref?.Description} is {InvoiceBillingTypeAdditionalGroups}");
					// The billing period list depends on the invoice billing preference: with it
					// enabled the list includes the additional groups.
					SelectedAccountBillingPeriods = InvoiceBillingTypeAdditionalGroups ? GetBillingPeriodsWithAdditional() : GetBillingPeriods();
					// Get a switch for the service centre option for showing global addresses
					invPref = pref.Where(P => P.Description.Contains(PrefMap.UseGlobalAddressBook.ToDescription())).FirstOrDefault();
					// This only ever sets the flag to true; a missing or disabled preference
					// leaves it as it was.
					if (invPref != null && invPref.Enabled)
						IsGlobalAddressBookActive = true;
					Utils.Windows.Logging.WriteLogLine($"{invPref?.Description} is {IsGlobalAddressBookActive}");

					// Password Attributes
					invPref = pref.Where(P => P.Description.ToLower().Contains(PrefMap.PasswordMinimumLength.ToDescription())).FirstOrDefault();
					if (invPref != null)
					{
						PasswordMinimumLength = invPref.IntValue;
					}
					invPref = pref.Where(P => P.Description.ToLower().Contains(PrefMap.PasswordMinimumUpperCaseCharacters.ToDescription())).FirstOrDefault();
					if (invPref != null)
					{
						PasswordMinimumUpperCaseCharacters = invPref.IntValue;
					}
					invPref = pref.Where(P => P.Description.ToLower().Contains(PrefMap.PasswordMinimumLowerCaseCharacters.ToDescription())).FirstOrDefault();
					if (invPref != null)
					{
						PasswordMinimumLowerCaseCharacters = invPref.IntValue;
					}
					invPref = pref.Where(P => P.Description.ToLower().Contains(PrefMap.PasswordMinimumNumericCharacters.ToDescription())).FirstOrDefault();
					if (invPref != null)
					{
						PasswordMinimumNumericCharacters = invPref.IntValue;
					}
					invPref = pref.Where(P => P.Description.ToLower().Contains(PrefMap.PasswordMinimumSymbolCharacters.ToDescription())).FirstOrDefault();
					if (invPref != null)
					{
						PasswordMinimumSymbolCharacters = invPref.IntValue;
					}
				}
			}
		}

		/// <summary>
		/// Builds a text block with a heading, then one row per password rule: its label padded to
		/// a common width followed by the minimum read in GetPreferences.
		/// </summary>
		public string GetPasswordRules()
		{
			List<string> rulesList = new List<string>();
			rulesList.Add(FindStringResource("AccountsPasswordRulesLength"));
			rulesList.Add(FindStringResource("AccountsPasswordRulesUpperCase"));
			rulesList.Add(FindStringResource("AccountsPasswordRulesLowerCase"));
			rulesList.Add(FindStringResource("AccountsPasswordRulesNumeric"));
			rulesList.Add(FindStringResource("AccountsPasswordRulesSymbol"));

			int maxLength = rulesList.Max(x => x.Length) + 2; // Add plus 2 for the characters used for padding
			// Example: if the longest label is 14 characters, maxLength is 16 and every label is
			// padded to 16 characters, so the five numbers start in the same column.
			List<string> paddedRules = rulesList.Select(rule => rule.PadRight(maxLength)).ToList();

			System.Text.StringBuilder rules = new System.Text.StringBuilder();
			// AppendLine followed by the extra newline leaves an empty line between the heading
			// and the first rule.
			rules.AppendLine(FindStringResource("AccountsPasswordRulesDescription")).Append("\n");
			rules.Append(paddedRules[0]).AppendLine(PasswordMinimumLength.ToString());
			rules.Append(paddedRules[1]).AppendLine(PasswordMinimumUpperCaseCharacters.ToString());
			rules.Append(paddedRules[2]).AppendLine(PasswordMinimumLowerCaseCharacters.ToString());
			rules.Append(paddedRules[3]).AppendLine(PasswordMinimumNumericCharacters.ToString());
			rules.Append(paddedRules[4]).AppendLine(PasswordMinimumSymbolCharacters.ToString());

			return rules.ToString();
		}

		// Prices
		public List<string> Zones
		{
			get
			{
				return Get(() => Zones, GetZones);
			}
			set
			{
				Set(() => Zones, value);
			}
		}

		public List<Zone> RawZones
		{
			get
			{
				return Get(() => RawZones, new List<Zone>());
			}
			set
			{
				Set(() => RawZones, value);
			}
		}
	}
}

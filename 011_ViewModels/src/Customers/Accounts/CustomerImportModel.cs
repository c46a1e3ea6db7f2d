/*
 * Drives a CSV account import. CheckHeaders verifies the header row,
 * CheckFileContentsForEssentialFields and CheckFileContents collect the row indexes of failing
 * lines, and Import saves every other line through one shared AccountsModel, skipping the rows
 * passed in. Cells are read by column position in FieldNames, so a file's column order must match
 * it exactly. ImportOverridesDiscounts reads two more positional files and resolves account codes,
 * package types, service levels and zones to ids before sending each line to the server. Progress
 * and outcomes are exposed through bindable properties such as IsImportRunning, CurrentlyImporting
 * and Results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;

using AzureRemoteService;
using Protocol.Data;
using Utils;
using Utils.Csv;
using Utils.Windows;
using ViewModels.GlobalData;
using XamlViewModel.Wpf;

namespace ViewModels.Customers.Accounts
{
	/// <summary>
	/// Imports accounts from a CSV file whose first row is the header FieldNames, one account per
	/// line. Each line is saved through AccountsModel.SaveAccountDetailsForImport: an account whose
	/// name already exists is loaded first and only the non-blank cells of the line change it.
	/// Package overrides and discounts are imported from two further files.
	/// </summary>
	public class CustomerImportModel : ViewModelBase
	{
		/// <summary>
		/// The columns of an account file, in order.
		/// </summary>
		public static readonly string[] FieldNames =
		{
			"Account", "AccountName", "Phone", "SalesRep", "Notes", "BillingPeriod", "BillingMethod", "InvoiceEmail", "CreditLimit",
			"Enabled", "RequireReference",
			"BillingCompany", "BillingContact", "BillingPhone", "BillingSuite", "BillingStreet", "BillingCity", "BillingProvState",
			"BillingCountry", "BillingPostalZip", "BillingZone",
			"ShippingCompany", "ShippingContact", "ShippingPhone", "ShippingSuite", "ShippingStreet", "ShippingCity", "ShippingProvState",
			"ShippingCountry", "ShippingPostalZip", "ShippingZone", "ShippingNotes",
			"LoginCode", "Password", "LoginEnabled"
		};

		/// <summary>
		/// Fields a line can never be imported without.
		/// </summary>
		private static readonly string[] EssentialFields = { "Account", "AccountName", "BillingCompany", "ShippingCompany" };

		/// <summary>
		/// The fields the account screen insists on; they start out ticked on the mandatory fields tab.
		/// </summary>
		private static readonly string[] BasicMandatoryFields =
		{
			"BillingStreet", "BillingCity", "BillingProvState", "BillingCountry", "BillingPostalZip",
			"ShippingStreet", "ShippingCity", "ShippingProvState", "ShippingCountry", "ShippingPostalZip"
		};

		/// <summary>
		/// ImportOverridesDiscounts reads the overrides columns by position, 0 to 2, in this order.
		/// </summary>
		public readonly List<string> HeaderOverrides = new List<string> { "Account", "BasePackageType", "NewPackageType" };

		/// <summary>
		/// ImportOverridesDiscounts reads the discount columns by position, 0 to 6, in this order.
		/// </summary>
		public readonly List<string> HeaderDiscounts = new List<string> { "Account", "ServiceLevel", "PackageType", "DiscountType", "FromZone", "ToZone", "Value" };

		/// <summary>
		/// Used only for the wait cursor. It stays null until SetView is called, hence the
		/// null-conditional calls.
		/// </summary>
		private CustomerImport View;

		/// <summary>
		/// This is null until OnInitialised runs outside design mode. It is reused for every line
		/// of an import, which is why Import clears its details before each line.
		/// </summary>
		private AccountsModel Accounts;

		public void SetView(CustomerImport view)
		{
			View = view;
		}

		/// <summary>
		/// Maps each column index to its name, from 0 -&gt; "Account" to 34 -&gt; "LoginEnabled".
		/// </summary>
		public Dictionary<int, string> DictFieldNames { get; } = FieldNames.Select((Name, I) => (Name, I)).ToDictionary(F => F.I, F => F.Name);

		/// <summary>
		/// Uses the same index keys as DictFieldNames, restricted to the ten BasicMandatoryFields,
		/// e.g. 15 -&gt; "BillingStreet".
		/// </summary>
		public Dictionary<int, string> DictBasicMandatoryFields { get; } = FieldNames.Select((Name, I) => (Name, I))
			.Where(F => BasicMandatoryFields.Contains(F.Name)).ToDictionary(F => F.I, F => F.Name);

		/// <summary>
		/// Filled from the ticked boxes of the mandatory fields tab.
		/// </summary>
		public Dictionary<int, string> DictMandatoryFields { get; } = new Dictionary<int, string>();

		public string SelectedImportFile
		{
			get => Get(() => SelectedImportFile, "");
			set => Set(() => SelectedImportFile, value);
		}

		public bool IsImportButtonEnabled
		{
			get => Get(() => IsImportButtonEnabled, false);
			set => Set(() => IsImportButtonEnabled, value);
		}

		/// <summary>
		/// True for the whole of Import and ImportOverridesDiscounts. It is reset in their finally
		/// blocks, so an exception cannot leave it set.
		/// </summary>
		public bool IsImportRunning
		{
			get => Get(() => IsImportRunning, false);
			set => Set(() => IsImportRunning, value);
		}

		/// <summary>
		/// Set by Import as "row index/data row count - account name".
		/// </summary>
		public string CurrentlyImporting
		{
			get => Get(() => CurrentlyImporting, "");
			set => Set(() => CurrentlyImporting, value);
		}

		/// <summary>
		/// Written only by ImportOverridesDiscounts, which replaces the whole text each run.
		/// </summary>
		public string Results
		{
			get => Get(() => Results, "");
			set => Set(() => Results, value);
		}

		public bool DontImportIfErrors
		{
			get => Get(() => DontImportIfErrors, true);
			set => Set(() => DontImportIfErrors, value);
		}

		public bool ImportSkipLines
		{
			get => Get(() => ImportSkipLines, false);
			set => Set(() => ImportSkipLines, value);
		}

		/// <summary>
		/// When this is ticked, Import sets the model's IsGlobalAddressBookActive to true; nothing
		/// here sets it back to false.
		/// </summary>
		public bool UpdateAddressInAddressBook
		{
			get => Get(() => UpdateAddressInAddressBook, false);
			set => Set(() => UpdateAddressInAddressBook, value);
		}

		public string ImportOverridesFileName
		{
			get => Get(() => ImportOverridesFileName, "");
			set => Set(() => ImportOverridesFileName, value);
		}

		public string ImportDiscountsFileName
		{
			get => Get(() => ImportDiscountsFileName, "");
			set => Set(() => ImportDiscountsFileName, value);
		}

		protected override void OnInitialised()
		{
			base.OnInitialised();

			if (!IsInDesignMode)
			{
				// A model of its own, without a view: the password boxes it would ask are stood in
				// for by its LoginPassword.
				Accounts = new AccountsModel();
				// No view asks for passwords, so setting one does nothing. Getting one returns
				// LoginPassword as both items of the pair, and Apply fills it from the Password
				// column.
				Accounts.OnSetPassword = _ => { };
				Accounts.OnGetPassword = () => (Accounts.LoginPassword, Accounts.LoginPassword);
			}
		}

		public (bool, List<string>) CheckHeaders()
		{
			(bool Ok, string Message) = CheckHeader(SelectedImportFile, FieldNames.ToList());
			// On success the list is empty rather than holding one blank entry, since splitting ""
			// would give [""].
			return (Ok, Ok ? new List<string>() : Message.Split('\n').ToList());
		}

		/// <summary>
		/// The first row of the file must hold the given names, in order; the text lists each
		/// column that differs.
		/// </summary>
		public (bool, string) CheckHeader(string fileName, List<string> header)
		{
			List<string> Errors = new List<string>();
			try
			{
				// Only row 0 is read as the header. Any exception while reading becomes one
				// "Unable to read" error instead of per-column messages.
				Row Row = Csv.ReadFromFile(fileName)[0];
				// Columns beyond header.Count are not examined, so extra trailing columns pass.
				for (int I = 0; I < header.Count; I++)
				{
					string Found = Row[I].AsString.Trim();
					// The comparison is exact and case-sensitive after trimming. For example,
					// "accountname" in the second column gives "Column 2: found 'accountname' -
					// should be 'AccountName'".
					if (Found != header[I])
						Errors.Add($"Column {I + 1}: found '{Found}' - should be '{header[I]}'");
				}
			}
			catch (Exception E)
			{
				Logging.WriteLogLine("Exception thrown while reading file: " + fileName + ": " + E);
				Errors.Add("Unable to read the file: " + fileName);
			}
			return (Errors.Count == 0, string.Join("\n", Errors));
		}

		/// <summary>
		/// Tests only that the four essential fields are filled; countries are not checked.
		/// </summary>
		public (bool, List<string>, List<int>) CheckFileContentsForEssentialFields() => CheckLines(EssentialFields, false);

		/// <summary>
		/// Checks the essential and the chosen mandatory fields, and that a given country is known.
		/// </summary>
		public (bool, List<string>, List<int>) CheckFileContents() => CheckLines(EssentialFields.Concat(DictMandatoryFields.Values).Distinct(), true);

		/// <summary>
		/// Returns the messages and the row numbers of the lines that fail; blank lines are passed
		/// over.
		/// </summary>
		private (bool, List<string>, List<int>) CheckLines(IEnumerable<string> required, bool checkCountries)
		{
			List<string> Errors = new List<string>();
			List<int> BadLines = new List<int>();
			try
			{
				Csv Csv = Csv.ReadFromFile(SelectedImportFile);
				// Field names become column indexes, and names absent from FieldNames are dropped.
				// Distinct in CheckFileContents keeps a field that is both essential and mandatory
				// from being reported twice.
				List<int> Required = required.Select(F => Array.IndexOf(FieldNames, F)).Where(I => I >= 0).ToList();
				for (int I = 1; I < Csv.RowCount; I++)
				{
					if (Csv.IsRowBlank(I))
						continue;

					Row Row = Csv[I];
					List<string> LineErrors = new List<string>();
					foreach (int F in Required)
					{
						// A cell holding only spaces counts as empty.
						if (Row[F].AsString.IsNullOrWhiteSpace())
							LineErrors.Add($"Line {I + 1}: {FieldNames[F]} is empty");
					}

					if (checkCountries)
					{
						foreach (string Field in new[] { "BillingCountry", "ShippingCountry" })
						{
							string Country = Row[Array.IndexOf(FieldNames, Field)].AsString.Trim();
							// Blank countries pass here; only the required-field check can reject
							// them. A value passes when GetCountryName maps it to a listed entry:
							// "usa" becomes "United States" and passes, while "Atlantis" comes
							// back unchanged and fails.
							if (Country.IsNotNullOrWhiteSpace() && !CountriesRegions.Countries.Contains(CountriesRegions.GetCountryName(Country)))
								LineErrors.Add($"Line {I + 1}: {Field}: {Country} must be one of '{string.Join(", ", CountriesRegions.Countries)}'");
						}
					}

					if (LineErrors.Count > 0)
					{
						Errors.AddRange(LineErrors);
						// Each failing line is added once, however many of its fields fail.
						BadLines.Add(I);
					}
				}
			}
			catch (Exception E)
			{
				Logging.WriteLogLine("Exception thrown while reading file: " + SelectedImportFile + ": " + E);
				Errors.Add("Unable to read the file: " + SelectedImportFile);
				return (false, Errors, BadLines);
			}
			return (Errors.Count == 0, Errors, BadLines);
		}

		/// <summary>
		/// Returns the number of accounts saved, the number of lines skipped and the messages of the
		/// lines that failed.
		/// </summary>
		public async Task<(int, int, List<string>)> Import(List<int> badLines)
		{
			int Imported = 0, Skipped = 0;
			List<string> Errors = new List<string>();

			IsImportRunning = true;
			// The following loop waits up to 600 x 100 ms, about 60 seconds, for the model to
			// load, then carries on whether or not Loaded is true.
			try
			{
				// The model loads the accounts, charges and preferences as it starts.
				for (int Wait = 0; !Accounts.Loaded && Wait < 600; Wait++)
					await Task.Delay(100);

				if (UpdateAddressInAddressBook)
					Accounts.IsGlobalAddressBookActive = true;

				Csv Csv = Csv.ReadFromFile(SelectedImportFile);
				// Row indexes match those of CheckLines, so its bad lines are skipped exactly.
				// Blank rows are neither imported nor counted as skipped.
				for (int I = 1; I < Csv.RowCount; I++)
				{
					if (Csv.IsRowBlank(I))
						continue;

					if (badLines.Contains(I))
					{
						++Skipped;
						continue;
					}

					Row Row = Csv[I];
					string Name = Cell(Row, "AccountName");
					// For row 3 of a file with 11 rows this shows "3/10 - name". The count
					// excludes the header but includes blank rows.
					CurrentlyImporting = $"{I}/{Csv.RowCount - 1} - {Name}";
					Logging.WriteLogLine("Importing account " + CurrentlyImporting);

					try
					{
						// The model is shared across lines, so clearing comes first; without it,
						// blank cells would keep the previous line's values.
						Accounts.ClearAccountDetails();
						Accounts.SelectedAccountName = Name;
						// An existing account is loaded so that Apply overwrites only the line's
						// non-blank cells. A new name starts from the cleared details.
						if (Accounts.AccountNames.Contains(Name))
							Accounts.WhenSelectedAccountChangesForImport();

						Apply(Accounts, Row);
						// The login user name always follows the account name, whatever the line
						// holds.
						Accounts.LoginUserName = Accounts.SelectedAccountName.Trim();
						Accounts.GetDefaultChargesForAccount();

						// No screen controls exist here, so an empty map is passed. Errors come
						// back as text and are prefixed with the line number.
						List<string> LineErrors = await Accounts.SaveAccountDetailsForImport(new Dictionary<string, Control>());
						if (LineErrors.Count == 0)
							++Imported;
						else
						{
							++Skipped;
							Errors.AddRange(LineErrors.Select(E => $"Line {I + 1}: {E}"));
						}
					}
					catch (Exception E)
					{
						Logging.WriteLogLine("Exception thrown importing line " + (I + 1) + ": " + E);
						Errors.Add($"Line {I + 1}: {E.Message}");
						// A failing line counts as skipped, and the loop goes on with the next
						// one.
						++Skipped;
					}
				}
			}
			catch (Exception E)
			{
				// Only failures outside the per-line try, such as reading the file, land here. The
				// counts reached so far are still returned.
				Logging.WriteLogLine("Exception thrown while importing file: " + SelectedImportFile + ": " + E);
				Errors.Add("Unable to read the file: " + SelectedImportFile);
			}
			finally
			{
				IsImportRunning = false;
			}

			return (Imported, Skipped, Errors);
		}

		/// <summary>
		/// The cell is found by position in FieldNames, so this relies on the header order that
		/// CheckHeader verifies.
		/// </summary>
		private static string Cell(Row row, string field) => row[Array.IndexOf(FieldNames, field)].AsString.Trim();

		/// <summary>
		/// Accepts y, yes, true or 1 after TrimToLower; any other text, such as "no", gives false.
		/// </summary>
		private static bool IsYes(string value) => value.TrimToLower() is "y" or "yes" or "true" or "1";

		/// <summary>
		/// Copies each non-blank cell of the line into the matching account field.
		/// </summary>
		private static void Apply(AccountsModel a, Row row)
		{
			// Blank cells never reach the setter, so a blank cell cannot clear a loaded value or
			// turn a flag off.
			void Set(string field, Action<string> setter)
			{
				string Value = Cell(row, field);
				if (Value.IsNotNullOrWhiteSpace())
					setter(Value);
			}

			Set("Account", V => a.SelectedAccountId = V);
			Set("AccountName", V => a.SelectedAccountName = V);
			Set("Phone", V => a.SelectedAccountPhone = V);
			Set("SalesRep", V => a.SelectedAccountSalesRep = V);
			Set("Notes", V => a.SelectedAccountNotes = V);
			// The period is matched ignoring case against the model's allowed periods. A non-blank
			// value matching none sets "", so unlike a blank cell it clears the field.
			Set("BillingPeriod", V => a.SelectedAccountBillingPeriod = a.SelectedAccountBillingPeriods.FirstOrDefault(P => P.TrimToLower() == V.TrimToLower()) ?? "");
			Set("BillingMethod", V => a.SelectedAccountBillingMethod = a.SelectedAccountBillingMethods.FirstOrDefault(M => M.TrimToLower() == V.TrimToLower()) ?? "");
			Set("InvoiceEmail", V => a.SelectedAccountInvoiceEmail = V);
			Set("CreditLimit", V => a.SelectedAccountCreditLimit = V);
			// Any non-blank value that is not yes-like turns the account off, e.g. "N" gives
			// false.
			Set("Enabled", V => a.SelectedAccountIsEnabled = IsYes(V));
			Set("RequireReference", V => a.SelectedAccountRequireReferenceField = IsYes(V));

			Set("BillingCompany", V => a.SelectedAccountBillingCompanyName = V);
			Set("BillingContact", V => a.SelectedAccountBillingAdminName = V);
			Set("BillingPhone", V => a.SelectedAccountBillingAdminPhone = V);
			Set("BillingSuite", V => a.SelectedAccountBillingSuite = V);
			Set("BillingStreet", V => a.SelectedAccountBillingStreet = V);
			Set("BillingCity", V => a.SelectedAccountBillingCity = V);
			Set("BillingProvState", V => a.SelectedAccountBillingProvState = V);
			// The country is stored in its canonical spelling, e.g. "US" -> "United States", so
			// region lookups in CountriesRegions find it. Unknown names are stored as given.
			Set("BillingCountry", V => a.SelectedAccountBillingCountry = CountriesRegions.GetCountryName(V));
			Set("BillingPostalZip", V => a.SelectedAccountBillingPostalZip = V);
			Set("BillingZone", V => a.SelectedAccountBillingZone = V);

			Set("ShippingCompany", V => a.ShippingAccountCompanyName = V);
			Set("ShippingContact", V => a.ShippingAccountUserName = V);
			Set("ShippingPhone", V => a.SelectedAccountShippingAdminPhone = V);
			Set("ShippingSuite", V => a.SelectedAccountShippingSuite = V);
			Set("ShippingStreet", V => a.SelectedAccountShippingStreet = V);
			Set("ShippingCity", V => a.SelectedAccountShippingCity = V);
			Set("ShippingProvState", V => a.SelectedAccountShippingProvState = V);
			Set("ShippingCountry", V => a.SelectedAccountShippingCountry = CountriesRegions.GetCountryName(V));
			Set("ShippingPostalZip", V => a.SelectedAccountShippingPostalZip = V);
			Set("ShippingZone", V => a.SelectedAccountShippingZone = V);
			Set("ShippingNotes", V => a.SelectedAccountShippingAddressNotes = V);

			Set("LoginCode", V => a.LoginCode = V);
			// This is the value OnGetPassword hands back when the account is saved.
			Set("Password", V => a.LoginPassword = V);
			Set("LoginEnabled", V => a.LoginUserEnabled = IsYes(V));
		}

		/// <summary>
		/// Imports whichever of the overrides and discounts files is chosen; each line names the
		/// account by its id. Lines naming an unknown account, package type, service level or zone
		/// are reported in Results and not sent.
		/// </summary>
		public async Task ImportOverridesDiscounts()
		{
			List<string> Messages = new List<string>();
			IsImportRunning = true;
			View?.SetWaitCursor();
			try
			{
				GlobalDataModel Data = GlobalDataModel.GetInstance();
				// Caches one company id per account code for this call, so each code is requested
				// once; an unknown code is cached as -1. Keys are case-sensitive, so "abc" and
				// "ABC" are requested separately.
				Dictionary<string, long> CompanyIds = new Dictionary<string, long>();

				async Task<long> CompanyId(string account)
				{
					if (!CompanyIds.TryGetValue(account, out long Id))
					{
						PrimaryCompany Pc = await Azure.Client.RequestGetPrimaryCompanyByCustomerCode(account);
						// -1 when the server returns no company, which marks the line as unknown
						// below.
						CompanyIds[account] = Id = Pc?.Company?.CompanyId ?? -1;
					}
					return Id;
				}

				// Matches the description ignoring case, giving -1 when no package type matches.
				int PackageTypeId(string name) => Data.PackageTypeObjects.FirstOrDefault(P => P.Description.TrimToLower() == name.TrimToLower())?.PackageTypeId ?? -1;

				// Either file may be left unset; each chosen file is read and counted separately.
				if (ImportOverridesFileName.IsNotNullOrWhiteSpace())
				{
					Csv Csv = Csv.ReadFromFile(ImportOverridesFileName);
					int Count = 0;
					for (int I = 1; I < Csv.RowCount; I++)
					{
						if (Csv.IsRowBlank(I))
							continue;

						Row Row = Csv[I];
						long Company = await CompanyId(Row[0].AsString.Trim());
						int From = PackageTypeId(Row[1].AsString), To = PackageTypeId(Row[2].AsString);
						if (Company < 0 || From < 0 || To < 0)
							Messages.Add($"Overrides line {I + 1}: unknown account or package type");
						else
						{
							await Azure.Client.RequestAddUpdatePackageOverride(new OverridePackage { CompanyId = Company, FromPackageTypeId = From, ToPackageTypeId = To, SortIndex = -1 });
							++Count;
						}
					}
					// Counts only the lines sent; each rejected line has its own message.
					Messages.Add($"{Count} package override(s) imported from {ImportOverridesFileName}");
				}

				if (ImportDiscountsFileName.IsNotNullOrWhiteSpace())
				{
					Csv Csv = Csv.ReadFromFile(ImportDiscountsFileName);
					int Count = 0;
					for (int I = 1; I < Csv.RowCount; I++)
					{
						if (Csv.IsRowBlank(I))
							continue;

						Row Row = Csv[I];
						long Company = await CompanyId(Row[0].AsString.Trim());
						// The service level is matched on OldName, ignoring case.
						ServiceLevel Level = Data.CompleteServiceLevels.FirstOrDefault(S => S.OldName.TrimToLower() == Row[1].AsString.TrimToLower());
						int Package = PackageTypeId(Row[2].AsString);
						// 0 replaces the price, 1 takes a percentage off, as on the account screen.
						int DiscountType = Row[3].AsString.TrimToLower().StartsWith("p") ? 1 : 0;
						// ZoneId gives -1 for a blank cell or "All", which passes the null test
						// below.
						int? FromZone = ZoneId(Data, Row[4].AsString), ToZone = ZoneId(Data, Row[5].AsString);
						// decimal.TryParse uses the current culture, so the decimal separator
						// follows the machine's settings.
						bool ValueOk = decimal.TryParse(Row[6].AsString.Trim(), out decimal Value);
						// A line is sent only when every column resolves; otherwise none of it is
						// sent.
						if (Company < 0 || Level == null || Package < 0 || FromZone == null || ToZone == null || !ValueOk)
							Messages.Add($"Discounts line {I + 1}: unknown account, service level, package type or zone, or a value that is not a number");
						else
						{
							await Azure.Client.RequestAddUpdatePackageRedirect(new RedirectPackage
							{
								CompanyId = Company,
								ServiceLevelId = Level.ServiceLevelId,
								PackageTypeId = Package,
								OverrideId = DiscountType,
								FromZoneId = FromZone.Value,
								ToZoneId = ToZone.Value,
								Charge = Value
							});
							++Count;
						}
					}
					Messages.Add($"{Count} discount(s) imported from {ImportDiscountsFileName}");
				}
			}
			catch (Exception E)
			{
				// An exception stops the remaining lines, including the whole discounts file if it
				// is thrown during the overrides. Messages gathered so far are kept.
				Logging.WriteLogLine("Exception thrown importing overrides/discounts: " + E);
				Messages.Add("Import failed: " + E.Message);
			}
			finally
			{
				IsImportRunning = false;
				View?.ClearWaitCursor();
			}

			// Set after the finally block, replacing any earlier Results text.
			Results = string.Join("\n", Messages);
		}

		/// <summary>
		/// A blank zone or "All" stands for every zone (-1); an unknown name gives null.
		/// </summary>
		private static int? ZoneId(GlobalDataModel data, string name)
		{
			// Example: " All " becomes "all" and gives -1. A name matching no zone gives null,
			// which rejects the line.
			name = name.TrimToLower();
			if (name is "" or "all")
				return -1;
			return data.ZoneObjects.FirstOrDefault(Z => Z.Name.TrimToLower() == name)?.ZoneId;
		}
	}
}

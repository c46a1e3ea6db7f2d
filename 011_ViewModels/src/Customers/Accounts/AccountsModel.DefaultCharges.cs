/*
 * Builds and saves an account's default charges. RawCharges flags (IsOverrideApplied,
 * IsChargeApplied) become per-account DisplayCharge entries whose ids come from
 * PriceTripHelper.MakeDefaultChargeId. Those entries are cached in DictAccountIdDefaultCharges,
 * sent through Azure.Client, and the shared GlobalDataModel charges are then reloaded. The partial
 * class also rebinds the overrides and discounts list views, sets a raw charge's value from text,
 * copies postal codes from a CSV import into account shipping addresses, and rechecks a pending
 * password from a timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using AzureRemoteService;
using EvraVex;
using Protocol.Data;
using ViewModels.Trips;
using ViewModels.Trips.TripEntry;
using XamlViewModel.Wpf;
using Xceed.Wpf.Toolkit;
using System.Linq.Expressions;
using System.Threading;
using Utils.Csv;
using Timer = System.Timers.Timer;
using Windows = Utils.Windows;
using Ids;

namespace ViewModels.Customers.Accounts
{
    public partial class AccountsModel : ViewModelBase
    {
	    /// <summary>
	    /// Both prefixes are read once, when the type is first used, from the main data context.
	    /// </summary>
	    public static readonly string ACCOUNT_CHARGE_PREFIX = Globals.DataContext.MainDataContext.ACCOUNT_CHARGE_PREFIX;
        public static readonly string SURCHARGE_PREFIX = Globals.DataContext.MainDataContext.SURCHARGE_PREFIX;
		public string GlobalAddressBookId { get; set; } = Globals.DataContext.MainDataContext.GLOBAL_ADDRESS_BOOK_NAME;
		/// <summary>
		/// Maps an account name to its customer code; the positional update method uses it to turn
		/// SelectedAccountName into an id, falling back to the name itself.
		/// </summary>
		private Dictionary<string, CustomerCodeCompanyName> DictCustomerNamesIds = new Dictionary<string, CustomerCodeCompanyName>();
		/// <summary>
		/// Setting ItemsSource to null before rebinding makes the ListView re-read
		/// DisplayPackageOverrides even when the property returns the same collection instance.
		/// </summary>
		private void FixForceToPackage()
		{
			View.LvOverrides.ItemsSource = null;
			RaisePropertyChanged(nameof(DisplayPackageOverrides));
			View.LvOverrides.ItemsSource = DisplayPackageOverrides;
		}
		private void FixForceAccountDiscounts()
		{
			View.LvDiscounts.ItemsSource = null;
			RaisePropertyChanged(nameof(DisplayAccountDiscounts));
			View.LvDiscounts.ItemsSource = DisplayAccountDiscounts;
		}

		/// <summary>
		/// Returns the account's charges that IsSurcharge rejects, ordered by SortIndex and then
		/// ChargeId so the list order is stable when sort indexes tie.
		/// </summary>
		private List<Charge> GetAccountCharges(string id)
		{
			return GlobalDataModel.AllCharges
				.Where(C => !IsSurcharge(C) && C.AccountId == id)
				.OrderBy(C => C.SortIndex)
				.ThenBy(C => C.ChargeId)
				.ToList();
		}

		public Action<string> OnSetPassword = null;
		public Func<(string password, string confirmPassword)> OnGetPassword = null;
		private string PasswordToCheck = "";
        /// <summary>
        /// Turns the flags on RawCharges into the selected account's default charges, caches them,
        /// and sends the merged charge list to the server. Passing false for showMessage suppresses
        /// both message boxes.
        /// </summary>
        public async Task DoUpdateDefaultCharges(bool showMessage = true)
        {
			if (Strings.IsNotNullOrWhiteSpace(SelectedAccountName))
			{
				Charges ToDelete = new Charges();
				DefaultCharges = new List<DisplayCharge>();

				// OldDcs is a separate list, so lookups below see the defaults as they were before
				// this pass. A missing cache entry is only logged, and every applied raw charge is
				// then created as a new default.
				List<DisplayCharge> OldDcs = new List<DisplayCharge>();
				if (DictAccountIdDefaultCharges.ContainsKey(SelectedAccountId))
					OldDcs.AddRange(DictAccountIdDefaultCharges[SelectedAccountId]);
				else
					Windows.Logging.WriteLogLine("ERROR DictAccountIdDefaultCharges doesn't contain an entry for " + SelectedAccountId);

				foreach (DisplayCharge Dc in RawCharges)
				{
					Windows.Logging.WriteLogLine("DEBUG ChargeId: " + Dc.ChargeId + " IsOverrideApplied: " + Dc.IsOverrideApplied + " IsChargeApplied: " + Dc.IsChargeApplied);

					if (Dc.IsOverrideApplied || Dc.IsChargeApplied)
					{ // Override and/or Charge - Get or Create
						// Existing defaults are matched by the composed default id, not by the raw
						// ChargeId.
						DisplayCharge Found = OldDcs.Where(D => D.ChargeId == PriceTripHelper.MakeDefaultChargeId(SelectedAccountId, Dc.ChargeId)).FirstOrDefault();
						if (Found != null)
						{
							// This branch needs at least one flag, so MakeSortIndex returns -1, -2
							// or -3 here and the sort index is always replaced.
							short Si = MakeSortIndex(Dc);
							if (Si < 0)
								Found.SortIndex = Si;

							// A sort index difference is only logged here; no other action depends
							// on it.
							if (Found.SortIndex != Dc.SortIndex)
							{
								Windows.Logging.WriteLogLine("Saving modified Default Charge: " + Dc.ChargeId);
							}
                            Found.Value = Dc.Value;
							DefaultCharges.Add(Found);
						}
						else
						{
            				// The new default is copied from the raw charge, then its id and
            				// account are switched to the selected account.
            				DisplayCharge NewDefault = new DisplayCharge(Dc)
							{
								ChargeId = PriceTripHelper.MakeDefaultChargeId(
								SelectedAccountId, 
								Dc.ChargeId),
								AccountId = SelectedAccountId
							};

							short Si = MakeSortIndex(Dc);
							if (Si < 0)
								NewDefault.SortIndex = Si;
							NewDefault.Value = Dc.Value;

							Windows.Logging.WriteLogLine("Adding Default Charge: " + NewDefault.ChargeId);
                            DefaultCharges.Add(NewDefault);
						}
					}
					else
					{ // Delete
						// A raw charge with neither flag marks its existing default, if any, for
						// deletion.
						string Id = PriceTripHelper.MakeDefaultChargeId(SelectedAccountId, Dc.ChargeId);
						DisplayCharge Found = OldDcs.Where(D => D.ChargeId == Id).FirstOrDefault();
						if (Found != null)
						{
							Windows.Logging.WriteLogLine("Deleting Default Charge: " + Found.ChargeId);
							ToDelete.Add(Found);
							DefaultCharges.Remove(Found);
						}
					}
				}

                // The cache is replaced with the list rebuilt above, so later calls compare
                // against this state.
                DictAccountIdDefaultCharges[SelectedAccountId] = DefaultCharges;

				Charges ToSave = new Charges();
                foreach (DisplayCharge Dc in DefaultCharges)
				{
                    // Any default whose id is in ToDelete is kept out of the save list.
                    if (ToDelete.Count == 0 || !ToDelete.Where(c => c.ChargeId == Dc.ChargeId).Any())
                    {
                        ToSave.Add(Dc.GetAsCharge());
                    }
                }

                Windows.Logging.WriteLogLine("Getting charges...");

                // Server charges are merged so the whole list is sent, not just this account's
                // defaults. Example: server holds A, B and C, ToSave holds B', and ToDelete holds
                // C; A is added, giving B' and A.
                List<Charge> FromServer = new List<Charge>();
                Charges Result = await Azure.Client.RequestGetAllCharges();
                // If the server returns null, only the locally built defaults are sent.
                if (Result != null)
                {
                    foreach (Charge Charge in Result)
                    {
                        bool Exists = ToDelete.Where(C => C.ChargeId == Charge.ChargeId).Any();
                        if (!Exists)
                        {
                            var Found = ToSave.Where(C => C.ChargeId == Charge.ChargeId).FirstOrDefault();
                            if (Found == null)
                                FromServer.Add(Charge);
                        }
                    }
                }

                foreach (Charge C in FromServer)
                {
                    ToSave.Add(C);
                }

                Windows.Logging.WriteLogLine("Adding/Updating " + ToSave.Count + " Default Charges");
                Windows.Logging.WriteLogLine("Deleting " + ToDelete.Count + " Default Charges");

                await Azure.Client.RequestAddUpdateCharges(ToSave);
				// GlobalDataModel.DefaultCharges is set to the sent list before the reload that
				// follows.
				this.GlobalDataModel.DefaultCharges = ToSave;
				// The Charges and Rate Wizards send the whole list back from AllCharges, so it is read again.
				await this.GlobalDataModel.GetCharges();

				if (showMessage)
				{
					string Title = FindStringResource("AccountsDefaultChargesUpdatedTitle");
					string Message = FindStringResource("AccountsDefaultChargesUpdatedMessage");
					Message = Message.Replace("@1", this.SelectedAccountName);
					// Dispatcher.Invoke shows the box on the UI thread whatever thread resumes
					// after the awaits.
					Dispatcher.Invoke(() =>
					{
						Xceed.Wpf.Toolkit.MessageBox.Show(Message, Title, MessageBoxButton.OK, MessageBoxImage.Information);
					});
				}
			}
			else
			{
				// Reached when no account name is selected; this message uses the error icon.
				if (showMessage)
				{
					string Title = FindStringResource("AccountsDefaultChargesUpdatedTitle");
					string Message = FindStringResource("AccountsDefaultChargesUpdatedSelectAccountMessage");
					Message = Message.Replace("@1", this.SelectedAccountName);
					Dispatcher.Invoke(() =>
					{
						Xceed.Wpf.Toolkit.MessageBox.Show(Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
					});
				}
			}
		}
		/// <summary>
		/// Encodes the two flags as a negative sort index: both flags give -3, override only -2,
		/// charge only -1, neither 0.
		/// </summary>
		private static short MakeSortIndex(DisplayCharge dc)
		{
			short result = 0;

			if (dc.IsOverrideApplied)
			{
				if (dc.IsChargeApplied)
				{
					result = -3;
				}
				else
					result = -2;
			}
			else if (dc.IsChargeApplied)
				result = -1;

			return result;
		}
		/// <summary>
		/// Another update path that compares the cached defaults with RawCharges position by
		/// position, sending only changed entries. It also flags cleared entries with DeleteCharge
		/// instead of merging the server list.
		/// </summary>
		public async Task DoUpdateDefaultCharges_FromTerrysBranch(bool showMessage = true)
		{
			if (!IsInDesignMode)
			{
				string Account = Strings.NullTrim(this.SelectedAccountName);
				if (Account != "")
				{
					// Uses the customer code for a known account name, otherwise the trimmed name
					// itself.
					string Id = DictCustomerNamesIds.TryGetValue(Account, out var CustomerNamesId) ? CustomerNamesId.CustomerCode : Account;

					DefaultCharges = new List<DisplayCharge>();
					if (DictAccountIdDefaultCharges.TryGetValue(Id, out var OldValues))
					{
						var NewValues = this.RawCharges;

						int ChargesCount = NewValues.Count;
						// Only runs when both lists have the same length; otherwise execution
						// falls through to the select-account error message.
						if (OldValues.Count == ChargesCount)
						{
							Charges ToUpdate = new Charges();

							for (int I = 0; I < ChargesCount; I++)
							{
								DisplayCharge Old = OldValues[I];
								DisplayCharge New = NewValues[I];

								// Only entries that compare unequal are considered for sending.
								if (Old != New)
								{
									if (New.IsChargeApplied || New.IsOverrideApplied)
									{
										Windows.Logging.WriteLogLine("Saving modified Default Charge: " + New.ChargeId);
										New.AccountId = Id;
										// The raw charge object itself is changed in place: its
										// AccountId and ChargeId are rewritten to the default form
										// before sending.
										New.ChargeId = PriceTripHelper.MakeDefaultChargeId(Id, New.ChargeId);

										ToUpdate.Add(New);
									}
									else if (Old.IsChargeApplied || Old.IsOverrideApplied)
									{
										// A charge that had a flag before and has none now is sent
										// with DeleteCharge set rather than left out.
										New.DeleteCharge = true;

										New.AccountId = Id;
										New.ChargeId = PriceTripHelper.MakeDefaultChargeId(Id, New.ChargeId);

										ToUpdate.Add(New);
									}
								}
								// Entries flagged for deletion are not kept in the rebuilt cache.
								if (!New.DeleteCharge)
									DefaultCharges.Add(New);
							}

							this.DictAccountIdDefaultCharges[Id] = DefaultCharges;

							if (ToUpdate.Count > 0)
							{
								await Azure.Client.RequestAddUpdateCharges(ToUpdate);
								// After sending, waits one second, then reloads GlobalDataModel
								// charges and the raw charges.
								await Task.Delay(1000);
								await this.GlobalDataModel.GetCharges();
								this.GetRawCharges();
							}

							if (showMessage)
							{
								string Title = FindStringResource("AccountsDefaultChargesUpdatedTitle");
								string Message = FindStringResource("AccountsDefaultChargesUpdatedMessage");
								Message = Message.Replace("@1", Account);
								Dispatcher.Invoke(() =>
								{
									Xceed.Wpf.Toolkit.MessageBox.Show(Message, Title, MessageBoxButton.OK, MessageBoxImage.Information);
								});
							}
							// Returning here skips the error message below.
							return;
						}
					}
					else
						Windows.Logging.WriteLogLine("ERROR DictAccountIdDefaultCharges doesn't contain an entry for " + Id);
				}

				// Reached when the account is blank, has no cache entry, or its list length
				// differs from RawCharges.
				if (showMessage)
				{
					string Title = FindStringResource("AccountsDefaultChargesUpdatedTitle");
					string Message = FindStringResource("AccountsDefaultChargesUpdatedSelectAccountMessage");
					Message = Message.Replace("@1", Account);
					Dispatcher.Invoke(() =>
					{
						Xceed.Wpf.Toolkit.MessageBox.Show(Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
					});
				}
			}
		}

		public DisplayCharge SelectedDefaultCharge { get; set; } = null;
		/// <summary>
		/// Sets Value on the first RawCharges entry with this ChargeId. Text without a dot gets
		/// ".00" appended, so "12" becomes 12.00. Blank input or text that Decimal.TryParse
		/// rejects, such as "abc", changes nothing.
		/// </summary>
		public void SetNewValueForSelectedDisplayCharge(string chargeId, string newValue)
        {
            if (Strings.IsNotNullOrWhiteSpace(chargeId) && Strings.IsNotNullOrWhiteSpace(newValue))
            {
                if (newValue.IndexOf(".", StringComparison.Ordinal) == -1)
                    newValue += ".00";
                if (Decimal.TryParse(newValue, out var NewValue))
				{
                    foreach(var D in RawCharges)
                    {
                        if (D.ChargeId == chargeId)
                        {
                            D.Value = NewValue;
                            break;
						}
					}
				}
			}
		}

		public string ImportSource = @"C:\Users\sampleuser\Documents\Ids\melnoro\Fixed-Formatted_GlobalAddressBookImport_Jan112024.csv";
		/// <summary>
		/// Reads the CSV at ImportSource, maps an address key to a postal code, then walks every
		/// account and saves a differing shipping postal code when the key matches.
		/// </summary>
		public void ImportFromGlobalAddressBookImport()
		{
			Csv Csv = Csv.ReadFromFile(ImportSource);
			Dictionary<string, string> dictPCode = new Dictionary<string, string>();
			if (Csv != null && Csv.RowCount > 0)
			{
				Windows.Logging.WriteLogLine($"Importing {Csv.RowCount} Global Address Book Import Records");
				// Starts at 1, so the first CSV row is never used as data.
				for (int i = 1; i < Csv.RowCount; i++)
				{
					Row row = Csv[i];
                    // Columns 3, 2, 4 and 5 are joined in the same order as the account key built
                    // below, then lowercased, so the two keys can match.
                    string key = ((row[3].AsString.Trim() + 
						row[2].AsString.Trim() + 
						row[4].AsString.Trim() + 
						row[5].AsString.Trim())).ToLower();

                    // When several rows share a key, the first row's code is kept.
                    if (!dictPCode.ContainsKey(key))
					{
						dictPCode.Add(key, row[7].AsString.Trim());// ShippingAddress.PostalZip
					}
				}
			}

			int count = 0;
			if (dictPCode.Count > 0 && View != null)
			{
				bool isMelnoro = Globals.Company.CompanyName.ToLower().StartsWith("melnoro");

				ParallelOptions Options = new ParallelOptions()
				{
					MaxDegreeOfParallelism = 1
				};
                	
				// MaxDegreeOfParallelism of 1 runs the accounts one at a time. Each step sets
				// SelectedAccountName and reads the Selected* properties, which all accounts
				// share.
				Parallel.ForEach(AccountNames, Options, (name) =>
				{
		        	SelectedAccountName = name;
					// Loads the selected account's fields and returns a code that is only logged.
					string pcode = WhenSelectedAccountChangesForImport();
		            Windows.Logging.WriteLogLine("Checking " + name + " pcode: " + pcode);

					string key = (SelectedAccountShippingSuite?.Trim() +
								SelectedAccountShippingStreet?.Trim() +
								SelectedAccountShippingCity?.Trim() +
								SelectedAccountShippingProvState?.Trim()).ToLower();

					// A match needs the company-name check to pass and an imported code one or two
					// characters long.
					bool isMatch = isMelnoro && dictPCode.ContainsKey(key) && (dictPCode[key].Length == 1 || dictPCode[key].Length == 2);
					// Only accounts whose current shipping postal code differs from the imported
					// one are changed and saved.
					if (dictPCode.ContainsKey(key) && isMatch && dictPCode[key] != SelectedAccountShippingPostalZip.Trim())
                    {
                        Windows.Logging.WriteLogLine("\tFound one for " + SelectedAccountBillingCompanyName + " key " + key + " - ShippingAddress.PostalZip: " + SelectedAccountShippingPostalZip.Trim() + " ImportFile: " + dictPCode[key]);
                        SelectedAccountShippingPostalZip = dictPCode[key];
                        SaveAccountDetailsForImport(View.DictControls);
                        count++;
                    }

                });

				Windows.Logging.WriteLogLine($"Updated {count} Shipping Addresses in {AccountNames.Count} Accounts with pcodes from import file\n{ImportSource}\n");
			}

		}
		public string CurrentLoginCode = "";
		/// <summary>
		/// Timer handler: sends PasswordToCheck as a time-limited token to the server. If the
		/// server rejects it, FormatError becomes the message, and DoSaveEnable runs either way.
		/// </summary>
		private async void LoadingTimer(object sender, System.Timers.ElapsedEventArgs e)
		{
			this.PasswordInError = !await Azure.Client.RequestIsPasswordValid(Encryption.ToTimeLimitedToken(this.PasswordToCheck));
			if(PasswordInError) this.PasswordErrorMessage = this.FormatError;
			DoSaveEnable();
		}
	}
}

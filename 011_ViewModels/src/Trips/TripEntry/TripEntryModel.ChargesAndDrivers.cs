/*
 * Loads and holds the package type, charge, driver and address lists for trip entry, and reacts
 * when the selected account changes. Package types come from the global data model. Charges and
 * drivers are fetched through the Azure client, and charges are split by id prefix into ordinary,
 * per-account default and surcharge lists. After an account change, the primary company chooses
 * the customer entry and the current trip's countries and regions are applied. Addresses are then
 * loaded either from the account's companies or from the global address book, with view and
 * bound-list updates marshalled through the Dispatcher.
 */
#region using

using AzureRemoteService;
using Ids;
using Protocol.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Utils;
using ViewModels.Customers;
using ViewModels.GlobalData;
using ViewModels.Trips.Boards.Common;
using Xceed.Wpf.Toolkit;
using XamlViewModel.Wpf;

using static Utils.Windows.Logging;
using System.Runtime.InteropServices.ComTypes;

#endregion using

#nullable enable
namespace ViewModels.Trips.TripEntry
{
	public partial class TripEntryModel : ViewModelBase
	{
		/// <summary>
		/// Method is used to get the Package Types mostly from globals, which are global information between the Trips and the LoadBoards
		/// </summary>
		public void GetPackageTypes()
		{
			// Skipped entirely in the designer, so designer previews keep the property defaults.
			if (!IsInDesignMode)
			{

				try
				{
					List<PackageType>? ptl = GlobalDataModel.PackageTypeObjects;
					if (ptl != null)
					{
						// Hidden types are dropped and the rest are sorted by SortOrder, with
						// Description breaking ties, so two types sharing SortOrder 1 appear
						// alphabetically.
						List<string> PTypes = ptl.Where(Pt => !Pt.HideOnTripEntry).OrderBy(Pt => Pt.SortOrder).ThenBy(Pt => Pt.Description).Select(Pt => Pt.Description).ToList<string>();

						// PackageTypes is set on the UI thread. The two lists below are cleared
						// and refilled in place, so existing references to them stay valid.
						Dispatcher.Invoke(() =>
						{
							PackageTypes = PTypes;
						});
						AllPackageTypes.Clear();
						AllPackageTypes.AddRange(PTypes);
						PackageTypeObjects.Clear();
						// Unlike PackageTypes and AllPackageTypes, PackageTypeObjects receives
						// every type, including those with HideOnTripEntry set.
						PackageTypeObjects.AddRange(ptl.Select(P => P).ToList<PackageType>());
					}

				}
				catch (Exception e)
				{
					Utils.Windows.Logging.WriteLogLine("Exception thrown: " + e, "GetCompanyNames", "SearchTripsModel");
					MessageBox.Show("Error fetching Company Names\n" + e, "Error", System.Windows.MessageBoxButton.OK);
				}
			}
		}

		public List<TripCharge> TripCharges { get => Get<List<TripCharge>>(() => TripCharges, new List<TripCharge>()); set => Set(() => TripCharges, value); }
		public List<Charge> Charges { get => Get(() => Charges, GlobalDataModel.Charges); set => Set(() => Charges, value); }
		public List<Charge> DefaultCharges { get => Get(() => DefaultCharges, GlobalDataModel.DefaultCharges); set => Set(() => DefaultCharges, value); }


		public List<Charge> SurchargeCharges { get => Get(() => SurchargeCharges, GlobalDataModel.SurchargeCharges); set => Set(() => SurchargeCharges, value); }

		public List<Charge> ApplicableSurchargeCharges { get => Get(() => ApplicableSurchargeCharges, new List<Charge>()); set => Set(() => ApplicableSurchargeCharges, value); }

		public Dictionary<int, List<Charge>> DictRowSurcharge { get => Get(() => DictRowSurcharge, new Dictionary<int, List<Charge>>()); set => Set(() => DictRowSurcharge, value); }


		/// <summary>
		/// A null accountId falls back to SelectedAccount. Matching reads
		/// GlobalDataModel.DefaultCharges rather than the DefaultCharges property, and keeps ids
		/// containing the account wrapped in underscores: account "ABC" matches any id containing
		/// "_ABC_".
		/// </summary>
		public List<Charge> GetDefaultChargesForAccount(string? accountId=null)
		{
			List<Charge> ChargesForAccount = new List<Charge>();

			if (accountId == null) accountId = SelectedAccount;
				ChargesForAccount = GlobalDataModel.DefaultCharges.Where(D => D.ChargeId.Contains("_" + accountId + "_")).ToList<Charge>();
			return ChargesForAccount;
		}

		/// <summary>
		/// Tied to the Charges property by DependsUpon. It rebuilds the view's charges on the UI
		/// thread and does nothing when no view is attached.
		/// </summary>
		[DependsUpon("Charges")]
		public void WhenChargesChanges()
		{
			Dispatcher.Invoke(() =>
			{
				View?.BuildCharges(null);
			});
		}

		public async Task GetCharges()
		{
			if (!IsInDesignMode)
			{
				try
				{
					WriteLogLine("Getting charges...");
					// A single request feeds all three lists. Ids with neither prefix go to
					// Charges, and each list is ordered by SortIndex.
					Charges Result = await Azure.Client.RequestGetAllCharges();

					Charges = Result.Where(C => ((!C.ChargeId.StartsWith(ACCOUNT_CHARGE_PREFIX)) && (!C.ChargeId.StartsWith(SURCHARGE_PREFIX)))).OrderBy(C => C.SortIndex).ToList<Charge>();
					DefaultCharges = Result.Where(C => (C.ChargeId.StartsWith(ACCOUNT_CHARGE_PREFIX))).OrderBy(C => C.SortIndex).ToList<Charge>();
					SurchargeCharges = Result.Where(C => (C.ChargeId.StartsWith(SURCHARGE_PREFIX))).OrderBy(C => C.SortIndex).ToList<Charge>();

					WriteLogLine($"Found {Charges.Count} charges, {DefaultCharges.Count} default charges, {SurchargeCharges.Count} surcharges");
				}
				catch (Exception e)
				{
					WriteLogLine("Exception thrown: " + e);
					MessageBox.Show("Error fetching Charges\n" + e, "Error", System.Windows.MessageBoxButton.OK);
				}
			}
		}

		/// <summary>
		/// Has no design-mode check and no try/catch, so a failed request propagates to whoever
		/// awaits this, and SurchargeCharges is left unchanged.
		/// </summary>
		public async Task GetSurcharges()
		{
			List<Charge> charges = new List<Charge>();
				Charges Result = await Azure.Client.RequestGetAllCharges();
				charges = Result.Where(C => (C.ChargeId.StartsWith(SURCHARGE_PREFIX))).OrderBy(C => C.SortIndex).ToList<Charge>();
			
			WriteLogLine($"Found {charges.Count} surcharges");
			SurchargeCharges = charges;

		}

		public IList Drivers { get => Get(() => Drivers, (IList)GlobalDataModel.Drivers); set => Set(() => Drivers, value); }

		private async Task GetDrivers()
		{
			if (!IsInDesignMode)
			{
				try
				{
					StaffLookupSummaryList? Drvs = await Azure.Client.RequestGetDrivers();
					if (Drvs != null)
					{
						// Only the staff ids are kept, ordered case-insensitively by their
						// lowercased form.
						Drivers = Drvs.OrderBy(D => D.StaffId.ToLower()).Select(D => D.StaffId).ToList<string>();
						// The none-dispatching route id is removed from the list just assigned, so
						// it never appears among the drivers.
						if (Drivers.Contains(Globals.DataContext.MainDataContext.NONE_DISPATCHING_ROUTE)) Drivers.Remove(Globals.DataContext.MainDataContext.NONE_DISPATCHING_ROUTE);
					}
				}
				catch (Exception E)
				{
					WriteLogLine("Exception thrown: " + E);
					MessageBox.Show("Error fetching Drivers\n" + E, "Error", System.Windows.MessageBoxButton.OK);
				}
			}
		}

		public string? SelectedDriver { get => Get(() => SelectedDriver, ""); set => Set(() => SelectedDriver, value); }

		public List<CompanyByAccountSummary> Addresses { get => Get(() => Addresses, new List<CompanyByAccountSummary>()); set => Set(() => Addresses, value); }

		public List<string> AddressNames { get => Get(() => AddressNames, new List<string>()); set => Set(() => AddressNames, value); }

		public Dictionary<string, CompanyDetail> DetailedAddresses { get => Get<Dictionary<string, CompanyDetail>>(() => DetailedAddresses, new Dictionary<string, CompanyDetail>()); set => Set(() => DetailedAddresses, value); }

		/// <summary>
		/// async void: a failed primary-company lookup is logged and skipped, and
		/// callers cannot await completion.
		/// </summary>
		public async void WhenAccountChanges()
		{
			// Runs only outside the designer and only when an account is selected.
			if (!IsInDesignMode && SelectedAccount.IsNotNullOrWhiteSpace())
			{
				Account = SelectedAccount;
				// The account-change handler finishes before the primary company is requested.
				await WhenSelectedAccountChanges(false);

				PrimaryCompany? Company = null;
				// A failed lookup is only logged. Company stays null, which skips the customer and
				// country/region steps, but addresses are still loaded below.
				try
				{
					Company = await Azure.Client.RequestGetPrimaryCompanyByCustomerCode(SelectedAccount);
				}
				catch (Exception e)
				{
					WriteLogLine("Exception thrown: " + e);
				}
				if (Company != null)
				{
					// The billing company's name is preferred and the company's own name is the
					// fallback. Either is used only if it is a CompanyFullNames key; otherwise
					// Customer keeps its value.
					string CandidateName = Company.BillingCompany.CompanyName;
					if (CompanyFullNames.ContainsKey(CandidateName))
					{
						Customer = CandidateName;
					}
					else
					{
						CandidateName = Company.Company.CompanyName;
						if (CompanyFullNames.ContainsKey(CandidateName))
						{
							Customer = CandidateName;
						}
					}
					// i is the key's position in CompanyFullNames.Keys enumeration order and is
					// applied as cbCustomer's SelectedIndex. Invoke runs synchronously, so the
					// lambda sees the current i.
					int i = 0;
					foreach(string key in CompanyFullNames.Keys)
					{
						if (Customer == key)
						{
							if (View == null) break;
							Dispatcher.Invoke(() =>
							{
								View.cbCustomer.SelectedIndex = i;
								View.ApplyDefaultChargesAlwaysApplied();
							});
								break;
						}
					i++;
					}
					CustomerNotes = Company.BillingCompany.Notes;
					// The test passes whenever any one comparison differs, so in practice a
					// non-blank trip value wins. If PickupCountry is "Canada" and the trip has
					// "USA", it becomes "USA". A blank trip value leaves the field unchanged.
					if ((PickupCountry.IsNullOrWhiteSpace()) || (PickupCountry != CurrentTrip?.PickupAddressCountry) || (PickupCountry != Company.Company?.Country) || (PickupCountry != Company.BillingCompany?.Country))
					{
						if ((CurrentTrip != null) && (CurrentTrip.PickupAddressCountry.IsNotNullOrWhiteSpace())) PickupCountry = CurrentTrip.PickupAddressCountry;
					}
					if ((DeliveryCountry.IsNullOrWhiteSpace()) || (DeliveryCountry != CurrentTrip?.DeliveryAddressCountry) || (DeliveryCountry != Company.Company?.Country) || (DeliveryCountry != Company.BillingCompany?.Country))
					{
						if ((CurrentTrip != null) && (CurrentTrip.DeliveryAddressCountry.IsNotNullOrWhiteSpace())) DeliveryCountry = CurrentTrip.DeliveryAddressCountry;
					}

					if ((PickupProvState.IsNullOrWhiteSpace()) || (PickupProvState != CurrentTrip?.PickupAddressRegion) || (PickupProvState != Company.Company?.Region) || (PickupProvState != Company.BillingCompany?.Region))
					{
						if ((CurrentTrip != null) && (CurrentTrip.PickupAddressRegion.IsNotNullOrWhiteSpace())) PickupProvState = CurrentTrip.PickupAddressRegion;
					}
					if ((DeliveryProvState.IsNullOrWhiteSpace()) || (DeliveryProvState != CurrentTrip?.DeliveryAddressRegion) || (DeliveryProvState != Company.Company?.Region) || (DeliveryProvState != Company.BillingCompany?.Region))
					{
						if ((CurrentTrip != null) && (CurrentTrip.DeliveryAddressRegion.IsNotNullOrWhiteSpace())) DeliveryProvState = CurrentTrip.DeliveryAddressRegion;
					}
				}
				try
				{
					// Account-specific addresses are reloaded on every change. The global book is
					// loaded only while AddressNames is still empty.
					if (!String.IsNullOrEmpty(SelectedAccount)  && !UseGlobalAddressBook)
					{
						// Invoke returns the async lambda's Task, and awaiting it keeps this
						// method suspended until the whole dispatcher-side load finishes.
						await Dispatcher.Invoke(async () =>
						{
							List<CompanyByAccountSummary> Addrs = new List<CompanyByAccountSummary>();
							List<string> Names = new List<string>();
							SortedDictionary<string, CompanyByAccountSummary> Sd = new SortedDictionary<string, CompanyByAccountSummary>();
							// DetailedAddresses is replaced with a fresh dictionary, and Loaded
							// stays false while both requests are outstanding.
							DetailedAddresses = new Dictionary<string, CompanyDetail>();
							View?.SetWaitCursor();
							Loaded = false;
							CompanySummaryList Csl = await GetCompanySummaryForAccountId(Account);

							CompanyDetailList Details = await GetCompanyDetailListForAccountId(Account);
							Loaded = true;
							View?.ClearWaitCursor();
							// Details are keyed by lowercased company name. Blank names are
							// skipped, and for duplicates the first detail wins.
							foreach (CompanyDetail Detail in Details)
							{
								if (Detail.Company.CompanyName.IsNotNullOrWhiteSpace())
									if (!DetailedAddresses.ContainsKey(Detail.Company.CompanyName.ToLower())) DetailedAddresses.Add(Detail.Company.CompanyName.ToLower(), Detail);
							}
							// Summaries enter Sd only if the helper matches them against the
							// details. Lowercase keys make the sort and duplicate check
							// case-insensitive.
							foreach (CompanyByAccountSummary Cs in Csl)
							{
								if (DoesCustomerCompaniesDetailedContainCompanySummaryListItem(Details, Cs))
								{
									if (Cs.CompanyName.IsNotNullOrWhiteSpace())
										if (!Sd.ContainsKey(Cs.CompanyName.ToLower())) Sd.Add(Cs.CompanyName.ToLower(), Cs);
								}
							}

							// Each detail is converted into a summary using the address's company
							// name. It is added only when that name is not already present, so
							// summaries added above take precedence.
							foreach (CompanyDetail detail in Details)
							{
								CompanyByAccountSummary cbas = new CompanyByAccountSummary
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
									Suite = detail.Address.Suite
								};

								if (cbas.CompanyName.IsNotNullOrWhiteSpace() && !Sd.ContainsKey(cbas.CompanyName.ToLower())) Sd.Add(cbas.CompanyName.ToLower(), cbas);
							}

							// Enumerating the sorted keys once fills both lists in the same order,
							// so Addresses[n] and AddressNames[n] describe the same company.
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
							// The leading empty entry shifts AddressNames one place against
							// Addresses. Keys "acme" and "zeta" give Addresses [acme, zeta] and
							// AddressNames ["", acme, zeta]. The explicit notification is raised
							// because the insert mutates the list after assignment.
							AddressNames.Insert(0, string.Empty);
							RaisePropertyChanged("AddressNames");

							// Selection handlers are replayed only for dropdowns that are closed,
							// so an open list is not disturbed.
							if (!IsPickupAddressesDropDownOpen) View?.CbPickupAddresses_SelectionChanged(null, null);
							if (!IsDeliveryAddressesDropDownOpen) View?.CbDeliveryAddresses_SelectionChanged(null, null);
							if (Status1<2) await ApplyDefaultsToAddressFields();

						});
					}
					else if (UseGlobalAddressBook && AddressNames.Count == 0)
					{
							List<CompanyByAccountSummary> Addrs = new List<CompanyByAccountSummary>();
							List<string> Names = new List<string>();
							SortedDictionary<string, CompanyByAccountSummary> Sd = new SortedDictionary<string, CompanyByAccountSummary>();

							// The empty dictionary created above is discarded, and the global
							// address dictionary is read directly off the dispatcher.
							Sd = GlobalAddressesModel.GlobalAddresses;

							WriteLogLine("DEBUG Loading Global addresses and address names");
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

							Dispatcher.Invoke(() =>
							{
								Addresses = Addrs;
								AddressNames = Names;
								AddressNames.Insert(0, string.Empty);
								RaisePropertyChanged("AddressNames");

								if (!IsPickupAddressesDropDownOpen) View?.CbPickupAddresses_SelectionChanged(null, null);
								if (!IsDeliveryAddressesDropDownOpen) View?.CbDeliveryAddresses_SelectionChanged(null, null);
								if (Status1 < 2)
								{
									// Here the defaults are applied on a thread-pool task that is
									// not awaited, unlike the account branch, which awaits them.
									Task.Run(async () =>
									{
										await ApplyDefaultsToAddressFields();
									});
								}

							});
						WriteLogLine("DEBUG Done Loading Global addresses and address names");
						// Rates are recalculated only after a global-book load and only when a
						// view is attached. The account branch does not do this.
						if (View != null)
						{
							Dispatcher.Invoke(() =>
							{
							View.RecalculateAllRates();
							});
						}
					}
				}
				catch (Exception E)
				{
					// A failure in either branch is logged and shown in a message box, leaving the
					// address lists as they were at the point of failure.
					WriteLogLine("Exception thrown: " + E);
					MessageBox.Show("Error fetching Addresses\n" + E, "Error", System.Windows.MessageBoxButton.OK);
				}
			}
		}
	}
}

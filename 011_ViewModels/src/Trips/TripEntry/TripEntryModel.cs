/*
 * Holds the state of one trip entry tab as observable properties read and written through Get and
 * Set, with methods marked DependsUpon running when the named property changes. OnInitialised
 * prepares a new tab: it fills in the call taker and loads preferences, package types, inventory
 * and the map key. It then waits on the UI thread for the global address model to finish loading
 * before it builds the charges and sets Loaded. OnArgumentChange loads a given DisplayTrip into
 * the form. Package row inventory is kept in a map keyed by row number, and the call date and time
 * are kept merged in CallTime.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ViewModels.Customers;
using System.Windows.Threading;
using ViewModels.Trips.Boards.Common;
using ViewModels.GlobalData;
using Utils;
using Utils.Windows;
using Protocol;
using Protocol.Data;
using AzureRemoteService;
using EvveRen.TabControl;
using XamlViewModel.Wpf;

namespace ViewModels.Trips.TripEntry
{
    public partial class TripEntryModel : ViewModelBase
	{
		#region - Events -

		/// <summary>
		/// Invoked by WhenTripIdChanges with the id that the server rejected.
		/// </summary>
		public Action<string> OnInvalidTripId;
		public Action OnCannotEditDeleted;

		private DispatcherTimer UpdateAddressesTimer = null;
		private DispatcherTimer UpdateCompanyDataTimer = null;
		private DispatcherTimer UpdateGlobalAddressesTimer = null;

		#endregion

        /// <summary>
        /// Set to the invariant string form of a new Guid in OnInitialised and again on each
        /// OnArgumentChange that receives a DisplayTrip.
        /// </summary>
        public string GUID { get; set; }
        public TripEntry View;

		public CompanyAddress CompanyAddress = null;

		public Action<string> ScheduleTrip = null;

		public bool InTripChange;

		/// <summary>
		/// Set true at the end of the UI block in OnInitialised, and also in the finally block
		/// whenever a loading window exists, so the flag is raised even when initialisation threw.
		/// </summary>
		public bool Loaded { get => Get(() => Loaded, false); set => Set(() => Loaded, value); }

		public GlobalAddressesModel GlobalAddressesModel => Get(() => GlobalAddressesModel, GlobalAddressesModel.GetInstance(this));

		public GlobalDataModel GlobalDataModel => Get(() => GlobalDataModel, GlobalDataModel.GetInstance());

		/// <summary>
		/// This is async void, so an exception escaping it could not be observed by any caller; the
		/// whole body is wrapped so errors are only logged and the finally block still closes the
		/// loading window.
		/// </summary>
		protected override async void OnInitialised()
		{
			try
			{
				base.OnInitialised();
				Loaded = false;

				var globalData = GlobalDataModel.GetInstance();
				Logging.WriteLogLine($"DEBUG Is GlobalDataModel loaded? {GlobalDataModel.Loaded}");

				Guid newGuid = System.Guid.NewGuid();
				var gc = new System.ComponentModel.GuidConverter();
				GUID = gc.ConvertToInvariantString(newGuid);

				Logging.WriteLogLine("Starting...");

                // The data loading is skipped in the designer, leaving only the Guid and the log
                // lines.
                if (!IsInDesignMode)
				{
					// Set the call taker to the current user's logged in name.
					this.CallTakerId = Globals.DataContext.MainDataContext.UserName;

					// If any other trips entry tabs exist that already have company data, retrieve it from those tabs.
					// This prevents us from having to make a request again if the company data already exists.
					LoadCachedCompanyData();

					EnsureResellerAccountExistsForGlobalAddressBook();
					GetPreferences();

					GetPackageTypes();

					await Task.WhenAll();

					// Inventory and the map key are fetched at the same time, and both must finish
					// before the steps after this run.
					await Task.WhenAll(new[] { GetInventory(), GetBingMapApiKey() });

					WhenAddressNotesChange();
					WhenIsEditAddressButtonEnabledChanges();

					EnsurePredatesUserExistsIfEnabled();

					// The company lists come from the shared global address model, so this tab
					// uses whatever that model holds at this point, which may not be fully loaded
					// yet.
					DictCompanySummaryListsByAccountId = GlobalAddressesModel.GetInstance(this).DictCompanySummaryListsByAccountId;
					DictCompanyDetailListsByAccountId = GlobalAddressesModel.GetInstance(this).DictCompanyDetailListsByAccountId;

					CompanyNames = GlobalAddressesModel.CompanyNames;
					Companies = GlobalAddressesModel.Companies;

					// Dispatcher.Invoke with an async lambda returns the lambda's Task, so
					// awaiting it waits for the whole block, including the wait for the global
					// address model, while the controls are touched on the UI thread.
					await Dispatcher.Invoke(async () =>
					{
						if (View != null)
						{
							View.dtpCallDate.IsEnabled = View.tpCallTime.IsEnabled = IsCallTimeEnabled;
							View.cbDrivers.IsEnabled = IsDispatchToDriverEnabled;

							// Focus moves to the phone box and then to the account box, so the
							// account box ends up focused.
							View.tbCustomerPhone.Focus();
							View.cbAccount.Focus();
						}

						// The polling runs on a pool thread, so the UI thread stays free while
						// this await is pending.
						await WaitForGlobalAddressesModelToLoad();

						View?.BuildCharges(null);

						// Read again after the wait so the names and companies reflect the fully
						// loaded global address model.
						CompanyNames = GlobalAddressesModel.CompanyNames;
						Companies = GlobalAddressesModel.Companies;

						Loaded = true;
					});
				}
			}
			catch (Exception ex)
			{
				// Never but never ever have an exception that can freeze it up which is what the Exception will do as it stops the
				// execution of the code of the Async function which is loaded up in the OnInitialised().
				Logging.WriteLogLine(ex.ToString());
			}
			finally
			{
				// Runs whether or not initialisation threw, so the wait cursor and the loading
				// window never stay up.
				if (View?.WindowLoading != null)
				{
					Dispatcher.Invoke(() =>
					{
						View.ClearWaitCursor();
						View.WindowLoading.Close();
						Loaded = true;
					});
				}
			}
		}//End of OnInitialized

		public void OnDispose()
		{
			//Cancel all the awaited tasks to end the VM which has been closed/disposed. 
			CancellationToken.Cancel();
		}

		/// <summary>
		/// Only a DisplayTrip argument changes the form; any other argument only reloads the
		/// preferences.
		/// </summary>
		public override async void OnArgumentChange(object selectedTrip)
		{
			GetPreferences();

			if (selectedTrip is DisplayTrip Trip)
			{
				// The old packages and fields are cleared before the account and countries are
				// set, so nothing from the previous trip remains when CurrentTrip is replaced.
				Dispatcher.Invoke(() =>
				{
					TripPackages.Clear();
					View?.RemovePackageRows();
					Execute_ClearTripEntry();
					SelectedAccount = Trip.AccountId;
					PickupCountry = Trip.PickupAddressCountry;
					DeliveryCountry = Trip.DeliveryAddressCountry;
					View?.BuildCharges();
				});
				CurrentTrip = Trip;

				// Awaiting the DispatcherOperation waits only until the lambda returns its task;
				// the task from WhenCurrentTripChanges is not itself awaited here.
				await Dispatcher.InvokeAsync(async () =>
				{
					await WhenCurrentTripChanges(true);
				});

				Guid newGuid = System.Guid.NewGuid();
				var gc = new System.ComponentModel.GuidConverter();
				GUID = gc.ConvertToInvariantString(newGuid);

				if (View != null)
				{
					// Package values are applied after the rows have been cleared and the trip has
					// been set.
					Dispatcher.Invoke(() =>
					{
						View?.ApplyTripPackageValues(Trip.Packages);
					});
				}
			}
		}//End of OnArgumentChange

		/// <summary>
		/// Returns null when no resource has that key; a resource that is not a string makes the
		/// cast throw.
		/// </summary>
		public static string FindStringResource(String name)
		{
			return (string)Application.Current.TryFindResource(name);
		}

		[DependsUpon(nameof(Loaded))]
		private static async Task WaitForGlobalAddressesModelToLoad()
		{
			await Task.Run(() =>
			{
				while (!GlobalAddressesModel.Loaded)
				{
					Thread.Sleep(1000);
				}
			});

			Logging.WriteLogLine($"GlobalAddressesModel Loaded: {GlobalAddressesModel.Loaded}");
		}

		/// <summary>
		/// Walks the open program tabs and copies the company dictionaries from the first trip
		/// entry tab that has a non-empty one; the loop stops after that tab, taking both
		/// dictionaries when both are non-empty.
		/// </summary>
		private void LookForCompanyDataInOtherTabs()
		{
			var items = Globals.DataContext.MainDataContext.ProgramTabItems;
			bool foundSomething = false;

			foreach (var item in items)
			{
				if (item.Content is TripEntry view && view.DataContext is TripEntryModel tripEntry)
				{
					if (tripEntry.DictCompanySummaryListsByAccountId.Count > 0)
					{
						Logging.WriteLogLine("Found company summary list in another tab");
						DictCompanySummaryListsByAccountId = tripEntry.DictCompanySummaryListsByAccountId;
						foundSomething = true;
					}
					if (tripEntry.DictCompanyDetailListsByAccountId.Count > 0)
					{
						Logging.WriteLogLine("Found company detail list in another tab");
						DictCompanyDetailListsByAccountId = tripEntry.DictCompanyDetailListsByAccountId;
						foundSomething = true;
					}
				}

				if (foundSomething)
				{
					break;
				}
			}
		}//End of LookForCompanyDataInOtherTabs

		public IList Countries { get => Get(() => Countries, CountriesRegions.Countries); set => Set(() => Countries, value); }
		public bool StartNewTrip { get => Get(() => StartNewTrip, false); set => Set(() => StartNewTrip, value); }
		public bool IsTripIdNotEditable { get => Get(() => IsTripIdNotEditable, true); set => Set(() => IsTripIdNotEditable, value); }
		public bool TextBoxesEditable { get => Get(() => TextBoxesEditable, true); set => Set(() => TextBoxesEditable, value); }
		public bool TextBoxesReadonly { get => Get(() => TextBoxesReadonly, false); set => Set(() => TextBoxesReadonly, value); }
		public bool WidgetEnabled { get => Get(() => WidgetEnabled, false); set => Set(() => WidgetEnabled, value); }

		public DisplayTrip CurrentTrip { get => Get(() => CurrentTrip, new DisplayTrip()); set => Set(() => CurrentTrip, value); }

		public DisplayTrip PreviousTrip { get => Get(() => PreviousTrip, new DisplayTrip()); set => Set(() => PreviousTrip, value); }

		public ObservableCollection<DisplayPackage> TripPackages { get => Get(() => TripPackages, new ObservableCollection<DisplayPackage>()); set => Set(() => TripPackages, value); }

		/// <summary>
		/// All package rows are removed before they are built again, so a new collection never
		/// leaves duplicate rows in the view.
		/// </summary>
		[DependsUpon(nameof(TripPackages))]
		public void WhenTripPackagesChanges()
		{
			if (View != null)
			{
				Dispatcher.Invoke(() =>
				{
					View.RemovePackageRows();
					View.BuildPackageRows(this);
				});
			}
		}

		/// <summary>
		/// This is the total
		/// </summary>
		public decimal TotalTripRates { get => Get(() => TotalTripRates, 0.00m); set => Set(() => TotalTripRates, value); }

		/// <summary>
		/// A negative row is ignored. Each item is unselected before the list is stored, and an
		/// existing row's list is replaced rather than merged, so calling this twice for row 3
		/// leaves only the second list under key 3.
		/// </summary>
		public void AddUpdateInventoryToPackageRow(int row, List<ExtendedInventory> eis)
		{
			if (row > -1)
			{
				foreach (ExtendedInventory item in eis)
				{
					item.IsSelected = false;
				}

				if (TripItemsInventory.ContainsKey(row))
				{
					TripItemsInventory[row] = eis;
				}
				else
				{
					TripItemsInventory.Add(row, eis);
				}
			}
		}

		public List<ExtendedInventory> SelectedInventoryForTripItem { get => Get(() => SelectedInventoryForTripItem, new List<ExtendedInventory>()); set => Set(() => SelectedInventoryForTripItem, value); }

		/// <summary>
		/// A row with no stored inventory gets a new empty list, so the bound view never receives
		/// null.
		/// </summary>
		public void LoadInventoryForTripItem(int row)
		{
			if (TripItemsInventory.ContainsKey(row))
			{
				SelectedInventoryForTripItem = TripItemsInventory[row];
			}
			else
			{
				List<ExtendedInventory> emptyInventory = new List<ExtendedInventory>();
				SelectedInventoryForTripItem = emptyInventory;
			}
		}

		public void RemoveRowFromTripItemsInventory(int rowToRemove)
		{
			SortedDictionary<int, List<ExtendedInventory>> tempDic = new SortedDictionary<int, List<ExtendedInventory>>();

			// Rebuilds the map for the renumbered rows. Rows below the removed one keep
			// their key and rows above shift down by one, so removing row 2 from {1,2,3} gives
			// {1,2}, where key 2 now holds the old row 3. Only the rows that hold items have keys,
			// so the loop walks the keys there are.
			foreach (int i in TripItemsInventory.Keys)
			{
				List<ExtendedInventory> eis = TripItemsInventory[i];
				if (i < rowToRemove)
				{
					// Keys below the removed row are copied unchanged.
					tempDic.Add(i, eis);
				}

				if (i == rowToRemove)
				{
					continue; // This continue statement skips the rest of the code inside the for loop entrirely and so we need the rest of the code to run for when i is 2 in the for loop or 3 or 4 etc.
				}

				if (i > rowToRemove)
				{
					// Each key above the removed row moves down by one to match the renumbered
					// package rows.
					tempDic.Add(i - 1, eis);
				}
			}

			TripItemsInventory = tempDic;
			// Cleared because the old selection may belong to a row that has been removed or
			// renumbered.
			SelectedInventoryForTripItem = new List<ExtendedInventory>(); // Always remember to update the view that will need a re-requestfor this property.
		}

		public decimal TotalWeight { get => Get(() => TotalWeight, 0.00m); set => Set(() => TotalWeight, value); }

		public int TotalPieces { get => Get(() => TotalPieces, 0); set => Set(() => TotalPieces, value); }
		
		public decimal TotalOriginal { get => Get(() => TotalOriginal, 0.00m); set => Set(() => TotalOriginal, value); }

		public string TripId { get => Get(() => TripId, ""); set => Set(() => TripId, value); }

		[DependsUpon500(nameof(TripId))]
		public async void WhenTripIdChanges()
		{
			// The server check runs only when the trip id field is editable and not empty. A
			// negative answer is reported through OnInvalidTripId, and any exception from the
			// request is logged.
			if (!IsInDesignMode && !IsTripIdNotEditable)
			{
				// The id is copied before the await so the id passed to OnInvalidTripId is the one
				// that was checked, even if TripId changes while the request runs.
				string Tid = TripId;
				if (Strings.IsNotNullOrWhiteSpace(Tid))
				{
					try
					{
						if (!await AzureRemoteService.Azure.Client.RequestIsTripIdValid(Tid))
							OnInvalidTripId?.Invoke(Tid);
					}
					catch (Exception ex)
					{
						Logging.WriteLogLine(ex.ToString());
					}
				}
			}
		}

		public int Status1 { get => Get(() => Status1, 0); set => Set(() => Status1, value); }

		public string DriverCode { get => Get(() => DriverCode, ""); set => Set(() => DriverCode, value); }

		public string TPU { get => Get(() => TPU, ""); set => Set(() => TPU, value); }

		public string TDEL { get => Get(() => TDEL, ""); set => Set(() => TDEL, value); }

		public string TVER { get => Get(() => TVER, ""); set => Set(() => TVER, value); }

		public string CallTakerId { get => Get(() => CallTakerId, ""); set => Set(() => CallTakerId, value); }

		public string CallName { get => Get(() => CallName, ""); set => Set(() => CallName, value); }

		public string CallPhone { get => Get(() => CallPhone, ""); set => Set(() => CallPhone, value); }

		public string CallEmail { get => Get(() => CallEmail, ""); set => Set(() => CallEmail, value); }

		/// <summary>
		/// Keeps the date part of CallDate and the time part of CallTime: with CallDate on day D
		/// and CallTime at 14:30:15 on another day, CallTime becomes day D at 14:30:15.
		/// </summary>
		[DependsUpon(nameof(CallTime))]
		public void WhenCallTimeChanges()
		{
			DateTime DateAndTimeCombined = new DateTime(this.CallDate.Year, this.CallDate.Month, this.CallDate.Day, CallTime.Hour, CallTime.Minute, CallTime.Second, CallTime.Millisecond);
			CallTime = DateAndTimeCombined;
		}

		/// <summary>
		/// Defaults to the moment the property is first read.
		/// </summary>
		public DateTime CallTime { get => Get(() => CallTime, DateTime.Now); set => Set(() => CallTime, value); }

		/// <summary>
		/// A change of date is carried into CallTime the same way, so CallTime always holds both
		/// the chosen date and the chosen time.
		/// </summary>
		[DependsUpon(nameof(CallDate))]
		public void WhenCallDateChanges()
		{
			DateTime DateAndTimeCombined = new DateTime(this.CallDate.Year, this.CallDate.Month, this.CallDate.Day, CallTime.Hour, CallTime.Minute, CallTime.Second, CallTime.Millisecond);
			CallTime = DateAndTimeCombined;
		}

		public DateTime CallDate { get => Get(() => CallDate, DateTime.Now); set => Set(() => CallDate, value); }

		public bool IsQuote { get => Get(() => IsQuote, false); set => Set(() => IsQuote, value); }

		public string UndeliverableNotes { get => Get(() => UndeliverableNotes, ""); set => Set(() => UndeliverableNotes, value); }
		public string Account { get => Get(() => Account, ""); set => Set(() => Account, value); }

		/// <summary>
		/// The key is the customer name that WhenCustomerChanges looks up in CompanyFullNames.
		/// </summary>
		public KeyValuePair<string, CompanyAddress> RawCustomer { get => Get(() => RawCustomer, default(KeyValuePair<string, CompanyAddress>)); set => Set(() => RawCustomer, value); }

		/// <summary>
		/// While either dropdown is open the customer is not updated, so browsing the list does not
		/// trigger an account change; the name is copied when the customer dropdown closes.
		/// </summary>
		[DependsUpon(nameof(RawCustomer))]
		public void WhenRawCustomerChanges()
		{
			if (!IsCustomerDropdownOpen && !IsSelectedAccountDropDownOpen)
			{
				Customer = RawCustomer.Key;
			}
		}

		public string Customer { get => Get(() => Customer, ""); set => Set(() => Customer, value); }

		public bool IsCustomerDropdownOpen { get => Get(() => IsCustomerDropdownOpen, false); set => Set(() => IsCustomerDropdownOpen, value); }

		[DependsUpon(nameof(IsCustomerDropdownOpen))]
		public void WhenIsCustomerDropdownOpenChanges()
		{
			// Closing the dropdown commits the highlighted customer and runs the account lookup
			// straight away.
			if (!IsCustomerDropdownOpen)
			{
				Customer = RawCustomer.Key;
				WhenCustomerChanges();
			}
		}

		/// <summary>
		/// A name that is empty or not in CompanyFullNames changes nothing; a match sets
		/// SelectedAccount from its CompanyNumber and then runs WhenAccountChanges on a pool
		/// thread.
		/// </summary>
		public void WhenCustomerChanges()
		{
			if (Strings.IsNotNullOrWhiteSpace(Customer))
			{
				if (CompanyFullNames.ContainsKey(Customer))
				{
					SelectedAccount = CompanyFullNames[Customer].CompanyNumber;
					Task.Run(WhenAccountChanges);
				}
			}
		}

		public string Reference { get => Get(() => Reference, ""); set => Set(() => Reference, value); }
		public string PickupCompany { get => Get(() => PickupCompany, ""); set => Set(() => PickupCompany, value); }
		public bool ArePickupAddressFieldsReadOnly { get => Get(() => ArePickupAddressFieldsReadOnly, false); set => Set(() => ArePickupAddressFieldsReadOnly, value); }
		public string PickupName { get => Get(() => PickupName, ""); set => Set(() => PickupName, value); }
		public string PickupPhone { get => Get(() => PickupPhone, ""); set => Set(() => PickupPhone, value); }
		public string PickupLocationBarcode { get => Get(() => PickupLocationBarcode, ""); set => Set(() => PickupLocationBarcode, value); }
		public bool PickupDefault { get => Get(() => PickupDefault, false); set => Set(() => PickupDefault, value); }
		public string PickupSuite { get => Get(() => PickupSuite, ""); set => Set(() => PickupSuite, value); }
		public string PickupStreet { get => Get(() => PickupStreet, ""); set => Set(() => PickupStreet, value); }
		public string PickupCity { get => Get(() => PickupCity, ""); set => Set(() => PickupCity, value); }
		public string PickupLocation { get => Get(() => PickupLocation, ""); set => Set(() => PickupLocation, value); }
		public string PickupProvState { get => Get(() => PickupProvState, ""); set => Set(() => PickupProvState, value); }

		/// <summary>
		/// Until it is first set, this takes the value PickupProvState has when it is first read.
		/// </summary>
		public string PrevPickupProvState { get => Get(() => PrevPickupProvState, PickupProvState); set => Set(() => PrevPickupProvState, value); }

		[DependsUpon(nameof(PickupProvState))]
		public void WhenPickupProvStateChanges()
		{
			string PreviousState = this.PickupProvState;
			if (PreviousState != this.PickupProvState)
			{
				string ZIP = string.Empty;
				foreach (string region in PickupRegions)
				{
					if (string.Equals(region, PickupProvState, StringComparison.CurrentCultureIgnoreCase))
					{
						ZIP = region;
						break;
					}
				}
				if (Strings.IsNullOrWhiteSpace(ZIP))
				{
					string Abbreviation = Utils.CountriesRegions.FindRegionForAbbreviationAndCountry(PickupProvState, PickupCountry);
					if (Strings.IsNotNullOrWhiteSpace(Abbreviation))
					{
						Logging.WriteLogLine("PickupProvState: was abbreviation: " + PreviousState + ", now: " + Abbreviation);
						PickupProvState = Abbreviation;
					}
					// If there is not zip/abbreviation, we can only be in verson 4.1 therefore, the data is truncated anyway.
				}
				else
					PickupProvState = ZIP;

				PrevPickupProvState = PickupProvState;
			}
		}

		public string PickupCountry { get => Get(() => PickupCountry, ""); set => Set(() => PickupCountry, value); }
		/// <summary>
		/// Starts as an empty list, so the region search in WhenPickupProvStateChanges finds
		/// nothing until regions are loaded.
		/// </summary>
		public IList PickupRegions { get => Get(() => PickupRegions, new List<object>()); set => Set(() => PickupRegions, value); }
	}
}

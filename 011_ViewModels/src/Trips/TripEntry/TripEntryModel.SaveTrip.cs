/*
 * Saves the trip being edited on the trip entry screen. It validates the controls, builds a Trip
 * and reconciles it with the server's current copy. It then makes sure the pickup and delivery
 * companies are added or updated in the account's or the global address book, and sends the trip.
 * Execute_SaveTrip_V1 drives the full path, calling CheckForPredateDispatch for future-dated trips
 * and UpdateLocalGlobalAddresses to keep the in-memory GlobalAddressesModel caches in step with
 * what was sent. Execute_SaveTrip_orig2 is a shorter path that adds companies unless
 * CompareCompanies finds them unchanged. Both return the error list, and each saves only when it
 * is empty.
 */
using JetBrains.Annotations;
using Protocol.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using System.Windows;
using XamlViewModel.Wpf;
using Xceed.Wpf.Toolkit;
using AzureRemoteService;
using Utils.Windows;
using ViewModels.Trips.Boards.Common;
using Utils;
using System.Windows.Controls;
using Microsoft.Maps.MapControl.WPF;
using ViewModels.Customers;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;
using ServiceLevel = ViewModels.Trips.Boards.Common.ServiceLevel;

namespace ViewModels.Trips.TripEntry
{
	public partial class TripEntryModel : ViewModelBase
	{
		/// <summary>
		/// Returns validation errors plus any invalid-account error; when the list is empty the
		/// trip and its companies are written to the server before returning. With showMessage
		/// false, the Status1 refresh and the saved message box are skipped.
		/// </summary>
		public async Task<List<string>> Execute_SaveTrip_V1(Dictionary<string, Control> controls, bool showMessage = true)
		{
			List<string> Errors = await ValidateTrip(controls);

			// The control is read with the "CompanyNames" key, so the dictionary must contain it
			// or the indexer throws KeyNotFoundException.
			string InvalidAccountError = SetInvalidAccountErrorState(controls["CompanyNames"], FindStringResource("TripEntryValidationErrorsInvalidAccount"));
			if (InvalidAccountError.IsNotNullOrWhiteSpace())
			{
				Errors.Add(InvalidAccountError);
			}

			if (Errors.Count == 0)
			{
				await SaveDefaultsPreference(true);
				// The trimmed postal code is blanked when it matches the one stored for a known
				// address. A non-empty value later means the code was edited, which drives the
				// UpdateCustomerCompany branch. Example: stored "K1A 0B1", typed " K1A 0B1 " trims
				// to equal, becomes empty, and no update is sent.
				string PickupPCode = PickupPostalZip.Trim();
				if (DoesAddressNameExist(SelectedPickupAddress))
				{
					// Only the first summary whose CompanyName matches exactly, case included, is
					// compared.
					CompanyByAccountSummary? Addr = Addresses.Where(A => A.CompanyName == SelectedPickupAddress).FirstOrDefault();
					if (Addr != null)
					{
						if (Addr.PostalCode == PickupPCode) PickupPCode = string.Empty;
					}
				}

				string DeliveryPCode = DeliveryPostalZip.Trim();
				if (DoesAddressNameExist(SelectedDeliveryAddress))
				{
					CompanyByAccountSummary? Addr = Addresses.Where(A => A.CompanyName == SelectedDeliveryAddress).FirstOrDefault();
					if (Addr != null)
					{
						if (Addr.PostalCode == DeliveryPCode) DeliveryPCode = string.Empty;
					}
				}


				//Create the trip
				Trip Trip = BuildTrip();
				Trip.CallTakerId = CallTakerId;

				// Predate dispatch runs before the server copy is fetched, so a trip already past
				// ACTIVE on the server keeps the server's driver and status rather than the
				// predate driver.
				Trip = CheckForPredateDispatch(Trip);

				// Cleared before any server call, so it is already false even if a later await
				// throws.
				IsNewTrip = false;

				// Signatures are requested so they can be copied onto the saved trip when the
				// server copy has moved past ACTIVE.
				GetTrip GetTrip = new GetTrip() { Signatures = true, TripId = TripId };
				Trip LatestVersion = await AzureRemoteService.Azure.Client.RequestGetTrip(GetTrip);

				// When CheckDeleted returns false the server copy is dropped, so the status and
				// driver from the entry and predate check stand.
				if (!CheckDeleted(LatestVersion)) LatestVersion = null;

				// Once a trip is past ACTIVE, its progress comes from the server: status, driver,
				// pickup and delivery times, POP, POD and signatures. Only the reference is taken
				// from the entry. SelectedDriver is changed too, so the screen shows the server's
				// driver.
				if (LatestVersion != null && LatestVersion.Status1 > STATUS.ACTIVE)
				{
					Trip.Status1 = LatestVersion.Status1;
					SelectedDriver = Trip.Driver = LatestVersion.Driver;
					Trip.PickupTime = LatestVersion.PickupTime;
					Trip.DeliveryTime = LatestVersion.DeliveryTime;
					Trip.POP = LatestVersion.POP;
					Trip.POD = LatestVersion.POD;
					Trip.Signatures.Clear();
					Trip.Signatures.AddRange(LatestVersion.Signatures);

					Trip.Reference = Reference.Trim();
				}

				//Sort out the pickup / delivery locations
				//If a trip is manually entered, rather than picked up from an offered trip,
				//or from the boards, then the pickup and delivery companies may not exist 
				//already
				AddCustomerCompany Pickup = null;
				AddCustomerCompany Delivery = null;

				// New pickup address: the add request is only built here and sent after both
				// addresses are handled, so the id it returns can be written to PickupCompanyId.
				if (!DoesAddressNameExist(SelectedPickupAddress))
				{
					string Id = GenerateIdFromAddressName(SelectedPickupAddress);
					decimal Latitude = 0;
					decimal Longitude = 0;

					// A zero in either trip coordinate counts as not yet located, so the entered
					// address is geocoded and the result stored on both the trip and the new
					// company.
					if (Trip.PickupAddressLatitude == 0 || Trip.PickupAddressLongitude == 0)
					{
						(decimal Latitude, decimal Longitude) t = GeolocateAddress(PickupStreet, PickupCity, PickupProvState, PickupCountry, PickupPostalZip);
						Latitude = t.Latitude;
						Longitude = t.Longitude;

						Trip.PickupAddressLatitude = Latitude;
						Trip.PickupAddressLongitude = Longitude;
					}

					Company PuCompany = new Company()
					{
						UserName = PickupName,
						ContactName = PickupName,
						AddressLine1 = PickupStreet.Trim(),
						City = PickupCity.Trim(),
						CompanyName = SelectedPickupAddress.Trim(),
						CompanyNumber = Id,
						Country = PickupCountry?.Trim() ?? "",
						Phone = PickupPhone.Trim(),
						LocationBarcode = PickupLocationBarcode.Trim(),
						PostalCode = PickupPostalZip.Trim(),
						Region = PickupProvState.Trim(),
						Suite = PickupSuite.Trim(),
						Latitude = Latitude,
						Longitude = Longitude
					};

					// With the global address book the company is filed under GlobalAddressBookId
					// and the local global caches are updated at once, so the new name resolves on
					// the next lookup without a reload.
					Pickup = new AddCustomerCompany(PROGRAM)
					{
						Company = PuCompany,
						CustomerCode = UseGlobalAddressBook ? GlobalAddressBookId : Account
					};

					if(UseGlobalAddressBook) UpdateLocalGlobalAddresses(SelectedPickupAddress, PuCompany);
				}
				else
				{
					// Known pickup address: the lowercased name is looked up in the account's
					// DetailedAddresses first, then in the global cache. The account entry wins
					// when both hold the name, and its id and coordinates overwrite those
					// BuildTrip set.
					Company? Co = null;
					string LowerAddress = SelectedPickupAddress.ToLower();
					if (DetailedAddresses.TryGetValue(LowerAddress, out CompanyDetail? Detail))
						Co = Detail.Company;
					else if(GlobalAddressesModel.GlobalDetailedAddresses.TryGetValue(LowerAddress, out Detail))
						Co = Detail.Company;

					if (Co != null)
					{
						Trip.PickupCompanyId = Co.CompanyId;
						Trip.PickupAddressLatitude = Co.Latitude;
						Trip.PickupAddressLongitude = Co.Longitude;
					}

					//Something eddited the address on the trip entry, and we will update it via the customer company call
					if (PickupAddressUpdate?.Company != null && PickupAddressUpdate.CustomerCode.IsNotNullOrWhiteSpace())
					{
						await AzureRemoteService.Azure.Client.RequestUpdateCustomerCompany(PickupAddressUpdate);
						// Cleared once sent so the same pending update is not resent on the next
						// save.
						PickupAddressUpdate = null;
					}
					//PCode has changed, would indicate the bus is updating the address
					else if (PickupPCode.IsNotNullOrWhiteSpace())
					{
						// When neither cache holds the name, CompanyId stays -1 and the company
						// number is regenerated from the name.
						long CoId = -1;
						string Id;
						if (Co != null)
						{
							Id = Co.CompanyNumber;
							CoId = Co.CompanyId;
						}
						else
							Id = GenerateIdFromAddressName(SelectedPickupAddress);

						// This update carries no latitude or longitude, unlike the company built
						// for a new address.
						Company PuCompany = new Company()
						{
							CompanyId = CoId,
							CompanyNumber = Id,
							CompanyName = SelectedPickupAddress.Trim(),
							ContactName = PickupName,
							UserName = PickupName,
							Phone = PickupPhone.Trim(),
							LocationBarcode = PickupLocationBarcode.Trim(),
							Suite = PickupSuite.Trim(),
							AddressLine1 = PickupStreet.Trim(),
							City = PickupCity.Trim(),
							Country = PickupCountry?.Trim() ?? "",
							Region = PickupProvState.Trim(),
							PostalCode = PickupPostalZip.Trim()
						};

						UpdateCustomerCompany PickupUpdate = new UpdateCustomerCompany(PROGRAM)
						{
							Company = PuCompany,
							CustomerCode = GlobalAddressBookId
						};

						// The update goes to the global book, and the local global caches are
						// refreshed, only when the global detailed cache holds the name. Otherwise
						// it is filed under SelectedAccount.
						if (!GlobalAddressesModel.GlobalDetailedAddresses.ContainsKey(LowerAddress)) PickupUpdate.CustomerCode = SelectedAccount;
						else UpdateLocalGlobalAddresses(SelectedPickupAddress, PuCompany);

						await AzureRemoteService.Azure.Client.RequestUpdateCustomerCompany(PickupUpdate);
					}
				}

				// Delivery follows the same three cases as pickup: new address added, pending edit
				// sent, or changed postal code pushed as an update.
				if (!DoesAddressNameExist(SelectedDeliveryAddress))
				{
					string Id = GenerateIdFromAddressName(SelectedDeliveryAddress);
					decimal Latitude = 0;
					decimal Longitude = 0;

					// Same rule as pickup: a zero in either coordinate triggers geocoding from the
					// delivery fields.
					if (Trip.DeliveryAddressLatitude == 0 || Trip.DeliveryAddressLongitude == 0)
					{
						(decimal Latitude, decimal Longitude) t = GeolocateAddress(DeliveryStreet, DeliveryCity, DeliveryProvState, DeliveryCountry, DeliveryPostalZip);
						Latitude = t.Latitude;
						Longitude = t.Longitude;

						Trip.DeliveryAddressLatitude = Latitude;
						Trip.DeliveryAddressLongitude = Longitude;
					}

					Company DelCompany = new Company()
					{
						CompanyName = SelectedDeliveryAddress.Trim(),
						CompanyNumber = Id,
						ContactName = DeliveryName,
						UserName = DeliveryName,
						Phone = DeliveryPhone.Trim(),
						LocationBarcode = DeliveryLocationBarcode.Trim(),
						Suite = DeliverySuite.Trim(),
						AddressLine1 = DeliveryStreet.Trim(),
						City = DeliveryCity.Trim(),
						Country = DeliveryCountry?.Trim() ?? "",
						Region = DeliveryProvState.Trim(),
						PostalCode = DeliveryPostalZip.Trim(),
						Latitude = Latitude,
						Longitude = Longitude
					};

					Delivery = new AddCustomerCompany("TripEntryModel")
					{
						Company = DelCompany,
						CustomerCode = UseGlobalAddressBook ? GlobalAddressBookId : Account
					};

					// Keeps the global caches in step with a new global delivery address, as for
					// pickup.
					if (UseGlobalAddressBook) UpdateLocalGlobalAddresses(SelectedDeliveryAddress, DelCompany);
				}
				else
				{
					Company? Co = null;
					string LowerAddress = SelectedDeliveryAddress.ToLower();
					// Account addresses take precedence over global ones with the same lowercased
					// name.
					if (DetailedAddresses.TryGetValue(LowerAddress, out CompanyDetail? Detail))	Co = Detail.Company;
					else if (GlobalAddressesModel.GlobalDetailedAddresses.TryGetValue(LowerAddress, out Detail)) Co = Detail.Company;

					if (Co != null)
					{
						Trip.DeliveryCompanyId = Co.CompanyId;
						Trip.DeliveryAddressLatitude = Co.Latitude;
						Trip.DeliveryAddressLongitude = Co.Longitude;
					}

					if (DeliveryAddressUpdate?.Company != null && DeliveryAddressUpdate.CustomerCode.IsNotNullOrWhiteSpace())
					{
						await AzureRemoteService.Azure.Client.RequestUpdateCustomerCompany(DeliveryAddressUpdate);
						// Cleared once sent so it is not resent on the next save.
						DeliveryAddressUpdate = null;
					}
					//PCode has changed, would indicate the bus is updating the address
					else if (DeliveryPCode.IsNotNullOrWhiteSpace())
					{
						// -1 marks a company not found in either cache; the number then comes from
						// the address name.
						long CoId = -1;

						string Id;
						if (Co != null)
						{
							Id = Co.CompanyNumber;
							CoId = Co.CompanyId;
						}
						else
							Id = GenerateIdFromAddressName(SelectedDeliveryAddress);

						Company DelCompany = new Company()
						{
							CompanyId = CoId,
							CompanyNumber = Id,
							CompanyName = SelectedDeliveryAddress.Trim(),
							ContactName = DeliveryName,
							UserName = DeliveryName,
							Phone = DeliveryPhone.Trim(),
							LocationBarcode = DeliveryLocationBarcode.Trim(),
							Suite = DeliverySuite.Trim(),
							AddressLine1 = DeliveryStreet.Trim(),
							City = DeliveryCity.Trim(),
							Region = DeliveryProvState.Trim(),
							PostalCode = DeliveryPostalZip.Trim(),
							Country = DeliveryCountry?.Trim() ?? ""
						};

						UpdateCustomerCompany DeliveryUpdate = new UpdateCustomerCompany(PROGRAM)
						{
							Company = DelCompany,
							CustomerCode = GlobalAddressBookId
						};
						
						// The global book is chosen only when the global detailed cache already
						// holds this name.
						if (!GlobalAddressesModel.GlobalDetailedAddresses.ContainsKey(LowerAddress)) DeliveryUpdate.CustomerCode = SelectedAccount;
						else UpdateLocalGlobalAddresses(SelectedDeliveryAddress, DelCompany);

						await AzureRemoteService.Azure.Client.RequestUpdateCustomerCompany(DeliveryUpdate);
					}
				}

				// Adds are sent after all updates, and the value each returns is stored as the
				// trip's company id before the trip itself is sent.
				if (Pickup != null)
				{
					Trip.PickupCompanyId = await AzureRemoteService.Azure.Client.RequestAddCustomerCompany(Pickup);
				}

				if (Delivery != null)
				{
					Trip.DeliveryCompanyId = await AzureRemoteService.Azure.Client.RequestAddCustomerCompany(Delivery);
				}

				// The trip is passed through DriversBoardViewModel.UpdateBroadcast and the result
				// sent as an add-or-update, after the company ids are set.
				await AzureRemoteService.Azure.Client.RequestAddUpdateTrip(Boards.DriversBoardViewModel.UpdateBroadcast(Trip));

				// The service level is rebuilt from the trip's service level name alone to form
				// the DisplayTrip kept as PreviousTrip.
				ServiceLevel Sl = new ServiceLevel() { RawServiceLevel = new Protocol.Data.ServiceLevel() { OldName = Trip.ServiceLevel } };
				PreviousTrip = new DisplayTrip(Trip, Sl);

				if(showMessage)
				{
					// Marshalled to the UI thread because the method has awaited server calls.
					// Status1 shows the saved trip's status, which may be the server's.
					Dispatcher.Invoke(new Action(() =>
					{
						Status1 = (int)Trip.Status1;
						MessageBox.Show((string)Application.Current.TryFindResource("TripEntryTripSaved"),
										(string)Application.Current.TryFindResource("TripEntryTripSavedTitle"),
										MessageBoxButton.OK, MessageBoxImage.Asterisk);
					}));
				}
			}
			return Errors;
		}

		/// <summary>
		/// Only a trip whose ReadyDate falls after today is changed. The first preference whose
		/// Description contains "Predates" decides whether the feature is on, and the "Predates
		/// Driver" value names the driver. Example: ready tomorrow, enabled, driver "D12": the trip
		/// and the screen get driver D12 and status SCHEDULED. The same trip instance is returned.
		/// </summary>
		private Trip CheckForPredateDispatch(Trip trip)
		{
			if (ReadyDate.Date > DateTime.Today)
			{
				Logging.WriteLogLine("Found a future trip");
				string PredateDriver = string.Empty;
				// With no preferences, or none enabled, PredateDriver stays empty and the trip is
				// returned unchanged.
				if (Prefs?.Count > 0)
				{
					//Check it's enabled, we always add a Pickup Contact and Phone preference, regardless of whether enabled / disabled
					Preference? PredateDispatch = Prefs.Where(P => P.Description.Contains("Predates")).FirstOrDefault();
					if (PredateDispatch != null && PredateDispatch.Enabled)
					{
						// "Predates" also matches "Predates Driver", so preference order decides
						// which entry the enabled check reads.
						PredateDispatch = Prefs.Where(P => P.Description.Contains("Predates Driver")).FirstOrDefault();
						if (PredateDispatch != null && PredateDispatch.StringValue.IsNotNullOrWhiteSpace()) PredateDriver = PredateDispatch.StringValue;
					}
				}
						//Modify the trip to have a status of scheduled and driver
				if (PredateDriver.IsNotNullOrWhiteSpace())
				{
					trip.Driver = PredateDriver;
					trip.Status1 = STATUS.SCHEDULED;
					Status1 = (int)STATUS.SCHEDULED;
					SelectedDriver = PredateDriver;
				}
			}
			
			return trip;
		}

		/// <summary>
		/// Mirrors a company into both global caches under the lowercased name, keeping the name as
		/// typed for display. Existing entries are updated field by field, and missing ones are
		/// created.
		/// </summary>
		private void UpdateLocalGlobalAddresses(string address, Company company)
		{
			//Create a summary if it doesn't exist
			if (GlobalAddressesModel.GlobalAddresses.ContainsKey(address.ToLower()))
			{
				// The summary holds no country or contact; only these address fields are
				// refreshed.
				GlobalAddressesModel.GlobalAddresses[address.ToLower()].CompanyName = address;
				GlobalAddressesModel.GlobalAddresses[address.ToLower()].Suite = company.Suite;
				GlobalAddressesModel.GlobalAddresses[address.ToLower()].AddressLine1 = company.AddressLine1;
				GlobalAddressesModel.GlobalAddresses[address.ToLower()].City = company.City;
				GlobalAddressesModel.GlobalAddresses[address.ToLower()].Region = company.Region;
				GlobalAddressesModel.GlobalAddresses[address.ToLower()].PostalCode = company.PostalCode;
			}
			else
			{
				CompanyByAccountSummary CompanySummary = new CompanyByAccountSummary
				{
					CompanyName = address,
					Suite = company.Suite,
					AddressLine1 = company.AddressLine1,
					City = company.City,
					Region = company.Region,
					PostalCode = company.PostalCode
				};

				GlobalAddressesModel.GlobalAddresses.Add(address.ToLower(), CompanySummary);
			}

			if (GlobalAddressesModel.GlobalDetailedAddresses.ContainsKey(address.ToLower()))
			{
				GlobalAddressesModel.GlobalDetailedAddresses[address.ToLower()].Company.CompanyName = address;
				// ContactName is filled from UserName in both the company and its address,
				// matching how the companies are built above.
				GlobalAddressesModel.GlobalDetailedAddresses[address.ToLower()].Company.ContactName = company.UserName;
				GlobalAddressesModel.GlobalDetailedAddresses[address.ToLower()].Company.UserName = company.UserName;
				GlobalAddressesModel.GlobalDetailedAddresses[address.ToLower()].Company.Phone = company.Phone;
				GlobalAddressesModel.GlobalDetailedAddresses[address.ToLower()].Company.Suite = company.Suite;
				GlobalAddressesModel.GlobalDetailedAddresses[address.ToLower()].Company.AddressLine1 = company.AddressLine1;
				GlobalAddressesModel.GlobalDetailedAddresses[address.ToLower()].Company.City = company.City;
				GlobalAddressesModel.GlobalDetailedAddresses[address.ToLower()].Company.Region = company.Region;
				GlobalAddressesModel.GlobalDetailedAddresses[address.ToLower()].Company.Country = company.Country;
				GlobalAddressesModel.GlobalDetailedAddresses[address.ToLower()].Company.PostalCode = company.PostalCode;

				GlobalAddressesModel.GlobalDetailedAddresses[address.ToLower()].Address.CompanyName = address;
				GlobalAddressesModel.GlobalDetailedAddresses[address.ToLower()].Address.ContactName = company.UserName;
				GlobalAddressesModel.GlobalDetailedAddresses[address.ToLower()].Address.Phone = company.Phone;
				GlobalAddressesModel.GlobalDetailedAddresses[address.ToLower()].Address.Suite = company.Suite;
				GlobalAddressesModel.GlobalDetailedAddresses[address.ToLower()].Address.AddressLine1 = company.AddressLine1;
				GlobalAddressesModel.GlobalDetailedAddresses[address.ToLower()].Address.City = company.City;
				GlobalAddressesModel.GlobalDetailedAddresses[address.ToLower()].Address.Region = company.Region;
				GlobalAddressesModel.GlobalDetailedAddresses[address.ToLower()].Address.Country = company.Country;
				GlobalAddressesModel.GlobalDetailedAddresses[address.ToLower()].Address.PostalCode = company.PostalCode;
			}
			else
			{
				// A new detail keeps the passed company object as its Company, with a separate
				// address built from the same fields.
				CompanyDetail Detail = new CompanyDetail()
				{
					Company = company,
					Address = new CompanyAddress()
					{
						CompanyName = address,
						ContactName = company.UserName,
						Phone = company.Phone,
						Suite = company.Suite,
						AddressLine1 = company.AddressLine1,
						City = company.City,
						Region = company.Region,
						Country = company.Country,
						PostalCode = company.PostalCode
					}
				};
				GlobalAddressesModel.GlobalDetailedAddresses.Add(address.ToLower(), Detail);
			}
		
		}


		/// <summary>
		/// Returns validation errors. When there are none, a pickup add request is always built,
		/// plus a delivery one when the names differ. Each is dropped when its name exists and
		/// matches the stored company. Returned company ids are not written to the trip, and the
		/// saved message is always shown.
		/// </summary>
		public async Task<List<string>> Execute_SaveTrip_orig2(Dictionary<string, Control> controls)
		{
			List<string> Errors = await ValidateTrip(controls);

			if (Errors.Count == 0)
			{
				// Cleared before the server calls, so it stays false even if a later await throws.
				IsNewTrip = false;

				//Create the trip
				Trip Trip = BuildTrip();

				//Sort out the pickup / delivery locations
				//If a trip is manually entered, rather than picked up from an offered trip,
				//or from the boards, then the pickup and delivery companies may not exist 
				//already
				AddCustomerCompany? Delivery = null;

				string Id = GenerateIdFromAddressName(SelectedPickupAddress);
				Company PuCompany = new Company()
				{
					AddressLine1 = PickupStreet.Trim(),
					City = PickupCity.Trim(),
					CompanyName = SelectedPickupAddress.Trim(),
					CompanyNumber = Id,
					Country = PickupCountry?.Trim() ?? "",
					Phone = PickupPhone.Trim(),
					PostalCode = PickupPostalZip.Trim(),
					Region = PickupProvState.Trim(),
					Suite = PickupSuite.Trim()
				};
				AddCustomerCompany Pickup = new AddCustomerCompany("TripEntryModel")
				{
					Company = PuCompany,
					CustomerCode = Account
				};

				// When pickup and delivery share a name, Delivery stays null, so one company
				// request covers both ends.
				if (SelectedPickupAddress != SelectedDeliveryAddress)
				{
					Id = GenerateIdFromAddressName(SelectedDeliveryAddress);
					Company DelCompany = new Company()
					{
						AddressLine1 = DeliveryStreet.Trim(),
						City = DeliveryCity.Trim(),
						CompanyName = SelectedDeliveryAddress.Trim(),
						CompanyNumber = Id,
						Country = DeliveryCountry?.Trim() ?? "",
						Phone = DeliveryPhone.Trim(),
						PostalCode = DeliveryPostalZip.Trim(),
						Region = DeliveryProvState.Trim(),
						Suite = DeliverySuite.Trim()
					};
					Delivery = new AddCustomerCompany("TripEntryModel")
					{
						Company = DelCompany,
						CustomerCode = Account
					};
				}
				else
					Logging.WriteLogLine($"PickupAddress and DeliveryAddress are the same");

				// Only the first company in Companies with this exact name is compared; the add is
				// skipped when nothing listed differs.
				if (DoesAddressNameExist(SelectedPickupAddress))
				{
					//Find the company in the companies list
					foreach (CompanyAddress Ca in Companies)
					{
						if (Ca.CompanyName == SelectedPickupAddress)
						{
							if (CompareCompanies(Pickup.Company, Ca))
								Pickup = null;
							break;
						}
					}
				}

				if (DoesAddressNameExist(SelectedDeliveryAddress))
				{
					//Find the company in the companies list
					foreach (CompanyAddress Ca in Companies)
					{
						if (Ca.CompanyName == SelectedDeliveryAddress)
						{
							// Delivery may be null here, when both ends share a name.
							if (CompareCompanies(Delivery?.Company, Ca))
								Delivery = null;
							break;
						}
					}
				}

				// The values these add requests return are discarded in this path.
				if (Pickup != null) await AzureRemoteService.Azure.Client.RequestAddCustomerCompany(Pickup);
				if (Delivery != null) await AzureRemoteService.Azure.Client.RequestAddCustomerCompany(Delivery);

				await AzureRemoteService.Azure.Client.RequestAddUpdateTrip(Boards.DriversBoardViewModel.UpdateBroadcast(Trip));

				// Marshalled to the UI thread after the awaits, to show the saved status and
				// message.
				Dispatcher.Invoke(new Action(() =>
				{
					Status1 = (int)Trip.Status1;
					MessageBox.Show((string)Application.Current.TryFindResource("TripEntryTripSaved"),
									(string)Application.Current.TryFindResource("TripEntryTripSavedTitle"),
									MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}));


			}
			return Errors;
		}

		/// <summary>
		/// Compares eleven fields with exact, case-sensitive string equality and stops at the first
		/// difference; CompanyName and ContactName are not compared. Example: entered Suite "2"
		/// against stored "" returns false and logs the difference.
		/// </summary>
		static bool CompareCompanies(Company? newCompany, CompanyAddress origCompany)
		{
			bool IsIdentical = true;

			if (newCompany?.AddressLine1 != origCompany.AddressLine1) IsIdentical = false;
			else if (newCompany.AddressLine2 != origCompany.AddressLine2) IsIdentical = false;
			else if (newCompany.City != origCompany.City) IsIdentical = false;
			else if (newCompany.CompanyNumber != origCompany.CompanyNumber) IsIdentical = false;
			else if (newCompany.Country != origCompany.Country) IsIdentical = false;
			else if (newCompany.EmailAddress != origCompany.EmailAddress) IsIdentical = false;
			else if (newCompany.Notes != origCompany.Notes) IsIdentical = false;
			else if (newCompany.Phone != origCompany.Phone) IsIdentical = false;
			else if (newCompany.PostalCode != origCompany.PostalCode) IsIdentical = false;
			else if (newCompany.Region != origCompany.Region) IsIdentical = false;
			else if (newCompany.Suite != origCompany.Suite) IsIdentical = false;

			// Logged only when a difference was found, naming the entered company.
			if (!IsIdentical) Logging.WriteLogLine($"Entered company {newCompany?.CompanyName} is different to the original");

			return IsIdentical;
		}

	}
}

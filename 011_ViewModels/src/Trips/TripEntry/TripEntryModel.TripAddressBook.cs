using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Protocol.Data;
using ViewModels.Trips.Boards.Common;
using Utils;
using XamlViewModel.Wpf;

namespace ViewModels.Trips.TripEntry
{
	public partial class TripEntryModel : ViewModelBase
	{
		#region Public members
		/// <summary>
		/// Rebuilds the address book for DtCopy.AccountId.
		/// </summary>
		private async Task RebuildAddressBookForTrip()
		{
			#region Get the addresses for the account
			// Get the company summaries for the account
			CompanySummaryList all = await GetCompanySummaryForAccountId(DtCopy.AccountId);

			// Get the company details for the account
			CompanyDetailList allDetails = await GetCompanyDetailListForAccountId(DtCopy.AccountId);

			// Get all the company details into the look up table
			DetailedAddresses = new Dictionary<string, CompanyDetail>();
			// For each lower-cased name, the first detail wins and later ones are ignored.
			foreach (CompanyDetail dt in allDetails)
			{
				// This may fail if there are two companies with the same name differing only in case
				if (
						(dt.Company.CompanyName.IsNotNullOrWhiteSpace())
						&& (!DetailedAddresses.ContainsKey(dt.Company.CompanyName.ToLower()))
					)
				{
					// Add throws on a duplicate key; logging and skipping it stops one entry from
					// aborting the whole load.
					try
					{
						DetailedAddresses.Add(dt.Company.CompanyName.ToLower(), dt);
					}
					catch (Exception)
					{
						global::Utils.Windows.Logging.WriteLogLine($@"Address already in collection: {dt.Company.CompanyName.ToLower()}");
					}
				}
			}

			// Build the address book for the account
			List<CompanyByAccountSummary> filteredAddressCollection = new List<CompanyByAccountSummary>();
			List<String> filteredAddressNamesCollection = new List<string>();
			// Keys are lower-cased names, so "Acme" and "ACME" share the key "acme" and the book
			// is listed in key order.
			SortedDictionary<String, CompanyByAccountSummary> displayByAccount = new SortedDictionary<string, CompanyByAccountSummary>();

			// Build the sorted dictionary from the company summaries
			foreach (var dt in all)
			{
				// Summaries are added before details, so when both have a company name that
				// differs only in case, the summary entry is the one kept.
				if (
						(dt.CompanyName.IsNotNullOrWhiteSpace())
					&& (!displayByAccount.ContainsKey(dt.CompanyName.ToLower()))
					)
					displayByAccount.Add(dt.CompanyName.ToLower(), dt);
			}

			// Build the remaining addresses from the detail file
			foreach (var dt in allDetails)
			{
				// Only add companies that we don't already know about
				CompanyByAccountSummary add = new CompanyByAccountSummary()
				{
					AddressLine1 = dt.Address.AddressLine1,
					AddressLine2 = dt.Address.AddressLine2,
					City = dt.Address.City,
					CompanyName = dt.Address.CompanyName,
					CountryCode = dt.Address.CountryCode,
					CustomerCode = dt.Address.CompanyNumber,
					DisplayCompanyName = dt.Address.CompanyName,
					Enabled = dt.Company.Enabled,
					Found = false,
					LocationBarcode = dt.Address.LocationBarcode,
					PostalCode = dt.Address.PostalCode,
					Region = dt.Address.Region,
					Suite = dt.Address.Suite
				};
				if (add.CompanyName.IsNotNullOrWhiteSpace() && !displayByAccount.ContainsKey(add.CompanyName.ToLower()))
					displayByAccount.Add(add.CompanyName.ToLower(), add);
			}

			// Give the model a chance to do something with these
			displayByAccount = ChooseAddressBook(displayByAccount);

			// Fill in the properties
			foreach (var key in displayByAccount.Keys)
			{
				// Both lists are filled in the same pass, so index i of AddressNames names index i
				// of Addresses.
				filteredAddressCollection.Add(displayByAccount[key]);
				filteredAddressNamesCollection.Add(displayByAccount[key].CompanyName);
			}
			Addresses = filteredAddressCollection;
			AddressNames = filteredAddressNamesCollection;
			#endregion
		}
		#endregion

		private void SetCountriesFromTrip()
		{
			PickupCountry = DtCopy.PickupAddressCountry;
			DeliveryCountry = DtCopy.DeliveryAddressCountry;
		}
	}
}

/*
 * Keeps the shared address caches in GlobalAddressesModel in step with an account being saved,
 * checks the account editor's input controls, filters the account name list, and gathers shipping
 * companies from the server. UpdateLocalGlobalAddresses first drops cache entries under the
 * account's or shipping company's previous name, then updates or adds the summary and detailed
 * entries for the new address. Validate walks a map of property names to controls. Through
 * SetErrorState and IsControlEmpty it marks each empty control yellow and collects its localized
 * message, and for new accounts it also checks the account id for duplicates.
 * LoadShippingAddressesIntoGlobal runs LoadShippingAddressesFromAccounts on the thread pool,
 * blocks until it ends, and logs how many returned shipping companies already have detailed cache
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using AzureRemoteService;
using Protocol.Data;
using WindowsUtils;
using Utils;
using Utils.Windows;
using XamlViewModel.Wpf;

using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;

using Ids;

namespace ViewModels.Customers.Accounts
{
	public partial class AccountsModel : ViewModelBase
	{
		/// <summary>
		/// Reconciles the caches with a saved account: address is the name the entries are stored
		/// under, and company supplies the field values. The removals run before the update or add
		/// step. If they ran afterwards, the shipping branch could delete the entry just written
		/// when the old and new names differ only in case, because removal also tries the
		/// lower-cased key.
		/// </summary>
		void UpdateLocalGlobalAddresses( string address, Company company, Company originalShippingCompany = null )
		{
			// Counts as a rename only when an original name was recorded and the trimmed current
			// name differs from it. The comparison is case-sensitive, so 'Acme' renamed to 'ACME'
			// counts as a change.
			if( OriginalSelectedAccountName.IsNotNullOrWhiteSpace( ) && SelectedAccountName.Trim() != OriginalSelectedAccountName )
			{
				Logging.WriteLogLine( "Selected Account Name has changed ; was " + OriginalSelectedAccountName + ", now " + SelectedAccountName );
				// Matches CompanyName exactly and case-sensitively; only the first matching entry
				// is removed.
				var company2Delete = GlobalAddressesModel.Companies.Where( c => c.CompanyName == OriginalSelectedAccountName ).FirstOrDefault( );
				if( company2Delete != null )
				{
					GlobalAddressesModel.Companies.Remove( company2Delete );
					// The name list and full-name map are cleaned only when a Companies entry was
					// found. Each tries the exact name first and the lower-cased name only if that
					// is absent, so at most one spelling is removed from each.
					if( GlobalAddressesModel.CompanyNames.Contains( OriginalSelectedAccountName ) )
					{
						GlobalAddressesModel.CompanyNames.Remove( OriginalSelectedAccountName );
					}
					else
					if( GlobalAddressesModel.CompanyNames.Contains( OriginalSelectedAccountName.ToLower( ) ) )
					{
						GlobalAddressesModel.CompanyNames.Remove( OriginalSelectedAccountName.ToLower( ) );
					}
					if( GlobalAddressesModel.CompanyFullNames.ContainsKey( OriginalSelectedAccountName ) )
					{
						GlobalAddressesModel.CompanyFullNames.Remove( OriginalSelectedAccountName );
					}
					else
					if( GlobalAddressesModel.CompanyFullNames.ContainsKey( OriginalSelectedAccountName.ToLower( ) ) )
					{
						GlobalAddressesModel.CompanyFullNames.Remove( OriginalSelectedAccountName.ToLower( ) );
					}
				}
			}

			// Runs only when the caller passed the shipping company as it was before editing and
			// its name has changed. Unlike the account-name branch, this one also clears the
			// GlobalAddresses and GlobalDetailedAddresses entries.
			if( originalShippingCompany != null && originalShippingCompany.CompanyName != company.CompanyName )
			{
				Logging.WriteLogLine( "Selected Shipping Company Name has changed ; was " + originalShippingCompany.CompanyName + ", now " + company.CompanyName );
				var company2Delete = GlobalAddressesModel.Companies.Where( c => c.CompanyName == originalShippingCompany.CompanyName ).FirstOrDefault( );
				if( company2Delete != null )
				{
					GlobalAddressesModel.Companies.Remove( company2Delete );
					if( GlobalAddressesModel.CompanyNames.Contains( originalShippingCompany.CompanyName ) )
					{
						GlobalAddressesModel.CompanyNames.Remove( originalShippingCompany.CompanyName );
					}
					else
					if( GlobalAddressesModel.CompanyNames.Contains( originalShippingCompany.CompanyName.ToLower( ) ) )
					{
						GlobalAddressesModel.CompanyNames.Remove( originalShippingCompany.CompanyName.ToLower( ) );
					}
					if( GlobalAddressesModel.CompanyFullNames.ContainsKey( originalShippingCompany.CompanyName ) )
					{
						GlobalAddressesModel.CompanyFullNames.Remove( originalShippingCompany.CompanyName );
					}
					else
					if( GlobalAddressesModel.CompanyFullNames.ContainsKey( originalShippingCompany.CompanyName.ToLower( ) ) )
					{
						GlobalAddressesModel.CompanyFullNames.Remove( originalShippingCompany.CompanyName.ToLower( ) );
					}
				}
				// These two removals run whether or not a Companies entry was found above; again
				// the exact key is tried before the lower-cased one.
				if( GlobalAddressesModel.GlobalAddresses.ContainsKey( originalShippingCompany.CompanyName ) )
				{
					GlobalAddressesModel.GlobalAddresses.Remove( originalShippingCompany.CompanyName );
				}
				else if( GlobalAddressesModel.GlobalAddresses.ContainsKey( originalShippingCompany.CompanyName.ToLower( ) ) )
				{
					GlobalAddressesModel.GlobalAddresses.Remove( originalShippingCompany.CompanyName.ToLower( ) );
				}

				if( GlobalAddressesModel.GlobalDetailedAddresses.ContainsKey( originalShippingCompany.CompanyName ) )
				{
					GlobalAddressesModel.GlobalDetailedAddresses.Remove( originalShippingCompany.CompanyName );
				}
				else if( GlobalAddressesModel.GlobalDetailedAddresses.ContainsKey( originalShippingCompany.CompanyName.ToLower( ) ) )
				{
					GlobalAddressesModel.GlobalDetailedAddresses.Remove( originalShippingCompany.CompanyName.ToLower( ) );
				}
			}

			// The lookup returns whether address is already a key when case is ignored, together
			// with the key to use for the write below.
			var (found, key) = GlobalAddressesModel.DoesGlobalAddressIncludeAddressCaseInsensitive( address );
			if( found )
			{
				var globalAddress = GlobalAddressesModel.GlobalAddresses[ key ];
				// CompanyName takes the stored key's spelling, not the spelling of address. For
				// example, key 'acme' stays 'acme' even when address is 'Acme'.
				globalAddress.CompanyName = key;
				globalAddress.Suite = company.Suite;
				globalAddress.AddressLine1 = company.AddressLine1;
				globalAddress.City = company.City;
				globalAddress.Region = company.Region;
				globalAddress.PostalCode = company.PostalCode;
			}
			else
			{
				// A new summary entry keeps the spelling of address as its CompanyName but goes in
				// under the key the lookup returned.
				CompanyByAccountSummary globalAddress = new CompanyByAccountSummary {
					CompanyName = address,
					Suite = company.Suite,
					AddressLine1 = company.AddressLine1,
					City = company.City,
					Region = company.Region,
					PostalCode = company.PostalCode,
				};
				GlobalAddressesModel.GlobalAddresses.Add( key, globalAddress );
			}

			// Detailed entries are looked up on their own with a separate case-insensitive check,
			// so the two dictionaries are matched independently.
			var (foundInGlobalDetailedAddresses, keyInGlobalDetailedAddresses) = GlobalAddressesModel.DoesGlobalDetailedAddressIncludeAddressCaseInsensitive( address );
			if( foundInGlobalDetailedAddresses )
			{
				var globalDetailedAddress = GlobalAddressesModel.GlobalDetailedAddresses[ keyInGlobalDetailedAddresses ];
				// The Company and the Address inside the existing entry are both overwritten in
				// place, so any holder of these objects sees the new values.
				var globalDetailedCompany = globalDetailedAddress.Company;
				globalDetailedCompany.CompanyName = keyInGlobalDetailedAddresses;
				// ContactName when updating the DetailedAddress is the account's UserName
				globalDetailedCompany.ContactName = company.UserName;
				globalDetailedCompany.UserName = company.UserName;
				globalDetailedCompany.Phone = company.Phone;
				globalDetailedCompany.Suite = company.Suite;
				globalDetailedCompany.AddressLine1 = company.AddressLine1;
				globalDetailedCompany.City = company.City;
				globalDetailedCompany.Region = company.Region;
				globalDetailedCompany.Country = company.Country;
				globalDetailedCompany.PostalCode = company.PostalCode;
				globalDetailedCompany.ZoneName = company.ZoneName;

				var globalDetailedCompanyAddress = globalDetailedAddress.Address;
				globalDetailedCompanyAddress.CompanyName = keyInGlobalDetailedAddresses;
				globalDetailedCompanyAddress.ContactName = company.UserName;
				globalDetailedCompanyAddress.Phone = company.Phone;
				globalDetailedCompanyAddress.Suite = company.Suite;
				globalDetailedCompanyAddress.AddressLine1 = company.AddressLine1;
				globalDetailedCompanyAddress.City = company.City;
				globalDetailedCompanyAddress.Region = company.Region;
				globalDetailedCompanyAddress.Country = company.Country;
				globalDetailedCompanyAddress.PostalCode = company.PostalCode;
				globalDetailedCompanyAddress.ZoneName = company.ZoneName;
			}
			else
			{
				// A new detailed entry wraps the passed company object and builds its Address from
				// the same fields, with ContactName taken from UserName.
				CompanyDetail globalAddress = new CompanyDetail {
					Company = company,
					Address = new CompanyAddress {
						CompanyName = address,
						ContactName = company.UserName,
						Phone = company.Phone,
						Suite = company.Suite,
						AddressLine1 = company.AddressLine1,
						City = company.City,
						Region = company.Region,
						Country = company.Country,
						PostalCode = company.PostalCode,
						ZoneName = company.ZoneName,
					}
				};
				// The key is the lower-cased address, so 'Acme Corp' is stored as 'acme corp';
				// later case-insensitive lookups find it under either spelling.
				GlobalAddressesModel.GlobalDetailedAddresses.Add( address.ToLower( ), globalAddress );
			}
		}
		/// <summary>
		/// Performs the same rename cleanup and the same update or add as
		/// UpdateLocalGlobalAddresses, but has no shipping-company removal and does not copy
		/// ZoneName into the detailed entry.
		/// </summary>
		void UpdateLocalGlobalAddresses_V1( string address, Company company )
		{
			if( OriginalSelectedAccountName.IsNotNullOrWhiteSpace( ) && SelectedAccountName.Trim() != OriginalSelectedAccountName )
			{
				Logging.WriteLogLine( "Selected Account Name has changed ; was " + OriginalSelectedAccountName + ", now " + SelectedAccountName );
				var company2Delete = GlobalAddressesModel.Companies.Where( c => c.CompanyName == OriginalSelectedAccountName ).FirstOrDefault( );
				if( company2Delete != null )
				{
					GlobalAddressesModel.Companies.Remove( company2Delete );
					if( GlobalAddressesModel.CompanyNames.Contains( OriginalSelectedAccountName ) )
					{
						GlobalAddressesModel.CompanyNames.Remove( OriginalSelectedAccountName );
					}
					else
					if( GlobalAddressesModel.CompanyNames.Contains( OriginalSelectedAccountName.ToLower( ) ) )
					{
						GlobalAddressesModel.CompanyNames.Remove( OriginalSelectedAccountName.ToLower( ) );
					}
					if( GlobalAddressesModel.CompanyFullNames.ContainsKey( OriginalSelectedAccountName ) )
					{
						GlobalAddressesModel.CompanyFullNames.Remove( OriginalSelectedAccountName );
					}
					else
					if( GlobalAddressesModel.CompanyFullNames.ContainsKey( OriginalSelectedAccountName.ToLower( ) ) )
					{
						GlobalAddressesModel.CompanyFullNames.Remove( OriginalSelectedAccountName.ToLower( ) );
					}
				}
			}
			var (found, key) = GlobalAddressesModel.DoesGlobalAddressIncludeAddressCaseInsensitive( address );
			if( found )
			{
				var globalAddress = GlobalAddressesModel.GlobalAddresses[ key ];
				globalAddress.CompanyName = key;
				globalAddress.Suite = company.Suite;
				globalAddress.AddressLine1 = company.AddressLine1;
				globalAddress.City = company.City;
				globalAddress.Region = company.Region;
				globalAddress.PostalCode = company.PostalCode;
			}
			else
			{
				CompanyByAccountSummary globalAddress = new CompanyByAccountSummary {
					CompanyName = address,
					Suite = company.Suite,
					AddressLine1 = company.AddressLine1,
					City = company.City,
					Region = company.Region,
					PostalCode = company.PostalCode,
				};
				GlobalAddressesModel.GlobalAddresses.Add( key, globalAddress );
			}

			var (foundInGlobalDetailedAddresses, keyInGlobalDetailedAddresses) = GlobalAddressesModel.DoesGlobalDetailedAddressIncludeAddressCaseInsensitive( address );
			if( foundInGlobalDetailedAddresses )
			{
				var globalDetailedAddress = GlobalAddressesModel.GlobalDetailedAddresses[ keyInGlobalDetailedAddresses ];
				var globalDetailedCompany = globalDetailedAddress.Company;
				globalDetailedCompany.CompanyName = keyInGlobalDetailedAddresses;
				// ContactName when updating the DetailedAddress is the account's UserName
				globalDetailedCompany.ContactName = company.UserName;
				globalDetailedCompany.UserName = company.UserName;
				globalDetailedCompany.Phone = company.Phone;
				globalDetailedCompany.Suite = company.Suite;
				globalDetailedCompany.AddressLine1 = company.AddressLine1;
				globalDetailedCompany.City = company.City;
				globalDetailedCompany.Region = company.Region;
				globalDetailedCompany.Country = company.Country;
				globalDetailedCompany.PostalCode = company.PostalCode;

				var globalDetailedCompanyAddress = globalDetailedAddress.Address;
				globalDetailedCompanyAddress.CompanyName = keyInGlobalDetailedAddresses;
				globalDetailedCompanyAddress.ContactName = company.UserName;
				globalDetailedCompanyAddress.Phone = company.Phone;
				globalDetailedCompanyAddress.Suite = company.Suite;
				globalDetailedCompanyAddress.AddressLine1 = company.AddressLine1;
				globalDetailedCompanyAddress.City = company.City;
				globalDetailedCompanyAddress.Region = company.Region;
				globalDetailedCompanyAddress.Country = company.Country;
				globalDetailedCompanyAddress.PostalCode = company.PostalCode;
			}
			else
			{
				CompanyDetail globalAddress = new CompanyDetail {
					Company = company,
					Address = new CompanyAddress {
						CompanyName = address,
						ContactName = company.UserName,
						Phone = company.Phone,
						Suite = company.Suite,
						AddressLine1 = company.AddressLine1,
						City = company.City,
						Region = company.Region,
						Country = company.Country,
						PostalCode = company.PostalCode,
					}
				};
				GlobalAddressesModel.GlobalDetailedAddresses.Add( address.ToLower( ), globalAddress );
			}
		}

		/// <summary>
		/// Checks each control whose key names one of the listed properties and returns the
		/// messages for the ones that failed, in the dictionary's enumeration order. An empty list
		/// means every checked control passed. Keys that match no case are skipped. As a side
		/// effect, each matched control's background is set white or yellow.
		/// </summary>
		List<string> Validate( Dictionary<string, Control> controls )
		{
			var lstValidationMessages = new List<string>( );
			foreach( var controlName in controls.Keys )
			{
				string message;
				// The cases use nameof, so each key must be the exact property name the control
				// edits, for example 'SelectedAccountName'.
				switch( controlName )
				{
					case nameof( SelectedAccountId ):
						message = SetErrorState( controls[ controlName ], FindStringResource( "AccountsValidationAccountId" ) );
						// Uniqueness is checked only when the id field is filled, so an empty id
						// yields one message, not two.
						if( !string.IsNullOrEmpty( message ) )
							lstValidationMessages.Add( message );
						else
						{
							// The account number must be unique.
							var (isUnique, messageResource) = IsAccountIdUnique( SelectedAccountId, controls[ controlName ] );
							if( !isUnique )
							{
								lstValidationMessages.Add( messageResource );
							}
						}
						break;
					case nameof( SelectedAccountName ):
						message = SetErrorState( controls[ controlName ], FindStringResource( "AccountsValidationAccountName" ) );
						if( !string.IsNullOrEmpty( message ) )
							lstValidationMessages.Add( message );
						break;
					case nameof( SelectedAccountBillingStreet ):
						message = SetErrorState( controls[ controlName ], FindStringResource( "AccountsValidationBillingStreet" ) );
						if( !string.IsNullOrEmpty( message ) )
							lstValidationMessages.Add( message );
						break;
					case nameof( SelectedAccountBillingCity ):
						message = SetErrorState( controls[ controlName ], FindStringResource( "AccountsValidationBillingCity" ) );
						if( !string.IsNullOrEmpty( message ) )
							lstValidationMessages.Add( message );
						break;
					case nameof( SelectedAccountBillingProvState ):
						message = SetErrorState( controls[ controlName ], FindStringResource( "AccountsValidationBillingProvState" ) );
						if( !string.IsNullOrEmpty( message ) )
							lstValidationMessages.Add( message );
						break;
					case nameof( SelectedAccountBillingCountry ):
						message = SetErrorState( controls[ controlName ], FindStringResource( "AccountsValidationBillingCountry" ) );
						if( !string.IsNullOrEmpty( message ) )
							lstValidationMessages.Add( message );
						break;
					case nameof( SelectedAccountBillingPostalZip ):
						message = SetErrorState( controls[ controlName ], FindStringResource( "AccountsValidationBillingPostalZip" ) );
						if( !string.IsNullOrEmpty( message ) )
							lstValidationMessages.Add( message );
						break;

					case nameof( SelectedAccountShippingStreet ):
						message = SetErrorState( controls[ controlName ], FindStringResource( "AccountsValidationShippingStreet" ) );
						if( !string.IsNullOrEmpty( message ) )
							lstValidationMessages.Add( message );
						break;
					case nameof( SelectedAccountShippingCity ):
						message = SetErrorState( controls[ controlName ], FindStringResource( "AccountsValidationShippingCity" ) );
						if( !string.IsNullOrEmpty( message ) )
							lstValidationMessages.Add( message );
						break;
					case nameof( SelectedAccountShippingProvState ):
						message = SetErrorState( controls[ controlName ], FindStringResource( "AccountsValidationShippingProvState" ) );
						if( !string.IsNullOrEmpty( message ) )
							lstValidationMessages.Add( message );
						break;
					case nameof( SelectedAccountShippingCountry ):
						message = SetErrorState( controls[ controlName ], FindStringResource( "AccountsValidationShippingCountry" ) );
						if( !string.IsNullOrEmpty( message ) )
							lstValidationMessages.Add( message );
						break;
					case nameof( SelectedAccountShippingPostalZip ):
						message = SetErrorState( controls[ controlName ], FindStringResource( "AccountsValidationShippingPostalZip" ) );
						if( !string.IsNullOrEmpty( message ) )
							lstValidationMessages.Add( message );
						break;

					// LoginCode is reported with the admin user id message resource.
					case nameof( LoginCode ):
						message = SetErrorState( controls[ controlName ], FindStringResource( "AccountsValidationAdminUserId" ) );
						if( !string.IsNullOrEmpty( message ) )
							lstValidationMessages.Add( message );
						break;
				}
			}

			return lstValidationMessages;
		}
		(bool,string) IsAccountIdUnique( string accountId, Control ctrl )
		{
			// Only do this if we are creating a new account
			var b = true;
			// The defaults mean unique with no message. An existing account being edited keeps
			// them, and its control background stays as SetErrorState set it.
			var messageResource = string.Empty;
			if( OriginalSelectedAccountId.IsNullOrWhiteSpace() )
			{
				// Finds the first customer whose CustomerCode equals accountId exactly, which is
				// case-sensitive, and takes its company name; the result is empty when none
				// matches.
				string existingCustomerName = DictCustomerNamesIds.Where( kvp => kvp.Value.CustomerCode == accountId ).Select( kvp => kvp.Value.CompanyName ).FirstOrDefault() ?? string.Empty;
				if( existingCustomerName.IsNotNullOrWhiteSpace() )
				{
					ctrl.Background = Brushes.Yellow;
					messageResource = FindStringResource( "AccountsValidationAccountIdDuplicate" );
					// The @1 placeholder in the resource text is replaced by the name of the
					// customer that already has this id.
					messageResource = messageResource.Replace( "@1", existingCustomerName );
					b = false;
				}
				else
				{
					ctrl.Background = Brushes.White;
				}
			}
			return ( b,messageResource );
		}

		/// <summary>
		/// When the control is empty, marks it yellow and returns message. Otherwise marks it white
		/// and returns an empty string, which Validate treats as passed.
		/// </summary>
		static string SetErrorState( Control ctrl, string message )
		{
			var result = string.Empty;
			if( IsControlEmpty( ctrl ) )
			{
				ctrl.Background = Brushes.Yellow;
				result = message;
			}
			else
				ctrl.Background = Brushes.White;
			return result;
		}
		static bool IsControlEmpty( Control ctrl )
		{
			// Any control type other than these three counts as empty, so such a control is always
			// flagged.
			return ctrl switch {
				TextBox tb => IsTextBoxEmpty( tb ),
				ComboBox cb => IsComboBoxEmpty( cb ),
				DateTimePicker dtp => IsDateTimePickerEmpty( dtp ),
				_ => true,
			};
		}
		/// <summary>
		/// Only null or empty text counts as empty; whitespace such as ' ' passes.
		/// </summary>
		static bool IsTextBoxEmpty( TextBox tb ) => string.IsNullOrEmpty( tb.Text );
		/// <summary>
		/// Returns true when nothing is selected, which is the empty case the caller wants;
		/// SelectedIndex is -1 with no selection.
		/// </summary>
		static bool IsComboBoxEmpty( System.Windows.Controls.Primitives.Selector cb ) => cb.SelectedIndex <= -1;
		/// <summary>
		/// Reads the picker's Text, so a picker that shows no text is treated as empty.
		/// </summary>
		static bool IsDateTimePickerEmpty( InputBase dtp ) => string.IsNullOrEmpty( dtp.Text );

		/// <summary>
		/// Rebuilds AccountNames from the DictCustomerNamesIds keys. A null or empty filter lists
		/// every name. Otherwise each name is kept by a lower-cased substring test: 'ac' keeps
		/// 'Acme Corp' and 'Pacific' but not 'Beta'.
		/// </summary>
		public void Execute_Filter(string filter)
		{
			AdhocFilter = filter;
			ObservableCollection<string> customerList = new ObservableCollection<string>( );
			if(string.IsNullOrEmpty(filter))
            {
				foreach( var name in DictCustomerNamesIds.Keys )
					customerList.Add( name );
			}
			else
				foreach( var name in DictCustomerNamesIds.Keys )
					if( name.ToLower().Contains(filter.ToLower()) )
						customerList.Add( name );
			// A new collection replaces the old one rather than being changed in place.
			AccountNames = customerList;
		}
		/// <summary>
		/// Queries the server once per customer and returns the primary company's shipping company
		/// for each account that has one with a non-blank name. Accounts with no primary company or
		/// no shipping company are skipped.
		/// </summary>
		async Task<List<Company>> LoadShippingAddressesFromAccounts( )
		{
			var shipping = new List<Company>( );

			// The logged count is AccountNames.Count, which after Execute_Filter can differ from
			// the number of customers queried below.
			Logging.WriteLogLine( $"DEBUG Loading shipping addresses for {AccountNames.Count} accounts" );

			foreach( var name in DictCustomerNamesIds.Keys )
			{
				var id = DictCustomerNamesIds[ name ].CustomerCode;
				// Each await completes before the next request starts, so the total time grows
				// with the number of accounts.
				var primaryCompany = await Azure.Client.RequestGetPrimaryCompanyByCustomerCode( id );
				if( primaryCompany != null )
				{
					if( primaryCompany.ShippingCompany != null )
					{
						if( primaryCompany.ShippingCompany.CompanyName.IsNotNullOrWhiteSpace( ) )
						{
							shipping.Add( primaryCompany.ShippingCompany );
						}
					}
				}
			}
			return shipping;
		}

		/// <summary>
		/// Shows a wait cursor, loads shipping companies off the calling thread and waits for them.
		/// It then logs how many have entries in GlobalDetailedAddresses under their exact or
		/// lower-cased name.
		/// </summary>
		public void LoadShippingAddressesIntoGlobal( )
		{
			if( View != null )
			{
				// Dispatcher.Invoke runs the cursor change on the UI thread and returns only after
				// it is done.
				Dispatcher.Invoke( ( ) =>
				{
					View.SetWaitCursor( );
				} );
			}

			List<Company> shipping=null;
			var tasks = new Task[ 1 ];

			// Task.Run with an async lambda returns a task that completes when the lambda's
			// awaited work finishes. WaitAll below therefore waits for the full load, not just for
			// its first await.
			tasks[ 0 ] = Task.Run( async ( ) =>
			{
				shipping = await LoadShippingAddressesFromAccounts();
			} );

			// Blocks the calling thread until the load ends; shipping is read only after this
			// point. A failure in the load surfaces here as an AggregateException.
			Task.WaitAll( tasks );

			if( shipping != null && shipping.Count > 0 )
			{
				Logging.WriteLogLine( $"DEBUG Found {shipping.Count} shipping addresses" );
				int count = 0;
				foreach( var addr in shipping )
				{
					// Checks both the exact and the lower-cased name, because new detailed entries
					// are stored under lower-cased keys.
					if( !this.GlobalAddressesModel.GlobalDetailedAddresses.ContainsKey( addr.CompanyName ) && !this.GlobalAddressesModel.GlobalDetailedAddresses.ContainsKey( addr.CompanyName.ToLower() ) )
					{
						Logging.WriteLogLine( $"\tDEBUG NOT Found {addr.CompanyName} ({addr.CompanyNumber})" );
					}
					else
					{
						count++;
						Logging.WriteLogLine( $"\tDEBUG Found {addr.CompanyName} ({addr.CompanyNumber})" );
					}
				}
				Logging.WriteLogLine( $"Found {count} of {shipping.Count}" );
			}

			// Clears the cursor on the UI thread, matching the set at the start.
			if( View != null )
			{
				Dispatcher.Invoke( ( ) =>
				{
					View.ClearWaitCursor( );
				} );
			}
		}
	}
}

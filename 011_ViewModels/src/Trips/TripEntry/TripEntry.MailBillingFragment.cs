/*
 * Fills the trip's pickup, delivery and mail-billing addresses from the mail-billing customer's
 * company account. For each of the account's three show-for values that is set, it awaits a model
 * lookup for a company address with the same value and stores any result. If all lookups miss and
 * the account differs from OriginalAccount, pickup and delivery fall back to the company's own
 * address.
 */
#nullable disable

using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace ViewModels.Trips.TripEntry
{
	public partial class TripEntry : Page, IDisposable
	{
		private async Task GetSubsidiaryAndSetComponentsLocationForAccount()
		{
			// Nothing happens unless every link down to the company is non-null.
			Protocol.Data.CompanyDetail tmp = Model.MailBillingCustomer?.Customer?.Account?.Company;
			if (tmp is not null)
			{
				string CurrentAddress = cbCustomer.Text;
				// Set by any lookup that returns an address, which blocks the fallback below.
				bool found = false;
				System.Action defaultPickUpModel = () =>
				{
					cbPickupAddressProv.Text = Model.PickupProvState;
				};
				System.Action defaultDeliveryModel = () =>
				{
					cbPickupAddressProv.Text = Model.PickupProvState;
				};
				System.Action defaultBillingModel = () =>
				{
					cbPickupAddressProv.Text = Model.PickupProvState;
				};
				Protocol.Data.CompanyByAccountSummary Tmp = Model.MailBillingCustomer.Customer.Account;
				if (Tmp?.ShowForPickUpAddresses is not null)
				{
					Protocol.Data.CompanyByAccountSummary summary = Tmp;
					Protocol.Data.CompanyAddress Address = await Model.GetAddressFromCompanyUsingPhoneAsync((a) => a.ShowForPickUpAddresses == summary.ShowForPickUpAddresses);
					if (Address is not null)
					{
						found = true;
						Model.PickupAddress = Address;
					}
				}
				if (Tmp?.ShowForDeliveryAddresses is not null)
				{
					Protocol.Data.CompanyByAccountSummary summary = Tmp;
					Protocol.Data.CompanyAddress Address = await Model.GetAddressFromCompanyUsingPhoneAsync((a) => a.ShowForDeliveryAddresses == summary.ShowForDeliveryAddresses);
					if (Address is not null)
					{
						found = true;
						Model.DeliveryAddress = Address;
					}
				}
				if (Tmp?.ShowForCustomerAddresses is not null)
				{
					Protocol.Data.CompanyByAccountSummary summary = Tmp;
					Protocol.Data.CompanyAddress Address = await Model.GetAddressFromCompanyUsingPhoneAsync((a) => a.ShowForCustomerAddresses == summary.ShowForCustomerAddresses);
					if (Address is not null)
					{
						found = true;
						Model.MailBillingCustomer.Address = Address;
					}
				}
				// When the account still equals OriginalAccount, the existing addresses are left
				// as they are.
				if (found == false && OriginalAccount != Model.MailBillingCustomer.Customer.Account)
				{
					Model.PickupAddress = Model.MailBillingCustomer.Customer.Account.Company.Address;
					Model.DeliveryAddress = Model.MailBillingCustomer.Customer.Account.Company.Address;
				}

				// Puts back the text saved on entry, so cbCustomer ends with the text it started
				// with.
				cbCustomer.Text = CurrentAddress;
			}
		}
	}
}

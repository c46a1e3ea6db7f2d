using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AzureRemoteService;
using Protocol.Data;
using Utils;
using Xunit;

namespace Customers.Tests
{
	[Collection("Stand-in")]
	public class AddressBookTests
	{
		/// <summary>
		/// Address Book: companies added to an account and put in a group come back as the group of
		/// that account when the groups are loaded as the page loads them (groups, their members by
		/// description, the account's detailed companies); another account only sees the empty group.
		/// </summary>
		[Fact(Timeout = 30_000)]
		public async Task GroupShowsForTheAccountHoldingItsFirstMember()
		{
			var Client = Azure.Client;
			await Client.RequestAddCustomerCompany(new AddCustomerCompany("Test") { CustomerCode = "A1", Company = new Company { CompanyName = "Alpha North", City = "Perth" } });
			await Client.RequestAddCustomerCompany(new AddCustomerCompany("Test") { CustomerCode = "A1", Company = new Company { CompanyName = "Alpha South" } });
			await Client.RequestAddUpdateCompanyAddressGroup(new CompanyAddressGroup { GroupNumber = 1, Description = "North" });
			await Client.RequestAddUpdateCompanyAddressGroup(new CompanyAddressGroup { GroupNumber = 2, Description = "Empty" });
			Assert.True(await Client.RequestAddCompanyAddressGroupEntry(new CompanyAddressGroupEntry { GroupNumber = 1, CompanyName = "Alpha North" }));

			async Task<List<string>> GroupsOf(string account)
			{
				CompanyAddressGroups Groups = await Client.RequestGetCompanyAddressGroups();
				var Numbers = new CompanyAddressGroupList();
				Numbers.AddRange(Groups.Select(g => g.GroupNumber));
				Dictionary<string, List<string>> Members = (await Client.RequestGetCompaniesWithinAddressGroups(Numbers)).ToDictionary(c => c.Description, c => c.Companies.OrderBy(n => n).ToList());
				CompanyDetailList Details = await Client.RequestGetCustomerCompaniesDetailed(account);
				return AddressesHelper.GetGroupsForAccount(Groups, Members, Details, account, true).Select(g => g.Description).ToList();
			}

			Assert.Equal(new[] { "North", "Empty" }, await GroupsOf("A1"));
			Assert.Equal("Perth", (await Client.RequestGetCustomerCompaniesDetailed("A1")).Single(d => d.Company.CompanyName == "Alpha North").Address.City);

			await Client.RequestAddCustomerCompany(new AddCustomerCompany("Test") { CustomerCode = "B2", Company = new Company { CompanyName = "Beta Depot" } });
			Assert.Equal(new[] { "Empty" }, await GroupsOf("B2"));
		}
	}
}

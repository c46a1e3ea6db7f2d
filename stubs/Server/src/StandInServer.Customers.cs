// Stand-in server, customers area: the actions of the customers screens, answered from what the carrier keeps.
// Accounts (customer code -> the account's company) are the shared Carrier.Accounts; the account's login,
// billing and shipping companies, its address book, address groups, package overrides and redirects,
// routes and inventory are kept here.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Protocol.Data;
using Protocol.Data._Customers.Lanvaria;
using Utils;

namespace Server
{
	public partial class StandInServer
	{
		public partial class Carrier
		{
			public long LastCompanyId;                                                                                                              // Company ids handed out so far
			public readonly Dictionary<string, PrimaryCompany> Primaries = new Dictionary<string, PrimaryCompany>(StringComparer.OrdinalIgnoreCase);     // Customer code -> login, billing and shipping (Password in plain text; Company is in Accounts)
			public readonly Dictionary<string, List<Company>> AddressBooks = new Dictionary<string, List<Company>>(StringComparer.OrdinalIgnoreCase);   // Customer code -> its address book
			public readonly Dictionary<int, CompaniesWithinAddressGroup> AddressGroups = new Dictionary<int, CompaniesWithinAddressGroup>();           // Group number -> description and company names
			public readonly List<OverridePackage> Overrides = new List<OverridePackage>();
			public readonly List<RedirectPackage> Redirects = new List<RedirectPackage>();
			public readonly Dictionary<string, CustomerRoutesBasic> Routes = new Dictionary<string, CustomerRoutesBasic>(StringComparer.OrdinalIgnoreCase);  // Customer code -> its routes
			public readonly List<LanvariaInventory> Inventory = new List<LanvariaInventory>();
		}

		/// <summary>
		/// Seed lines of this area:
		///   account &lt;code&gt; &lt;company name&gt;   an account (login code = code, no password) with its company and billing company of that name
		/// </summary>
		private static bool SeedCustomers(Carrier c, string[] w)
		{
			switch (w[0].ToLower())
			{
			case "account":
				var Co = new Company { CompanyNumber = w[1], CompanyName = string.Join(" ", w.Skip(2)), CompanyId = ++c.LastCompanyId };
				c.Accounts[w[1]] = new CustomerCompany("seed") { CustomerCode = w[1], Company = Co };
				c.Primaries[w[1]] = new PrimaryCompany { CustomerCode = w[1], LoginCode = w[1], Company = null, BillingCompany = new Company { CompanyName = Co.CompanyName, CompanyNumber = w[1] } };
				return true;
			}
			return false;
		}

		private (int, string)? AnswerCustomers(Session s, string action, string body)
		{
			Carrier C = s.Carrier;
			switch (action)
			{
			// Accounts
			case "AddUpdatePrimaryCompany":
				var Primary = Read<AddUpdatePrimaryCompany>(body);
				if (C.Accounts.TryGetValue(Primary.CustomerCode, out CustomerCompany Known))      // An account kept keeps its company id, whatever was sent
					Primary.Company.CompanyId = Known.Company.CompanyId;
				else if (Primary.Company.CompanyId == 0)
					Primary.Company.CompanyId = ++C.LastCompanyId;
				C.Accounts[Primary.CustomerCode] = new CustomerCompany(Primary.ProgramName) { CustomerCode = Primary.CustomerCode, Company = Primary.Company };
				C.Primaries[Primary.CustomerCode] = new PrimaryCompany
				{
					CustomerCode = Primary.CustomerCode, LoginCode = Primary.SuggestedLoginCode, UserName = Primary.UserName, Password = Primary.Password.FromTimeLimitedToken().Value,
					LoginEnabled = Primary.LoginEnabled, BillingCompany = Primary.BillingCompany, ShippingCompany = Primary.ShippingCompany, Company = null
				};
				return Reply(Primary.SuggestedLoginCode);
			case "GetPrimaryCompanyByCustomerCode":
				return Reply(PrimaryOf(C, Read<string>(body)));
			case "GetPrimaryCompanyByCompanyName":
				string Name = Read<string>(body);
				return Reply(PrimaryOf(C, C.Accounts.Values.FirstOrDefault(a => a.Company.CompanyName == Name)?.CustomerCode));
			case "GetResellerCustomerCompany":
				return Reply(C.Accounts.TryGetValue(Read<Dictionary<string, string>>(body)["customerCode"], out CustomerCompany Account) ? ToAddress(Account.Company) : null);
			case "GetCustomerCodeList":
				return Reply(new CustomerCodeList(C.Accounts.Keys));
			case "GetCustomerCodeCompanyNameList":
				var Names = new CustomerCodeCompanyNameList();
				Names.AddRange(C.Accounts.Values.Select(a => new CustomerCodeCompanyName { CustomerCode = a.CustomerCode, CompanyName = a.Company.CompanyName }));
				return Reply(Names);
			case "HasLoginCode":
				string Code = Read<string>(body);
				return Reply(C.Primaries.Values.Any(p => string.Equals(p.LoginCode, Code, StringComparison.OrdinalIgnoreCase)));
			case "GenerateLoginCode":
				var Args = Read<Dictionary<string, string>>(body);
				string Stem = new string((Args["firstName"] + Args["lastName"]).Where(char.IsLetterOrDigit).Take(8).ToArray()).ToLower();
				string Free = Stem;
				for (int N = 1; Free == "" || C.Primaries.Values.Any(p => string.Equals(p.LoginCode, Free, StringComparison.OrdinalIgnoreCase)); N++)
					Free = Stem + N;
				return Reply(Free);
			case "IsPasswordValid":
				return Reply(IsPasswordValid(C, Read<string>(body).FromTimeLimitedToken()));

			// Address books (a customer code's companies, by name)
			case "AddCustomerCompany":
				var Added = Read<AddCustomerCompany>(body);
				if (!C.AddressBooks.TryGetValue(Added.CustomerCode, out List<Company> Book))
					C.AddressBooks[Added.CustomerCode] = Book = new List<Company>();
				Book.RemoveAll(co => SameName(co, Added.Company));
				if (Added.Company.CompanyId == 0)
					Added.Company.CompanyId = ++C.LastCompanyId;
				Book.Add(Added.Company);
				return Reply(Added.Company.CompanyId);
			case "UpdateCustomerCompany":
				var Updated = Read<UpdateCustomerCompany>(body);
				List<Company> Companies = BookOf(C, Updated.CustomerCode);
				int Index = Companies.FindIndex(co => SameName(co, Updated.Company));
				if (Index < 0)
					return Reply(false);
				if (Updated.Company.CompanyId == 0)
					Updated.Company.CompanyId = Companies[Index].CompanyId;
				Companies[Index] = Updated.Company;
				return Reply(true);
			case "DeleteCustomerCompany":
				var Deleted = Read<DeleteCustomerCompany>(body);
				bool Found = BookOf(C, Deleted.CustomerCode).RemoveAll(co => SameName(co, Deleted.Company)) > 0;
				if (!C.AddressBooks.Values.Any(b => b.Any(co => SameName(co, Deleted.Company))))       // Groups hold company names: it leaves them once no address book holds that name
					foreach (CompaniesWithinAddressGroup G in C.AddressGroups.Values)
						G.Companies.RemoveAll(n => Same(n, Deleted.Company.CompanyName));
				return Reply(Found);
			case "GetCustomerCompaniesSummary":
				var Summaries = new CompanySummaryList();
				string SummaryCode = Read<Dictionary<string, string>>(body)["companyName"];
				Summaries.AddRange(BookOf(C, SummaryCode).Select(co => ToSummary(SummaryCode, co)));
				return Reply(Summaries);
			case "GetCustomerCompaniesDetailed":
				var Details = new CompanyDetailList();
				Details.AddRange(BookOf(C, Read<Dictionary<string, string>>(body)["customerName"]).Select(co => new CompanyDetail { Company = co, Address = ToAddress(co) }));
				return Reply(Details);

			// Address groups
			case "GetCompanyAddressGroups":
				var Groups = new CompanyAddressGroups();
				Groups.AddRange(C.AddressGroups.Values.OrderBy(g => g.CompanyNumber).Select(g => new CompanyAddressGroup { GroupNumber = g.CompanyNumber, Description = g.Description }));
				return Reply(Groups);
			case "AddUpdateCompanyAddressGroup":
				var Group = Read<CompanyAddressGroup>(body);
				if (C.AddressGroups.TryGetValue(Group.GroupNumber, out CompaniesWithinAddressGroup Kept))
					Kept.Description = Group.Description;
				else
					C.AddressGroups[Group.GroupNumber] = new CompaniesWithinAddressGroup { CompanyNumber = Group.GroupNumber, Description = Group.Description };
				return Reply(true);
			case "DeleteCompanyAddressGroup":
				C.AddressGroups.Remove(Read<int>(body));
				return (200, "");
			case "AddCompanyAddressGroupEntry":
				var Entry = Read<CompanyAddressGroupEntry>(body);
				if (!C.AddressGroups.TryGetValue(Entry.GroupNumber, out CompaniesWithinAddressGroup AddTo) || AddTo.Companies.Contains(Entry.CompanyName))
					return Reply(false);
				AddTo.Companies.Add(Entry.CompanyName);
				return Reply(true);
			case "DeleteCompanyAddressGroupEntry":
				var Removed = Read<CompanyAddressGroupEntry>(body);
				return Reply(C.AddressGroups.TryGetValue(Removed.GroupNumber, out CompaniesWithinAddressGroup RemoveFrom) && RemoveFrom.Companies.Remove(Removed.CompanyName));
			case "GetCompaniesWithinAddressGroup":
				return Reply(GroupsOf(C, new[] { Read<int>(body) }));
			case "GetCompaniesWithinAddressGroups":
				return Reply(GroupsOf(C, Read<CompanyAddressGroupList>(body)));

			// Package overrides and redirects (discounts) of an account's company
			case "AddUpdatePackageOverride":
				var Override = Read<OverridePackage>(body);
				if (Override.Id == 0)
					Override.Id = NextId(C, "override", C.Overrides.Select(o => o.Id));
				C.Overrides.RemoveAll(o => o.Id == Override.Id);
				C.Overrides.Add(Override);
				return (200, "");
			case "DeletePackageOverride":
				int OverrideId = Read<int>(body);
				C.Overrides.RemoveAll(o => o.Id == OverrideId);
				return (200, "");
			case "GetPackageOverridesByCompanyId":
				long OverrideCompany = Read<long>(body);
				var Overrides = new OverridePackageList();
				Overrides.AddRange(C.Overrides.Where(o => o.CompanyId == OverrideCompany).OrderBy(o => o.SortIndex));
				return Reply(Overrides);
			case "AddUpdatePackageRedirect":
				var Redirect = Read<RedirectPackage>(body);
				if (Redirect.Id == 0)
					Redirect.Id = NextId(C, "redirect", C.Redirects.Select(r => r.Id));
				C.Redirects.RemoveAll(r => r.Id == Redirect.Id);
				C.Redirects.Add(Redirect);
				return (200, "");
			case "DeletePackageRedirect":
				int RedirectId = Read<int>(body);
				C.Redirects.RemoveAll(r => r.Id == RedirectId);
				return (200, "");
			case "GetPackageRedirectsByCompanyId":
				long RedirectCompany = Read<long>(body);
				var Redirects = new RedirectPackageList();
				Redirects.AddRange(C.Redirects.Where(r => r.CompanyId == RedirectCompany));
				return Reply(Redirects);

			// Customers' routes
			case "GetCustomersRoutesBasic":
				var Routes = new CustomersRoutesBasic();
				Routes.AddRange(Read<CustomerCodeList>(body).Where(C.Routes.ContainsKey).Select(code => C.Routes[code]));
				return Reply(Routes);
			case "AddUpdateRenameRouteBasic":
				var Rename = Read<AddUpdateRenameRouteBasic>(body);
				CustomerRoutesBasic Customer = RoutesOf(C, Rename.CustomerCode);
				Customer.Routes.RemoveAll(r => r.RouteName == Rename.NewName || (Rename.OldName != "" && r.RouteName == Rename.OldName));
				Customer.Routes.Add(new CustomerRouteBasic { RouteName = Rename.NewName, Enabled = Rename.Enabled });
				Customer.Routes = Customer.Routes.OrderBy(r => r.RouteName).ToList();
				return (200, "");
			case "DeleteRoute":
				var Route = Read<Dictionary<string, string>>(body);
				RoutesOf(C, Route["customerCode"]).Routes.RemoveAll(r => r.RouteName == Route["routeName"]);
				return (200, "");
			case "EnableRouteForCustomer":
				var Enable = Read<EnableRouteForeCustomer>(body);
				RoutesOf(C, Enable.CustomerCode).EnableRoutesForCustomer = Enable.Enable;
				return (200, "");

			// Inventory (products), by inventory code
			case "LANVARIA_GetInventory":
				var Inventory = new LanvariaInventoryList();
				Inventory.AddRange(C.Inventory);
				return Reply(Inventory);
			case "LANVARIA_AddUpdateInventory":
				foreach (LanvariaInventory Item in Read<LanvariaInventoryList>(body))
				{
					C.Inventory.RemoveAll(i => i.InventoryCode == Item.InventoryCode);
					C.Inventory.Add(Item);
				}
				return (200, "");
			case "LANVARIA_DeleteInventory":
				foreach (LanvariaInventory Item in Read<LanvariaInventoryList>(body))
					C.Inventory.RemoveAll(i => i.InventoryCode == Item.InventoryCode);
				return (200, "");

			// Shipments updated since
			case "LANVARIA_FindTripsDetailedUpdatedSince":
				return Reply(new TripList(FindSince(C, Read<LanvariaFindSince>(body))));
			}
			return null;
		}

		private static PrimaryCompany PrimaryOf(Carrier c, string code)
		{
			if (code == null || !c.Accounts.TryGetValue(code, out CustomerCompany Account))
				return null;
			PrimaryCompany Kept = c.Primaries.TryGetValue(code, out PrimaryCompany Login) ? Login : new PrimaryCompany { CustomerCode = Account.CustomerCode };
			return new PrimaryCompany
			{
				Found = true, CustomerCode = Kept.CustomerCode, LoginCode = Kept.LoginCode, UserName = Kept.UserName, Password = Kept.Password.ToTimeLimitedToken(),
				LoginEnabled = Kept.LoginEnabled, Company = Account.Company, BillingCompany = Kept.BillingCompany, ShippingCompany = Kept.ShippingCompany
			};
		}

		/// <summary>
		/// A password passes when it has at least as many characters of each kind as the carrier's
		/// "password minimum ..." preferences ask (their text or int value).
		/// </summary>
		private static bool IsPasswordValid(Carrier c, (string Password, bool Ok) token)
		{
			int Minimum(string kind) => c.Preferences.Where(p => p.Description.ToLower().Contains("password minimum " + kind))
			                                         .Select(p => int.TryParse(p.StringValue, out int N) ? N : p.IntValue).FirstOrDefault();
			string P = token.Password;
			return token.Ok && P.Length >= Minimum("length") && P.Count(char.IsUpper) >= Minimum("upper case") && P.Count(char.IsLower) >= Minimum("lower case")
			       && P.Count(char.IsDigit) >= Minimum("numeric") && P.Count(ch => !char.IsLetterOrDigit(ch)) >= Minimum("symbol");
		}

		private static List<Company> BookOf(Carrier c, string code) => c.AddressBooks.TryGetValue(code ?? "", out List<Company> Book) ? Book : new List<Company>();

		private static bool SameName(Company a, Company b) => string.Equals(a.CompanyName.Trim(), b.CompanyName.Trim(), StringComparison.OrdinalIgnoreCase);

		/// <summary>
		/// The company's address and company fields as a CompanyAddress (the same JSON keys, and its CompanyNumber).
		/// </summary>
		private static CompanyAddress ToAddress(Company company)
		{
			var Address = Read<CompanyAddress>(JsonConvert.SerializeObject(company));
			Address.CompanyNumber = company.CompanyNumber;
			return Address;
		}

		private static CompanyByAccountSummary ToSummary(string code, Company co) => new CompanyByAccountSummary
		{
			CustomerCode = code, CompanyName = co.CompanyName, DisplayCompanyName = co.CompanyName, CompanyId = co.CompanyId, LocationBarcode = co.LocationBarcode,
			Found = true, Enabled = co.Enabled, Suite = co.Suite, AddressLine1 = co.AddressLine1, AddressLine2 = co.AddressLine2, City = co.City, Region = co.Region,
			PostalCode = co.PostalCode, CountryCode = co.CountryCode
		};

		private static CompaniesWithinAddressGroups GroupsOf(Carrier c, IEnumerable<int> numbers)
		{
			var Groups = new CompaniesWithinAddressGroups();
			Groups.AddRange(numbers.Where(c.AddressGroups.ContainsKey).Select(n => c.AddressGroups[n]));
			return Groups;
		}

		private static CustomerRoutesBasic RoutesOf(Carrier c, string code)
		{
			if (!c.Routes.TryGetValue(code, out CustomerRoutesBasic Routes))
				c.Routes[code] = Routes = new CustomerRoutesBasic { CustomerCode = code };
			return Routes;
		}

		/// <summary>
		/// Trips changed within the last SinceSeconds, with a status from FromStatus to ToStatus (UNSET: no
		/// bound), a pickup or delivery zone among Zones and a service level among ServiceLevels (empty: any).
		/// </summary>
		private static IEnumerable<Trip> FindSince(Carrier c, LanvariaFindSince find)
		{
			DateTimeOffset Since = DateTimeOffset.Now.AddSeconds(-find.SinceSeconds);
			string[] Zones = find.Zones.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(z => z.Trim()).ToArray();
			string[] Levels = find.ServiceLevels.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()).ToArray();
			return c.Trips.Values.Where(t => t.LastModified >= Since
			                                 && (find.FromStatus == STATUS.UNSET || t.Status1 >= find.FromStatus) && (find.ToStatus == STATUS.UNSET || t.Status1 <= find.ToStatus)
			                                 && (Zones.Length == 0 || Zones.Contains(t.PickupZone) || Zones.Contains(t.DeliveryZone))
			                                 && (Levels.Length == 0 || Levels.Contains(t.ServiceLevel)));
		}
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AzureRemoteService;
using Protocol.Data;
using Server;
using ViewModels.Staff.ShiftRates;
using Xunit;

namespace Staff.Tests
{
	/// <summary>
	/// The stand-in server on 127.0.0.1 with carrier Demo, signed in as its administrator; shared by every class that uses it.
	/// </summary>
	public class DemoServer : IDisposable
	{
		public readonly StandInServer Server = StandInServer.FromSeed(new[]
		{
			"carrier Demo ids",
			"role Administrator IsAdministrator",
			"role Dispatcher Shipment Search",
			"staff admin secret Administrator",
			"shift Day Standard 0"
		});
		private readonly HttpHost Host;

		public DemoServer()
		{
			Host = new HttpHost(Server.Answer);
			Azure.EndPointOverride = $"http://127.0.0.1:{Host.Start(0)}/";
			Assert.Equal(Azure.AZURE_CONNECTION_STATUS.OK, Azure.LogIn("Test", "Demo", "admin", "secret").GetAwaiter().GetResult().Item1);
		}

		public void Dispose() => Host.Stop();

		public static async Task<T> Eventually<T>(Func<Task<T>> get, Func<T, bool> done)
		{
			T Value = default;
			for (int I = 0; I < 100 && !(done(Value = await get())); I++)
				await Task.Delay(200);
			return Value;
		}
	}

	[CollectionDefinition("Server")]
	public class ServerCollection : ICollectionFixture<DemoServer> { }

	[Collection("Server")]
	public class StaffJobsTests
	{
		/// <summary>
		/// Maintain Staff: a new member saved with a password and a role is listed and selected, can log in
		/// with them, and keeps the password when saved again without a new one.
		/// </summary>
		[Fact(Timeout = 30_000)]
		public async Task NewStaffMemberCanLogInWithThePasswordAndRolesSaved()
		{
			var Model = new MaintainStaffModel();
			Model.Execute_NewStaff();
			Model.Current.StaffId = " carol ";
			Model.Current.FirstName = "Carol";
			Model.NewPassword = "pw1";
			Model.SelectedRoles = new List<Role> { new Role { Name = "Dispatcher" } };
			await Model.Execute_Save();

			Assert.Equal("carol", Model.SelectedStaff?.StaffId);
			Model.Current.LastName = "Jones";
			await Model.Execute_Save();

			var (Status, Client) = await Azure.LogInNoGlobal("Test", "Demo", "carol", "pw1");
			Assert.Equal(Azure.AZURE_CONNECTION_STATUS.OK, Status);
			Assert.Equal("Dispatcher", Assert.Single(await Client.RequestStaffMemberRoles("carol")).Name);
			Assert.Equal("Jones", Model.StaffMembers.Single(s => s.StaffId == "carol").LastName);
		}

		/// <summary>
		/// Shift Rates: a new shift, given a name, start day and service level, is saved and read back beside the kept one.
		/// </summary>
		[Fact(Timeout = 30_000)]
		public async Task NewShiftIsSavedAndReadBack()
		{
			var Model = new StaffShiftsViewModel();
			Model.Execute_NewShift();
			Model.SelectedItem.Name = "Evening";
			Model.SelectedItem.StartDay = 2;
			Model.SelectedItem.ServiceLevel = "Overnight";
			Model.Execute_Save();

			var Shifts = await DemoServer.Eventually(() => Azure.Client.RequestGetStaffShifts(), s => s?.Any(h => h.ShiftName == "Evening") == true);
			var Evening = Shifts.Single(h => h.ShiftName == "Evening");
			Assert.Equal((DAY_OF_WEEK.MONDAY, "Overnight"), (Evening.StartDay, Evening.ServiceLevel));
			Assert.Contains(Shifts, h => h.ShiftName == "Day");
		}

		/// <summary>
		/// Carrier create wizard: Next stays off on the administrator page until both the id and the password are given.
		/// </summary>
		[Fact(Timeout = 30_000)]
		public async Task WizardNeedsTheAdministratorsIdAndPassword()
		{
			var Model = new ViewModels._Ids.IdsCreateWizardViewModel { CarrierId = "Acme" };
			Assert.True(await DemoServer.Eventually(() => Task.FromResult(Model.NextButtonEnabled), e => e));

			Model.Execute_Next();
			Model.AdministratorId = "boss";
			await Task.Delay(700);
			Assert.False(Model.NextButtonEnabled);

			Model.AdministratorPassword = "pw2";
			Assert.True(await DemoServer.Eventually(() => Task.FromResult(Model.NextButtonEnabled), e => e));
		}

		/// <summary>
		/// Staff Audit Trail: searching by user stays off until a user is typed in.
		/// </summary>
		[Fact(Timeout = 30_000)]
		public async Task StaffAuditSearchByUserNeedsAUser()
		{
			var Model = new ViewModels.AuditTrails.StaffViewModel { SearchByUser = true };
			Assert.False(await DemoServer.Eventually(() => Task.FromResult(Model.SearchEnabled), e => !e));

			Model.User = "carol";
			Assert.True(await DemoServer.Eventually(() => Task.FromResult(Model.SearchEnabled), e => e));
		}
	}
}

using System.Threading.Tasks;
using AzureRemoteService;
using Server;
using Xunit;

namespace Customers.Tests
{
	/// <summary>
	/// One stand-in server for the customers tests, signed in as admin of carrier Demo with accounts
	/// A1 and B2; every class using it is in the "Stand-in" collection so they do not race on Azure's statics.
	/// </summary>
	public class StandInFixture : IAsyncLifetime
	{
		public readonly StandInServer Server = StandInServer.FromSeed(new[]
		{
			"carrier Demo",
			"role Administrator IsAdministrator",
			"staff admin secret Administrator",
			"account A1 Alpha Pharmacy",
			"account B2 Beta Stores"
		});
		private HttpHost Host;

		public async Task InitializeAsync()
		{
			Host = new HttpHost(Server.Answer);
			Azure.EndPointOverride = $"http://127.0.0.1:{Host.Start(0)}/";
			await Azure.LogIn("Test", "Demo", "admin", "secret");
		}

		public Task DisposeAsync()
		{
			Host.Stop();
			return Task.CompletedTask;
		}
	}

	[CollectionDefinition("Stand-in")]
	public class StandInCollection : ICollectionFixture<StandInFixture>
	{
	}
}

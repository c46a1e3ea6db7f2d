using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using AzureRemoteService;
using Ids;
using Protocol.Data;
using Server;
using Xunit;

namespace Server.Tests
{
	/// <summary>
	/// The client's start and login path against the stand-in server on 127.0.0.1.
	/// </summary>
	public class LoginTests : IClassFixture<LoginTests.ServerFixture>
	{
		public class ServerFixture : System.IDisposable
		{
			public readonly StandInServer Server = StandInServer.FromSeed(new[]
			{
				"carrier Demo",
				"role Administrator IsAdministrator",
				"role Driver IsDriver",
				"staff admin secret Administrator",
				"menu AutoOpenMenuTab"
			});
			private readonly HttpHost Host;

			public ServerFixture()
			{
				Host = new HttpHost(Server.Answer);
				// Host.Start(0) returns the port it chose.
				Azure.EndPointOverride = $"http://127.0.0.1:{Host.Start(0)}/";
			}

			public void Dispose() => Host.Stop();
		}

		private readonly ServerFixture Fixture;
		public LoginTests(ServerFixture fixture) => Fixture = fixture;

		[Fact(Timeout = 30_000)]
		public async Task GoodPasswordLogsInWithAUsableToken()
		{
			var (Status, Client) = await Azure.LogIn("Test", "Demo", "admin", "secret");

			Assert.Equal(Azure.AZURE_CONNECTION_STATUS.OK, Status);
			Assert.Same(Client, Azure.Client);
			Assert.Equal("Administrator", Assert.Single(await Client.RequestStaffMemberRoles("admin")).Name);
		}

		[Fact(Timeout = 30_000)]
		public async Task WrongPasswordGivesErrorAndKeepsTheDefaultClient()
		{
			// Azure.Client is captured so the test can show that a failed login leaves it in
			// place.
			Azure.InternalClient Before = Azure.Client;

			var (Status, Client) = await Azure.LogIn("Test", "Demo", "admin", "guess");

			Assert.Equal(Azure.AZURE_CONNECTION_STATUS.ERROR, Status);
			Assert.Null(Client);
			Assert.Same(Before, Azure.Client);
		}

		[Fact(Timeout = 30_000)]
		public async Task PingAnswersOk() => Assert.Equal("OK", await Azure.Client.RequestPing());

		[Fact(Timeout = 30_000)]
		public async Task CrashReportReachesTheServer()
		{
			await Azure.Client.RequestClientCrashLog(new CrashReport { CrashData = "Stack trace", Account = "Demo", User = "admin" });

			lock (Fixture.Server)
				Assert.Contains(Fixture.Server.CrashReports, r => r.CrashData == "Stack trace" && r.User == "admin");
		}

		[Fact(Timeout = 30_000)]
		public async Task SignOutEndsTheSession()
		{
			// A separate client from LogInNoGlobal is signed out, not Azure.Client.
			var (_, Client) = await Azure.LogInNoGlobal("Test", "Demo", "admin", "secret");

			await Client.SignOut();

			Assert.Null(await Client.RequestMenuPreferences());
		}

		[Fact(Timeout = 30_000)]
		public async Task RequestIsRetriedOnceAfterAFailure()
		{
			int Calls = 0;
			// The first call answers 500 with an empty body and later calls answer the JSON string
			// "OK". A result of "OK" with Calls equal to 2 means exactly one retry.
			var Host = new HttpHost((action, auth, body) => ++Calls == 1 ? (500, "") : (200, "\"OK\""));
			try
			{
				Assert.Equal("OK", await new IdsClient($"http://127.0.0.1:{Host.Start(0)}/").RequestPing());
				Assert.Equal(2, Calls);
			}
			finally { Host.Stop(); }
		}

		[Fact(Timeout = 30_000)]
		public async Task ServerDownGivesNull()
		{
			// The port is freed before use, so nothing listens on it and RequestPing must return
			// null.
			var Free = new TcpListener(IPAddress.Loopback, 0);
			Free.Start();
			int Port = ((IPEndPoint)Free.LocalEndpoint).Port;
			Free.Stop();

			Assert.Null(await new IdsClient($"http://127.0.0.1:{Port}/").RequestPing());
		}
	}
}

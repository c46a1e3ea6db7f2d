using System;
using System.Linq;
using System.Threading.Tasks;
using AzureRemoteService;
using Protocol.Data;
using Server;
using ViewModels._Diagnostics.ServerTime;
using ViewModels.RouteShipments;
using Utils;
using Xunit;

namespace Maps.Tests
{
	/// <summary>
	/// The stand-in server on 127.0.0.1 with the Demo carrier: a driver with a trail of GPS points,
	/// three shipments (two dispatched to the driver) and the positions of their postal codes.
	/// </summary>
	public class ServerFixture : IDisposable
	{
		public readonly StandInServer Server = StandInServer.FromSeed(new[]
		{
			"carrier Demo",
			"role Administrator IsAdministrator",
			"staff admin secret Administrator",
			"mapskey bing MapKey1",
			"gps d1 2026-12-01T09:00+00:00 43.60 -79.50",
			"gps d1 2026-12-01T09:30+00:00 43.65 -79.40",
			"gps d1 2026-12-02T09:00+00:00 43.70 -79.30",
			"place 43.6426 -79.3871 M5V 3L9",
			"place 43.6532 -79.3832 M5H 2N2",
			"place 43.7001 -79.4163 M4V 1N7"
		});
		private readonly HttpHost Host;

		public ServerFixture()
		{
			Host = new HttpHost(Server.Answer);
			Azure.EndPointOverride = $"http://127.0.0.1:{Host.Start(0)}/";
			Trip Shipment(string id, string driver, STATUS status, string name, string postalCode) => new Trip
			{
				TripId = id, Driver = driver, Status1 = status, DeliveryCompanyName = name, DeliveryAddressAddressLine1 = name + " St", DeliveryAddressPostalCode = postalCode
			};
			foreach (Trip T in new[] { Shipment("T1", "d1", STATUS.DISPATCHED, "Depot", "M5V 3L9"), Shipment("T2", "d1", STATUS.PICKED_UP, "Far", "M4V 1N7"),
			                           Shipment("T3", "d1", STATUS.DELIVERED, "Done", "M5H 2N2"), Shipment("T4", "d2", STATUS.DISPATCHED, "Other", "M5H 2N2") })
				Server.Carriers["Demo"].Trips[T.TripId] = T;
		}

		public void Dispose() => Host.Stop();
	}

	[CollectionDefinition("Server")]
	public class ServerCollection : ICollectionFixture<ServerFixture> { }

	[Collection("Server")]
	public class MapsTests
	{
		public MapsTests(ServerFixture fixture) { }

		private static async Task Until(Func<bool> done)
		{
			for (int I = 0; I < 200 && !done(); I++)
				await Task.Delay(50);
		}

		/// <summary>
		/// Route Shipments: choosing a driver lists their dispatched and picked-up shipments; Optimise
		/// shows the legs from the first, and their straight-line kilometres.
		/// </summary>
		[Fact(Timeout = 30_000)]
		public async Task RouteShipmentsListsTheDriversShipmentsAndTheirLegs()
		{
			await Azure.LogIn("Test", "Demo", "admin", "secret");
			var Model = new RouteShipmentsModel { SelectedMethod = OPTIMISATION_METHOD.CIRCULAR, SelectedDriver = "d1" };
			await Until(() => Model.Trips.Count > 0);
			Assert.Equal(new[] { "T1", "T2" }, Model.Trips.Select(T => T.TripId));

			Model.Execute_Optimise();
			await Until(() => Model.TotalKilometres > 0);          // Set after the stops
			Assert.Equal(new[] { "Depot, Depot St", "Far, Far St" }, Model.Stops.Select(S => S.From));
			Assert.Equal("Depot, Depot St", Model.Stops[1].To);
			Assert.InRange(Model.TotalKilometres, 13m, 14m);
		}

		/// <summary>
		/// Drivers Map: its model holds the WPF page, so it does not load here. The page it shows is
		/// the map page with the key the server sends put in place of [BING_MAPS_KEY]
		/// (GetBingMapApiKey, GetMapHtml): the map control's script address takes it.
		/// </summary>
		[Fact(Timeout = 30_000)]
		public async Task MapPageLoadsTheMapControlWithTheCarriersKey()
		{
			await Azure.LogIn("Test", "Demo", "admin", "secret");
			MapApiKeys Keys = await Azure.Client.RequestGetMapsApiKeys();
			Assert.Contains("mapcontrol?callback=GetMap&key=MapKey1'", MapHelper.Html.Replace("[BING_MAPS_KEY]", Keys.BingMapsKey));
		}

		/// <summary>
		/// Server Time: the model's ping loop hands rows to the window through Dispatcher.Invoke(Action),
		/// which Mono's WindowsBase lacks, so its row is checked: a drift shows signed, as minutes,
		/// seconds and milliseconds, hours dropped.
		/// </summary>
		[Fact]
		public void ServerTimeRowShowsTheSignedDriftWithoutHours()
		{
			Assert.Equal("-01:30.0500", new DiffItem { Diff = -TimeSpan.FromSeconds(90.5).Ticks }.DiffAsText);
			Assert.Equal("00:02.0000", new DiffItem { Diff = TimeSpan.FromSeconds(3602).Ticks }.DiffAsText);
		}
	}
}

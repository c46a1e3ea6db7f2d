using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AzureRemoteService;
using Protocol.Data;
using Server;
using ViewModels.Trips.TripEntry;
using Xunit;

namespace Wizards.Tests
{
	/// <summary>
	/// What the Rate Wizard saves, read back as the global data reads it after each save, prices a shipment.
	/// </summary>
	[Collection("Stand-in server")]
	public class SavedRatesTests
	{
		[Fact(Timeout = 30_000)]
		public async Task RateSavedByTheWizardPricesTheShipment()
		{
			var Host = new HttpHost(StandInServer.FromSeed(new[] { "carrier Demo", "role Administrator IsAdministrator", "staff admin secret Administrator" }).Answer);
			Azure.EndPointOverride = $"http://127.0.0.1:{Host.Start(0)}/";
			try
			{
				var (Status, Client) = await Azure.LogIn("Test", "Demo", "admin", "secret");
				Assert.Equal(Azure.AZURE_CONNECTION_STATUS.OK, Status);

				// New objects carry no ids; the wizard's rates are saved with the ids they come back with
				await Client.RequestAddUpdateZones(new Zones { new Zone { Name = "Downtown", Abbreviation = "DT" }, new Zone { Name = "Airport", Abbreviation = "AP", SortIndex = 1 } });
				await Client.RequestAddUpdatePackageType(new PackageType { Description = "Box" });
				await Client.RequestAddUpdateServiceLevel(new ServiceLevel { NewName = "Rush" });
				List<Zone> Zones = await Client.RequestZones();
				PackageType Box = Assert.Single(await Client.RequestGetPackageTypes());
				ServiceLevel Rush = Assert.Single(await Client.RequestGetServiceLevelsDetailed());
				await Client.RequestAddUpdateRateMatrixItems(new RateMatrixItems
				{
					new RateMatrixItem { FromZoneId = Zones[0].ZoneId, ToZoneId = Zones[1].ZoneId, PackageTypeId = Box.PackageTypeId, ServiceLevelId = Rush.ServiceLevelId, Value = 25 }
				});

				var Trip = new Trip { PickupZone = "Airport", DeliveryZone = "Downtown", ServiceLevel = "Rush", Packages = new List<TripPackage> { new TripPackage { PackageType = "Box", Pieces = 1 } } };
				PriceTripHelper.RePriceTrip(Trip, new List<PackageType> { Box }, new List<ServiceLevel> { Rush }, Zones, (await Client.RequestGetAllRateMatrixItems()).ToList(), new List<Charge>(), new List<Charge>());

				// The lane is saved one way and priced the other way round
				Assert.Equal(25m, Trip.TotalAmount);
			}
			finally { Host.Stop(); }
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AzureRemoteService;
using Protocol.Data;
using Server;
using ViewModels.Trips.ImportShipments;
using Xunit;

namespace Trips.Tests
{
	/// <summary>
	/// One stand-in server on 127.0.0.1 for every test that talks to it (Azure.EndPointOverride and Azure.Client are static).
	/// </summary>
	public class ServerFixture : IDisposable
	{
		public readonly StandInServer Server = StandInServer.FromSeed(new[]
		{
			"carrier Demo",
			"role Dispatcher Shipment Boards DispatchBoard",
			"staff dispatch secret Dispatcher",
			"account DISC Discount Co"
		});
		private readonly HttpHost Host;

		public ServerFixture()
		{
			StandInServer.FeedPollTimeout = TimeSpan.FromSeconds(5);
			Host = new HttpHost(Server.Answer);
			Azure.EndPointOverride = $"http://127.0.0.1:{Host.Start(0)}/";
			Assert.Equal(Azure.AZURE_CONNECTION_STATUS.OK, Azure.LogIn("Test", "Demo", "dispatch", "secret").Result.Item1);
		}

		public void Dispose() => Host.Stop();
	}

	[CollectionDefinition("Server")]
	public class ServerCollection : ICollectionFixture<ServerFixture>
	{
	}

	[Collection("Server")]
	public class TripsServerTests
	{
		/// <summary>
		/// A board listens on its trip-update feed (AMessagingViewModel's ListenTripUpdate); a trip saved for the
		/// dispatch board arrives as an UPDATE_TRIP message with its status, and the board then fetches it by id.
		/// </summary>
		[Fact(Timeout = 30_000)]
		public async Task TripSavedForTheDispatchBoardReachesItsListener()
		{
			var Received = new TaskCompletionSource<List<TripUpdateMessage>>();
			var Token = Azure.Client.ListenTripUpdate(Messaging.DISPATCH_BOARD, "dispatch-13090000", "1", m => Received.TrySetResult(m));
			try
			{
				await Task.Delay(500);
				string Id = await Azure.Client.RequestGetNextTripId();
				await Azure.Client.RequestAddUpdateTrip(new Trip { TripId = Id, Status1 = STATUS.NEW, AccountId = "ACME", BroadcastToDispatchBoard = true });

				Assert.Same(Received.Task, await Task.WhenAny(Received.Task, Task.Delay(20_000)));
				TripUpdateMessage Message = Assert.Single(await Received.Task);
				Assert.Equal(TripUpdateMessage.ACTION.UPDATE_TRIP, Message.Action);
				Assert.Equal(STATUS.NEW, Message.Status);
				Assert.Equal("ACME", Assert.Single(await Azure.Client.RequestGetTrips(new TripIdList(Message.TripIdList))).AccountId);
			}
			finally
			{
				Azure.Client.CancelTripUpdateListen(Token);
			}
		}

		/// <summary>
		/// An account's discount applies when its zones fit the trip, one of them given as every zone (-1), even
		/// behind an earlier discount of the same package and service for other zones.
		/// </summary>
		[Fact(Timeout = 30_000)]
		public async Task AccountDiscountWithOneWildcardZoneApplies()
		{
			long Company = (await Azure.Client.RequestGetPrimaryCompanyByCustomerCode("DISC")).Company.CompanyId;
			await Azure.Client.RequestAddUpdatePackageRedirect(new RedirectPackage { CompanyId = Company, OverrideId = 1, PackageTypeId = 3, ServiceLevelId = 4, FromZoneId = 7, ToZoneId = 8, Charge = 0.9m });
			await Azure.Client.RequestAddUpdatePackageRedirect(new RedirectPackage { CompanyId = Company, OverrideId = 1, PackageTypeId = 3, ServiceLevelId = 4, FromZoneId = -1, ToZoneId = 2, Charge = 0.5m });

			decimal Rate = ViewModels.Trips.TripEntry.PriceTripHelper.GetRateForTripPackage("DISC", new TripPackage { PackageType = "Box", Pieces = 1, Weight = 2 }, "A1", "B1", "Rush",
				new List<PackageType> { new PackageType { Description = "Box", PackageTypeId = 3 } },
				new List<ServiceLevel> { new ServiceLevel { OldName = "Rush", ServiceLevelId = 4 } },
				new List<Zone> { new Zone { Name = "A1", ZoneId = 1 }, new Zone { Name = "B1", ZoneId = 2 } },
				new List<RateMatrixItem> { new RateMatrixItem { FromZoneId = 1, ToZoneId = 2, PackageTypeId = 3, ServiceLevelId = 4, Value = 20 } },
				new List<Charge>());

			Assert.Equal(10m, Rate);
		}
	}

	public class ImportShipmentsTests
	{
		/// <summary>
		/// The import dialog checks the file's header before it imports: a mandatory field the header lacks is
		/// reported and blocks the import; with it added the header passes.
		/// </summary>
		[Fact]
		public void MissingMandatoryFieldIsReported()
		{
			string File = Path.GetTempFileName();
			try
			{
				var Model = new ImportShipmentsModel { IsCheckChecked = false };
				Model.DictMandatoryFields = Model.DictBasicMandatoryFields;
				Model.SelectedImportFile = File;

				System.IO.File.WriteAllLines(File, new[] { "Account,PickupStreet,PickupCity,DeliveryStreet,DeliveryCity,ServiceLevel", "ACME,1 Main St,Springfield,2 High St,Shelbyville,Rush" });
				var (HeaderOk, HeaderErrors) = Model.CheckHeaders();
				Assert.False(HeaderOk);
				Assert.Equal("Missing field: PackageType", Assert.Single(HeaderErrors));

				System.IO.File.WriteAllLines(File, new[] { "Account,PickupStreet,PickupCity,DeliveryStreet,DeliveryCity,ServiceLevel,PackageType", "ACME,1 Main St,,2 High St,Shelbyville,Rush,Box" });
				Assert.True(Model.CheckHeaders().headerOk);
			}
			finally
			{
				System.IO.File.Delete(File);
			}
		}
	}
}

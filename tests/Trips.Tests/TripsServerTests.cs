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
			"staff dispatch secret Dispatcher"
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

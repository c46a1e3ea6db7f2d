using System.Threading;
using System.Threading.Tasks;
using Ids;
using Server;
using Xunit;

namespace Server.Tests
{
	/// <summary>
	/// The trip-update listen loop against a host that answers every long poll at once with no messages.
	/// </summary>
	public class TripUpdateTests
	{
		private int Polls;
		private readonly HttpHost Host;
		private readonly string EndPoint;

		public TripUpdateTests()
		{
			Host = new HttpHost((action, auth, body) =>
			{
				if (action == "ListenTripUpdateTripUpdateMessage")
				{
					Interlocked.Increment(ref Polls);
					Thread.Sleep(100);
				}
				return (200, "[]");
			});
			EndPoint = $"http://127.0.0.1:{Host.Start(0)}/";
		}

		[Fact(Timeout = 30_000)]
		public async Task CancelledListenPollsNoMore()
		{
			var Client = new IdsClient(EndPoint);
			Client.ListenTripUpdate(EndPoint, "", "DispatchBoard", "ops-14090533", "1", _ => { });
			try
			{
				await Task.Delay(500);
				Client.CancelTripUpdateListen();
				await Task.Delay(2000);
				int After = Volatile.Read(ref Polls);
				await Task.Delay(1500);
				Assert.True(After > 0);
				Assert.Equal(After, Volatile.Read(ref Polls));
			}
			finally { Host.Stop(); }
		}
	}
}

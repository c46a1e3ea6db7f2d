/*
 * Tests that IdsClient's trip-update listen loop stops polling once it is cancelled. A local
 * HttpHost answers each listen request after 100 ms with an empty array and counts the polls. Each
 * test starts a listen, waits until the host has counted a poll, cancels, and then
 * AssertPollsStopped checks that the count no longer grows. The counters are updated on the host's
 * threads, so they are read with Volatile and changed with Interlocked.
 */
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
		/// <summary>
		/// LatePolls counts only the polls that carry the id of the listen started with "no
		/// address".
		/// </summary>
		private int Polls, LatePolls;
		private readonly HttpHost Host;
		private readonly string EndPoint;

		public TripUpdateTests()
		{
			Host = new HttpHost((action, auth, body) =>
			{
				if (action == "ListenTripUpdateTripUpdateMessage")
				{
					Interlocked.Increment(ref Polls);
					// Lets the third test wait until that listen has actually reached this host.
					if (body.Contains("ops-14090535"))
						Interlocked.Increment(ref LatePolls);
					// The delay makes each poll take 100 ms, so the loop cannot spin.
					Thread.Sleep(100);
				}
				return (200, "[]");
			});
			// Port 0 lets the host choose a port, and the returned port builds the endpoint.
			EndPoint = $"http://127.0.0.1:{Host.Start(0)}/";
		}

		[Fact(Timeout = 30_000)]
		public async Task CancelledListenPollsNoMore()
		{
			var Client = new IdsClient(EndPoint);
			Client.ListenTripUpdate(EndPoint, "", "DispatchBoard", "ops-14090533", "1", _ => { });
			try
			{
				while (Volatile.Read(ref Polls) == 0)
					await Task.Delay(100);
				Client.CancelTripUpdateListen();
				await AssertPollsStopped();
			}
			finally { Host.Stop(); }
		}

		[Fact(Timeout = 30_000)]
		public async Task ListenAgainGivesTheRunningLoopsSourceWhichCancelsIt()
		{
			var Client = new IdsClient(EndPoint);
			var Token = Client.ListenTripUpdate(EndPoint, "", "DispatchBoard", "ops-14090534", "1", _ => { });
			try
			{
				while (Volatile.Read(ref Polls) == 0)
					await Task.Delay(100);
				Assert.NotNull(Token);
				// Listening again while the loop runs returns the same token.
				Assert.Same(Token, Client.ListenTripUpdate(EndPoint, "", "DispatchBoard", "ops-14090534", "1", _ => { }));
				Client.CancelTripUpdateListen(Token);
				await AssertPollsStopped();
			}
			finally { Host.Stop(); }
		}

		[Fact(Timeout = 30_000)]
		public async Task ListenThatCannotStartTriesAgainAfterAPause()
		{
			var Client = new IdsClient(EndPoint);
			Client.ListenTripUpdate("no address", "", "DispatchBoard", "ops-14090535", "1", _ => { });
			try
			{
				Client.ListenTripUpdate(EndPoint, "", "DispatchBoard", "ops-14090536", "1", _ => { });
				while (Volatile.Read(ref LatePolls) == 0)
					await Task.Delay(100);
				Client.CancelTripUpdateListen();
				await AssertPollsStopped();
			}
			finally { Host.Stop(); }
		}

		private async Task AssertPollsStopped()
		{
			// Waits out any poll still in flight, then requires the count to stay unchanged for
			// another 1.5 seconds.
			await Task.Delay(2000);
			int After = Volatile.Read(ref Polls);
			await Task.Delay(1500);
			Assert.Equal(After, Volatile.Read(ref Polls));
		}
	}
}

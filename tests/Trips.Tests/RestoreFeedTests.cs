using System.Collections.Generic;
using System.Threading.Tasks;
using AzureRemoteService;
using Protocol.Data;
using Xunit;

namespace Trips.Tests
{
	[Collection("Server")]
	public class RestoreFeedTests
	{
		/// <summary>
		/// Backup/Restore: a board listening before a backup is restored keeps listening on the same feed, and a trip
		/// saved for it after the restore reaches it at once (not after its poll times out).
		/// </summary>
		[Fact(Timeout = 30_000)]
		public async Task BoardListeningThroughARestoreGetsTheNextTrip()
		{
			var Received = new TaskCompletionSource<List<TripUpdateMessage>>();
			var Token = Azure.Client.ListenTripUpdate(Messaging.DISPATCH_BOARD, "dispatch-restore", "1", m => Received.TrySetResult(m));
			try
			{
				await Task.Delay(500);
				foreach (var Request in new[] { new BackupRestore { Name = "Before" }, new BackupRestore { Name = "Before", IsRestore = true, IsTestRestore = false } })
				{
					long Pid = await Azure.Client.RequestBackupRestore(Request);
					while (await Azure.Client.RequestIsProcessRunning(Pid))
						await Task.Delay(50);
				}
				await Azure.Client.RequestAddUpdateTrip(new Trip { TripId = "R1", Status1 = STATUS.NEW, BroadcastToDispatchBoard = true });

				Assert.Same(Received.Task, await Task.WhenAny(Received.Task, Task.Delay(2_000)));
				Assert.Equal("R1", Assert.Single(Assert.Single(await Received.Task).TripIdList));
			}
			finally
			{
				Azure.Client.CancelTripUpdateListen(Token);
			}
		}
	}
}

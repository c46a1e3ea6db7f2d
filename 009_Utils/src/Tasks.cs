/*
 * Helpers for background work: polling a condition until it holds or a time limit passes, running
 * an action over a list with a bounded number of concurrent tasks, and starting actions without
 * waiting, optionally after a delay. Started tasks and timers are kept in static sets until they
 * finish, and the sets are locked because entries remove themselves from other threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Utils
{
	public class Tasks
	{
		/// <summary>
		/// The test runs at least once and the limit is checked only after each sleep: with 1000 ms
		/// and 300 ms the test runs at about 0, 300, 600 and 900 ms and fails after the fourth
		/// sleep.
		/// </summary>
		public static ValueTuple<bool, T> WaitUntil<T>(int maxWaitTimeInMs, int pollingIntervalInMs, Func<ValueTuple<bool, T>> pollingTest)
		{
			DateTime Start = DateTime.UtcNow;
			while (true)
			{
				ValueTuple<bool, T> Result = pollingTest();
				if (Result.Item1)
					return Result;
				Thread.Sleep(pollingIntervalInMs);
				if ((DateTime.UtcNow - Start).TotalMilliseconds >= maxWaitTimeInMs)
					return (false, default);
			}
		}

		/// <summary>
		/// Same timing as the synchronous overload, but the test is awaited.
		/// </summary>
		public static async System.Threading.Tasks.Task<ValueTuple<bool, T>> WaitUntil<T>(int maxWaitTimeInMs, int pollingIntervalInMs, Func<System.Threading.Tasks.Task<ValueTuple<bool, T>>> pollingTest)
		{
			DateTime Start = DateTime.UtcNow;
			while (true)
			{
				(bool success, T value) = await pollingTest();
				if (success)
					return (success, value);
				Thread.Sleep(pollingIntervalInMs);
				if ((DateTime.UtcNow - Start).TotalMilliseconds >= maxWaitTimeInMs)
					return (false, default);
			}
		}

		public class Task<T>
		{
			public System.Threading.Tasks.Task<IList<T>> RunAsync(IList<T> itemList, Func<T, Task> task, int maxTasks)
			{
				int total = itemList.Count;
				if (total > 0)
				{
					///Set the maximum tasks to something smaller 
					///We don't need more tasks that needed, it simply slows things down.
					if (maxTasks < 1)
						maxTasks = 1;
					// Never more tasks than items: 5 items with maxTasks 2 start items 0 and 1
					// here, and the loop below starts items 2, 3 and 4 in the slots that free up.
					int numActiveTasks = Math.Min(maxTasks, total);
					System.Threading.Tasks.Task[] activeTasks = new System.Threading.Tasks.Task[numActiveTasks];
					int taskIndex = 0;
					int itemIndex = 0;
					for (; total > 0 && taskIndex < numActiveTasks; total--)
					{
						T item = itemList[itemIndex++];
						activeTasks[taskIndex++] = System.Threading.Tasks.Task.Run(async () => { await task(item); });
					}

					/* Wait for each item to process and once it has complete run
					 * another until the total number of user return has been
					 * computed.
					 */
					for (; total > 0; total--)
					{
						/* Wait for a task to complete.
						 */
						int completedTask = System.Threading.Tasks.Task.WaitAny(activeTasks);

						if (completedTask >= 0)
						{
							T item = itemList[itemIndex++];
							activeTasks[completedTask] = System.Threading.Tasks.Task.Run(async () => { await task(item); });
						}
						else
						{
							throw new Exception("Lost Task");
						}
					}

					// Blocks for the last tasks; the returned task is already complete and holds
					// the same list that was passed in.
					System.Threading.Tasks.Task.WaitAll(activeTasks);
				}

				return System.Threading.Tasks.Task.FromResult(itemList);
			}

			public IList<T> Run(IList<T> itemList, Action<T> task, int maxTasks)
			{
				return RunAsync(itemList, async item => { await System.Threading.Tasks.Task.Run(() => { task(item); }); }, maxTasks).ConfigureAwait(false).GetAwaiter().GetResult();
			}

			public async System.Threading.Tasks.Task<IList<T>> RunAsync(IList<T> itemList, Func<T, Task> task)
			{
				return await RunAsync(itemList, task, MaxThreads);
			}

			public IList<T> Run(IList<T> itemList, Action<T> task)
			{
				return RunAsync(itemList, async item => { await System.Threading.Tasks.Task.Run(() => { task(item); }); }).ConfigureAwait(false).GetAwaiter().GetResult();
			}
		}

		public class ConnectionTask<T> : Task<T>
		{
			public new IList<T> Run(IList<T> itemList, Action<T> action)
			{
				// Integer arithmetic: a connection limit of 10 gives 7 parallel tasks and a limit
				// of 1 gives 0, which RunAsync raises to 1.
				return Run(itemList, action, ServicePointManager.DefaultConnectionLimit * 3 / 4);
			}
		}

		private static readonly HashSet<System.Threading.Tasks.Task> _Tasks = new HashSet<System.Threading.Tasks.Task>();

		public static Task RunVoidAsync(Action action)
		{
			// The lock is held until the task is added, so the finally block, which takes the same
			// lock, cannot remove it before it is in the set.
			lock (_Tasks)
			{
				System.Threading.Tasks.Task CurrentTask = null;
				CurrentTask = System.Threading.Tasks.Task.Run(() =>
				{
					try
					{
						action();
					}
					catch
					{
						// ignored
					}
					finally
					{
						lock (_Tasks)
						{
							_Tasks.Remove(CurrentTask);
						}
					}
				});
				_Tasks.Add(CurrentTask);
				return CurrentTask;
			}
		}

		public static void RunVoid(Action action)
		{
			RunVoidAsync(action);
		}

		private static readonly HashSet<Timer> _Timers = new HashSet<Timer>();

		public static void RunVoid(int delay, Action action)
		{
			lock (_Timers)
			{
				// A one-shot timer with the delay in milliseconds, which must be positive; it
				// stays in _Timers until it fires, then removes and disposes itself and runs the
				// action through RunVoid.
				Timer T = new Timer(delay) { AutoReset = false };
				_Timers.Add(T);
				T.Elapsed += (_, _) =>
				{
					lock (_Timers)
					{
						_Timers.Remove(T);
					}

					T.Dispose();
					RunVoid(action);
				};
				T.Start();
			}
		}

		private static int _MaxThreads;

		public static int MaxThreads
		{
			get
			{
				// ReSharper disable once ConvertIfStatementToNullCoalescingAssignment
				if (_MaxThreads <= 0)
					_MaxThreads = Environment.ProcessorCount;

				return _MaxThreads;
			}
		}
	}
}

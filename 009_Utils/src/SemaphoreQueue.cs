using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Utils
{
	/// <summary>
	/// Wraps a SemaphoreSlim with a FIFO queue so that waiters are released in arrival order.
	/// </summary>
	public class SemaphoreQueue
	{
		/// <summary>
		///     Create one of these and store it somewhere, such as a Dictionary per user.
		/// </summary>
		public SemaphoreQueue(int initialCount)
		{
			Semaphore = new SemaphoreSlim(initialCount);
		}

		public SemaphoreQueue(int initialCount, int maxCount)
		{
			Semaphore = new SemaphoreSlim(initialCount, maxCount);
		}


		/// <summary>
		///     Calling task does not release until your "go" is ready.
		/// </summary>
		public void Wait()
		{
			// Blocks the calling thread until this request's turn comes.
			WaitAsync().Wait();
		}

		public Task WaitAsync()
		{
			TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
			// Place your tcs into a queue
			Queue.Enqueue(tcs);

			// Wait you're now in line
			Semaphore.WaitAsync().ContinueWith(delegate
			{
				// Semaphore lets another request to pass, although it's not it's turn.
				// This pulls the correct user out of the queue.
				if (Queue.TryDequeue(out TaskCompletionSource<bool> result))
					result.SetResult(true);
			});
			return tcs.Task;
		}


		/// <summary>
		///     Release the queue to the next request.
		/// </summary>
		public void Release()
		{
			// Each Wait or WaitAsync must be matched by exactly one Release. With maxCount set,
			// extra releases throw SemaphoreFullException.
			Semaphore.Release();
		}

		/// <summary>
		///     Will store and return a unique SemaphoreQueue based on the id and type.
		/// </summary>
		/// <typeparam name="T">Type of the class.</typeparam>
		/// <param name="id">User id.</param>
		/// <param name="maxThreads">Maximum threads allowed to go true.</param>
		public static SemaphoreQueue SemaphoreQueueByTypeAndId<T>(string id, int maxThreads = 1) where T : class
		{
			SemaphoreQueue sque;
			// The plain Dictionary is guarded by this lock. Entries are never removed, so one
			// queue per id and type lives for the whole process.
			lock (SingeRequestLock)
			{
				if (!SingeRequestLock.TryGetValue(id,
					    out Dictionary<string, SemaphoreQueue> sqd))
					SingeRequestLock[id] = sqd = new Dictionary<string, SemaphoreQueue>();
				string typeName = typeof(T).FullName;
				if (!sqd.TryGetValue(typeName, out sque))
					sqd[typeName] = sque = new SemaphoreQueue(maxThreads, maxThreads);
			}

			//waits until user can continue...
			sque.Wait();

			return sque;
		}

		private readonly SemaphoreSlim Semaphore;
		private readonly ConcurrentQueue<TaskCompletionSource<bool>> Queue = new ConcurrentQueue<TaskCompletionSource<bool>>();

		/// <summary>
		///     dictionary of thread safe concurrent lists of locks by type by user.
		/// </summary>
		private static readonly Dictionary<string, Dictionary<string, SemaphoreQueue>> SingeRequestLock = new Dictionary<string, Dictionary<string, SemaphoreQueue>>();
	}
}

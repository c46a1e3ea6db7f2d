/*
 * A read-only IList whose items come from an AsyncPrefetchEnumerable: the nested Prefetch forwards
 * its paging, count and update calls to the owning list, whose subclass implements them. Count and
 * the indexer run their asynchronous calls on the thread pool and block for the result, turning
 * any failure into 0 or default. Every member that changes or searches the list throws
 * NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Utils.VirtualList.Abstracts
{
	public abstract class AsyncPrefetchList<T> : IList<T>
	{
		internal class Prefetch : AsyncPrefetchEnumerable<T>
		{
			public Prefetch(AsyncPrefetchList<T> owner,
				int preFetchCount, CancellationToken cancellationToken = default)
				: base(preFetchCount, cancellationToken) => Owner = owner;

			protected override Task<T[]> GetNext(int currentIndex, int preFetchCount, CancellationToken cancellationToken) =>
				Owner.InternalGetNext(currentIndex, preFetchCount, cancellationToken);

			internal override Task<int> TotalCount() => Owner.TotalCount();

			internal override void OnUpdated(ValueTuple<DateTime, T> updated)
			{
				Owner.OnUpdated(updated);
			}

			[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
			private AsyncPrefetchList<T> Owner;
		}
		
		/// <summary>
		/// Serves the indexer; its cache lasts across index reads, while each enumeration gets its
		/// own Prefetch.
		/// </summary>
		private readonly Prefetch Fetch;
		private readonly int PreFetchCount;
		private readonly CancellationToken CancellationToken;
		protected abstract Task<T[]> InternalGetNext(int currentIndex, int preFetchCount, CancellationToken cancellationToken);
		protected abstract Task<int> TotalCount();
		protected abstract void OnUpdated(ValueTuple<DateTime, T> updated);

		public int Count
		{
			get
			{
				return Task.Run(async () =>
				{
					try
					{
						// Asks the source for the count on every read; nothing is cached.
						return await Fetch.TotalCount();
					}
					catch
					{
						return 0;
					}
				}).Result;
			}
		}

		public bool IsReadOnly => true;

		protected internal AsyncPrefetchList(int preFetchCount, CancellationToken cancellationToken = default)
		{
			// The Prefetch constructor already starts reading the count and the first page.
			Fetch = new Prefetch(this, preFetchCount, cancellationToken);
			PreFetchCount = preFetchCount;
			CancellationToken = cancellationToken;
		}

		public T this[int index]
		{
			get =>
				Task.Run(async () =>
				{
					try
					{
						// Reads from the shared cache, loading a page from index when the item is
						// missing; an index past the end gives default.
						return await Fetch[index];
					}
					catch
					{
						return default;
					}
				}).Result;
			set => throw new NotSupportedException();
		}

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		/// <summary>
		/// A new enumerator instance is returned on every call, so each enumeration starts from
		/// the beginning.
		/// </summary>
		public IEnumerator<T> GetEnumerator() => new Prefetch(this, PreFetchCount, CancellationToken);

		public void Add(T item)
		{
			throw new NotSupportedException();
		}

		public void Clear()
		{
			throw new NotSupportedException();
		}

		public bool Contains(T item) => throw new NotSupportedException();


		public void CopyTo(T[] array, int arrayIndex)
		{
			throw new NotSupportedException();
		}

		public bool Remove(T item) => throw new NotSupportedException();

		public int IndexOf(T item) => throw new NotSupportedException();

		public void Insert(int index, T item)
		{
			throw new NotSupportedException();
		}

		public void RemoveAt(int index)
		{
			throw new NotSupportedException();
		}
	}
}

/*
 * Turns a source of T items into a list of strings: VList<T> is an AsyncPrefetchList<string> whose
 * pages are fetched as T through the subclass's GetNext and converted item by item with ToString.
 * The nested BackingAsyncPrefetchList is a list of T that forwards paging and count to the same
 * subclass methods.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Utils.VirtualList.Abstracts;

namespace Utils.VirtualList
{
	public abstract class VList<T> : AsyncPrefetchList<string>
	{
		public VList(int preFetchCount, CancellationToken cancellationToken = new CancellationToken()) : base(preFetchCount, cancellationToken)
		{
			// Built with the same prefetch size and token, so it starts its own count and
			// first-page fetch.
			BackingData = new BackingAsyncPrefetchList(this, preFetchCount, cancellationToken);
		}

		private sealed class BackingAsyncPrefetchList : AsyncPrefetchList<T>
		{
			internal BackingAsyncPrefetchList(VList<T> owner, int preFetchCount, CancellationToken cancellationToken = new CancellationToken()) : base(preFetchCount, cancellationToken)
			{
				Owner = owner;
			}

			protected override Task<T[]> InternalGetNext(int currentIndex, int preFetchCount, CancellationToken cancellationToken)
			{
				return Owner.GetNext(currentIndex, preFetchCount, cancellationToken);
			}

			protected override Task<int> TotalCount()
			{
				return Owner.TotalCount();
			}

			protected override void OnUpdated(ValueTuple<DateTime, T> updated)
			{
				Owner.OnUpdated(updated);
			}

			private readonly VList<T> Owner;
		}

		private readonly VList<T>.BackingAsyncPrefetchList BackingData;

		/// <summary>
		/// Any fetch or conversion failure is passed on to the caller as an exception.
		/// </summary>
		protected sealed override async Task<string[]> InternalGetNext(int currentIndex, int preFetchCount, CancellationToken cancellationToken)
		{
			T[] Items = await GetNext(currentIndex, preFetchCount, cancellationToken);
			// Conversion keeps order, so string i of the page comes from item i.
			return Items.Select(I => ToString(I)).ToArray();
		}

		protected abstract Task<T[]> GetNext(int currentIndex, int preFetchCount, CancellationToken cancellationToken);

		protected internal abstract string ToString(T item);

		protected void OnUpdated(ValueTuple<DateTime, T> updated)
		{
		}
	}
}

/*
 * Enumerates a remote sequence page by page, caching each loaded item by index together with the
 * time its page was fetched. The constructor starts a background task that reads the total count
 * and loads the first page; MoveNext waits for it, serves items from the cache or loads the
 * missing page, and starts a background fetch of the next page when fewer than PreFetchCount
 * cached items lie ahead. Subclasses supply the paging, the count and a per-item notification. The
 * instance is its own enumerator, so every enumeration of one instance shares one position.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Utils.VirtualList.Abstracts
{
    internal abstract class AsyncPrefetchEnumerable<T> : IEnumerable<T>, IEnumerator<T>
    {
        /// <summary>
        /// Static, so one lock is shared by every instance with the same T.
        /// </summary>
        private static readonly object LockObject = new object();
        /// <summary>
        /// Items and TotalItems belong to this instance, so each source keeps its own indexes.
        /// </summary>
        private readonly ConcurrentDictionary<int, ValueTuple<DateTime, T>> Items = new ConcurrentDictionary<int, ValueTuple<DateTime, T>>();
        private int TotalItems;
        private readonly Task InitTask;
        private int Index = -1;
        private readonly SemaphoreSlim MoveSemaphoreSlim = new SemaphoreSlim(1,1);


        protected AsyncPrefetchEnumerable(int preFetchCount, CancellationToken cancellationToken = new CancellationToken())
        {
            this.PreFetchCount = preFetchCount;
            // Fetches the count and first page in the background. A fetch happens only when the
            // total changed.
            InitTask = Task.Run(async () =>
            {
                int Count = await TotalCount();
                bool DoFetch;
                lock (Items)
                {
                    // TotalItems starts at 0, so a source reporting 0 items fetches nothing.
                    DoFetch = Count != TotalItems;
                    TotalItems = Count;
                }
                if(DoFetch)
                    await PreFetchNext(0, cancellationToken);
            });
        }

        protected abstract Task<T[]> GetNext(int currentIndex, int PreFetchCount, CancellationToken cancellationToken);
        internal abstract Task<int> TotalCount();
        internal abstract void OnUpdated(ValueTuple<DateTime, T> updated);

        /// <summary>
        /// Resolves to default when the index is still missing after its page is loaded.
        /// </summary>
        public Task<T> this[int index, CancellationToken cancellationToken = new CancellationToken()] => PreFetchItem(index, cancellationToken);

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }


        public void Reset()
        {
            lock (LockObject)
            {
                Index = -1;
            }
        }

        public void Dispose()
        {
        }

        public IEnumerator<T> GetEnumerator()
        {
            Reset();
            return this;
        }


        public bool MoveNext()
        {
            MoveSemaphoreSlim.Wait();
            // WaitAny does not throw when the initial task failed; TotalItems then stays 0 and the
            // enumeration ends at once.
            Task.WaitAny(InitTask);
            try
            {
                bool Result;
                lock (LockObject)
                {
                    Result = (++Index) < TotalItems;
                    if (Result)
                    {
                        if (Result = Items.TryGetValue(Index, out ValueTuple<DateTime, T> Item))
                        {
                            Current = Item.Item2;
                            return Result;
                        }
                    }
                }

                // A failed page fetch is thrown to the caller instead of ending the enumeration.
                Task[] TaskArray;
                Task.WaitAll(TaskArray = new[]
                {
                    Task.Run(async () =>
                    {
                        Current = await PreFetchItem(Index);
                    })
                });

                // if task is complete then we should be able to retrieve it.
                return Index < TotalItems;
            }
            finally
            {
                // Items.Count is used as the next start index, which holds while items are cached
                // without gaps from 0: with PreFetchCount 10, ten cached items and Index 3, 10 - 3
                // = 7 < 10, so indexes 10 onward are fetched.
                int Upper = Items.Count;
                if (!InPreFetchNext && (Upper - Index) < PreFetchCount)
                {
                    // MoveSemaphoreSlim is released only when this fetch ends, so the next
                    // MoveNext waits for the page to arrive.
                    Tasks.RunVoid(async () =>
                    {
                        try
                        {
                            await PreFetchNext(Upper);
                        }
                        catch
                        {
                        }
                        finally
                        {
                            MoveSemaphoreSlim.Release();
                        }
                    });
                }
                else
                    MoveSemaphoreSlim.Release();
            }
            
        }

        public T Current
        {
            get => _Current;
            private set => _Current = value;
        }

        object IEnumerator.Current => Current;

        private async Task<T> PreFetchItem(int index, CancellationToken cancellationToken = default)
        {
            // A cache miss loads a page that starts at the wanted index, not at a page boundary.
            if (!Items.TryGetValue(index, out ValueTuple<DateTime, T> Item))
            {
                await PreFetchNext(index, cancellationToken);
                if (!Items.TryGetValue(index, out Item))
                    return default;
            }

            return Item.Item2;
        }

        private volatile bool InPreFetchNext;
        private readonly int PreFetchCount;
        private readonly SemaphoreSlim PreFetchSemaphoreSlim = new SemaphoreSlim(1, 1);

        /// <summary>
        /// InPreFetchNext is a flag and not a lock. A call that arrives during a running
        /// fetch waits for it to finish and then loads its index.
        /// </summary>
        private async Task PreFetchNext(int index, CancellationToken cancellationToken = default)
        {
            // Throws OperationCanceledException if the token is canceled while waiting for another
            // fetch to end.
            await PreFetchSemaphoreSlim.WaitAsync(cancellationToken);
            {
                try
                {
                    InPreFetchNext = true;
                    DateTime Now = DateTime.UtcNow;
                    // All items of one page share this timestamp.
                    T[] items = await GetNext(index, PreFetchCount, cancellationToken);
                    foreach (T Item in items)
                    {
                        // A cancel during a page keeps the items already stored and drops the
                        // rest.
                        if (cancellationToken.IsCancellationRequested)
                            break;
                        ValueTuple<DateTime, T> Entry = (Now, Item);
                        // Items go to consecutive indexes from the requested one, replacing older
                        // entries: index 20 with three items fills 20, 21 and 22.
                        Items[index++] = Entry;
                        OnUpdated(Entry);
                    }
                }
                finally
                {
                    InPreFetchNext = false;
                    PreFetchSemaphoreSlim.Release();
                }
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private T _Current = default(T);
    }
}

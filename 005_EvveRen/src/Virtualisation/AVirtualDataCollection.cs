/*
 * Abstract base for a virtualised observable collection that keeps a size-bounded key-to-value
 * cache beside its items. The single enumerator created in the constructor serves MoveNext, Reset
 * and Current, so every caller of those members shares one position.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace EvveRen.Virtualisation
{
    /// <summary>
    /// Collection that is also an enumerator over the underlying list; GetEnumerator returns a
    /// fresh enumerator of that list for each call.
    /// </summary>
    public abstract class AVirtualDataCollection<TK,TV> : AsyncObservableCollection<TV>, IEnumerator<TV>
    {
        private readonly IEnumerator<TV> BasEnumerator;

        private readonly DataCache<TK, TV> Cache;

        private readonly DataCache<int, TK> OffsetCache;

        protected Action OnDispose;

        public TV Current => BasEnumerator.Current;

        object IEnumerator.Current => Current;

        public IEnumerator<TV> GetEnumerator() => base.GetEnumerator();

        protected virtual void Dispose(bool disposing)
        {
            // OnDispose runs only when disposing is true, as it is from the public Dispose.
            if (disposing)
                OnDispose?.Invoke();
        }

        protected override void ClearItems()
        {
            // The cache is emptied before the base clear raises its Reset notice, so handlers of
            // that notice find no cached entries.
            Cache.Clear();
            base.ClearItems();
        }

        public bool ContainsKey(TK key) => Cache.ContainsKey(key);

        protected AVirtualDataCollection(int maxCacheSize)
        {
            BasEnumerator = base.GetEnumerator();
            Cache = new DataCache<TK, TV>(maxCacheSize);
            OffsetCache = new DataCache<int, TK>(maxCacheSize);
        }

        public bool MoveNext() => BasEnumerator.MoveNext();

        public void Reset()
        {
            BasEnumerator.Reset();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

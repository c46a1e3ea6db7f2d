/*
 * A dictionary that evicts its oldest key once a size limit is reached, tracking insertion order
 * in AgeList. It raises OnDeleteFromCache for each removed entry, except during an indexer
 * overwrite.
 */
using System.Collections.Generic;

namespace EvveRen.Virtualisation
{
	public class DataCache<Tk, Tv> : Dictionary<Tk, Tv>
	{
		private readonly Dictionary<Tk, int> AgeDict = new Dictionary<Tk, int>();

		private readonly List<Tk> AgeList = new List<Tk>();

		private readonly HashSet<Tv> ByValue = new HashSet<Tv>();

		private readonly int MaxEntries;

		private bool SuppressEvent;

		public delegate void DeleteFromCacheEvent(Tk key, Tv value);

		public event DeleteFromCacheEvent OnDeleteFromCache;

		public new Tv this[Tk index]
		{
			get => base[index];
			set
			{
				// The event is suppressed only while the old value is removed, so replacing a key
				// reports no deletion; an eviction inside the following Add still raises it.
				SuppressEvent = true;
				Remove(index);
				SuppressEvent = false;
				Add(index, value);
			}
		}

		public DataCache(int maxEntries)
		{
			// The stored limit is one less than requested. With maxEntries 3, Add evicts
			// AgeList[0] once two keys are held, so at most two entries stay.
			MaxEntries = maxEntries - 1;
		}

		public new void Clear()
		{
			base.Clear();
			AgeList.Clear();
			AgeDict.Clear();
			ByValue.Clear();
		}

		public new void Remove(Tk key)
		{
			if (AgeDict.TryGetValue(key, out int age))
			{
				AgeDict.Remove(key);
				AgeList.Remove(key);
			}

			if (!TryGetValue(key, out var value))
				return;

			ByValue.Remove(value);
			base.Remove(key);

			if (!SuppressEvent)
				OnDeleteFromCache?.Invoke(key, value);
		}

		public new void Add(Tk key, Tv value)
		{
			var count = AgeList.Count;
			if (count > 0 && count >= MaxEntries)
				Remove(AgeList[0]);

			if (TryGetValue(key, out var prevValue))
			{
				base[key] = prevValue;

				if (AgeDict.TryGetValue(key, out int age))
				{
					AgeDict.Remove(key);
					AgeList.Remove(key);
				}
			}
			else
			{
				base.Add(key, value);
			}

			count = AgeList.Count;
			AgeList.Add(key);
			AgeDict.Add(key, count);

			ByValue.Add(value);
		}
	}
}

/*
 * An observable collection that raises its change notices on the dispatcher of the first handler
 * owned by a DispatcherObject. It also registers itself with a lock for WPF's cross-thread
 * collection access.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using System.Windows.Threading;

namespace EvveRen.Virtualisation
{
	public class AsyncObservableCollection<T> : ObservableCollection<T>
	{
		private readonly object SyncLock = new object();

		public override event NotifyCollectionChangedEventHandler CollectionChanged;

		public AsyncObservableCollection()
		{
			EnableCollectionSynchronization(this, SyncLock);
		}

		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			using (BlockReentrancy())
			{
				var eventHandler = CollectionChanged;
				if (eventHandler == null)
					return;

				Dispatcher dispatcherObject = (from NotifyCollectionChangedEventHandler nh in eventHandler.GetInvocationList() select new
				{
					Nh = nh,
					Dpo = nh.Target as DispatcherObject
				} into c where c.Dpo != null select c.Dpo).FirstOrDefault()?.Dispatcher;

				// From another thread, the whole method re-enters synchronously on that dispatcher
				// at DataBind priority, and Invoke blocks the caller until every handler has run.
				if (dispatcherObject != null && !dispatcherObject.CheckAccess())
					dispatcherObject.Invoke(DispatcherPriority.DataBind, (Action)(() => OnCollectionChanged(e)));
				else
				{
					foreach (NotifyCollectionChangedEventHandler nh in eventHandler.GetInvocationList())
						nh(this, e);
				}
			}
		}

		/// <summary>
		/// Only one sorting operation supported.
		/// </summary>
		public void Sort(Comparison<T> comparison)
		{
			// Example: [3,1,2] sorts to [1,2,3]. At i=0, 1 is found at j=1 and moved to 0, giving
			// [1,3,2]; at i=1, 2 is found at j=2, giving [1,2,3]; at i=2, the item is moved onto
			// itself.
			List<T> list = new List<T>(this);
			list.Sort(comparison);
			// Each Move raises its own change notice; the search starts at the current position,
			// so items already placed are not moved again.
			for (int i = 0; i < list.Count; i++)
			{
				int j = i;
				while (!EqualityComparer<T>.Default.Equals(this[j], list[i])) j++;
				Move(j, i);
			}
		}

		private static void EnableCollectionSynchronization(IEnumerable collection, object lockObject)
		{
			// The method is looked up by reflection and invoked only when found; otherwise nothing
			// is registered.
			var method = typeof (BindingOperations).GetMethod("EnableCollectionSynchronization", new[] {typeof (IEnumerable), typeof (object)});

			method?.Invoke(null, new[] {collection, lockObject});
		}
	}
}

/*
 * Abstract model behind a lookup combo box. It keeps a sorted window of wrapped items in Items and
 * fetches more through abstract async queries that subclasses implement. Every fetched list goes
 * through UpdateItems, which runs on the dispatcher and merges the list into Items by key. It then
 * re-sorts the rows by display string, renumbers them, marks the selected row and swaps in a new
 * collection. Scrolling, appending, search-text changes and selection changes each start a
 * background task that runs a query and then UpdateItems. LockObject guards merging and selection,
 * and ProcessingRequest makes the item getters wait while a search is running.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using JetBrains.Annotations;
using EvveRen.Virtualisation;
using ViewModelsBase;
using XamlViewModel.Wpf;

namespace EvveRen.Combos
{
    // Note that the class MUST be wrapped by LookupComboBoxModel to provide the Virtual ListView stuff
    public abstract class LookupComboBoxModelBase<T, Tk> : ALookupComboBoxModelBase, IItemsProvider<T, Tk> where T : new()
    {
        #region Items

        /// <summary>
        /// Taken by the SelectItem setter, by the merge in UpdateItems and by the match scan in
        /// WhenSearchTextChanges.
        /// </summary>
        private readonly object LockObject = new object();

        /// <summary>
        /// True while WhenSearchTextChanges works. GetFirstItem, GetLastItem and GetItem poll it
        /// every millisecond before they read Items.
        /// </summary>
        private bool ProcessingRequest;

        /// <summary>
        /// Non-null while an AppendMore fetch is running; a call made then returns without
        /// fetching.
        /// </summary>
        private Task AppendTask;

        public ObservableCollection<LookupItem> DisplayItems
        {
            get => Get<ObservableCollection<LookupItem>>(() => DisplayItems, new ObservableCollection<LookupItem>());
            set => Set(() => DisplayItems, value);
        }

        public ObservableCollection<LookupItem> Items
        {
            get => Get<ObservableCollection<LookupItem>>(() => Items, new ObservableCollection<LookupItem>());
            set
            {
                Set(() => Items, value);
                // Raised after the store so listeners see the new collection; UpdateItems always
                // replaces Items through this setter.
                CollectionChanged?.Invoke();
            }
        }

        public T SelectItem
        {
            // The fallback is a fresh T, which is why T needs a parameterless constructor.
            get => Get(() => SelectItem, new T());
            set
            // ReSharper disable once InconsistentlySynchronizedField
            {
                lock (LockObject)
                {
                    Set(() => SelectItem, value);

                    // Rows are matched by Compare on keys, not by reference. If no row matches,
                    // only the stored value changes.
                    Tk Key = this.Key(value);

                    // ReSharper disable once InconsistentlySynchronizedField
                    foreach (LookupItem Item in Items)
                    {
                        // Item converts to T through the implicit operator on LookupItem.
                        if (Compare(this.Key(Item), Key) == 0)
                        {
                            // The flags change through InvokeAsync because this setter is reached
                            // from background tasks, for example SetSelectItem in the RANGE
                            // search. All flags are cleared first so that exactly one row ends up
                            // selected.
                            Dispatcher.InvokeAsync(() =>
                            {
                                foreach (LookupItem d in Items) d.Selected = false;
                                Item.Selected = true;

                                WhenSelectedItemChanges?.Invoke(Item);
                            });

                            // Stops at the first matching row, so later rows with an equal key are
                            // never selected here.
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs synchronously on the dispatcher, so a background caller blocks until the merge is
        /// done. With addToListOnly false, rows whose key is absent from items are dropped first.
        /// For example, rows {A,B,C} with items {B,D} become B=0 and D=1; with true they become A=0
        /// through D=3.
        /// </summary>
        private void UpdateItems(IList<T> items, bool addToListOnly)
        {
            Dispatcher.Invoke(() =>
            {
                lock (LockObject)
                {
                    ObservableCollection<LookupItem> Itms = Items;

                    if (!addToListOnly)
                    {
                        List<LookupItem> RemoveItems =
                            Itms.Select(CurrentItem => new
                                        {
                                            CurrentItem,
                                            Item = items.Where(NewItem => Compare(Key(NewItem), Key(CurrentItem)) == 0)
                                                        .FirstOrDefault()
                                        }).Where(c => c.Item == null)
                                .Select(c => c.CurrentItem)
                                .ToList();

                        // Removes from the current collection before the replacement is built.
                        foreach (LookupItem Item in RemoveItems) Itms.Remove(Item);
                    }

                    // Keeps only incoming items whose key matches no remaining row, so a row that
                    // is already loaded is not added twice.
                    List<T> NewItems = items.Select(NewItem => new
                                            {
                                                NewItem,
                                                Item = Itms.Where(CurrentItem => Compare(Key(NewItem), Key(CurrentItem)) == 0).FirstOrDefault()
                                            }).Where(c => c.Item == null)
                                            .Select(c => c.NewItem)
                                            .ToList();

                    List<LookupItem> Results = Itms.ToList();

                    Results.AddRange(NewItems.Select(A => new LookupItem(A)));

                    // Index is captured by the lazy Select below. It advances only while the new
                    // collection enumerates Sorted at the Items assignment.
                    var Index = 0u;
                    Tk SelKey = Key(SelectItem);

                    // Sorts by the display string of the key, not by Compare, then numbers rows
                    // from 0. For example, keys "B" and "A" become A=0 and B=1. Every row is
                    // rewrapped, and the row whose key matches SelectItem is marked Selected.
                    var Sorted = Results.OrderBy(Item => AsString(Key(Item.Item)))
                                        .Select(Item => new LookupItem(Item)
                                        {
                                            Index = Index++,
                                            Selected = Compare(Key(Item.Item), SelKey) == 0
                                        });

                    Items = new ObservableCollection<LookupItem>(Sorted);
                }
            });
        }

        #region ItemsProvider Interface

        // ReSharper disable once InconsistentlySynchronizedField
        public override IEnumerable<LookupItemBase> GetItems() => Items;

        #region Abstracts

        /// <summary>
        /// Wraps one T with a Selected flag. The flag raises PropertyChanged so that bindings on it
        /// refresh.
        /// </summary>
        public class LookupItem : LookupItemBase, INotifyPropertyChanged
        {
            public T Item { get; }

            private bool _Selected;

            public override bool Selected
            {
                get => _Selected;
                set
                {
                    // PropertyChanged is raised on every set, even when the value does not change.
                    _Selected = value;
                    OnPropertyChanged(nameof(LookupItem.Selected));
                }
            }

            [NotifyPropertyChangedInvocator]
            protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            public LookupItem(T item) { Item = item; }

            /// <summary>
            /// Lets a LookupItem be passed where a T is expected, as in Key(Item) or SelectItem =
            /// I.
            /// </summary>
            public static implicit operator T(LookupItem i) => i.Item;

            public override object GetItem() => Item;

            #region INotifyPropertyChanged Implementation

            public event PropertyChangedEventHandler PropertyChanged;

            #endregion INotifyPropertyChanged Implementation
        }

        // ReST to get the First N items from a set of Items - this should be called when the ViewmodelBindings is created
        public abstract Task<IList<T>> First(uint count);

        // Async To get the first N  items FROM a key (inclusive) - this will be called when scrolling
        public abstract Task<IList<T>> First(Tk key, uint count);

        // ASync To get the LAST N Items from a set of Items - this should be called when the viewmodel bindings are created
        public abstract Task<IList<T>> Last(uint count);

        // To get the Last N Items from a Key - this will be called when scrolling
        public abstract Task<IList<T>> Last(Tk key, uint count);

        // Async To get a range of Items from a Key
        public abstract Task<IList<T>> FindRange(Tk key, int count);

        // Async To FindMatch key - for MatchOnly
        public abstract Task<IList<T>> FindMatch(Tk key, int count);

        // Compare 2 keys
        public abstract int Compare(Tk k1, Tk k2);

        // ReSharper disable once InconsistentNaming
        public abstract bool StartsWith(string searchValue, Tk k2);

        // To filter based on Values
        public abstract bool Filter(Tk filter, T value);

        // To extract a key from an item
        public abstract Tk Key(T item);

        /// <summary>
        /// Turns search text into a key; GetItem and the RANGE search use it.
        /// </summary>
        public abstract Tk Key(string searchText);

        // Can the key be classed as Empty?
        public abstract bool IsEmpty(Tk key);

        // To get an item as a string (for display)
        public abstract string AsString(Tk key);

        // Compare an Item with the search key
        public abstract int CompareSearchKey(string searchKey, Tk k2);

        #endregion Abstracts

        // ReST to Append More items as the user scrolls
        public override void AppendMore()
        {
            // A fetch is already in flight.
            if (AppendTask != null)
            {
                return;
            }

            AppendTask = Task.Run(async () =>
            {
                try
                {
                    ObservableCollection<LookupItem> I = Items;
                    // Needs at least one loaded row, because the next page starts from the last
                    // row's key.
                    Tk ItemKey = Key(I[I.Count - 1]);
                    IList<T> NewItems = await FindRange(ItemKey, (int)PreFetchCount);
                    // With addToListOnly true, existing rows stay, and a returned item whose key
                    // is already loaded is skipped.
                    UpdateItems(NewItems, true);
                }
                finally
                {
                    // Cleared in finally so that a failed fetch does not block later appends.
                    AppendTask = null;
                }
            });
        }

        private bool InScrollChange;

        /// <summary>
        /// The offsets are truncated to int and vertOffset is used as a row index. Example with 50
        /// rows and a viewport of 10: scrolling up at offset 8 (8 &lt;= 10) fetches; scrolling down
        /// fetches once the offset reaches 25, because 25 &gt;= 50 - 25.
        /// </summary>
        public override void ScrollPositionChanged(double viewportHeight, double scrollChange, double verticalOffset)
        {
            // Ignores scroll events until the previous fetch's task clears the flag.
            if (InScrollChange)
            {
                return;
            }

            var viewport = (int)viewportHeight;
            var change = (int)scrollChange;
            var vertOffset = (int)verticalOffset;

            var count = Items.Count;
            // Returns before the flag is set, so an empty list never leaves it stuck.
            if (count <= 0)
            {
                return;
            }

            if (vertOffset >= count)
            {
                vertOffset = count - 1;
            }

            InScrollChange = true;

            Tk ItemKey = Key(Items[vertOffset]);

            var TopScroll = change < 0;
            // A negative count is passed to FindRange when scrolling up, so the sign carries the
            // direction.
            long FetchCount = TopScroll ? -PreFetchCount : PreFetchCount;

            if ((vertOffset <= viewport && TopScroll) ||
                (vertOffset >= count - vertOffset && !TopScroll)
            )
            {
                Task.Run(async () =>
                {
                    try
                    {
                        // This local shadows the Items property; the fetched rows are merged, not
                        // substituted.
                        IList<T> Items = await FindRange(ItemKey, (int)FetchCount);
                        UpdateItems(Items, true);
                    }
                    finally
                    {
                        // Cleared in finally so that a failed fetch still re-enables scroll
                        // handling.
                        InScrollChange = false;
                    }
                });
            }
            else
            {
                // No fetch was needed, so the guard is released at once.
                InScrollChange = false;
            }
        }

        public override void First(Action completeCallback = null)
        {
            // Replaces the list with the first page. The callback runs on the worker thread only
            // after UpdateItems returns.
            Task.Run(async () =>
            {
                IList<T> Items = await First(PreFetchCount);
                UpdateItems(Items, false);
                completeCallback?.Invoke();
            });
        }

        public override void Last(Action completeCallback = null)
        {
            // Same as First, but loads the last page.
            Task.Run(async () =>
            {
                IList<T> Items = await Last(PreFetchCount);
                UpdateItems(Items, false);
                completeCallback?.Invoke();
            });
        }

        public override async Task<LookupItemBase> GetFirstItem()
        {
            LookupItem I = await Task.Run(async () =>
            {
                // Waits for any running search so the row read reflects its result.
                while (ProcessingRequest)
                {
                    await Task.Delay(1);
                }

                // Returns null when no rows are loaded.
                return Items.Count > 0 ? Items[0] : null;
            });

            return I;
        }

        public override async Task<LookupItemBase> GetLastItem()
        {
            LookupItem I = await Task.Run(async () =>
            {
                while (ProcessingRequest)
                {
                    await Task.Delay(1);
                }

                // Returns the last loaded row, or null when none are loaded.
                int C = Items.Count;
                return C > 0 ? Items[C - 1] : null;
            });

            return I;
        }

        public override async Task<LookupItemBase> GetItem(string key)
        {
            LookupItem I = await Task.Run(async () =>
             {
                 // Waits until no search is running before it looks anything up.
                 while (ProcessingRequest)
                 {
                     await Task.Delay(1);
                 }
            // ReSharper disable once InconsistentlySynchronizedField
            Tk SearchKey = Key(key);
                 // ReSharper disable once InconsistentlySynchronizedField
                 foreach (LookupItem Item in Items)
                 {
                     // A loaded row with an equal key is returned as is.
                     if (Compare(SearchKey, Key(Item)) == 0)
                     {
                         return Item;
                     }
                 }

                 // Otherwise it asks the source for a single match. The wrapper built from it is
                 // returned without being added to Items.
                 IList<T> Result = await FindMatch(SearchKey, 1);

                 return Result.Count > 0 ? new LookupItem(Result[0]) : null;
             });

            return I;
        }

        /// <summary>
        /// The cast throws InvalidCastException for any item that is not a LookupItem of this
        /// model.
        /// </summary>
        public override string ItemKeyAsString(LookupItemBase item) => AsString(Key((LookupItem)item));

        public override void SetSelectItem(LookupItemBase item)
        {
            // Null or foreign items are ignored.
            if (item is LookupItem I)
            {
                SelectItem = I;
            }
        }

        [DependsUpon(nameof(SelectItem))]
        // ReSharper disable once InconsistentNaming
        public void WhenSelectedItemChanged()
        {
            // Finds the selected row by comparing display strings, fetches a fresh copy from the
            // source, drops the old row and merges the copy back. UpdateItems re-sorts it into
            // place.
            Task.Run(async () =>
            {
                var Ndx = 0;
                var RNdx = -1;

                // ReSharper disable once InconsistentlySynchronizedField
                Tk SelKey = Key(SelectItem);
                string SKey = AsString(SelKey);

                // ReSharper disable once InconsistentlySynchronizedField
                foreach (LookupItem Item in Items)
                {
                    // Null rows are skipped but still counted, so Ndx stays equal to the row
                    // position.
                    if (Item != null)
                    {
                        string Key = AsString(this.Key(Item));

                        if (SKey == Key)
                        {
                            RNdx = Ndx;
                            break;
                        }
                    }

                    Ndx++;
                }

                IList<T> MatchItem = await FindMatch(SelKey, 1);

                // Items may have been replaced between the scan and here, so the index is
                // bounds-checked before removal.
                if (RNdx != -1 && RNdx < Items.Count)
                {
                    // ReSharper disable once InconsistentlySynchronizedField
                    Dispatcher.Invoke(() => { Items.RemoveAt(RNdx); });
                }

                UpdateItems(MatchItem, true);
            });
        }

        public override object GetSelectItem() => SelectItem;

        #endregion

        #endregion

        #region Search Box

        /// <summary>
        /// NONE means a loaded row matched the text, so nothing is fetched.
        /// </summary>
        private enum SEARCH_BY
        {
            NONE,
            FIRST,
            RANGE,
            LAST
        }
        
        /// <summary>
        /// Because this method is async void, every exception is caught here and written to the
        /// console. The text is captured once, so later edits do not change this run. Example: with
        /// rows Apple, Banana and Berry, "B" selects Banana (the first match in list order) without
        /// fetching, while "C" matches nothing and falls to RANGE.
        /// </summary>
        public override async void WhenSearchTextChanges()
        {
            var Search = SearchText;
            
            try
            {
                ProcessingRequest = true;
                // ReSharper disable once InconsistentlySynchronizedField
                SEARCH_BY SearchBy = SEARCH_BY.RANGE;

                // ReSharper disable once InconsistentlySynchronizedField
                lock (LockObject)
                {
                    if (string.IsNullOrEmpty(Search))
                    {
                        // Empty text reloads the first page and replaces the list.
                        SearchBy = SEARCH_BY.FIRST;
                    }
                    else
                    {
                        var FoundItems = new List<LookupItem>();

                        foreach (LookupItem i in Items)
                        {
                            // Every flag is cleared, so only the first match below becomes
                            // selected.
                            i.Selected = false;

                            if (StartsWith(Search, Key(i)))
                            {
                                FoundItems.Add(i);
                                SearchBy = SEARCH_BY.NONE;
                            }
                        }

                        if (FoundItems.Count > 0)
                        {
                            LookupItem F = FoundItems[0];
                            F.Selected = true;

                            // The setter takes LockObject again; C# locks are reentrant, so this
                            // holds on the same thread.
                            SelectItem = F.Item;
                        }
                    }
                }

                switch (SearchBy)
                {
                    case SEARCH_BY.FIRST:

                        // ReSharper disable once InconsistentlySynchronizedField
                        await Task.Run(async () =>
                        {
                            IList<T> Items = await First(PreFetchCount);
                            UpdateItems(Items, false);
                        });

                        break;

                    case SEARCH_BY.RANGE:
                        await Task.Run(async () =>
                        {
                            // Loads the page starting at the key parsed from the text and replaces
                            // the current rows with it.
                            IList<T> FirstList = await FindRange(Key(Search), (int)PreFetchCount);
                            UpdateItems(FirstList, false);
                            // Cleared before GetItem, which polls this flag and would otherwise
                            // wait on its own caller.
                            ProcessingRequest = false;

                            LookupItemBase InitialItem = await GetItem(Search);
                            SetSelectItem(InitialItem);

                            return;
                        });
                        break;
                }

                // Ends the FIRST and NONE paths; the RANGE path has already cleared the flag.
                ProcessingRequest = false;

            }
            catch (Exception E)
            {
                // Reset on failure so that waiting getters can continue.
                ProcessingRequest = false;
                Console.WriteLine("WhenSearchTextChanges");
                Console.WriteLine(E);
            }
        }

        #endregion
    }
}

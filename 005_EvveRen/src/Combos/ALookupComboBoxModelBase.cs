/*
 * Abstract model behind a lookup combo box. Subclasses supply item paging (AppendMore, First,
 * Last, scroll handling), lookup by key and selection. The base keeps the prefetch size and search
 * text in the view model's property store. Setting SearchText stores the text and then passes
 * control to the subclass through WhenSearchTextChanges.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Controls;

using XamlViewModel.Wpf;

namespace EvveRen.Combos;

public abstract class ALookupComboBoxModelBase : ViewModelBase
{
    public uint PreFetchCount
    {
        // PREFETCH_COUNT (100) is passed to Get along with the property selector.
        get => this.Get<uint>(() => this.PreFetchCount, PREFETCH_COUNT);
        set => this.Set<uint>(() => this.PreFetchCount, value);
    }

    public string SearchText 
    {
        get => this.Get<string>(() => this .SearchText, "");
        set
        {
            // Storing the text first lets WhenSearchTextChanges read the new text. The hook runs
            // on every assignment, even one that repeats the current value.
            this.Set<string>(() => this.SearchText, value);
            WhenSearchTextChanges();
        }
    }

    private const uint PREFETCH_COUNT = 100;

    public abstract void AppendMore();

    public abstract void WhenSearchTextChanges();

    public abstract void SetSelectItem(LookupItemBase item);

    public abstract object GetSelectItem();

    public abstract Task<LookupItemBase> GetFirstItem();

    public abstract Task<LookupItemBase> GetLastItem();

    public abstract Task<LookupItemBase> GetItem(string key);

    public abstract string ItemKeyAsString(LookupItemBase item);

    public abstract void First(Action completeCallback = null);

    public abstract void Last(Action completeCallback = null);

    public abstract void ScrollPositionChanged(double viewportHeight, double scrollChange, double verticalOffset);

    public abstract IEnumerable<LookupItemBase> GetItems();

    /// <summary>
    /// These are plain fields, not store-backed properties, so assigning them raises no change
    /// notification.
    /// </summary>
    internal Action CollectionChanged;
    public ListView ListView;
    public Action<LookupItemBase> WhenSelectedItemChanges;
}

/*
 * Supplies the staff lookup combo box with pages of StaffLookupSummary rows requested from the
 * remote client, keyed and compared by StaffId. NewLookup builds each request with StaffId as the
 * default key, and range and match queries replace that key with the search key. When StaffId
 * changes, the item list is emptied, the search is run again and the value is pushed back to the
 * control. In design mode every fetch returns an empty list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AzureRemoteService;
using EvveRen.Combos;
using Protocol.Data;
using Utils;
using XamlViewModel.Wpf;

namespace SyviDex.Staff
{
  public class LookupItem : LookupComboBoxModelBase<StaffLookupSummary, string>.LookupItem
  {
    public LookupItem(StaffLookupSummary item) : base(item) { }
  }

  public class StaffLookupComboBoxViewModel : LookupComboBoxModelBase<StaffLookupSummary, string>
  {
    public StaffLookupComboBox StaffLookupComboBox;

    public string StaffId { get => Get(() => StaffId, ""); set => Set(() => StaffId, value); }

    /// <summary>
    /// Builds a request with the given fetch mode and size; for example, First(20) gives Key =
    /// StaffId, PreFetchCount = 20 and Fetch = FIRST.
    /// </summary>
    private StaffLookup NewLookup(PreFetch.PREFETCH fetch, uint count)
    {
      var StaffLookup = new StaffLookup();

      StaffLookup.Key = StaffId;
      StaffLookup.PreFetchCount = (int)count;
      StaffLookup.Fetch = fetch;

      return StaffLookup;
    }

    /// <summary>
    /// Works like the overload above, except that the search key replaces StaffId as Key.
    /// </summary>
    private StaffLookup NewLookup(PreFetch.PREFETCH fetch, string key, int count)
    {
      var StaffLookup = NewLookup(fetch, (uint)count);

      StaffLookup.Key = key;

      return StaffLookup;
    }

    [DependsUpon(nameof(StaffId))]
    public void WhenStaffIdChanges()
    {
      // Drops results fetched for the previous StaffId. If SearchText is already empty, the search
      // is rerun by calling WhenSearchTextChanges directly; otherwise SearchText is cleared.
      Items = new System.Collections.ObjectModel.ObservableCollection<LookupItem>();

      if (SearchText == "")
        WhenSearchTextChanges();
      else
        SearchText = "";

      // Relies on StaffLookupComboBox having been set by the control's Loaded handler.
      StaffLookupComboBox.StaffId = StaffId;
    }

    public async override Task<IList<StaffLookupSummary>> First(uint count) => !ViewModelBase.IsInDesignMode ? await Azure.Client.RequestStaffLookup(NewLookup(PreFetch.PREFETCH.FIRST, count)) : new List<StaffLookupSummary>();
    /// <summary>
    /// The keyed First and Last overloads and Filter throw NotSupportedException.
    /// </summary>
    public override Task<IList<StaffLookupSummary>> First(string key, uint count) => throw new System.NotSupportedException();
    public async override Task<IList<StaffLookupSummary>> Last(uint count) => !ViewModelBase.IsInDesignMode ? await Azure.Client.RequestStaffLookup(NewLookup(PreFetch.PREFETCH.LAST, count)) : new List<StaffLookupSummary>();
    public override Task<IList<StaffLookupSummary>> Last(string key, uint count) => throw new System.NotSupportedException();
    public async override Task<IList<StaffLookupSummary>> FindRange(string key, int count) => !ViewModelBase.IsInDesignMode ? await Azure.Client.RequestStaffLookup(NewLookup(PreFetch.PREFETCH.RANGE, key, count)) : new List<StaffLookupSummary>();
    public async override Task<IList<StaffLookupSummary>> FindMatch(string key, int count) => !ViewModelBase.IsInDesignMode ? await Azure.Client.RequestStaffLookup(NewLookup(PreFetch.PREFETCH.MATCH, key, count)) : new List<StaffLookupSummary>();
    /// <summary>
    /// Every key comparison uses the current culture and ignores case, so "smith" and "Smith"
    /// compare equal and StartsWith("sm", "Smith") is true.
    /// </summary>
    public override int CompareSearchKey(string searchKey, string k2) => string.Compare(searchKey, k2, System.StringComparison.CurrentCultureIgnoreCase);
    public override int Compare(string k1, string k2) => string.Compare(k1, k2, System.StringComparison.CurrentCultureIgnoreCase);
    public override bool StartsWith(string searchValue, string k2) => k2.StartsWith(searchValue, System.StringComparison.CurrentCultureIgnoreCase);
    public override bool Filter(string filter, StaffLookupSummary value) => throw new System.NotSupportedException();
    public override string Key(StaffLookupSummary item) => item.StaffId;
    public override string Key(string searchText) => searchText;
    public override bool IsEmpty(string key) => key.IsNullOrEmpty();
    public override string AsString(string key) => key;
  }
}

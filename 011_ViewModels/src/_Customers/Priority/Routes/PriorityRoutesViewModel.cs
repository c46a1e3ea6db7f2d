/*
 * Loads every customer code and its routes through the Azure client into an in-memory cache keyed
 * by customer code, then lets the view pick a customer, list its routes as RouteEntry rows, and
 * add, edit, delete and enable routes. Each RouteEntry gets Save for enable and route changes and
 * OnDeleteChange for delete marks, so grid edits flow back here, update the cache and are sent to
 * the server. Properties use ViewModelBase Get/Set with defaults, and the DependsUpon methods keep
 * EnableAdd in step with InAdd, EnableDelete and the selected customer. BeginEditRoute lets the
 * view move focus to the last grid row.
 */
#nullable enable

namespace ViewModels._Customers.Priority.Routes
{
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Linq;
  using System.Threading.Tasks;
  using System.Windows;
  using Protocol.Data;
  using Utils;
  using XamlViewModel.Wpf;
  using AzureRemoteService;
  using ViewModels.Trips.ImportShipments;

  public class PriorityRoutesViewModel : ViewModelBase
  {
    public delegate void BeginEditRouteEvent(RouteEntry item);

    private const string PROGRAM_NAME = "Maintain Routes";
    /// <summary>
    /// Cache of each customer's routes, filled by the constructor's background task and kept in
    /// step with adds, renames and deletes, so the grid is rebuilt on selection without another
    /// request.
    /// </summary>
    private readonly Dictionary<string, CustomerRoutesBasic> CustomerRoutes = new Dictionary<string, CustomerRoutesBasic>();

    public BeginEditRouteEvent? BeginEditRoute = null;

    public bool EnableEdit { get => Get(() => EnableEdit, false); set => Set(() => EnableEdit, value); }
    public ObservableCollection<string> Pharmacies { get => Get(() => Pharmacies, new ObservableCollection<string>()); set => Set(() => Pharmacies, value); }
    public string SelectedPharmacy { get => Get(() => SelectedPharmacy, ""); set => Set(() => SelectedPharmacy, value); }
    public ObservableCollection<RouteEntry> Routes { get => Get(() => Routes, new ObservableCollection<RouteEntry>()); set => Set(() => Routes, value); }
    public bool EnableRoutesForPharmacy { get => Get(() => EnableRoutesForPharmacy, IsInDesignMode); set => Set(() => EnableRoutesForPharmacy, value); }
    public bool EnableDelete { get => Get(() => EnableDelete, false); set => Set(() => EnableDelete, value); }
    public bool EnableSave { get => Get(() => EnableSave, false); set => Set(() => EnableSave, value); }
    public RouteEntry DataGridSelectedItem { get => Get(() => DataGridSelectedItem, new RouteEntry()); set => Set(() => DataGridSelectedItem, value); }
    public bool InAdd { get => Get(() => InAdd, false); set => Set(() => InAdd, value); }
    public bool EnableAdd { get => Get(() => EnableAdd, false); set => Set(() => EnableAdd, value); }

    public PriorityRoutesViewModel()
    {
      if (!IsInDesignMode) // Don't bother doing anything in the designer
        _ = Task.Run(async () =>
        {
#pragma warning disable CS8602
          // Runs off the UI thread; codes are sorted so the list shows them in order, and the
          // properties that drive the UI are set inside Dispatcher.Invoke.
          IOrderedEnumerable<string> CustomerCodeList = (await Azure.Client.RequestGetCustomerCodeList()).OrderBy((c) => c);

          ObservableCollection<string> Pharms = new ObservableCollection<string>();

          foreach (string C in CustomerCodeList)
            Pharms.Add(C);

          // Fetch the routes for each pharmacy
          CustomersRoutesBasic List = await Azure.Client.RequestGetCustomersRoutesBasic(new(Pharms));

          // Dictionary.Add throws if the reply holds the same customer code twice.
          foreach (CustomerRoutesBasic R in List)
            CustomerRoutes.Add(R.CustomerCode, R);

          Dispatcher.Invoke(() =>
          {
            Pharmacies = Pharms;

            EnableEdit = true;
          });
#pragma warning restore CS8602
        });
    }

    [DependsUpon(nameof(EnableRoutesForPharmacy))]
    public async Task WhenEnableRoutesForPharmacyChanges()
    {
      // Stores the flag in the cache first so reselecting the customer shows the new value, then
      // sends it to the server; nothing happens when no customer is selected.
      string? Phar = SelectedPharmacy;
      bool Enab = EnableRoutesForPharmacy;

      if (Phar.IsNotNullOrWhiteSpace())
      {
        if (CustomerRoutes.TryGetValue(Phar!, out CustomerRoutesBasic? CustRoutes))
          CustRoutes!.EnableRoutesForCustomer = Enab;

        await Azure.Client.RequestEnableRouteForCustomer(new EnableRouteForeCustomer { Enable = Enab, CustomerCode = Phar! });
      }
    }

    [DependsUpon(nameof(EnableDelete))]
    public void WhenEnableDeleteChanges()
    {
      EnableAdd = !EnableDelete;
    }

    [DependsUpon(nameof(SelectedPharmacy))]
    public void WhenSelectedPharmacyChanges()
    {
      string? Phar = SelectedPharmacy;

      if (Phar.IsNotNull())
      {
        // The grid gets a fresh collection; a selected customer absent from the cache yields an
        // empty list while EnableAdd still becomes true.
        ObservableCollection<RouteEntry> Entries = new ObservableCollection<RouteEntry>();

        if (CustomerRoutes.TryGetValue(Phar!, out CustomerRoutesBasic? List))
        {
          // We need to update this because it's what the UI looks at
          EnableRoutesForPharmacy = List!.EnableRoutesForCustomer;

          foreach (CustomerRouteBasic R in List!.Routes)
          {
            // OriginalRoutName records the name as stored, which Save later uses to find the
            // cached record and to tell the server which route to rename.
            RouteEntry Entry = new RouteEntry
            {
              OriginalRoutName = R.RouteName,
              EnabledOnDevice = R.Enabled,
              OnEnableChange = Save,
              OnRouteChange = Save,
              OnDeleteChange = OnDeleteChange
            };

            Entries.Add(Entry);
          }
        }

        Routes = Entries;

        EnableAdd = true;
      }
      else
        EnableAdd = false;
    }

    [DependsUpon(nameof(InAdd))]
    public void WhenInAddChanges()
    {
      EnableAdd = !InAdd;
    }

    /// <summary>
    /// The entry argument is not used; the whole list is scanned and the loop stops at the first
    /// row marked for delete, so EnableDelete is true exactly when some row is marked.
    /// </summary>
    private void OnDeleteChange(RouteEntry entry)
    {
      bool CanDelete = false;

      foreach (RouteEntry R in Routes)
      {
        CanDelete |= R.Delete;

        if (CanDelete) break;
      }

      EnableDelete = CanDelete;
    }

    public void Execute_AddRoute()
    {
      // Setting InAdd also clears EnableAdd through WhenInAddChanges; the blank entry is appended,
      // selected, and BeginEditRoute lets the view focus it.
      InAdd = true;
      EnableAdd = false;

      RouteEntry Entry = new RouteEntry
      {
        OriginalRoutName = "",
        EnabledOnDevice = true,
        OnDeleteChange = OnDeleteChange,
        OnEnableChange = Save,
        OnRouteChange = Save
      };

      Routes.Add(Entry);

      DataGridSelectedItem = Entry;

      BeginEditRoute?.Invoke(Entry);
    }

    public async Task Execute_DeleteRoutes()
    {
      EnableDelete = false;

      // Delete the stuff

      List<RouteEntry> ToDelete = Routes.Where((R) => R.Delete).ToList();

      // Walks backward so RemoveAt does not shift rows not yet visited: with rows a, b, c and b, c
      // marked, index 2 removes c, then index 1 removes b.
      for (int I = Routes.Count; --I >= 0;)
      {
        if (Routes[I].Delete)
          Routes.RemoveAt(I);
      }

      string Phar = SelectedPharmacy!;

      if (CustomerRoutes.TryGetValue(Phar, out CustomerRoutesBasic? RoutesBasic))
      {
        IEnumerable<string> DeleteNames = ToDelete.Select((D) => D.RouteName);

        RoutesBasic!.Routes = RoutesBasic.Routes.Where((R) => !DeleteNames.Contains(R.RouteName)).ToList();
      }

      // One delete request per removed route, each awaited before the next.
      foreach (RouteEntry Entry in ToDelete)
        await Azure.Client.RequestDeleteRoute(PROGRAM_NAME, Phar, Entry.RouteName);
    }

    public async Task Save(RouteEntry entry)
    {
      if (entry.IsNotNull())
      {
        string Phar = SelectedPharmacy!;

        if (Phar.IsNotNullOrWhiteSpace())
        {
          string OriginalRouteName = entry.OriginalRoutName!;
          string NewRouteName = entry.RouteName;

          // A blank new row that was never named is not saved.
          if (OriginalRouteName.IsNullOrWhiteSpace() && NewRouteName.IsNullOrWhiteSpace())
            return;

          if (!CustomerRoutes.TryGetValue(Phar!, out CustomerRoutesBasic? CustRoutes))  // if there are no routes
            CustomerRoutes.Add(Phar, CustRoutes = new CustomerRoutesBasic());

          List<CustomerRouteBasic> RouteBasics = CustRoutes.Routes;
          // A new row has an empty original name, so normally no record matches and the route is
          // appended and the list re-sorted by name; otherwise the found record is renamed and its
          // flag updated in place.
          CustomerRouteBasic? Rec = RouteBasics.Where((R) => R.RouteName == entry.OriginalRoutName).FirstOrDefault();
          if (Rec.IsNull())
          {
            Rec = new CustomerRouteBasic()
                  {
                    RouteName = entry.RouteName,
                    Enabled = entry.EnabledOnDevice
                  };

            RouteBasics.Add(Rec);

            CustRoutes.Routes = RouteBasics.OrderBy((R) => R.RouteName).ToList();
          }
          else
          {
            Rec!.RouteName = entry.RouteName;
            Rec.Enabled = entry.EnabledOnDevice;
          }

          // Records the saved values as the originals so the next save treats the current name as
          // the one to rename from.
          entry.OriginalRoutName = NewRouteName;
          entry.OriginalEnabledOnDevice = entry.EnabledOnDevice;

          AddUpdateRenameRouteBasic UpdateRec;

          // Reaching here with a blank original name means the new name is set, so the request
          // carries an empty OldName; every other case sends the stored name as OldName.
          if (OriginalRouteName.IsNullOrWhiteSpace() && NewRouteName.IsNotNullOrWhiteSpace())
            UpdateRec = new AddUpdateRenameRouteBasic { CustomerCode = Phar!, NewName = NewRouteName, OldName = "", Enabled = entry.EnabledOnDevice };
          else
            UpdateRec = new AddUpdateRenameRouteBasic { CustomerCode = Phar!, NewName = NewRouteName, OldName = OriginalRouteName, Enabled = entry.EnabledOnDevice };

          await Azure.Client.RequestAddUpdateRenameRouteBasic(UpdateRec);

          // Recomputes EnableAdd from EnableDelete; the null passed to BeginEditRoute is ignored
          // by the view's handler, which refocuses the last row.
          WhenEnableDeleteChanges();

          BeginEditRoute?.Invoke(null!);
        }
      }
    }

    public void Execute_ImportFile()
    {
      global::Utils.Windows.Logging.WriteLogLine("DEBUG Import Files");
      Window Win = Application.Current.MainWindow;
      ImportShipments ImportShipments = new(Win, false);
      List<Protocol.Data.Trip> trips = ImportShipments.GetTrips();

      if (trips is not null && trips.Count > 0)
      {
      }
    }
  }
}

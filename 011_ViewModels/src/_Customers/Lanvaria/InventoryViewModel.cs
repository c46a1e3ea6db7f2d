/*
 * Edits a Lanvaria inventory list in a grid, marks each row's pending change with a state flag and
 * sends the changes to the server on save. Initialisation loads the list in the background and
 * replaces Inventory on the UI thread. Add keeps a copy of the current rows so that Clear can put
 * them back, then appends a blank NEW row. Delete removes a NEW row or marks any other row
 * DELETED. The code and barcode change handlers check the selected row against the other rows,
 * report duplicates through callbacks and recompute EnableSave. Save splits the rows into an
 * add/update batch and a delete batch, sends each in the background and restores row states if a
 * request fails.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Protocol.Data;
using Protocol.Data._Customers.Lanvaria;

using Utils;

using XamlViewModel;
using XamlViewModel.Wpf;

using Ids;

using JetBrains.Annotations;

using AzureRemoteService;

using Windows = Utils.Windows;

namespace ViewModels._Customers.Lanvaria
{
  public class InventoryViewModel: ViewModelBase
  {
    /// <summary>
    /// Grid row that adds an edit state and change notification for State and Barcode to a
    /// LanvariaInventory.
    /// </summary>
    public class DisplayInventory: LanvariaInventory, INotifyPropertyChanged
    {
      public enum STATE
      {
        NONE,
        NEW,
        MODIFIED,
        DELETED
      };

      /// <summary>
      /// NONE means the row is unchanged since it was loaded or last saved.
      /// </summary>
      private STATE _State = STATE.NONE;
      public STATE State { get => _State; set { _State = value; OnPropertyChanged(nameof(State)); } }
      /// <summary>
      /// Hides the base Barcode so that setting it through a row raises PropertyChanged; setting it
      /// through a base-class reference raises nothing.
      /// </summary>
      public new string Barcode { get => base.Barcode; set { base.Barcode = value; OnPropertyChanged(nameof(Barcode)); } }

      /// <summary>
      /// A freshly added row nobody has filled in. For example, a NEW row with empty texts and
      /// PackageQuantity 1 is blank, while PackageQuantity 2 makes it not blank. Save skips blank
      /// rows and then removes them.
      /// </summary>
      public bool IsBlank
      {
        get => State == STATE.NEW && Barcode == "" && InventoryCode == "" && Description == "" && PackageQuantity <= 1;
      }

      public DisplayInventory()
      {

      }

      public DisplayInventory(LanvariaInventory inv): base(inv)
      {

      }

      /// <summary>
      /// Equality is base equality plus the same State. The hash stays the base one, which still
      /// gives equal rows equal hashes.
      /// </summary>
      public override bool Equals(object obj)
      {
        if (obj == null) return false;
        else if (!base.Equals(obj)) return false;
        else
        {
          DisplayInventory I = (DisplayInventory) obj;
          return (State == I.State);
        }
      }

      public override int GetHashCode() => base.GetHashCode();

      public event PropertyChangedEventHandler PropertyChanged;

      [NotifyPropertyChangedInvocator]
      protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
      {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    /// <summary>
    /// Receives the index of the row that was selected.
    /// </summary>
    public delegate void EditInventoryEvent(int row);

    /// <summary>
    /// This callback and the two below are assigned by the view; each is invoked only when it is
    /// set.
    /// </summary>
    public Action<string> OnDuplicateInventory;
    public Action<string> OnDuplicateBarcode;
    public EditInventoryEvent OnEditTrip;


    /// <summary>
    /// False from Add until Save or Clear, which allows one pending new row at a time.
    /// </summary>
    public bool EnableNew
    {
      get => Get(() => EnableNew, true);
      set => Set(() => EnableNew, value);
    }

    public ObservableCollection<DisplayInventory> Inventory
    {
      get => Get(() => Inventory, new ObservableCollection<DisplayInventory>());
      set => Set(() => Inventory, value);
    }

    public ICollection<DisplayInventory> SelectedInventory
    {
      get => Get(() => SelectedInventory, new Collection<DisplayInventory>());
      set => Set(() => SelectedInventory, value);
    }

    /// <summary>
    /// -1 means no row is selected.
    /// </summary>
    public int SelectedIndex
    {
      get => Get(() => SelectedIndex, -1);
      set => Set(() => SelectedIndex, value);
    }

    /// <summary>
    /// Edit field whose changes trigger a duplicate check. It is separate from the row's own
    /// InventoryCode.
    /// </summary>
    public string InventoryCode
    {
      get => Get(() => InventoryCode, "");
      set => Set(() => InventoryCode, value);
    }

    public string Barcode
    {
      get => Get(() => Barcode, "");
      set => Set(() => Barcode, value);
    }

    /// <summary>
    /// False when the selected row is NEW, because Delete removes such a row instead of marking it.
    /// </summary>
    public bool IsDelete
    {
      get => Get(() => IsDelete, true);
      set => Set(() => IsDelete, value);
    }

    public bool EnableRemoveDelete
    {
      get => Get(() => EnableRemoveDelete, false);
      set => Set(() => EnableRemoveDelete, value);
    }

    public bool EnableSave
    {
      get => Get(() => EnableSave, false);
      set => Set(() => EnableSave, value);
    }

    /// <summary>
    /// The load runs off the UI thread. The new collection is filled first and assigned in one step
    /// on the UI thread. A null reply leaves the empty default collection.
    /// </summary>
    protected override void OnInitialised()
    {
      base.OnInitialised();

      if (!IsInDesignMode)
      {
        Task.Run(async () =>
                 {
                   LanvariaInventoryList Inv = await Azure.Client.RequestLANVARIA_GetInventory();

                   if (Inv != null)
                   {
                     ObservableCollection<DisplayInventory> IList = new ObservableCollection<DisplayInventory>();
                     foreach (LanvariaInventory I in Inv) IList.Add(new DisplayInventory(I));

                     Dispatcher.Invoke(() => { Inventory = IList; });
                   }
                 });
      }
    }

    /// <summary>
    /// With enab true, Save is enabled when any row has a state other than NONE. With enab false,
    /// it is enabled only when more than one row has changed and the last changed row is blank. For
    /// example, MODIFIED followed by a blank NEW row gives true, a lone blank NEW row gives false,
    /// and no changed rows give false.
    /// </summary>
    private void DoEnableSave(bool enab = true)
    {
      ObservableCollection<DisplayInventory> Inv = Inventory;
      List<DisplayInventory> Modified = Inv.Where(I => I.State != DisplayInventory.STATE.NONE).ToList();
      int NModified = Modified.Count;
      if (NModified > 0)
      {
        if (enab) EnableSave = true;
        else EnableSave = (NModified > 1) ? Modified[NModified - 1].IsBlank : false;
      }
      else EnableSave = false;
    }

    /// <summary>
    /// Runs when SelectedIndex changes. It enables Remove/Delete for a selection and tells the view
    /// which row to edit.
    /// </summary>
    [DependsUpon(nameof(SelectedIndex), Delay = 250)]
    public void WhenSelectedIndexChanges()
    {
      int SI = SelectedIndex;

      if (SI >= 0)
      {
        EnableRemoveDelete = true;
        IsDelete = (Inventory[SI].State != DisplayInventory.STATE.NEW);
        OnEditTrip?.Invoke(SI);
      }
      else EnableRemoveDelete = false;
    }

    [DependsUpon(nameof(InventoryCode))]
    public void WhenInventoryCodeChanges()
    {
      // Turns Save off first; it is turned back on only for a non-empty code without a duplicate.
      DoEnableSave(false);

      string Code = InventoryCode;

      if (!Code.IsNullOrWhiteSpace())
      {
        int SI = SelectedIndex;
        if (SI >= 0)
        {
          ObservableCollection<DisplayInventory> Inv = Inventory;
          int N = Inv.Count;
          if (SI < N)
          {
            // Compares the code with every other row. For example, "A1" typed for row 2 while row
            // 0 holds "A1" reports a duplicate, returns early and leaves Save in its reduced
            // state.
            for (int i = 0; i < N; ++i)
            {
              if ((i != SI) && (Inv[i].InventoryCode == Code))
              {
                OnDuplicateInventory?.Invoke(Code);

                return;
              }
            }

            DisplayInventory I = Inv[SI];
            // An empty barcode on the selected row takes the inventory code. The row's Barcode
            // setter is used, so the grid shows it.
            if (I.Barcode.IsNullOrWhiteSpace()) I.Barcode = Code;
          }
        }

        // Also reached when nothing is selected or the index is past the end, and in that case no
        // duplicate check is made.
        DoEnableSave();
      }
    }

    [DependsUpon(nameof(Barcode))]
    public void WhenBarcodeChanges()
    {
      DoEnableSave(false);

      string Code = Barcode;

      if (!Code.IsNullOrWhiteSpace())
      {
        int SI = SelectedIndex;
        if (SI >= 0)
        {
          ObservableCollection<DisplayInventory> Inv = Inventory;
          int N = Inv.Count;
          if (SI < N)
          {
            for (int i = 0; i < N; ++i)
            {
              if ((i != SI) && (Inv[i].Barcode == Code))
              {
                DoEnableSave(false);
                OnDuplicateBarcode?.Invoke(Code);

                return;
              }
            }
          }
        }
        DoEnableSave();
      }
    }

    /// <summary>
    /// Rows as they were before the last Add. Clear uses them, and Save empties them.
    /// </summary>
    private readonly List<DisplayInventory> SaveCollection = new List<DisplayInventory>();

    /// <summary>
    /// The copy is taken before the new row is appended, so Clear drops that row. Selecting the new
    /// row comes last, so the selection handler sees it as NEW.
    /// </summary>
    public void Execute_AddInventory()
    {
      EnableNew = false;

      ObservableCollection<DisplayInventory> Inv = Inventory;

      SaveCollection.Clear();
      SaveCollection.AddRange(Inv);

      DisplayInventory NewInventory = new DisplayInventory
      {
        State = DisplayInventory.STATE.NEW
      };
      Inv.Add(NewInventory);

      InventoryCode = "";
      Barcode = "";

      SelectedIndex = Inv.Count - 1;
    }

    /// <summary>
    /// Puts back the rows kept by the last Add. They are the same objects, so edits made to them
    /// remain. If there was no Add since the last Save, the copy is empty and Clear empties the
    /// list.
    /// </summary>
    public void Execute_Clear()
    {
      DoEnableSave(false);

      Inventory.Clear();
      foreach (DisplayInventory I in SaveCollection) Inventory.Add(I);

      EnableNew = true;
    }

    public void Execute_Save()
    {
      if (!IsInDesignMode)
      {
        try
        {
          DoEnableSave(false);

          LanvariaInventoryList Items = new LanvariaInventoryList();
          LanvariaInventoryList DeletedItems = new LanvariaInventoryList();
          // Keeps each sent row's state so that a failed request can restore it.
          List<KeyValuePair<DisplayInventory, DisplayInventory.STATE>> ItemStates = new List<KeyValuePair<DisplayInventory, DisplayInventory.STATE>>();

          foreach (DisplayInventory Inv in Inventory)
          {
            // Blank rows are skipped and stay NEW, so the finally block removes them.
            if (!Inv.IsBlank)
            {
              switch (Inv.State)
              {
                case DisplayInventory.STATE.NONE: break;
                case DisplayInventory.STATE.DELETED: DeletedItems.Add(Inv); break;
                default:
                  Items.Add(Inv);
                  ItemStates.Add(new KeyValuePair<DisplayInventory, DisplayInventory.STATE>(Inv, Inv.State));
                  break;
              }

              // States are reset before the requests finish. A failed request restores the
              // previous states of its rows.
              Inv.State = DisplayInventory.STATE.NONE;
            }
          }

          // The two batches are sent in the background, and Save returns without waiting for
          // either.
          if (Items.Count > 0)
          {
            Task.Run(async () =>
                     {
                       try
                       {
                         await Azure.Client.RequestLANVARIA_AddUpdateInventory(Items);
                       }
                       catch (Exception Exception)
                       {
                         Windows.Logging.WriteLogLine(Exception);
                         Dispatcher.Invoke(() =>
                                           {
                                             foreach (KeyValuePair<DisplayInventory, DisplayInventory.STATE> S in ItemStates)
                                             {
                                               // Only rows still at NONE are restored, so a row
                                               // edited again in the meantime keeps its newer
                                               // state.
                                               if (S.Key.State == DisplayInventory.STATE.NONE) S.Key.State = S.Value;
                                             }
                                             DoEnableSave();
                                           });
                       }
                     });
          }

          if (DeletedItems.Count > 0)
          {
            Task.Run(async () =>
                     {
                       try
                       {
                         await Azure.Client.RequestLANVARIA_DeleteInventory(DeletedItems);
                       }
                       catch (Exception Exception)
                       {
                         Windows.Logging.WriteLogLine(Exception);
                         Dispatcher.Invoke(() =>
                                           {
                                             foreach (DisplayInventory D in DeletedItems)
                                             {
                                               // Rows whose deletion failed are marked DELETED
                                               // again unless they were edited in the meantime.
                                               if (D.State == DisplayInventory.STATE.NONE) D.State = DisplayInventory.STATE.DELETED;
                                             }
                                             DoEnableSave();
                                           });
                       }
                     });
          }
        }
        catch (Exception Exception)
        {
          Windows.Logging.WriteLogLine(Exception);
        }
        finally
        {
          // Runs even if building the batches threw.
          SaveCollection.Clear();

          EnableNew = true;
          EnableSave = false;

          ObservableCollection<DisplayInventory> Inv = Inventory;
          int N = Inv.Count;

          // Walks backwards so that RemoveAt does not shift rows not yet visited.
          while (--N >= 0)
          {
            if (Inv[N].IsBlank) Inv.RemoveAt(N);
          }
        }
      }
    }

    public void Execute_Delete()
    {
      // Does nothing when no row is selected.
      int SI = SelectedIndex;

      if (SI >= 0)
      {
        DisplayInventory Inv = Inventory[SI];
        switch (Inv.State)
        {
          case DisplayInventory.STATE.NEW:
            Inventory.RemoveAt(SI);
            SelectedIndex = -1;
            EnableNew = true;
            break;

          default:
            Inv.State = DisplayInventory.STATE.DELETED;
            break;
        }

        // EnableSave is recomputed because removing a NEW row may leave no changed rows.
        DoEnableSave();
      }
    }
  }
}

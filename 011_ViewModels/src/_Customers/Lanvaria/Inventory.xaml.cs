/*
 * Code-behind for a WPF page that edits inventory rows in a DataGrid bound to an
 * InventoryViewModel. At initialization it takes the model from DataContext and installs callbacks
 * the model can call: one selects and edits a row, two show a resource error text and refocus the
 * inventory-code or barcode cell. Grid events push trimmed cell text into the model, mark edited
 * stored rows as modified and append a row when Tab leaves the last row's quantity cell. Focus
 * changes that must wait for the grid go through one-shot timers marshalled back with
 * Dispatcher.Invoke.
 */
namespace ViewModels._Customers.Lanvaria
{
  using EvveRen.Utils;
  using System;
  using System.Timers;
  using System.Windows.Controls;
  using System.Windows.Input;

  /// <summary>
  /// Interaction logic for Inventory.xaml
  /// </summary>
  public partial class Inventory : Page
  {
    /// <summary>
    /// Column display positions compared against DisplayIndex; moving a column in the markup
    /// changes which cell each handler acts on.
    /// </summary>
    private const int INVETORY_CELL_INDEX = 0;
    private const int BARCODE_CELL_INDEX = 1;
    private const int PACKAGE_QUANTITY_CELL_INDEX = 3;

    private InventoryViewModel? Model;

    private readonly string InventoryAlreadyInFile;
    private readonly string BarcodeAlreadyInFile;

    /// <summary>
    /// Holds the most recently started one-shot focus timer; each delayed-focus method replaces it,
    /// and the timer's own Elapsed handler disposes it and sets the field to null.
    /// </summary>
    private Timer? FocusTimer;

    public Inventory()
    {
      InventoryAlreadyInFile = Globals.FindStringResource("LanvariaInventoryInFile");
      BarcodeAlreadyInFile = Globals.FindStringResource("LanvariaBarcodeInFile");

      // Attached before InitializeComponent so it is in place when initialization completes; if
      // DataContext is not an InventoryViewModel, Model stays null and the later Model! uses
      // throw.
      this.Initialized += (_, _) =>
      {
        if (this.DataContext is InventoryViewModel V)
        {
          Model = V;
          // Selects the given row and starts editing it once the layout has caught up. The model
          // calls this from its delayed selection handler, on a timer thread.
          V.OnEditTrip = (int row) => Dispatcher.Invoke(() =>
          {
            DataGrid!.CurrentItem = Model!.Inventory[row];
            DataGrid.UpdateLayout();
            DataGrid.BeginEdit();
          });
          V.OnDuplicateInventory = (d) =>
          {
            Globals.Dialogues.Error.Show(InventoryAlreadyInFile);
            // The delay lets the error dialog close and the grid settle before the cell is
            // focused; the callback then empties the model's code and reopens editing on the same
            // row.
            DelayedFocusInventoryCode(DataGrid!.SelectedIndex, (_) =>
            {
              Model!.InventoryCode = "";
              DataGrid.BeginEdit();
            });
          };
          V.OnDuplicateBarcode = (f) =>
          {
            Globals.Dialogues.Error.Show(BarcodeAlreadyInFile);

            DelayedFocusBarcode(DataGrid!.SelectedIndex, (_) =>
            {
              Model!.Barcode = "";
              DataGrid.BeginEdit();
            });
          };
        }
      };

      InitializeComponent();
    }

    private void DataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
    {
      // An edit of a stored row marks it for saving.
      if (e.Row.Item is InventoryViewModel.DisplayInventory Row && Row.State == InventoryViewModel.DisplayInventory.STATE.NONE)
      {
        Row.State = InventoryViewModel.DisplayInventory.STATE.MODIFIED;
        Model!.EnableSave = true;
      }

      // Only text columns carry the codes; the trimmed text goes to the model by column position,
      // and other columns, such as the quantity cell, are ignored here.
      if (e.Column is DataGridTextColumn && e.EditingElement is TextBox TB)
      {
        string? Text = TB.Text.Trim();

        switch (e.Column.DisplayIndex)
        {
          case INVETORY_CELL_INDEX:
            Model!.InventoryCode = Text;
            break;

          case BARCODE_CELL_INDEX:
            Model!.Barcode = Text;
            break;

          default:
            break;
        }
      }
    }

    private DataGridCell? FocusInventoryCode(int row)
    {
      DataGridCell? C = DataGrid.GetCell(row, INVETORY_CELL_INDEX);

      C?.Focus();

      return C;
    }

    private DataGridCell? FocusBarcode(int row)
    {
      DataGridCell? C = DataGrid.GetCell(row, BARCODE_CELL_INDEX);

      C?.Focus();

      return C;
    }

    /// <summary>
    /// Elapsed runs on a thread-pool thread, so focus and the callback are marshalled to the UI
    /// thread; AutoReset false makes the 10 ms timer fire once.
    /// </summary>
    private void DelayedFocusInventoryCode(int row, Action<int>? callback = null)
    {
      FocusTimer = new(10) { AutoReset = false };
      FocusTimer.Elapsed += (_, _) =>
      {
        this.Dispatcher.Invoke(() =>
        {
          DataGrid.Focus();
          FocusInventoryCode(row);
          callback?.Invoke(row);
        });

        FocusTimer.Dispose();
        FocusTimer = null;
      };
      FocusTimer.Start();
    }

    private void DelayedFocusBarcode(int row, Action<int>? callback = null)
    {
      FocusTimer = new(10) { AutoReset = false };
      FocusTimer.Elapsed += (_, _) =>
      {
        this.Dispatcher.Invoke(() =>
        {
          DataGrid.Focus();
          FocusBarcode(row);
          callback?.Invoke(row);
        });

        FocusTimer.Dispose();
        FocusTimer = null;
      };
      FocusTimer.Start();
    }

    private void DataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
    {
      int C = Model!.SelectedIndex;

      int CellIndex = e.Column.DisplayIndex;

      DataGridCell? Cell = DataGrid.GetCell(e.Row, CellIndex);

      if (Cell is not null)
      {
        Cell.Focus();

        // The quantity column hosts a DecimalUpDown inside the cell's ContentPresenter; after 100
        // ms, once the editing content exists, that control gets focus. The cast throws if the
        // cell content is not a ContentPresenter.
        if (CellIndex == PACKAGE_QUANTITY_CELL_INDEX)
        {
          FocusTimer = new(100) { AutoReset = false };
          FocusTimer.Elapsed += (_, _) =>
          {
            this.Dispatcher.Invoke(() =>
            {
              ((ContentPresenter)Cell.Content).FindChild<Xceed.Wpf.Toolkit.DecimalUpDown>()!.Focus();
            });

            FocusTimer.Dispose();
            FocusTimer = null;
          };
          FocusTimer.Start();
        }
      }
    }

    private void DataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Tab)
      {
        int R = DataGrid.SelectedIndex;

        // R++ compares the old index and then advances it. With three rows and row 2 selected, 2
        // == 3 - 1 matches, and R becomes 3, the index of the row added below.
        if (R++ == Model!.Inventory.Count - 1 && DataGrid.CurrentCell.Column.DisplayIndex == PACKAGE_QUANTITY_CELL_INDEX)
        {
          // Commits the pending edit so the last row's values are stored before the new row is
          // appended and made current.
          DataGrid.CommitEdit();

          InventoryViewModel.DisplayInventory A = new() { State = InventoryViewModel.DisplayInventory.STATE.NEW };

          Model.Inventory.Add(A);

          Model.InventoryCode = "";
          Model.Barcode = "";

          DataGrid.CurrentItem = A;
          DataGrid.SelectedIndex = R;

          FocusInventoryCode(R);

          DataGrid.BeginEdit();
        }
      }
    }

    private void BtnAdd_Click(object sender, System.Windows.RoutedEventArgs e) => Model!.Execute_AddInventory();

    private void BtnSave_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      DataGrid.CommitEdit();
      Model!.Execute_Save();
    }

    private void BtnDelete_Click(object sender, System.Windows.RoutedEventArgs e) => Model!.Execute_Delete();

    /// <summary>
    /// Clear undoes an Add, so it only acts while a new row is being entered.
    /// </summary>
    private void BtnClear_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      if (!Model!.EnableNew)
      {
        DataGrid.CancelEdit();
        Model.Execute_Clear();
      }
    }

    private void DataGridRow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Discards any open edit and clears the model's pending codes before the clicked row's index
      // becomes the model's selection.
      DataGrid.CancelEdit();

      Model!.InventoryCode = "";
      Model!.Barcode = "";

      Model.SelectedIndex = ((DataGridRow)sender).GetIndex();
    }
  }
}

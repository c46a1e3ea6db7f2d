/*
 * Builds the drivers board grid in code. The model supplies the column order, and ColumnPaths
 * turns each key into a binding path. Each column also gets a checkable entry in the column
 * chooser. Chooser clicks, filter edits, expand and collapse, and header clicks are all passed to
 * the model, which saves columns and filters and does the sorting so the driver grouping holds.
 * Driver header rows are kept out of the selection and cannot be opened. StartUpdateConditions
 * runs at the end of construction and is paired with StopUpdateConditions in Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Protocol.Data;
using ViewModels.Trips.Boards.Common;

namespace ViewModels.Trips.Boards
{
    /// <summary>
    /// Drivers board: the dispatched trips grouped under one header row per driver, with the
    /// column chooser, the saved board filter and the ad hoc filter.
    /// </summary>
    public partial class DriversBoard : Page, IDisposable
    {
        /// <summary>
        /// Taken from the DataContext that the markup sets; the cast throws if that is not a
        /// DriversBoardViewModel.
        /// </summary>
        private readonly DriversBoardViewModel Model;

        /// <summary>
        /// Column key (string resource) to the trip property the column shows.
        /// </summary>
        private static readonly Dictionary<string, string> ColumnPaths = new Dictionary<string, string>
        {
            ["DialoguesDriversColumnDriver"] = "Driver", ["DialoguesDriversColumnTripId"] = "TripId", ["DialoguesDriversColumnAcct"] = "AccountId",
            ["DialoguesDriversColumnCompanyName"] = "BillingCompanyName", ["DialoguesDriversColumnAcctNotes"] = "BillingNotes",
            ["DialoguesDriversColumnCZ"] = "CurrentZone", ["DialoguesDriversColumnPickup"] = "PickupCompanyName",
            ["DialoguesDriversColumnPickupSuite"] = "PickupAddressSuite", ["DialoguesDriversColumnPickupStreet"] = "PickupAddressAddressLine1",
            ["DialoguesDriversColumnPickupCity"] = "PickupAddressCity", ["DialoguesDriversColumnPickupProvState"] = "PickupAddressRegion",
            ["DialoguesDriversColumnPickupCountry"] = "PickupAddressCountry", ["DialoguesDriversColumnPickupPostalZip"] = "PickupAddressPostalCode",
            ["DialoguesDriversColumnPickupAddressNotes"] = "PickupAddressNotes", ["DialoguesDriversColumnPickupNotes"] = "PickupNotes",
            ["DialoguesDriversColumnPZ"] = "PickupZone", ["DialoguesDriversColumnDelivery"] = "DeliveryCompanyName",
            ["DialoguesDriversColumnDeliverySuite"] = "DeliveryAddressSuite", ["DialoguesDriversColumnDeliveryStreet"] = "DeliveryAddressAddressLine1",
            ["DialoguesDriversColumnDeliveryCity"] = "DeliveryAddressCity", ["DialoguesDriversColumnDeliveryProvState"] = "DeliveryAddressRegion",
            ["DialoguesDriversColumnDeliveryCountry"] = "DeliveryAddressCountry", ["DialoguesDriversColumnDeliveryPostalZip"] = "DeliveryAddressPostalCode",
            ["DialoguesDriversColumnDeliveryAddressNotes"] = "DeliveryAddressNotes", ["DialoguesDriversColumnDeliveryNotes"] = "DeliveryNotes",
            ["DialoguesDriversColumnDZ"] = "DeliveryZone", ["DialoguesDriversColumnServ"] = "ServiceLevel", ["DialoguesDriversColumnPkg"] = "PackageType",
            ["DialoguesDriversColumnCall"] = "CallTime", ["DialoguesDriversColumnReady"] = "ReadyTime", ["DialoguesDriversColumnDue"] = "DueTime",
            ["DialoguesDriversColumnPcs"] = "PiecesAsString", ["DialoguesDriversColumnWt"] = "WeightAsString", ["DialoguesDriversColumnBoard"] = "Board"
        };

        /// <summary>
        /// The created columns by key, so visibility can be reapplied after the chooser changes.
        /// </summary>
        private readonly Dictionary<string, DataGridColumn> Columns = new Dictionary<string, DataGridColumn>();

        public DriversBoard()
        {
            // Must run first, because the DataContext and the named controls used below only exist
            // after it.
            InitializeComponent();
            Model = (DriversBoardViewModel)DataContext;
            Model.SetView(this);

            foreach (var Key in Model.GetAllDriversColumnsInOrder())
            {
                var Header = FindStringResource(Key);
                // Every key the model returns must be in ColumnPaths, or the indexer throws
                // KeyNotFoundException.
                var Path = ColumnPaths[Key];
                DataGridColumn Column;

                // Ready and due times are coloured by their service level condition.
                if (Path == "ReadyTime" || Path == "DueTime")
                {
                    // The cell's colours and tooltip come from the matching condition object on
                    // the trip.
                    var Condition = Path == "ReadyTime" ? "ReadyTimeCondition" : "DueTimeCondition";
                    var Cell = new FrameworkElementFactory(typeof(TextBlock));
                    // The "g" format shows the general date with short time.
                    Cell.SetBinding(TextBlock.TextProperty, new Binding(Path) { StringFormat = "g" });
                    Cell.SetBinding(TextBlock.BackgroundProperty, new Binding(Condition + ".Background"));
                    Cell.SetBinding(TextBlock.ForegroundProperty, new Binding(Condition + ".Foreground"));
                    Cell.SetBinding(FrameworkElement.ToolTipProperty, new Binding(Condition + ".Text"));
                    // A template column is used so each cell can carry its own background,
                    // foreground and tooltip bindings.
                    Column = new DataGridTemplateColumn { CellTemplate = new DataTemplate { VisualTree = Cell } };
                }
                else
                    Column = new DataGridTextColumn { Binding = new Binding(Path) { StringFormat = Path == "CallTime" ? "g" : null } };

                Column.Header = Header;
                // Sorting uses the underlying property, not its text form: "PiecesAsString" sorts
                // by "Pieces".
                Column.SortMemberPath = Path.Replace("AsString", "");
                Column.Visibility = Model.MapColumnToColumnVisibility(Key);
                Columns.Add(Key, Column);
                DgTrips.Columns.Add(Column);

                // The Tag keeps the column key, which MiColumn_Click reads back to know which
                // columns are chosen.
                var Item = new MenuItem { Header = Header, IsCheckable = true, IsChecked = Column.Visibility == Visibility.Visible, Tag = Key };
                Item.Click += MiColumn_Click;
                CmColumns.Items.Add(Item);
            }

            // Only columns that map to a trip field can be filtered (an empty mapping means not
            // filterable); each entry pairs the key with its shown header.
            CbFilterColumn.ItemsSource = Model.GetAllDriversColumnsInOrder().Where(K => Model.MapColumnToTripField(K) != "")
                                              .Select(K => new KeyValuePair<string, string>(K, FindStringResource(K))).ToList();

            // Started only after the columns exist; Dispose stops it again.
            Model.StartUpdateConditions();
        }

        /// <summary>
        /// Falls back to the key itself when there is no application or no string resource by that
        /// name.
        /// </summary>
        private static string FindStringResource(string key) => Application.Current?.TryFindResource(key) as string ?? key;

        public void Dispose()
        {
            // The condition updates are stopped before the model is disposed.
            Model.StopUpdateConditions();
            Model.Dispose();
        }

        private void ApplyColumnVisibility()
        {
            foreach (var Pair in Columns) Pair.Value.Visibility = Model.MapColumnToColumnVisibility(Pair.Key);
        }

        private void BtnColumns_Click(object sender, RoutedEventArgs e)
        {
            CmColumns.PlacementTarget = BtnColumns;
            CmColumns.IsOpen = true;
        }

        private void MiColumn_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilds the full list of checked columns on each click, not only the one clicked,
            // and saves that whole list.
            var Chosen = CmColumns.Items.OfType<MenuItem>().Where(M => M.IsChecked).Select(M => (string)M.Tag).ToList();
            Model.SaveDriversColumns(Chosen);
            ApplyColumnVisibility();
        }

        private void CbFilterColumn_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Prefills the editor from the column's saved filter. A condition not in the list
            // leaves SelectedIndex at -1, so the first condition is chosen. A column with no
            // filter starts as active.
            if (CbFilterColumn.SelectedItem is KeyValuePair<string, string> Column)
            {
                CbFilterCondition.ItemsSource = Model.MapColumnToConditions(Column.Key);
                var Existing = Model.LookUpFilter(Column.Key);
                CbFilterCondition.SelectedItem = Existing?.condition;
                if (CbFilterCondition.SelectedIndex < 0) CbFilterCondition.SelectedIndex = 0;
                TbFilterValue.Text = Existing?.value ?? "";
                CbFilterActive.IsChecked = Existing?.active ?? true;
            }
        }

        /// <summary>
        /// The board keeps one filter per column: the chosen column's filter is replaced and the
        /// others are saved again as they are.
        /// </summary>
        private void BtnApplyFilter_Click(object sender, RoutedEventArgs e)
        {
            if (CbFilterColumn.SelectedItem is KeyValuePair<string, string> Column && CbFilterCondition.SelectedItem is string Condition)
            {
                // For example, with filters on Driver and CZ, applying a filter on CZ keeps Driver
                // unchanged and replaces CZ; columns without a filter return null and are dropped.
                var Filters = Model.GetAllDriversColumnsInOrder().Where(K => K != Column.Key).Select(Model.LookUpFilter).Where(F => F != null).ToList();
                Filters.Add(new DriversBoardViewModel.DriversBoardFilter { columnName = Column.Key, condition = Condition, value = TbFilterValue.Text, active = CbFilterActive.IsChecked == true });
                // Saving returns the filtered trip list, which replaces the model's trips.
                Model.Trips = Model.SaveDriversFilters(Filters);
            }
        }

        private void BtnExpandAll_Click(object sender, RoutedEventArgs e) => Model.SetAllDriversVisibility(true);

        private void BtnCollapseAll_Click(object sender, RoutedEventArgs e) => Model.SetAllDriversVisibility(false);

        private void BtnExpand_Click(object sender, RoutedEventArgs e)
        {
            // Expand and collapse buttons sit on driver header rows, whose DataContext is the
            // header trip that names the driver.
            if ((sender as FrameworkElement)?.DataContext is DetailedTrip Header) Model.ShowHideDriversTrips(Header.DriverAndName, true);
        }

        private void BtnCollapse_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is DetailedTrip Header) Model.ShowHideDriversTrips(Header.DriverAndName, false);
        }

        /// <summary>
        /// Sorting is done by the model, which keeps the driver grouping; clicking the sorted
        /// column again reverses it.
        /// </summary>
        private void DgTrips_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Marking the event handled stops the grid's own sort, which would break up the driver
            // groups.
            e.Handled = true;
            // Only a second click on a column already sorted up turns it down; any other click
            // sorts up. For TripId: first click up, second down, third up.
            var Direction = Model.SortColumn == e.Column.SortMemberPath && Model.SortDirection == Model.SORT_DIRECTION_UP ? Model.SORT_DIRECTION_DOWN : Model.SORT_DIRECTION_UP;
            Model.SetWindowSort(e.Column.SortMemberPath, Direction);
        }

        private void DgTrips_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Header rows are dropped so only real trips can be dispatched or have their status
            // changed.
            Model.SelectedTrips = DgTrips.SelectedItems.OfType<DetailedTrip>().Where(T => !T.IsDriverHeader).Cast<DisplayTrip>().ToList();
        }

        private void OpenSelectedTrip()
        {
            // Opens the trip entry program only for a single selected trip, never a header row.
            if (DgTrips.SelectedItem is DetailedTrip Trip && !Trip.IsDriverHeader)
                Globals.RunProgram(Globals.TRIP_ENTRY, Trip);
        }

        private void DgTrips_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e) => OpenSelectedTrip();

        private void MiOpen_Click(object sender, RoutedEventArgs e) => OpenSelectedTrip();

        /// <summary>
        /// Async void handlers, as event handlers must be; the model removes the trips once their
        /// status is set.
        /// </summary>
        private async void MiPickedUp_Click(object sender, RoutedEventArgs e) => await Model.UpdateStatusAndRemove(STATUS.PICKED_UP);

        private async void MiDelivered_Click(object sender, RoutedEventArgs e) => await Model.UpdateStatusAndRemove(STATUS.DELIVERED);
    }
}

/*
 * Code-behind for a WPF page that shows trips in a DataGrid backed by its PricingPostingModel data
 * context. It lets the operator filter, load, reprice, post or delete trips and choose which
 * columns appear. The constructor merges default column orders into the model's current ones,
 * loads remote settings, sets each column's DisplayIndex from the merged map, hides columns the
 * saved settings leave out, and finally builds the settings tab's checkbox list. Page and model
 * share the column-order and visibility dictionaries and PricingSettings; the page hands itself to
 * the model through SetView and exposes public methods for the wait cursor, selecting trips and
 * applying columns. A small extension class maps the display trip status enum onto the protocol
 * status enum.
 */
using Microsoft.Win32;
using Protocol.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Management.Instrumentation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ViewModels.Trips.Boards.Common;
using EvveRen.Utils;
using System.Linq;
using System.Windows.Input;
using ViewModels.Trips.TripEntry;
using EvveRen.TabControl;
using Utils.Windows;

namespace ViewModels.Trips.PricingPosting
{
    //
    // Lists the trips waiting for pricing to be posted, allows filtering, and posts or deletes
    // the selected trips.
    //
    public partial class PricingPosting : Page
    {
        /// <summary>
        /// Assigned in the constructor from DataContext; the selection and reorder handlers fetch
        /// it again if it is still null, so they also work if raised before the constructor assigns
        /// it.
        /// </summary>
        private PricingPostingModel Model;
        /// <summary>
        /// One checkbox per selectable column, filled by PopulateSettingsColumnList in
        /// GetAllColumnsInOrder order and named with the column's resource key. Other methods find
        /// boxes by Name, and BtnSaveColumns pairs them with that list by position, so the order
        /// must stay the same.
        /// </summary>
        private readonly List<System.Windows.Controls.CheckBox> CbColumns = new List<System.Windows.Controls.CheckBox>();

        public PricingPosting()
        {
            // Must run first: it builds the XAML elements used below, and the cast that follows
            // throws InvalidCastException if the DataContext is any other type.
            this.InitializeComponent();
            Model = (PricingPostingModel)this.DataContext;
            // Gives the model a reference to this page.
            Model.SetView(this);

            // Create column order dictionary with incoming settings overriding the program settings
            foreach (string key in Model.DictOrigColumnOrders.Keys)
            {
                // Only keys missing from DictColumnOrders are added, so an order already present
                // wins over the default; e.g. defaults {A:0, B:1} and current {B:5} give {B:5,
                // A:0}.
                if (!Model.DictColumnOrders.ContainsKey(key)) Model.DictColumnOrders.Add(key, Model.DictOrigColumnOrders[key]);
            }

            // Get the settings from Azure (assumes the user has changed columns at one time or another)
            if (!Model.GetRemoteSettings())
            {
                // If no Azure settings, make all columns visible and activecolumns again
                Logging.WriteLogLine("No remote settings for " + Globals.DataContext.MainDataContext.UserName);
                // Clearing the flag means the next BtnSaveColumns does not copy
                // DictOrigColumnOrders back over the current orders.
                Model.ResetColumnOrders = false;

                // Make sure to show all boxes again
                foreach (System.Windows.Controls.CheckBox cb in CbColumns) cb.IsChecked = true;
            }
            else
            {
                // Set the check boxes according to settings
                if (Model.PricingSettings != null)
                {
                    foreach (System.Windows.Controls.CheckBox cb in CbColumns)
                    {
                        // A box is unchecked when its Name, a column resource key, is absent from
                        // the saved column list; boxes that are listed keep their state.
                        if ( !Model.PricingSettings.Columns.Columns.Contains(cb.Name))
                        {
                            Logging.WriteLogLine("DEBUG Setting CheckBox " + cb.Name + ".IsChecked = false");
                            cb.IsChecked = false;
                        }
                    }
                }
            }

            foreach (System.Windows.Controls.DataGridColumn column in DataGrid.Columns)
            {
                // Headers are cast to string, so a non-string header would throw
                // InvalidCastException; null headers are skipped.
                string header = (string)column.Header;
                if (header != null)
                {
                    Logging.WriteLogLine(string.Format("Setting DisplayIndex for {0} to {1}", header, Model.DictColumnOrders[header]));
                    // Every non-null header text must be a key of DictColumnOrders, or the indexer
                    // throws KeyNotFoundException; setting DisplayIndex also shifts the other
                    // columns to make room.
                    column.DisplayIndex = Model.DictColumnOrders[header];
                }
            }

            // Hides the columns that the saved settings leave out.
            ApplyActiveColumns();

            // Builds the settings checkboxes last, from the model's visibility map.
            PopulateSettingsColumnList();
        }

        /// <summary>
        /// TryFindResource returns null for an unknown key, so callers may get null; a resource
        /// that is not a string makes the cast throw.
        /// </summary>
        private static string FindStringResource(string name)
        {
            return (string)System.Windows.Application.Current.TryFindResource(name);
        }

        // TextBox events
        //
        private void TextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if ( Model != null)
            {
                if (e.Key == Key.Escape)
                {
                    // Escape clears both the box and the model's ad hoc filter before refiltering,
                    // so the model does not keep the old text.
                    if (sender is System.Windows.Controls.TextBox textBox)
                    {
                        textBox.Text = string.Empty;
                        Model.TripAdhocFilter = string.Empty;
                        Model.Execute_Filter();
                    }
                }
            }
        }

        // If the operator enters text into the filter box, kick of adhoc filter tests
        private void TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (Model != null)
            {
                // Only refilters; the text is not copied into the model here.
                if (sender is System.Windows.Controls.TextBox textBox)
                    Model.Execute_Filter();
            }
        }

        // Store selected items in the Model SelectedTrips collection
        private void DataGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (Model == null) Model = (PricingPostingModel)this.DataContext;
            // SelectedTrips is rebuilt only when at least one row is selected; when the selection
            // becomes empty the collection keeps its last contents.
            if (DataGrid.SelectedItems?.Count > 0)
            {
                Model.SelectedTrips.Clear();
                foreach (DisplayTrip trip in DataGrid.SelectedItems) Model.SelectedTrips.Add(trip);
            }
        }

        // Opens a new Shipment Entry tab with the double clicked trip
        private void DataGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Works from the grid's SelectedItem and ignores sender and e, which is why the menu
            // handler can pass null for both.
            if (DataGrid.SelectedItem is DisplayTrip displayTrip)
            {
                Logging.WriteLogLine("Selected trip: " + displayTrip.TripId);
                Logging.WriteLogLine("Opening new Shipment Entry tab");
                // Starts the Shipment Entry program with this trip as its argument.
                Globals.RunNewProgram("Shipment Entry", displayTrip);
            }
        }

        // Handle the menu selection, just forwards to the handler
        //
        private void MiOpenInShipmentEntry_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Reuses the double-click path, so the menu acts on the currently selected trip.
            DataGrid_MouseDoubleClick(null, null);
        }

        // Ignore
        private void MenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        // Triggered by the invisible ToggleButton toggle event
        private void ToggleButton_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.Primitives.ToggleButton oToggleButton)
            {
                // Walks up the visual tree from the button to the grid that contains it.
                if (TreeHelper.FindParent<System.Windows.Controls.DataGrid>(oToggleButton) is System.Windows.Controls.DataGrid oDataGrid)
                {
                    // Acts on the grid's selected row, not necessarily the row holding the button;
                    // -1 means nothing is selected and nothing happens.
                    int iRowIndex = oDataGrid.SelectedIndex;
                    if (iRowIndex >= 0)
                    {
                        DisplayTrip displayTrip = (DisplayTrip)oDataGrid.SelectedItem;
                        displayTrip.DetailsVisible = true;
                        // Scrolls only when GetRow yields a DataGridRow, so the expanded details
                        // come into view.
                        if (oDataGrid.GetRow(iRowIndex) is System.Windows.Controls.DataGridRow row) oDataGrid.ScrollIntoView(row);
                    }
                }
            }
        }

        // Triggered by the invisible ToggleButton toggle event
        private void ToggleButton_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.Primitives.ToggleButton oToggleButton)
            {
                if (TreeHelper.FindParent<System.Windows.Controls.DataGrid>(oToggleButton) is System.Windows.Controls.DataGrid oDataGrid)
                {
                    // Collapses the details of the selected trip, if any.
                    if (oDataGrid.SelectedItem is DisplayTrip displayTrip) displayTrip.DetailsVisible = false;
                }
            }
        }

        // Post Calculation and Pricing Results onto trip
        private void BtnPost_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string title = FindStringResource("PricingPostingPostTitle");
            if (DataGrid.SelectedItems.Count > 0)
            {
                string message = FindStringResource("PricingPostingPostMessage");
                // The count of selected rows replaces the "@1" marker, e.g. 3 rows gives 3 in the
                // text, and the second resource follows on a new line; both resource keys must
                // exist, since Replace is called on the first.
                message = message.Replace("@1", DataGrid.SelectedItems.Count.ToString()) + "\n" + FindStringResource("PricingPostingPostMessage1");

                MessageBoxResult result = MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    // Copies the selection into a fixed list so that posting and the tab check
                    // below work on the same trips even if the grid's selection changes meanwhile.
                    List<DisplayTrip> selectedTrips = new List<DisplayTrip>();
                    foreach (DisplayTrip trip in DataGrid.SelectedItems) selectedTrips.Add(trip);
                    // With no model nothing is posted, but the open-tab check below still runs.
                    Model?.Execute_Post(selectedTrips);

                    // Now see if any posted trips are open in Shipment Entry tabs
                    // If they are this screws up the calc and posted trip updates
                    // So close the tab and notify the operator
                    foreach (DisplayTrip trip in selectedTrips)
                    {
                        // Each posted trip id is checked separately against all open tabs.
                        CheckForTripInOpenShipmentTabs(trip.TripId);
                    }
                }
            }
            else
            {
                string nonSelectionMessage = FindStringResource("PricingPostingPostNonSelectedMessage");
                MessageBox.Show(nonSelectionMessage, title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Finds Shipment Entry tabs showing the given trip and closes them.
        /// </summary>
        private void CheckForTripInOpenShipmentTabs(string tripId)
        {
            Logging.WriteLogLine("Looking for " + tripId + " in any open Shipment tabs");
            // Dump any Shipment Entry pages with this trip id
            List<PageTabItem> shipmentTabsToRemove = new List<PageTabItem>();

            // The open program tabs come from the shared main data context.
            ObservableCollection<PageTabItem> pageTabItems = Globals.DataContext.MainDataContext.ProgramTabItems;
            TripEntryModel tripEntryModel;
            foreach (PageTabItem pageTabItem in pageTabItems)
            {
                // A tab qualifies only when its content is a TripEntry page whose DataContext is a
                // TripEntryModel; the id test is an exact, case-sensitive string comparison.
                if (pageTabItem.Content is TripEntry.TripEntry && (tripEntryModel = pageTabItem.Content.DataContext as TripEntryModel) != null)
                {
                    if (tripEntryModel.TripId == tripId)
                        shipmentTabsToRemove.Add(pageTabItem);
                }
            }
            if ( shipmentTabsToRemove.Count > 0)
            {
                // Matches are gathered first and closed afterwards, so the foreach over
                // ProgramTabItems has finished before any Close call can alter that collection.
                foreach (PageTabItem pageTabItem in shipmentTabsToRemove)
                {
                    if (pageTabItem.Content is TripEntry.TripEntry shipment) shipment.Close();
                }
            }
        }

        // Load the verified trips
        private void BtnLoad_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Does nothing when the model is null.
            Model?.Execute_Load();
        }

        // Reprice the loaded trips
        private void BtnCalcUpdate_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Does nothing when the model is null.
            Model?.Execute_CalcUpdate();
        }

        // Delete the selected trips
        //
        private void BtnDelete_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string title = FindStringResource("PricingPostingDeleteTitle");
            if (DataGrid.SelectedItems.Count > 0)
            {
                string message = FindStringResource("PricingPostingDeleteMessage");
                // Same message building as posting: the selected count replaces "@1" and a second
                // resource line is appended.
                message = message.Replace("@1", DataGrid.SelectedItems.Count.ToString()) + "\n" + FindStringResource("PricingPostingDeleteMessage1");

                MessageBoxResult result = MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    List<DisplayTrip> selectedTrips = new List<DisplayTrip>();
                    // Unlike posting, deleting does not look for the trips in open Shipment Entry
                    // tabs.
                    foreach (DisplayTrip trip in DataGrid.SelectedItems) selectedTrips.Add(trip);
                    Model?.Execute_Delete(selectedTrips);
                }
            }
            else
            {
                // The empty-selection warning uses the posting resource, shown under the delete
                // title.
                string nonSelectionMessage = FindStringResource("PricingPostingPostNonSelectedMessage");
                MessageBox.Show(nonSelectionMessage, title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public void SetWaitCursor()
        {
            // Mouse.OverrideCursor applies to the whole application until ClearWaitCursor sets it
            // back to null, so calls must be paired.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
        }

        public void ClearWaitCursor()
        {
            Mouse.OverrideCursor = null;
        }

       /// <summary>
       /// Adds the given trips to the current selection without clearing it first; null or empty
       /// lists are ignored, and each trip must be an item of the grid.
       /// </summary>
       public void SelectTrips(List<DisplayTrip> trips)
        {
            if ( trips != null && trips.Count > 0 )
            {
                foreach (DisplayTrip trip in trips) DataGrid.SelectedItems.Add(trip);
            }
        }

        // Record changes to columns after a reorder event
        //
        private void DataGrid_ColumnReordered(object sender, System.Windows.Controls.DataGridColumnEventArgs e)
        {
            // Records each column's current DisplayIndex under its header text and then saves the
            // orders.
            if (Model == null) Model = (PricingPostingModel)this.DataContext;

            SortedDictionary<int, string> dictionary = new SortedDictionary<int, string>();
            List<string> columns = new List<string>();
            for (int i = 0; i < DataGrid.Columns.Count; i++)
            {
                System.Windows.Controls.DataGridColumn column = DataGrid.Columns[i];
                // Columns with null headers or headers unknown to DictColumnOrders are left out.
                if (column.Header != null && Model.DictColumnOrders.ContainsKey((string)column.Header))
                {
                    Model.DictColumnOrders[(string)column.Header] = column.DisplayIndex;
                }
            }
            Model.SaveColumnOrders(true);
        }

        // Brings up the settings tab
        //
        private void BtnSettings_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Before showing the settings tab, each visibility key absent from the saved columns
            // is set to Hidden and its checkbox unchecked; keys that are listed are left as they
            // are.
            if (Model != null && Model.PricingSettings != null)
            {
                List<string> colsToSetVisible = new List<string>();

                // Take the columns as they currently stand in the model and set the CheckBoxes
                // accordingly
                foreach (string key in Model.DictionaryColumnVisibility.Keys)
                {
                    if (!Model.PricingSettings.Columns.Columns.Contains(key))
                    {
                        Logging.WriteLogLine("DEBUG Setting column " + key + " to Hidden");
                        colsToSetVisible.Add(key);
                    }
                }

                if (colsToSetVisible.Count > 0)
                {
                    foreach (string col in colsToSetVisible)
                    {
                        Model.DictionaryColumnVisibility[col] = System.Windows.Visibility.Hidden;
                        
                        // Boxes are found by Name; a key with no box only changes the visibility
                        // map.
                        System.Windows.Controls.CheckBox colcb = CbColumns.Where(c => c.Name == col).FirstOrDefault();
                        if (colcb != null)
                        {
                            colcb.IsChecked = false;
                        }
                    }
                }
            }

            // Shows both tab headers and switches to the settings tab.
            tabItemPricingPosting.Visibility = Visibility.Visible;
            tabItemSettings.Visibility = System.Windows.Visibility.Visible;
            tabItemSettings.IsSelected = true;
            tabItemSettings.Focus();
        }

        // Return to the search list tab
        //
        private void BtnCloseSettings_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Collapses both tab headers and selects the list tab again.
            tabItemPricingPosting.Visibility = System.Windows.Visibility.Collapsed;
            tabItemSettings.Visibility = System.Windows.Visibility.Collapsed;
            tabItemPricingPosting.IsSelected = true;
            tabItemPricingPosting.Focus();
        }

        // Runs through all checkbox items and checks each one
        //
        private void BtnSelectAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only changes the boxes; nothing is saved until BtnSaveColumns runs.
            foreach (System.Windows.Controls.CheckBox cb in CbColumns) cb.IsChecked = true;
        }

        // Runs through all checkbox items and unchecks each one
        //
        private void BtnSelectNone_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only changes the boxes; nothing is saved until BtnSaveColumns runs.
            foreach (System.Windows.Controls.CheckBox cb in CbColumns) cb.IsChecked = false;
        }

        // Configure the settings panel to list all columns in the DataGrid
        //
        private void PopulateSettingsColumnList()
        {
            // Clearing the boxes, rows and children first lets this run again after saving without
            // duplicating rows.
            CbColumns.Clear();
            gridColumns.RowDefinitions.Clear();
            gridColumns.Children.Clear();
            // A null model or a null or empty column list leaves the settings grid empty.
            List<string> columnsInOrder = Model?.GetAllColumnsInOrder();
            if (columnsInOrder != null && columnsInOrder.Count > 0 && Model != null)
            {
                Thickness margin = new Thickness(50, 0, 0, 3);

                // Row 0 is auto-sized and holds the bold heading label.
                gridColumns.RowDefinitions.Add(new RowDefinition());
                gridColumns.RowDefinitions[0].Height = GridLength.Auto;

                System.Windows.Controls.Label label = new System.Windows.Controls.Label()
                {
                    FontWeight = FontWeights.Bold,
                    Content = FindStringResource("SearchTripsSettingsLabelVisible"),
                };
                gridColumns.Children.Add(label);
                System.Windows.Controls.Grid.SetColumn(label, 0);
                System.Windows.Controls.Grid.SetRow(label, 0);

                // Stripes alternate by row: row 1 is gray, row 2 white, row 3 gray, so odd rows
                // are gray and even rows white.
                int row = 1;
                SolidColorBrush grayBrush = System.Windows.Media.Brushes.LightGray;
                SolidColorBrush whiteBrush = System.Windows.Media.Brushes.White;
                SolidColorBrush stripedBackground = grayBrush;

                foreach (string displayName in columnsInOrder)
                {
                    gridColumns.RowDefinitions.Add(new RowDefinition());

                    System.Windows.Controls.StackPanel panel = new System.Windows.Controls.StackPanel()
                    {
                        Orientation = System.Windows.Controls.Orientation.Vertical,
                        Background = stripedBackground
                    };
                    gridColumns.Children.Add(panel);
                    System.Windows.Controls.Grid.SetColumn(panel, 0);
                    System.Windows.Controls.Grid.SetColumnSpan(panel, 3);
                    System.Windows.Controls.Grid.SetRow(panel, row);

                    // The checkbox shows the localized text for the key; an unknown key gives null
                    // content.
                    string s = FindStringResource(displayName);

                    // The key becomes the checkbox Name, which WPF requires to be a valid
                    // identifier, or setting it throws ArgumentException.
                    System.Windows.Controls.CheckBox cb = new System.Windows.Controls.CheckBox()
                    {
                        Name = displayName,
                        Content = s,
                        Margin = margin,
                        IsChecked = false
                    };
                    panel.Children.Add(cb);
                    // Checked only when the visibility map has the key and it is Visible; a
                    // missing, Hidden or Collapsed entry leaves the box unchecked.
                    if (Model.DictionaryColumnVisibility.ContainsKey(displayName) && Model.DictionaryColumnVisibility[displayName] == Visibility.Visible)
                        cb.IsChecked = true;
                    CbColumns.Add(cb);

                    row++;
                    stripedBackground = row % 2 == 0 ? whiteBrush : grayBrush;
                }
            }
        }

        // Saves columns selected for display and applies their visibility
        //
        public void BtnSaveColumns_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Collects the checked columns, restores default orders if requested, saves the
            // selection through the model, then applies visibility to the grid and rebuilds the
            // settings list.
            if (Model != null)
            {
                List<string> colNames = Model.GetAllColumnsInOrder();
                List<string> checkedCols = new List<string>();
                int r = 0;

                // A null sender means a call from code rather than the button; the boxes are then
                // first set from the saved columns, and every visibility key needs a matching box.
                if ( sender == null && Model.PricingSettings != null)
                {
                    foreach (string col in Model.DictionaryColumnVisibility.Keys)
                    {
                        System.Windows.Controls.CheckBox cb = CbColumns.Where(c => c.Name == col).FirstOrDefault();
                        cb.IsChecked = Model.PricingSettings.Columns.Columns.Contains(col);
                    }
                }

                // Boxes and names are paired by position. With names [A, B, C] and boxes checked,
                // unchecked, checked, checkedCols becomes [A, C]; the bound on r ignores any extra
                // boxes.
                foreach (System.Windows.Controls.CheckBox cb in CbColumns)
                {
                    if (cb.IsChecked.GetValueOrDefault() && r < colNames.Count)
                        checkedCols.Add(colNames[r]);
                    r++;
                }

                // Handle resetting the column order before saving them again
                if (Model.ResetColumnOrders)
                {
                    // Every default order is copied back before saving, then the flag is cleared
                    // so the reset happens once.
                    foreach (string key in Model.DictOrigColumnOrders.Keys)
                    {
                        Model.DictColumnOrders[key] = Model.DictOrigColumnOrders[key];
                    }
                    Model.SaveColumnOrders(false);
                    Model.ResetColumnOrders = false;
                }

                // Save to Model and Azure
                Model.SaveSearchColumns(checkedCols);

                // Set column visibility
                foreach (DataGridColumn column in DataGrid.Columns)
                {
                    // Columns are matched by comparing header text with each name's localized
                    // resource; a column with no match keeps its current visibility.
                    foreach (string colName in colNames)
                    {
                        string s = FindStringResource(colName);
                        if (s != null && column.Header != null && column.Header.ToString() == s)
                        {
                            // Each matched name needs an entry in DictionaryColumnVisibility, or
                            // the indexer throws KeyNotFoundException.
                            column.Visibility = Model.DictionaryColumnVisibility[colName];
                            break;
                        }
                    }
                }

                // Rebuilds the boxes from the updated visibility map and returns to the first tab.
                PopulateSettingsColumnList();
                tabControl.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Hides the grid columns whose keys are absent from the saved settings and syncs each
        /// checkbox to the visibility map. For keys {A, B} with only A saved, B's column is hidden
        /// and every other column is made visible. If every key is saved, the columns are left
        /// untouched.
        /// </summary>
        public void ApplyActiveColumns()
        {
            if (Model != null && Model.PricingSettings != null)
            {
                List<string> keysToSkip = new List<string>();
                foreach (string key in Model.DictionaryColumnVisibility.Keys)
                {
                    if ( !Model.PricingSettings.Columns.Columns.Contains(key))
                    {
                        keysToSkip.Add(key);
                    }
                    System.Windows.Controls.CheckBox cb = CbColumns.Where(c => c.Name == key).FirstOrDefault();
                    if (cb != null)
                    {
                        // Boxes follow the visibility map, not the saved list, so Collapsed counts
                        // as checked and only Hidden unchecks.
                        cb.IsChecked = (Model.DictionaryColumnVisibility[key] != System.Windows.Visibility.Hidden) ? true : false;
                    }
                }

                if ( keysToSkip.Count > 0)
                {
                    foreach (DataGridColumn column in DataGrid.Columns)
                    {
                        // Each column is made visible first, so a column hidden earlier comes back
                        // unless it still matches a skipped key.
                        column.Visibility = Visibility.Visible;
                        string header = (string)column.Header;

                        foreach (string keyToSkip in keysToSkip)
                        {
                            string resource = FindStringResource(keyToSkip);
                            // Matching compares header text with the localized resource of the
                            // skipped key; a null header never matches.
                            if (header != null && header == resource)
                            {
                                Logging.WriteLogLine("Hiding column: " + header);
                                column.Visibility = Visibility.Hidden;
                                break;
                            }
                        }
                    }
                }
            }
        }
    }

    public static class Extensions
    {
        /// <summary>
        /// Maps each display status to the protocol status of the same name; any value not listed
        /// maps to STATUS.UNKNOWN.
        /// </summary>
        public static Protocol.Data.STATUS ToProtocolStatus(this DisplayTrip.STATUS status)
        {
            return status switch
            {
                DisplayTrip.STATUS.NEW => STATUS.NEW,
                DisplayTrip.STATUS.ACTIVE => STATUS.ACTIVE,
                DisplayTrip.STATUS.DISPATCHED => STATUS.DISPATCHED,
                DisplayTrip.STATUS.PICKED_UP => STATUS.PICKED_UP,
                DisplayTrip.STATUS.DELIVERED => STATUS.DELIVERED,
                DisplayTrip.STATUS.VERIFIED => STATUS.VERIFIED,
                DisplayTrip.STATUS.PAID => STATUS.PAID,
                DisplayTrip.STATUS.DELETED => STATUS.DELETED,
                DisplayTrip.STATUS.INVOICED => STATUS.INVOICED,
                DisplayTrip.STATUS.POSTED => STATUS.POSTED,
                DisplayTrip.STATUS.LIMBO => STATUS.LIMBO,
                _ => STATUS.UNKNOWN,
            };
        }
    }
}

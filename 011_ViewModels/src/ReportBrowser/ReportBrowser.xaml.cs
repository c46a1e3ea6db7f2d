/*
 * Code-behind for a WPF report page that copies the state of its date pickers, group list and
 * report list into the ReportBrowserModel held in its DataContext. Handlers keep the model's From
 * and To dates, selected group names and chosen report settings in step with the controls. The Run
 * button checks the inputs and shows every missing item in one error box. If nothing is missing,
 * it calls the model's Execute_Run. Other handlers swap the page between a main menu and a
 * toolbar.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;
using Utils.Windows;

namespace ViewModels.ReportBrowser
{
    /// <summary>
    /// Interaction logic for ReportBrowser.xaml
    /// </summary>
    public partial class ReportBrowser : Page
    {
        /// <summary>
        /// The shared view model that every handler writes into; it is set once, in the
        /// constructor.
        /// </summary>
        private readonly ReportBrowserModel Model;

        //=================================================================================
        // Constructors
        //---------------------------------------------------------------------------------
        public ReportBrowser()
        {
            this.InitializeComponent();

            // The DataContext is read only after InitializeComponent has loaded the XAML. A
            // DataContext of another type makes this cast throw.
            Model = (ReportBrowserModel)this.DataContext;
            // Defaults the end date to now, so the To-date check in BtnRun_Click passes unless the
            // user clears the picker.
            dpTo.SelectedDate = DateTime.Now;
        }
        //*********************************************************************************

        //=================================================================================
        // User interface
        //---------------------------------------------------------------------------------
        private void DpFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared picker has no value and is ignored, so the model keeps the last date that
            // was picked.
            if ((sender is DatePicker picker) && picker.SelectedDate.HasValue)
                Model.SelectedFrom = picker.SelectedDate.Value;
        }
        //*********************************************************************************
        private void DpTo_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender is DatePicker picker) && picker.SelectedDate.HasValue)
                Model.SelectedTo = picker.SelectedDate.Value;
        }
        //*********************************************************************************
        private void iudExceedDays_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only the last character of the composed text is tested. A non-digit such as "-" is
            // marked handled and never reaches the control.
            if (!Char.IsDigit(e.Text, e.Text.Length-1))
            {
                e.Handled = true;
                return;
            }
            // When the current value is below 1, for example 0, it is forced to 1 and the typed
            // digit is dropped.
            if ((sender is IntegerUpDown iud) && iud.Value.HasValue &&
                (iud.Value.Value < 1))
            {
                iud.Value = 1;
                e.Handled = true;
            }
        }
        //*********************************************************************************
        private void BtnSelectNone_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the selection raises the list's SelectionChanged event whenever something
            // was selected.
            lbGroups.UnselectAll();
        }
        //*********************************************************************************
        //---------------------------------------------------------------------------------
        private void LbReports_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click with no ReportSettings item selected leaves the model's previous
            // choice in place.
            if (lbReports.SelectedItem is ReportSettings reportSettings)
                Model.SelectedReportSettings = reportSettings;
        }
        //*********************************************************************************
        private void LbGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The model's list is rebuilt from scratch on each change instead of patching added
            // and removed items. The foreach cast requires every group item to be a string.
            Model.SelectedGroupNames.Clear();
            foreach (string item in lbGroups.SelectedItems)
            {
                Logging.WriteLogLine("Selected group: " + item);
                Model.SelectedGroupNames.Add(item);
            }
        }
        //*********************************************************************************
        //---------------------------------------------------------------------------------
        private void BtnRun_Click(object sender, RoutedEventArgs e)
        {
            List<string> validation = new List<string>();

            // The From date is required only while its picker is visible.
            if (!dpFrom.SelectedDate.HasValue && dpFrom.IsVisible)
                validation.Add(
                    (string)Application.Current.TryFindResource(
                        "ReportBrowserReportsErrorsFromDate"));

            // The To date is required whether or not its picker is visible.
            if (!dpTo.SelectedDate.HasValue)
                validation.Add(
                    (string)Application.Current.TryFindResource(
                        "ReportBrowserReportsErrorsToDate"));

            // Groups must be chosen only when rbSelect is checked.
            if (rbSelect.IsChecked == true && lbGroups.SelectedItems.Count == 0)
                validation.Add(
                    (string)Application.Current.TryFindResource(
                        "ReportBrowserReportsErrorsGroups"));

            if (validation.Count > 0)
            {
                string text = (string)Application.Current.TryFindResource(
                    "ReportBrowserReportsErrorsFound");

                // Each error goes on its own tab-indented line under the header text, e.g. header,
                // then "\n\t" plus the from-date error, then "\n\t" plus the groups error.
                foreach (var item in validation)
                    text += "\n\t" + item;

                string header = (string)Application.Current.TryFindResource(
                        "ReportBrowserReportsErrorsTitle");

                Xceed.Wpf.Toolkit.MessageBox.Show(text, header, MessageBoxButton.OK, 
                    MessageBoxImage.Error);

                // Stops here so the report is never run while any input is missing.
                return;
            }

            Model.Execute_Run();
        }
        //*********************************************************************************
        //---------------------------------------------------------------------------------
        private void Toolbar_MouseDoubleClick(
            object sender, MouseButtonEventArgs e)
        {
            // The toolbar double-click and MenuItem_Click_1 both show the menu; MenuItem_Click
            // switches back to the toolbar.
            menuMain.Visibility = Visibility.Visible;
            toolbar.Visibility = Visibility.Collapsed;
        }
        //*********************************************************************************
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            menuMain.Visibility = Visibility.Collapsed;
            toolbar.Visibility = Visibility.Visible;
        }
        //*********************************************************************************
        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            menuMain.Visibility = Visibility.Visible;
            toolbar.Visibility = Visibility.Collapsed;            
        }
        //*********************************************************************************
    }
}

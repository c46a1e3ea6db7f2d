/*
 * Takes its ZoneWizardModel from the DataContext and hands the model this page. The buttons then
 * drive the model: New, Edit, Cancel and Save switch the model's IsNew and IsEdit flags and enable
 * the route panel to match. Delete asks for confirmation, then reloads the routes. Browse and
 * Import pick a CSV file and load it. Export writes one. Results are reported in a message box
 * through ShowResult.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Utils;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace ViewModels.ZoneWizard
{
    /// <summary>
    /// Interaction logic for ZoneWizard.xaml
    /// </summary>
    public partial class ZoneWizard : Page
    {
        private readonly ZoneWizardModel Model;

        public ZoneWizard()
        {
            InitializeComponent();
            // The cast throws unless InitializeComponent has already set the DataContext to a
            // ZoneWizardModel.
            Model = (ZoneWizardModel)DataContext;
            Model.SetView(this);
        }

        public void ClearWaitCursor()
        {
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// An empty or blank text shows no box at all; Ok chooses between the information and error
        /// icons.
        /// </summary>
        private static void ShowResult((bool, string) result)
        {
            var (Ok, Text) = result;
            if (Text.IsNotNullOrWhiteSpace())
                MessageBox.Show(Text, "Zone Wizard", MessageBoxButton.OK, Ok ? MessageBoxImage.Information : MessageBoxImage.Error);
        }

        private void SetEditing(bool isNew, bool isEdit)
        {
            Model.IsNew = isNew;
            Model.IsEdit = isEdit;
            // The route panel can be edited only while a route is new or being edited.
            PanelRoute.IsEnabled = isNew || isEdit;
        }

        private void CbZone_DropDownOpened(object sender, System.EventArgs e)
        {
            // ZoneNames is refilled in place when the zones load, so the list is read again here.
            CbZone.ItemsSource = null;
            CbZone.ItemsSource = Model.ZoneNames;
        }

        private void BtnNew_Click(object sender, RoutedEventArgs e)
        {
            // A save deletes the postal code of the selected route first, so a new route starts
            // with none selected.
            LvRoutes.SelectedItem = null;
            SetEditing(true, false);
            Model.RouteName = "";
            Model.ZoneName = "";
            Model.Region = "";
            Model.PostalCode = "";
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Editing starts only when a route is selected.
            if (LvRoutes.SelectedItem != null)
                SetEditing(false, true);
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            SetEditing(false, false);
            Model.WhenSelectedRouteChanges();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // On failure the editing state stays on, so the entries can be corrected, and the
            // error is shown.
            var (Ok, Error) = Model.SaveRoute();
            if (Ok)
                SetEditing(false, false);
            else
                ShowResult((false, Error));
        }

        private async void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Runs only when a DisplayRoute is selected and the user answers Yes; the route list
            // is reloaded after the delete.
            if (LvRoutes.SelectedItem is ZoneWizardModel.DisplayRoute Route
                && MessageBox.Show("Delete the postal code " + Route.PostalCode + "?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Model.DeleteRoute();
                await Model.GetRoutes();
            }
        }

        private void BtnUpdatePcodes_Click(object sender, RoutedEventArgs e)
        {
            // Both the postal code to change and its new value must be filled in, or the click
            // does nothing.
            if (Model.PcodeToModify.IsNotNullOrWhiteSpace() && Model.PcodeNewValue.IsNotNullOrWhiteSpace())
                Model.UpdatePcodes();
        }

        private void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog Dialog = new OpenFileDialog { Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*" };
            // ShowDialog returns a nullable bool, so comparing with true excludes both cancel and
            // null.
            if (Dialog.ShowDialog(Window.GetWindow(this)) == true)
            {
                Model.SelectedImportFile = Dialog.FileName;
                // The import button is enabled only once a file has been chosen.
                Model.IsImportButtonEnabled = true;
            }
        }

        private async void BtnImport_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // The import runs on the UI thread under the wait cursor. The routes are reloaded
            // whatever the result. An empty message becomes "Import finished.", and the icon still
            // follows Item1.
            var Result = Model.Execute_ImportZonesFile();
            await Model.GetRoutes();
            ClearWaitCursor();
            ShowResult((Result.Item1, Result.Item2.IsNotNullOrWhiteSpace() ? Result.Item2 : "Import finished."));
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog Dialog = new SaveFileDialog { Filter = "CSV files (*.csv)|*.csv", FileName = "Zones.csv" };
            if (Dialog.ShowDialog(Window.GetWindow(this)) == true)
                ShowResult(Model.ExportZonesFile(Dialog.FileName));
        }
    }
}

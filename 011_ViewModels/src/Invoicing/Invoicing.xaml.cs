/*
 * Code-behind for a WPF invoicing page with three tabs: invoicing one account, bulk invoicing over
 * a date range, and browsing invoices already made. The page takes its InvoicingModel from the
 * DataContext set in XAML and registers itself with it. Its handlers then copy user input from the
 * date pickers, account list and filter boxes into model properties, and call model methods that
 * reload posted trips or build invoices. The single-account and bulk date pickers copy their dates
 * to each other, so one change also updates the other range. The printer name and save folder
 * chosen on one tab reach the other tabs through Model.BulkInvoiceSaveFolder and
 * Model.BulkInvoicePrinterName, both when tabs are switched and before invoices are created.
 */
using Microsoft.Win32;
using Microsoft.Maps.MapControl.WPF;
using Newtonsoft.Json;

using Protocol.Data;

using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

using Utils;
using Utils.Windows;

using ViewModels.Reports;
using ViewModels.Reports.WebReports;
using ViewModels.Reports.WebReports.Component;
using ViewModels.Trips.Boards;
using ViewModels.Trips.Boards.Common;

namespace ViewModels.Invoicing
{
    /// <summary>
    /// Interaction logic for Invoicing.xaml
    /// </summary>
    public partial class Invoicing : Page
    {
        /// <summary>
        /// View model taken from the DataContext in the constructor; every handler below reads or
        /// writes its state.
        /// </summary>
        readonly InvoicingModel Model;

        public Invoicing()
        {
            InitializeComponent();

            // The cast needs XAML to have set DataContext to an InvoicingModel. Another type
            // throws InvalidCastException, and a null DataContext makes the next line throw
            // NullReferenceException.
            Model = (InvoicingModel)DataContext;
            Model.SetView(this);

            // All three ranges default to today. The start values keep the current time of day,
            // and the date handlers convert a picked date to start or end of day when they run.
            DpFrom.SelectedDate = DateTime.Now;
            DpTo.SelectedDate = DateTime.Now.ToEndOfDay();

            DpBulkFrom.SelectedDate = DateTime.Now;
            DpBulkTo.SelectedDate = DateTime.Now.ToEndOfDay();

            DpBrowseFrom.SelectedDate = DateTime.Now;
            DpBrowseTo.SelectedDate = DateTime.Now.ToEndOfDay();

            // The handler is also called directly, with its default null arguments, which it never
            // reads. This sets the model's posted-only flag and runs its change method during
            // construction.
            CbOnlyWithPosted.IsChecked = true;
            CbOnlyWithPosted_Checked();

            Logging.WriteLogLine($"Debug: AllCompanyNames: {Model.AllCompanyNames.Count}");

            TbFilter.Focus();
            // Set as the last step, after all the defaults above have been assigned.
            Model.Loaded = true;
        }

        /// <summary>
        /// TryFindResource returns null when no resource has this key. The cast to string throws if
        /// the resource is some other type.
        /// </summary>
        static string FindStringResource(string name)
        {
            string str = (string)Application.Current.TryFindResource(name);
            return str;
        }

        /// <summary>
        /// Mouse.OverrideCursor applies to the whole application until ClearWaitCursor sets it back
        /// to null, which restores each element's own cursor.
        /// </summary>
        public void SetWaitCursor()
        {
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void ClearWaitCursor()
        {
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Resolves the selected company to an account id and collects that account's posted trip
        /// ids. After a Yes/No confirmation it invoices them and then reloads the posted trips in
        /// the background. A blank account id skips everything except clearing the cursor.
        /// </summary>
        private async void BtnRun_Click(object sender, RoutedEventArgs e)
        {
            SetWaitCursor();

            string AccountId = Model.GetAccountIdFromFormattedCompanyName(Model.CompanyName);

            if(AccountId.IsNotNullOrWhiteSpace())
            {
                // For example, three posted trips with a matching AccountId give a list of three
                // ids, and the dialog's "@2" placeholder becomes "3".
                var Ids = Model.PostedTrips.Where(T => T.AccountId == AccountId).Select(T => T.TripId).ToList();

                if(Ids.Count > 0)
                {
                    string Caption = FindStringResource("InvoicingAccountDialogueTitle");
                    string Message = FindStringResource("InvoicingAccountDialogueMessage");
                    Message = Message.Replace("@1", AccountId);
                    Message = Message.Replace("@2", Ids.Count.ToString());
                    Message = Message + "\n" + FindStringResource("InvoicingAccountDialogueMessage1");

                    MessageBoxResult Mbr = MessageBox.Show(Message, Caption, MessageBoxButton.YesNo, MessageBoxImage.Question);

                    if(Mbr == MessageBoxResult.Yes)
                    {
                        var Trips = Model.GetTripsWithSignatures(Ids);

                        // The account tab's folder and printer are copied into the model and into
                        // the other two tabs before CreateInvoice runs, so all three tabs show the
                        // same choice afterwards.
                        Model.BulkInvoiceSaveFolder = AccountInvoiceSelections.SaveFolder;
                        Model.BulkInvoicePrinterName = AccountInvoiceSelections.PrinterName;

                        BulkInvoiceSelections.SaveFolder = AccountInvoiceSelections.SaveFolder;
                        BulkInvoiceSelections.PrinterName = AccountInvoiceSelections.PrinterName;

                        BrowseInvoiceSelections.SaveFolder = Model.BulkInvoiceSaveFolder;
                        BrowseInvoiceSelections.PrinterName = Model.BulkInvoicePrinterName;

                        await Model.CreateInvoice(AccountId, Trips, true, false);

                        // Runs on the thread pool, so every control update inside it goes through
                        // Dispatcher.Invoke. ItemsSource is cleared before the reload and set to
                        // Model.CompanyNames afterwards, which rebinds the list to the refreshed
                        // names.
                        _ = Task.Run(async () => // Don't need to return what happened
                        {
                            Dispatcher.Invoke(() => LbAccounts.ItemsSource = null);
                            await Model.GetPostedTrips();

                            Model.InvoicingSummary = string.Empty;
                            Dispatcher.Invoke(() =>
                            {
                                LblSummary.Content = string.Empty;

                                LbAccounts.ItemsSource = Model.CompanyNames;
                            });
                        });
                    }
                    else
                    {
                        Logging.WriteLogLine("Creating invoice for " + AccountId + " cancelled");
                    }
                }
                else
                {
                    Logging.WriteLogLine("No trips for account " + AccountId);

                    // Reached when the account has no posted trips in the current range; it shows
                    // a stop dialog with the account id in "@1".
                    string Caption = FindStringResource("InvoicingErrorNoTripsTitle");
                    string Message = FindStringResource("InvoicingErrorNoTripsMessage");
                    Message = Message.Replace("@1", AccountId) + "\n" + FindStringResource("InvoicingErrorNoTripsMessage1");

                    MessageBox.Show(Message, Caption, MessageBoxButton.OK, MessageBoxImage.Stop);
                }
            }

            ClearWaitCursor();
        }

        /// <summary>
        /// The optional parameters let the constructor call this without event arguments.
        /// Unchecking only clears the flag; it does not call the change method.
        /// </summary>
        private void CbOnlyWithPosted_Checked(object sender = null, RoutedEventArgs e = null)
        {
            TbFilter.Focus();

            Model.OnlyShowAccountWithPosted = true;

            Model.WhenOnlyShowAccountWithPostedChanges();
        }

        private void CbOnlyWithPosted_Unchecked(object sender, RoutedEventArgs e)
        {
            TbFilter.Focus();

            Model.OnlyShowAccountWithPosted = false;
        }

        /// <summary>
        /// Escape clears both the text and the model's ad hoc filter and re-runs filtering. Down
        /// moves focus into the account list, and LbAccounts_PreviewKeyDown sends focus back here
        /// on Up from the first row.
        /// </summary>
        private void TbFilter_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var tb = sender as TextBox;

            if(tb != null)
            {
                switch(e.Key)
                {
                    case Key.Escape:
                        tb.Text = string.Empty;
                        Model.AdhocFilter = string.Empty;
                        Model.Execute_Filter();
                        break;

                    case Key.Down:
                        LbAccounts.Focus();
                        break;
                }
            }
        }

        /// <summary>
        /// Each keystroke refilters the accounts. The text is trimmed first, so "  abc " filters as
        /// "abc".
        /// </summary>
        private void TbFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            var tb = sender as TextBox;

            if(tb != null)
            {
                Model.AdhocFilter = tb.Text.Trim();
                Model.Execute_Filter();
            }
        }

        /// <summary>
        /// The picked date becomes the start of that day and is copied to the bulk picker. The
        /// summary is refreshed, then posted trips reload on the thread pool so the UI stays
        /// responsive while the handler awaits them.
        /// </summary>
        private async void DpFrom_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            if(DpFrom.SelectedDate.HasValue)
            {
                Model.FromDate = new DateTimeOffset(DpFrom.SelectedDate.Value).StartOfDay();
                DpBulkFrom.SelectedDate = DpFrom.SelectedDate;
                LblSummary.Content = Model.UpdateSummary();

                await Task.Run(async () =>
                {
                    await Model.GetPostedTrips();
                });
            }
        }

        private async void DpTo_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            if(DpTo.SelectedDate.HasValue)
            {
                // The end of the range is pushed to the end of the picked day, so trips from
                // anywhere in that day fall inside the range.
                Model.ToDate = new DateTimeOffset(DpTo.SelectedDate.Value).EndOfDay();
                DpBulkTo.SelectedDate = DpTo.SelectedDate;
                LblSummary.Content = Model.UpdateSummary();

                await Task.Run(async () =>
                {
                    await Model.GetPostedTrips();
                });
            }
        }

        /// <summary>
        /// SelectedItem is null when ItemsSource is cleared during a reload, and the guard keeps
        /// CompanyName unchanged in that case.
        /// </summary>
        private void LbAccounts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(LbAccounts.SelectedItem != null)
            {
                Model.CompanyName = LbAccounts.SelectedItem.ToString();
                LblSummary.Content = Model.UpdateSummary();
            }
        }

        private void LbAccounts_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up on the first row returns to the filter box with its text selected, so typing
            // replaces the old filter.
            if(e.Key == Key.Up && LbAccounts.SelectedIndex == 0)
            {
                TbFilter.SelectAll();
                TbFilter.Focus();
            }
        }

        /// <summary>
        /// Copying the date back to DpFrom lets its handler update the single-account range and
        /// summary. This handler then reloads the trips for bulk invoicing.
        /// </summary>
        private async void DpBulkFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if(DpBulkFrom.SelectedDate.HasValue)
            {
                Model.BulkFromDate = new DateTimeOffset(DpBulkFrom.SelectedDate.Value).StartOfDay();
                DpFrom.SelectedDate = DpBulkFrom.SelectedDate;

                await Task.Run(async () =>
                {
                    await Model.GetPostedTripsForBulkInvoicing();
                });
            }
        }

        private async void DpBulkTo_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if(DpBulkTo.SelectedDate != null)
            {
                // Same as the bulk start picker, but the range ends at the end of the picked day.
                Model.BulkToDate = new DateTimeOffset(DpBulkTo.SelectedDate.Value).EndOfDay();
                DpTo.SelectedDate = DpBulkTo.SelectedDate;

                await Task.Run(async () =>
                {
                    await Model.GetPostedTripsForBulkInvoicing();
                });
            }
        }

        /// <summary>
        /// Asks for confirmation with the number of queued accounts, then copies the bulk tab's
        /// folder and printer to the model and the other tabs before invoicing every queued
        /// account. The finally block clears the wait cursor even if the model call throws. The
        /// cursor is set only after the dialog, so the dialog shows with the normal cursor.
        /// </summary>
        private async void BtnBulkCreate_Click(object sender, RoutedEventArgs e)
        {
            if(BtnBulkCreate.IsEnabled)
            {
                string Caption = FindStringResource("InvoicingBulkDialogueTitle");
                string Message = FindStringResource("InvoicingBulkDialogueMessage");
                Message = Message.Replace("@1", Model.AccountsToBeBulkInvoiced.Count.ToString());
                Message = Message + "\n" + FindStringResource("InvoicingBulkDialogueMessage1");

                MessageBoxResult Mbr = MessageBox.Show(Message, Caption, MessageBoxButton.YesNo, MessageBoxImage.Question);

                if(Mbr == MessageBoxResult.Yes)
                {
                    try
                    {
                        // The count is taken before invoicing, so the log and success message
                        // report the number of accounts that were queued when the user confirmed.
                        int Count = Model.AccountsToBeBulkInvoiced.Count;

                        Logging.WriteLogLine($"Invoicing {Count} accounts");

                        SetWaitCursor();

                        Model.BulkInvoiceSaveFolder = BulkInvoiceSelections.SaveFolder;
                        Model.BulkInvoicePrinterName = BulkInvoiceSelections.PrinterName;

                        AccountInvoiceSelections.SaveFolder = BulkInvoiceSelections.SaveFolder;
                        AccountInvoiceSelections.PrinterName = BulkInvoiceSelections.PrinterName;

                        BrowseInvoiceSelections.SaveFolder = BulkInvoiceSelections.SaveFolder;
                        BrowseInvoiceSelections.PrinterName = BulkInvoiceSelections.PrinterName;

                        Model.DoneBulkInvoicing = Count;
                        // The tuple holds an overall flag and two lists; on failure their counts
                        // fill "@1" and "@2" in the failure message.
                        var (Success, Messages, Errors) = await Model.CreateBulkInvoicesForPeriod();

                        if(Success)
                        {
                            Caption = FindStringResource("InvoicingBulkDialogueSuccessTitle");
                            Message = FindStringResource("InvoicingBulkDialogueSuccessMessage");
                            Message = Message.Replace("@1", Count.ToString());

                            MessageBox.Show(Message, Caption, MessageBoxButton.OK, MessageBoxImage.Exclamation);

                            // On success both lists are hidden while the model resets its billing
                            // method and clears the selected account, then shown again and
                            // redrawn.
                            LbBulkAccounts.Visibility = Visibility.Hidden;
                            LvBulkTrips.Visibility = Visibility.Hidden;

                            Model.WhenSelectedBillingMethodChanges();

                            Model.BulkSelectedAccount = string.Empty;

                            Model.WhenBulkSelectedAccountChanges();

                            LbBulkAccounts.Visibility = Visibility.Visible;
                            LvBulkTrips.Visibility = Visibility.Visible;

                            LbBulkAccounts.InvalidateVisual();
                            LvBulkTrips.InvalidateVisual();
                        }
                        else
                        {
                            Caption = FindStringResource("InvoicingBulkDialogueFailureTitle");
                            Message = FindStringResource("InvoicingBulkDialogueFailureMessage");
                            Message = Message.Replace("@1", Messages.Count.ToString());
                            Message = Message.Replace("@2", Errors.Count.ToString());
                            Message = Message + "\n" + FindStringResource("InvoicingBulkDialogueFailureMessage1");

                            MessageBox.Show(Message, Caption, MessageBoxButton.OK, MessageBoxImage.Error);

                            // The full error list is joined one per line and shown in a separate
                            // text window, because the dialog above reports only counts.
                            var Info = string.Join("\n", Errors);
                            NotepadHelper.ShowMessage(Info, Caption);
                        }
                    }
                    finally
                    {
                        ClearWaitCursor();
                    }
                }
                else
                {
                    Logging.WriteLogLine("Create Bulk Invoices cancelled");
                }
            }
        }

        private void LvBulkTrips_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The pattern match skips the double-click when nothing is selected or the item is not
            // a Trip. Otherwise the trip is wrapped in a DisplayTrip and opened in a new Shipment
            // Entry program.
            if(LvBulkTrips.SelectedItem is Trip T)
            {

                DisplayTrip DT = new(T, new());

                Logging.WriteLogLine($"Opening new Shipment Entry tab to display trip: {DT.TripId}");
                ViewModels.Globals.RunNewProgram("Shipment Entry", DT);

            }
        }

        /// <summary>
        /// The browse range only updates the model here; no reload is started from this handler.
        /// </summary>
        private void DpBrowseFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if(DpBrowseFrom.SelectedDate.HasValue)
            {
                Model.BrowseFromDate = new DateTimeOffset(DpBrowseFrom.SelectedDate.Value).StartOfDay();
            }
        }

        private void DpBrowseTo_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if(DpBrowseTo.SelectedDate.HasValue)
            {
                Model.BrowseToDate = new DateTimeOffset(DpBrowseTo.SelectedDate.Value).EndOfDay();
            }
        }

        private void LvBrowseInvoices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The flag is set even when no invoice is selected.
            Model.IsBrowseInvoiceSelected = true;

            if(Model.SelectedInvoice != null)
            {
                Model.InvoiceNumber = Model.SelectedInvoice.InvoiceNumber.ToString();

                // Splitting on commas keeps surrounding spaces, so "one, two" gives "one" and "
                // two".
                Model.InvoiceEmailAddresses = Model.SelectedInvoice.EmailAddress.Split(',').ToList();

                // For invoice 1042 this builds "Invoice_1042_<company>_<yyyy-MM-dd>.pdf", using
                // the invoice's own date.
                Model.ViewInvoiceFileName = $"Invoice_{Model.InvoiceNumber}_{Model.SelectedInvoice.BillingCompanyName}_{Model.SelectedInvoice.InvoiceDateTime:yyyy-MM-dd}.pdf";
            }
        }

        private void LvBrowseInvoices_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Escape clears the browse filter text; this handler changes nothing else.
        /// </summary>
        private void TbBrowseFilter_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Escape)
                TbBrowseFilter.Text = string.Empty;
        }

        /// <summary>
        /// Name of the tab handled last. It is null until the first tab selection, and it decides
        /// which tab's selection component supplies the shared folder and printer.
        /// </summary>
        public string WasSelectedTab { get; set; }

        //  Three TabItems, each with its own selection component:
        //      AccountInvoiceSelections
        //      BulkInvoiceSelections
        //      BrowseInvoiceSelections
        //
        //  Each has two values:
        //      PrinterName
        //      SaveFolder
        //
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a bubbling routed event, so list and combo box selections inside
            // the tabs also reach this handler. Only events raised by the TabControl itself are
            // handled.
            if(e.Source is TabControl)
            {
                // Selecting tab AccountInvoiceSelections...
                if(InvoicingAccountTab.IsSelected)
                {
                    // On the first selection the account tab seeds the model from its own folder
                    // and printer.
                    if(WasSelectedTab.IsNullOrEmpty())
                    {
                        Model.BulkInvoiceSaveFolder = AccountInvoiceSelections.SaveFolder;
                        Model.BulkInvoicePrinterName = AccountInvoiceSelections.PrinterName;
                    }
                    else if(WasSelectedTab == "InvoicingBulkTab")
                    {
                        // Fetch settings from Selections.
                        Model.BulkInvoiceSaveFolder = BulkInvoiceSelections.SaveFolder;
                        Model.BulkInvoicePrinterName = BulkInvoiceSelections.PrinterName;
                    }
                    else if(WasSelectedTab == "InvoicingBrowseTab")
                    {
                        // Coming from the browse tab only the printer is taken, and the save
                        // folder keeps the model's current value.
                        Model.BulkInvoicePrinterName = BrowseInvoiceSelections.PrinterName;
                    }
                    // Distribute new value to other Selection Resources.
                    AccountInvoiceSelections.SaveFolder = Model.BulkInvoiceSaveFolder;
                    AccountInvoiceSelections.PrinterName = Model.BulkInvoicePrinterName;
                    AccountInvoiceSelections.SaveFolder = Model.BulkInvoiceSaveFolder;
                    BrowseInvoiceSelections.PrinterName = Model.BulkInvoicePrinterName;
                    // For example, choosing printer P on the bulk tab and then opening this tab
                    // gives the model P, and this tab and the browse tab show P.
                    WasSelectedTab = "InvoicingAccountTab";
                }

                // Selecting tab BulkInvoiceSelections...
                if(InvoicingBulkTab.IsSelected)
                {
                    // When the bulk tab is the first one selected, neither branch runs and the
                    // model keeps its existing values, which are then written to the bulk and
                    // browse tabs.
                    if(WasSelectedTab == "InvoicingAccountTab")
                    {
                        // Fetch settings from Selections.
                        Model.BulkInvoiceSaveFolder = AccountInvoiceSelections.SaveFolder;
                        Model.BulkInvoicePrinterName = AccountInvoiceSelections.PrinterName;
                    }
                    else if(WasSelectedTab == "InvoicingBrowseTab")
                    {
                        Model.BulkInvoicePrinterName = BrowseInvoiceSelections.PrinterName;
                    }
                    // Distribute new value to other Selection Resources.
                    BulkInvoiceSelections.SaveFolder = Model.BulkInvoiceSaveFolder;
                    BulkInvoiceSelections.PrinterName = Model.BulkInvoicePrinterName;
                    BrowseInvoiceSelections.SaveFolder = Model.BulkInvoiceSaveFolder;
                    BrowseInvoiceSelections.PrinterName = Model.BulkInvoicePrinterName;
                    WasSelectedTab = "InvoicingBulkTab";
                }

                // Select tab BrowseInvoiceSelections...
                if(InvoicingBrowseTab.IsSelected)
                {
                    // Like the other tabs, this one pulls values from whichever tab was left, then
                    // writes the model's values into its own selection component.
                    if(WasSelectedTab == "InvoicingAccountTab")
                    {
                        // Fetch settings from Selections.
                        Model.BulkInvoiceSaveFolder = AccountInvoiceSelections.SaveFolder;
                        Model.BulkInvoicePrinterName = AccountInvoiceSelections.PrinterName;
                    }
                    else if(WasSelectedTab == "InvoicingBulkTab")
                    {
                        // Fetch settings from Selections.
                        Model.BulkInvoiceSaveFolder = BulkInvoiceSelections.SaveFolder;
                        Model.BulkInvoicePrinterName = BulkInvoiceSelections.PrinterName;
                    }
                    // Distribute new value to other Selection Resources.
                    BrowseInvoiceSelections.PrinterName = Model.BulkInvoicePrinterName;
                    BrowseInvoiceSelections.SaveFolder = Model.BulkInvoiceSaveFolder;
                    WasSelectedTab = "InvoicingBrowseTab";
                }
                // This is logged after WasSelectedTab is updated, so the name written is the tab
                // just selected.
                Logging.WriteLogLine("INVOICECOMPONENT tab control activated. Previous Tab: " + WasSelectedTab);
            }
        }
    }
}

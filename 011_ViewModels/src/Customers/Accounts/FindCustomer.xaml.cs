/*
 * Lets the user pick one account name from a list narrowed by the text typed above it. On load it
 * fetches the server's accounts, leaves out the global address book entry, and keeps the company
 * names in case-insensitive order. It then fills the list through the same handler that typing
 * triggers. DisplayDialog reads the selection once the modal window closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using AzureRemoteService;
using Utils.Windows;

namespace ViewModels.Customers.Accounts
{
    /// <summary>
    /// Picks an account by name from the server's account list, narrowed by the text typed above
    /// it.
    /// </summary>
    public partial class FindCustomer : Window
    {
        private List<string> Names = new List<string>();

        public FindCustomer(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            Loaded += async (_, _) =>
            {
                try
                {
                    Names = (await Azure.Client.RequestGetCustomerCodeCompanyNameList())
                            .Where(C => C.CustomerCode != Globals.DataContext.MainDataContext.GLOBAL_ADDRESS_BOOK_NAME)
                            .Select(C => C.CompanyName)
                            .OrderBy(N => N.ToLower())
                            .ToList();
                }
                catch (Exception E)
                {
                    Logging.WriteLogLine("Exception thrown fetching customers:\n" + E);
                }
                // This runs outside the try, so the list is filled and the filter box focused even
                // when loading threw; the names are then empty. The handler does not read its
                // arguments, so nulls are fine.
                TbFilter_TextChanged(null, null);
                tbFilter.Focus();
            };
        }

        /// <summary>
        /// Returns the chosen account name and whether one was chosen; the name is empty when the
        /// dialog is cancelled.
        /// </summary>
        public (string, bool) DisplayDialog()
        {
            // Ok is true only when the window closed with DialogResult true and a string is
            // selected; cancelling or closing gives ("", false).
            bool Ok = ShowDialog() == true && lbAccounts.SelectedItem is string;
            return (Ok ? (string)lbAccounts.SelectedItem : "", Ok);
        }

        private void TbFilter_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The match is a case-insensitive substring, and a blank filter matches every name: "
            // AC " becomes "ac" and matches "Acme".
            string Filter = tbFilter.Text.Trim().ToLower();
            lbAccounts.ItemsSource = Names.Where(N => N.ToLower().Contains(Filter)).ToList();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // With no selection the click does nothing and the window stays open.
            if (lbAccounts.SelectedItem != null)
                DialogResult = true;
        }

        private void LbAccounts_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            BtnOk_Click(sender, e);
        }
    }
}

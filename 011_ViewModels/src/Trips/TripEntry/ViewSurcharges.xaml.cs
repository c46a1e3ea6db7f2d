/*
 * Modal window that shows a surcharges text with the Close button focused. ShowViewSurcharges
 * opens the dialog only for a non-null string, so a null argument returns at once and nothing is
 * shown.
 */
using System.Windows;
using System.Windows.Controls;

namespace ViewModels.Trips.TripEntry
{
    /// <summary>
    /// Interaction logic for ViewSurcharges.xaml
    /// </summary>
    public partial class ViewSurcharges : Window
    {
        public ViewSurcharges(Window owner)
        {
            this.Owner = owner;

            this.InitializeComponent();

            this.BtnClose.Focus();
        }

        public void ShowViewSurcharges(string surcharges)
        {
            if (surcharges != null)
            {
                TbSurcharges.Text = surcharges;
                // ShowDialog blocks until the user closes the window.
                this.ShowDialog();
            }
        }

        #region Event Handlers

		private void BtnClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

        #endregion // Event Handlers
    }
}

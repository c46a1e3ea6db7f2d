/*
 * Non-modal window that shows the pictures for one trip. The constructor sets the owner, builds
 * the XAML, and links the view model from DataContext back to this window. ShowPictures then
 * stores the trip id in that model and, only when the id is not blank, points the images control
 * at it before showing the window.
 */
using System.Windows;
using System.Windows.Controls;

using SyviDex.Images;

using Utils;

namespace ViewModels.Trips.ShowPictures
{
    /// <summary>
    /// Interaction logic for ShowPicturesForShipment.xaml
    /// </summary>
    public partial class ShowPicturesForShipment
    {
        private readonly ShowPicturesForShipmentModel Model;

        public ShowPicturesForShipment(Window owner)
        {
            this.Owner = owner;

            this.InitializeComponent();

            // ShowPictures depends on this match, because it writes to Model without a null check.
            if (this.DataContext is ShowPicturesForShipmentModel model)
            {
                Model = model;
                Model.View = this;
            }
        }

        public void ShowPictures(string tripId)
        {
            Model.TripId = tripId;

            if (tripId.IsNotNullOrWhiteSpace())
            {
                // See if any images perhaps already exist for this trip id
                ImagesControl.ImageName = tripId;
                ImagesControl.ShowDetails = true;
            }

            this.Show();
        }

        #region Event Handlers

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion // Event Handlers
    }
}

/*
 * View model for the trip pictures window: it holds the trip id and a back reference that the
 * window sets.
 */
using XamlViewModel.Wpf;

namespace ViewModels.Trips.ShowPictures
{
internal class ShowPicturesForShipmentModel : ViewModelBase
{
    public string TripId
    {
        get => Get(() => TripId, "");
        set => Set(() => TripId, value);
    }

    #region Public pointer to owning component

    public ShowPicturesForShipment View = null;

    #endregion // Public pointer to owning component
}
}

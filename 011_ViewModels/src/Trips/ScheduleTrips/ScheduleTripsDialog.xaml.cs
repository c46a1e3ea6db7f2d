/*
 * Hands the trip id to the ScheduleTripsViewModel bound to Root, then starts its WhenTripIdChanges
 * in the background without awaiting it.
 */
namespace ViewModels.Trips.ScheduleTrips;

using System.Windows;
using Utils;

public partial class ScheduleTripsDialog : Window
{
    public ScheduleTripsDialog(string tripId = "")
    {
        Owner = Application.Current.MainWindow;
        InitializeComponent();
        if (!XamlViewModel.Wpf.ViewModelBase.IsInDesignMode)
        {
            Height = 0;
            Width = 0;
        }
        var Model = ( ScheduleTripsViewModel )Root.DataContext;
        // The model's settings are saved whenever this window unloads.
        Unloaded += ( _, _ ) => Model.SaveSettings();
        // The id is set first so that WhenTripIdChanges reads it.
        Model.TripId = tripId;
        Model.StopDelay(nameof(Model.WhenTripIdChanges));
        Tasks.RunVoid(async () => await Model.WhenTripIdChanges());
    }
}

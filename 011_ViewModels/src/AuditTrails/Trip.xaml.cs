using EvraVex;
using XamlViewModel.Wpf;

namespace ViewModels.AuditTrails
{
    /// <summary>
    /// Interaction logic for Trip.xaml
    /// </summary>
    public partial class Trip
    {
        public Trip()
        {
            // The handler is attached before InitializeComponent so it is registered when the page
            // is initialised; it reads the DataContext and, when that is a TripViewModel, wires
            // its ExecuteAuditTrip to search the trip log for the model's trip id.
            Initialized += (_, _) =>
            {
                if (DataContext is TripViewModel vm)
                {
                    // Loading is skipped in design mode.
                    vm.ExecuteAuditTrip = () => { if (!ViewModelBase.IsInDesignMode) Viewer.GetLog(vm.TripId); };
                }
            };
            InitializeComponent();
        }
    }
}

using System.Windows;
using System.Windows.Controls;

namespace ViewModels.RouteShipments
{
    /// <summary>
    /// RouteShipments page: orders a driver's deliveries into a route.
    /// </summary>
    public partial class RouteShipments : Page
    {
        public RouteShipments()
        {
            InitializeComponent();
        }

        private void BtnOptimise_Click(object sender, RoutedEventArgs e) => ((RouteShipmentsModel)DataContext).Execute_Optimise();
    }
}

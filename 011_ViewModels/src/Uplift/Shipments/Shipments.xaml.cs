/*
 * The code-behind for the shipments page: the Find button runs the model's search, provided the
 * page's DataContext is a ShipmentsModel.
 */
using System.Windows;
using System.Windows.Controls;

namespace ViewModels.Uplift.Shipments
{
    /// <summary>
    /// Interaction logic for Shipments.xaml
    /// </summary>
    public partial class Shipments : Page
    {
        public Shipments()
        {
            InitializeComponent();
        }

        private async void BtnFind_Click(object sender, RoutedEventArgs e)
        {
            // Any other DataContext makes the click do nothing.
            if (DataContext is ShipmentsModel Model)
                await Model.Execute_Find();
        }
    }
}

using System.Linq;
using System.Windows.Controls;

namespace ViewModels._Diagnostics.StressTest
{
    /// <summary>
    /// Interaction logic for Test.xaml
    /// </summary>
    public partial class Test : Page
    {
        public Test()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A list box's selection cannot be bound, so it is handed to the model here.
        /// </summary>
        private void DriverList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is TestViewModel Model)
                Model.SelectedDrivers = DriverList.SelectedItems.Cast<string>().ToList();
        }
    }
}

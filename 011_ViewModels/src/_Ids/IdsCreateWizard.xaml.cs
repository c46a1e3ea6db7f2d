/*
 * Code-behind for the carrier creation wizard page, which only loads its XAML.
 */
using System.Windows.Controls;

namespace ViewModels._Ids {
	public partial class IdsCreateWizard : Page {
        public IdsCreateWizard() => InitializeComponent();
    }
}

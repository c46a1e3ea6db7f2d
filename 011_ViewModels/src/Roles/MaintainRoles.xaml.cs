using System.Windows;
using System.Windows.Controls;

namespace ViewModels.Roles
{
    /// <summary>
    /// Interaction logic for MaintainRoles.xaml
    /// </summary>
    public partial class MaintainRoles : Page
    {
        public MaintainRoles()
        {
            InitializeComponent();
            // A role added from the toolbar is brought into view with its name cell in edit mode.
            if (DataContext is MaintainRolesModel Model)
                Model.OnAddRole = role =>
                {
                    RolesGrid.ScrollIntoView(role);
                    RolesGrid.CurrentCell = new DataGridCellInfo(role, NameColumn);
                    RolesGrid.BeginEdit();
                };
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is MaintainRolesModel Model)
                Globals.Uri.Execute(Model.HelpUri);
        }
    }
}

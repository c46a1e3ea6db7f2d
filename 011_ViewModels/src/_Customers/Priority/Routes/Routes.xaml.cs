/*
 * Code-behind for the routes page: at initialization it takes the PriorityRoutesViewModel from
 * DataContext, focuses the last grid row's text box whenever the model raises BeginEditRoute, and
 * forwards button clicks to the model.
 */
namespace ViewModels._Customers.Priority.Routes
{
  using System.Windows.Controls;
  using System.Windows.Input;
  using EvveRen.Utils;
  using ViewModels._Customers.Priority;

  /// <summary>
  /// Interaction logic for Routes.xaml
  /// </summary>
  public partial class Routes : Page
  {
    private PriorityRoutesViewModel? Model;

    public Routes()
    {
      Initialized += (_, _) =>
      {
        if (DataContext is PriorityRoutesViewModel V)
        {
          Model = V;
          V.BeginEditRoute += (_) =>
          {
            // UpdateLayout runs first so a newly added row is generated before GetCell looks it
            // up; focus always goes to the first cell of the last row, where Execute_AddRoute
            // appends entries.
            Grid.UpdateLayout();

            Grid.Focus();

            int rowIndex = Grid.Items.Count - 1;

            if (Grid.Items.Count > 0)
            {
              DataGridCell? Cell = Grid.GetCell(rowIndex, 0);

              if(Cell is not null)
                Cell.FindChild<TextBox>()?.Focus();
            }
          };
        }
      };
      InitializeComponent();
    }

    private void BtnAddRoute_Click(object sender, System.Windows.RoutedEventArgs e) => Model?.Execute_AddRoute();

    private async void BtnDeleteRoutes_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      if (Model is not null)
        await Model.Execute_DeleteRoutes();
    }

    private void ComboBox_KeyDown(object sender, KeyEventArgs e)
    {
      // Any key pressed in the customer combo box opens its drop-down.
      if (!CustomerComboBox.IsDropDownOpen)
        CustomerComboBox.IsDropDownOpen = true;
    }
  }
}

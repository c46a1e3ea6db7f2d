namespace ViewModels.Staff.ShiftRates {
   using System.Windows.Controls;

   /// <summary>
   /// Interaction logic for MaintainStaff.xaml
   /// </summary>
   public partial class MaintainStaff : Page {
      public MaintainStaff() {
         InitializeComponent();
         // The zone list keeps its own model as DataContext, so its ticks are passed on here.
         if (DataContext is MaintainStaffModel Model)
            ZoneList.SelectionChanged += (_, selectedZones, _) => Model.SelectedZones = selectedZones;
      }
   }
}

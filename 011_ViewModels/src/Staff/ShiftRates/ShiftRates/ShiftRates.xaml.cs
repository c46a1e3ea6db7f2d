/*
 * After loading the XAML, wires the root's StaffShiftsViewModel so that a completed save shows the
 * shift-saved message; if the root holds any other data context, nothing is hooked.
 */
namespace ViewModels.Staff.ShiftRates.ShiftRates {
   using System.Windows.Controls;

   /// <summary>
   /// Interaction logic for ShiftRates.xaml
   /// </summary>
   // ReSharper disable once UnusedMember.Global
   public partial class ShiftRates : Page {

      public ShiftRates() {
         InitializeComponent();
         if (Root.DataContext is StaffShiftsViewModel ViewModel)
            ViewModel.OnShowSavedDialogue = delegate() {
               Globals.Dialogues.Inform.Show(nameof(Properties.Resources.ShiftSaved));
            };
      }
   }
}

using System.Windows;
using System.Windows.Controls;

namespace ViewModels.AuditTrails
{
   /// <summary>
   /// Interaction logic for Staff.xaml
   /// </summary>
   public partial class Staff : Page
   {
      /// <summary>
      /// Code-behind for the staff audit trail page.
      /// </summary>
      public Staff()
      {
         InitializeComponent();
      }

      /// <summary>
      /// Searches the staff log for the user typed in, or for everyone when not searching by user.
      /// </summary>
      private void Search_Click(object sender, RoutedEventArgs e)
      {
         if (DataContext is StaffViewModel Model)
         {
            Viewer.GetLog(Model.SearchByUser ? Model.User.Trim() : "", Protocol.Data.LOG.STAFF);
         }
      }
   }
}

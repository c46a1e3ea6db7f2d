using System.Windows.Controls;

namespace ViewModels.AuditTrails
{
   /// <summary>
   /// Interaction logic for Staff.xaml
   /// </summary>
   public partial class Staff : Page
   {
      /// <summary>
      /// Code-behind for the audit trail page; the page itself holds only an empty grid.
      /// </summary>
      public Staff()
      {
         InitializeComponent();
      }
   }
}

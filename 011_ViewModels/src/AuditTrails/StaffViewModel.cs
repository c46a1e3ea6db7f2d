/*
 * Holds the staff audit search options for binding. EnableSearch is marked as depending on User
 * and SearchByUser. It sets SearchEnabled to false only when searching by user with a blank or
 * whitespace user name, and to true otherwise.
 */
using Utils;
using XamlViewModel.Wpf;

namespace ViewModels.AuditTrails
{
   public class StaffViewModel : ViewModelBase
   {
      public bool SearchByUser
      {
         get => Get(() => SearchByUser, false);
         set => Set(() => SearchByUser, value);
      }
      public bool SearchEnabled
      {
         get => Get(() => SearchEnabled, true);
         set => Set(() => SearchEnabled, value);
      }
      public string User
      {
         get => Get(() => User, "");
         set => Set(() => User, value);
      }

      [DependsUpon250(nameof(User)), DependsUpon(nameof(SearchByUser))]
      public void EnableSearch() { SearchEnabled = !SearchByUser || (SearchByUser && User.IsNotNullOrWhiteSpace()); }
   }
}

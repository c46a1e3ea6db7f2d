/*
 * Loads an account's package overrides and redirects from the remote service and rebuilds the
 * lists and selection defaults the accounts screen binds to. The work runs only outside design
 * mode, with a named account and a company id of zero or more. It starts the default-charge load,
 * awaits both remote lists, then resets every collection and selection. Finally it fills the
 * override and discount lists and reattaches them to the view's list controls on the dispatcher
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AzureRemoteService;
using EvraVex;
using Newtonsoft.Json;
using Protocol.Data;
using Utils;
using Utils.Windows;
using WindowsUtils;
using XamlViewModel.Wpf;
using System.Threading.Tasks;
using Action = System.Action;
using Encoding = System.Text.Encoding;
using System.ComponentModel;

namespace ViewModels.Customers.Accounts
{
  public partial class AccountsModel : ViewModelBase
  {
    #region Private Types

    private struct AddPackageRedirectArgs
    {
      public string CustomerCode;
    }

    private struct UpdatePackageRedirectArgs
    {
      public Charges ToUpdate;
    }

    private struct UpdateChargeArgs
    {
      public DisplayCharge New;
    }

    #endregion

    #region Public Methods 
    
    public async Task GetPackageRedirectsAndOverrides()
    {
      if (!IsInDesignMode && SelectedAccountName.IsNotNullOrWhiteSpace() && SelectedCompanyInternalId > -1) {
        GetDefaultChargesForAccount(); 
        RedirectPackageList packageRedirects =
            await Azure.Client.RequestGetPackageRedirectsByCompanyId(SelectedCompanyInternalId);
        OverridePackageList packageOverrides =
            await Azure.Client.RequestGetPackageOverridesByCompanyId(SelectedCompanyInternalId);

        // A null list from either request logs an empty count and is then treated like an empty
        // list.
        Logging.WriteLogLine($"Found {packageOverrides?.Count} overrides and {packageRedirects?.Count} redirects",
          "GetPackageRedirectsAndOverrides"
        );
        // New collection instances replace the old ones rather than being cleared, so
        // property-change notices are raised for the bound lists.
        PackageOverrides = new ObservableCollection<OverridePackage>();
        DisplayPackageOverrides = new ObservableCollection<string>();
        RaisePropertyChanged(nameof(DisplayPackageOverrides));

        AccountDiscounts = new List<RedirectPackage>();
        DisplayAccountDiscounts =  new ObservableCollection<DisplayAccountDiscount>();
        RaisePropertyChanged(nameof(DisplayAccountDiscounts));

        SelectedPackageOverride = null;
        SelectedPackageRedirect = null;
        // Indexing element zero assumes PackageTypeNames, ServiceLevelNames and DiscountTypes each
        // hold at least one entry.
        SelectedOverrideBasePackageType = PackageTypeNames[0];
        // With only one package type name, the base and new override defaults are the same type.
        SelectedOverrideNewPackageType = PackageTypeNames.Count > 1 ? PackageTypeNames[1] : PackageTypeNames[0];
        SelectedDiscountPackageType = PackageTypeNames[0];
        SelectedDiscountServiceLevelName = ServiceLevelNames[0];
        SelectedDiscountType = DiscountTypes[0];
        // Null or empty zone lists leave both zone selections as an empty string.
        SelectedFromZone = DiscountZones?.Count > 0 ? DiscountZones[0] : "";
        SelectedToZone = DiscountZones?.Count > 0 ? DiscountZones[0] : "";

        if (packageOverrides?.Count > 0)
        {
          foreach (OverridePackage package in packageOverrides)
          {
            PackageOverrides.Add(package);
            // An override whose from or to id matches no known package type stays in
            // PackageOverrides but gets no display line, so the two lists can differ in length.
            PackageType overrideBaseType = PackageTypes.Where(p => p.PackageTypeId == package.FromPackageTypeId).FirstOrDefault();
            PackageType overrideNewType = PackageTypes.Where(p => p.PackageTypeId == package.ToPackageTypeId).FirstOrDefault();
            if(overrideBaseType is not null && overrideNewType is not null) DisplayPackageOverrides.Add(FormatPackageOverride(overrideBaseType.Description, overrideNewType.Description));
          }
        }
        else
        {
          DisplayPackageOverrides = new ObservableCollection<string>();
        }

        if (View is not null)
        {
          Dispatcher.Invoke(new Action(() => {
            // Detaching ItemsSource before assigning it again makes the list control bind to the
            // newly created collection instance.
            View.LvOverrides.ItemsSource = null;
            RaisePropertyChanged(nameof(DisplayPackageOverrides));
            View.LvOverrides.ItemsSource = DisplayPackageOverrides;
          }));
        }

        if (packageRedirects?.Count > 0)
        {
          foreach (RedirectPackage package in packageRedirects)
          {
            // Raw redirects and their display forms are added in step, so entries share an index.
            DisplayAccountDiscount discount = RedirectPackageToDisplayAccountDiscount(package); 
            AccountDiscounts.Add(package);
            DisplayAccountDiscounts.Add(discount);
          }
        }
        else
        {
          DisplayAccountDiscounts = new ObservableCollection<DisplayAccountDiscount>();
        }

        if (View is not null)
        {
        Dispatcher.Invoke(new Action(() =>
        {
          View.LvDiscounts.ItemsSource = null;
          RaisePropertyChanged(nameof(DisplayAccountDiscounts));
          View.LvDiscounts.ItemsSource = DisplayAccountDiscounts;
        }));
        }

      }      
    }

    #endregion
  }
}

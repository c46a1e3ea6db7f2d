/*
 * Loads the zone list once, in the background, when the model is created outside design mode. Each
 * zone is wrapped as a ZoneEntry that starts unchecked.
 */
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Protocol.Data;
using Utils;
using XamlViewModel.Wpf;

namespace SyviDex.Zones
{
  /// <summary>
  /// Keep consistent with Protocol.Data.Zone - extended with Checked to be 
  /// populated from the current list of Zones
  /// </summary>
  public class ZoneEntry : Zone
  {
    public bool Checked { get; set; }
  }

  public class ZonesListBoxModel : ViewModelBase
  {
    public List<ZoneEntry> Items
    {
      get { lock (LockObject) return Get(() => Items, new List<ZoneEntry>()); }
      set { lock (LockObject) Set(() => Items, value); }
    }

    /// <summary>
    /// Guards Items, which the background load writes while the UI may be reading it.
    /// </summary>
    readonly object LockObject = new object();

    public ZonesListBoxModel()
    {
      if (!IsInDesignMode)
        Task.Run(async () =>
        {
          var Zones = await AzureRemoteService.Azure.Client.RequestZones();

          if (Zones.IsNotNull())
          {
            // Only Name is copied; a null reply leaves Items as the empty default.
            var Rls = Zones.Select(Z => new ZoneEntry { Name = Z.Name }).ToList();

            Items = Rls;
          }
        }
       );
    }
  }
}

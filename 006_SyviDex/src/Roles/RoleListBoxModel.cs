using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AzureRemoteService;
using Utils;
using XamlViewModel.Wpf;

namespace SyviDex.Roles
{
  /// <summary>
  /// Keep consistent with Protocol.Data.Role - extended with Checked, as ZoneEntry extends Zone.
  /// Ticking or unticking sets the RoleListBox's ChangedRole, which rebuilds SelectedRoles before
  /// the CheckBox raises Checked/Unchecked.
  /// </summary>
  public class RoleEntry : Protocol.Data.Role
  {
    internal RoleListBoxModel Model;

    bool _Checked;

    public bool Checked
    {
      get => _Checked;
      set
      {
        _Checked = value;
        if (Model?.RoleListBox is { } Box)
          Box.ChangedRole = new Role { Name = Name, Selected = value };
      }
    }
  }

  /// <summary>
  /// All roles, ticked where the staff member StaffId holds them (none for an empty StaffId).
  /// Each load rebuilds the RoleListBox's SelectedRoles, so it holds the ticks of the member shown.
  /// </summary>
  public class RoleListBoxModel : ViewModelBase
  {
    public RoleListBox RoleListBox;

    public List<RoleEntry> Items
    {
      get => Get(() => Items, new List<RoleEntry>());
      set => Set(() => Items, value);
    }

    public string StaffId
    {
      get => Get(() => StaffId, "");
      set => Set(() => StaffId, value);
    }

    public RoleListBoxModel()
    {
      if (!IsInDesignMode)
        Refresh();
    }

    [DependsUpon(nameof(StaffId))]
    public void WhenStaffIdChanges() => Refresh();

    public void Refresh()
    {
      var Id = StaffId;

      Task.Run(async () =>
      {
        var All = await Azure.Client.RequestRoles();

        if (All.IsNotNull())
        {
          var Held = Id.IsNotNullOrWhiteSpace() ? await Azure.Client.RequestStaffMemberRoles(Id) : null;
          var HeldNames = new HashSet<string>(Held?.Select(R => R.Name) ?? Enumerable.Empty<string>());

          // A load for a StaffId that has since changed is dropped; the newer one follows.
          if (Id != StaffId)
            return;

          // Model is set last, so building the entries does not touch the RoleListBox.
          Items = All.Select(R => new RoleEntry { Name = R.Name, Checked = HeldNames.Contains(R.Name), Model = this }).ToList();

          Dispatcher.Invoke(() =>
          {
            if (RoleListBox != null)
              RoleListBox.ChangedRole = new Role();
          });
        }
      });
    }
  }
}

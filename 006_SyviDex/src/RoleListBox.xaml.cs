/*
 * Shows a list of roles for a staff member and reports which roles are checked. When the control
 * loads, it takes its model from the inner list's DataContext, gives that model its StaffId and
 * keeps it for later calls. Until then, StaffId changes and Refresh have nothing to act on.
 * SelectedRoles is rebuilt from the checked roles whenever ChangedRole is set, and each checkbox
 * toggle raises SelectionChanged with the current SelectedRoles.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SyviDex.Roles;
using Protocol.Data;
using Utils;

namespace SyviDex
{
  public class Role
  {
    public string Name = "";
    public bool Selected;
  }
  public partial class RoleListBox : UserControl
  {
    /// <summary>
    /// Binds two-way by default. WPF runs the callback only when the new value differs from the
    /// old, so assigning the same Role instance again does not rebuild SelectedRoles.
    /// </summary>
    public static readonly DependencyProperty ChangedRoleProperty = DependencyProperty.Register("ChangedRole", typeof(Role), typeof(RoleListBox), new FrameworkPropertyMetadata(new Role(), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ChangedRolePropertyChangedCallback));

    [System.ComponentModel.Category("Options")]
    public Role ChangedRole
    {
      get => (Role)GetValue(ChangedRoleProperty);
      set => SetValue(ChangedRoleProperty, value);
    }

    public static readonly DependencyProperty SelectedRolesProperty = DependencyProperty.Register("SelectedRoles", typeof(IList<Protocol.Data.Role>), typeof(RoleListBox), new FrameworkPropertyMetadata(new List<Protocol.Data.Role>(), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    [System.ComponentModel.Category("Options")]
    public IList<Protocol.Data.Role> SelectedRoles
    {
      get => (IList<Protocol.Data.Role>)GetValue(SelectedRolesProperty);
      set => SetValue(SelectedRolesProperty, value);
    }

    /// <summary>
    /// Rebuilds SelectedRoles as a new list of the model's checked items, each converted to
    /// Protocol.Data.Role. Before Loaded the model is null and nothing happens.
    /// </summary>
    private static void ChangedRolePropertyChangedCallback(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
    {
      var Control = d as RoleListBox;

      if (Control.IsNotNull() && Control.Model.IsNotNull())
        Control.SelectedRoles = Control.Model.Items.Where(R => R.Checked).Select(R => (Protocol.Data.Role)R).ToList();
    }

    public static readonly DependencyProperty StaffIdProperty = DependencyProperty.Register("StaffId", typeof(string), typeof(RoleListBox), new FrameworkPropertyMetadata("", PropertyChangedCallback));

    [System.ComponentModel.Category("Options")]
    public string StaffId
    {
      get => (string)GetValue(StaffIdProperty);
      set => SetValue(StaffIdProperty, value);
    }

    private static void PropertyChangedCallback(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
    {
      var Control = d as RoleListBox;

      // Before Loaded, Model is not yet assigned; UserControl_Loaded passes the StaffId on then.
      if (Control.IsNotNull() && Control.Model.IsNotNull() && e.NewValue is string StaffId)
        Control.Model.StaffId = StaffId;
    }

    public delegate void OnSelectionChangedEvent(object sender, IList<Protocol.Data.Role> selectedItems, bool @checked);
    public event OnSelectionChangedEvent SelectionChanged;

    public RoleListBox()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Assigned only in UserControl_Loaded and null before that.
    /// </summary>
    RoleListBoxModel Model;

    public void Refresh()
    {
      if(Model.IsNotNull())
        Model.Refresh();
    }

    /// <summary>
    /// Passes SelectedRoles as it stands; that list changes only when ChangedRole is set.
    /// </summary>
    void CheckBox_Checked(object sender, RoutedEventArgs e)
    {
      SelectionChanged?.Invoke(this, SelectedRoles, true);
    }

    void CheckBox_Unchecked(object sender, RoutedEventArgs e)
    {
      SelectionChanged?.Invoke(this, SelectedRoles, false);
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      // Links the model back to this control and pushes StaffId, because a StaffId set before
      // Loaded was not forwarded by the callback.
      if (RolesListBox.DataContext is RoleListBoxModel Model)
      {
        Model.RoleListBox = this;
        this.Model = Model;
        Model.StaffId = StaffId;
      }
    }
  }
}

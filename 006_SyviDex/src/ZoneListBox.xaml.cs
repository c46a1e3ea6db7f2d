/*
 * Shows zones as checkboxes and raises SelectionChanged with the checked zones on each toggle. The
 * zones come from a ZonesListBoxModel set as DataContext.
 */
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Protocol.Data;
using SyviDex.Zones;

namespace SyviDex
{
  public partial class ZoneListBox : UserControl
  {
    /// <summary>
    /// Built anew on every read from the model's ZoneEntry objects. It is empty when DataContext is
    /// not a ZonesListBoxModel.
    /// </summary>
    public List<Zone> SelectedZones
    {
      get => (this.DataContext is ZonesListBoxModel Model) ? Model.Items.Where(Z => Z.Checked).Select(Z => (Zone)Z).ToList() : new List<Zone>();
    }

    public delegate void OnSelectionChangedEvent(object sender, List<Zone> selectedItems, bool @checked);
    public event OnSelectionChangedEvent SelectionChanged;

    public ZoneListBox()
    {
      InitializeComponent();
    }

    void CheckBox_Checked(object sender, RoutedEventArgs e)
    {
      SelectionChanged?.Invoke(this, SelectedZones, true);
    }

    void CheckBox_Unchecked(object sender, RoutedEventArgs e)
    {
      SelectionChanged?.Invoke(this, SelectedZones, false);
    }
  }
}

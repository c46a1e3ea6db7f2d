/*
 * Code-behind for a WPF page that edits package types, service levels, zones, a from-zone by
 * to-zone rate matrix with formula lanes, and surcharges, and imports all of these from
 * tab-separated files. The constructor takes the model from the XAML DataContext and hands the
 * page to it through SetView, so the model can fill and redraw the page's grids and check-box
 * panels. Most handlers only set model properties and call the model's "Locally" methods, which
 * stage changes until a Save button runs the matching model save on a background task. Matrix
 * cells are built in code, one per zone pair, and each editable cell carries its
 * LocalRateMatrixItem in Tag. An edit writes straight into that item, and
 * CheckMatrixForModification then compares the items with the saved rate matrix. In lane mode
 * every cell shares one formula, and a cell's Value holds its lane number.
 */
using Microsoft.Win32;
using Protocol.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Utils;
using Utils.Windows;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace ViewModels.RateWizard
{
	/// <summary>
	/// Interaction logic for RateWizard.xaml
	/// </summary>
	public partial class RateWizard : Page
	{
		/// <summary>
		/// The model created by the XAML as DataContext; it is still null while InitializeComponent
		/// runs, which RbServiceLevels_Checked guards against.
		/// </summary>
		private readonly RateWizardModel Model;
		/// <summary>
		/// Remembers between clicks whether the package type being edited came from New or Edit;
		/// Update uses it to decide on the duplicate-name check and on giving a SortOrder.
		/// </summary>
		private bool IsNewPackageType;

		public RateWizard()
		{
			InitializeComponent();
			// The cast needs InitializeComponent to have run first, since the XAML sets
			// DataContext; any other DataContext type throws here.
			Model = (RateWizardModel)DataContext;
			CbServiceLevels.ItemsSource = Model.ServiceLevelNamesForMatrix;
			LbSurcharges.ItemsSource = Model.Surcharges;
			// Called last because SetView fills the surcharge service-level panel and, when the
			// zones are already loaded, draws the matrices, which all need the controls created
			// above.
			Model.SetView(this);
		}

		/// <summary>
		/// Sets the Grid.Row and Grid.Column attached properties on the element before adding it,
		/// so the element lands in the given cell of the grid.
		/// </summary>
		private static void AddToGrid(Grid grid, UIElement element, int row, int column)
		{
			Grid.SetRow(element, row);
			Grid.SetColumn(element, column);
			grid.Children.Add(element);
		}

		#region Package Types

		/// <summary>
		/// The list shows "Description [..] (SortOrder n)"; the package type is found by its description.
		/// </summary>
		private PackageType SelectedPackageType()
		{
			// Any selection that is not a string, or no selection, gives null.
			string Line = LbPackageTypes.SelectedItem as string;
			if (Line == null)
				return null;
			// Cuts at the last " [" so "Box [..] (SortOrder 2)" gives "Box"; a line without " ["
			// is used whole. The result is matched against trimmed descriptions, and the first
			// match wins.
			int End = Line.LastIndexOf(" [", StringComparison.Ordinal);
			string Description = End >= 0 ? Line.Substring(0, End) : Line;
			return Model.PackageTypeObjects.FirstOrDefault(P => P.Description.Trim() == Description);
		}

		private void BtnPackageTypeNew_Click(object sender, RoutedEventArgs e)
		{
			IsNewPackageType = true;
			// The new object is only held for editing; nothing is added to the model until Update.
			Model.CurrentlyEditedPackageType = new PackageType();
			Model.SelectedPackageTypeName = "";
			Model.SelectedPackageTypeHide = false;
			Model.IsEditingPackageType = true;
			Model.IsPackageTypeTextBoxReadOnly = false;
		}

		private void BtnPackageTypeEdit_Click(object sender, RoutedEventArgs e)
		{
			PackageType Pt = SelectedPackageType();
			if (Pt != null)
			{
				IsNewPackageType = false;
				Model.CurrentlyEditedPackageType = Pt;
				Model.SelectedPackageTypeName = Pt.Description.Trim();
				Model.SelectedPackageTypeHide = Pt.HideOnTripEntry;
				Model.IsEditingPackageType = true;
				Model.IsPackageTypeTextBoxReadOnly = false;
			}
		}

		private void BtnPackageTypeUpdate_Click(object sender, RoutedEventArgs e)
		{
			string Name = Model.SelectedPackageTypeName.Trim();
			// Update does nothing outside edit mode or with a blank name, so a stray click keeps
			// the edit state.
			if (!Model.IsEditingPackageType || Name.IsNullOrWhiteSpace())
				return;

			if (IsNewPackageType && Model.DoesPackageTypeNameExist(Name))
			{
				MessageBox.Show("A package type named " + Name + " exists already.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			PackageType Pt = Model.CurrentlyEditedPackageType;
			if (IsNewPackageType)
				Pt.SortOrder = (ushort)Model.PackageTypeObjects.Count;
			Pt.Description = Name;
			Pt.HideOnTripEntry = Model.SelectedPackageTypeHide;
			Model.AddUpdatePackageType(Pt);
			// Reuses Cancel to leave edit mode and clear the name and hide fields.
			BtnPackageTypeCancel_Click(sender, e);
		}

		private void BtnPackageTypeCancel_Click(object sender, RoutedEventArgs e)
		{
			IsNewPackageType = false;
			Model.SelectedPackageTypeName = "";
			Model.SelectedPackageTypeHide = false;
			Model.IsEditingPackageType = false;
			Model.IsPackageTypeTextBoxReadOnly = true;
		}

		private void BtnPackageTypeDelete_Click(object sender, RoutedEventArgs e)
		{
			PackageType Pt = SelectedPackageType();
			if (Pt != null && MessageBox.Show("Delete the package type " + Pt.Description + "?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				Model.DeletePackageTypeLocally(Pt);
		}

		private void MovePackageType(int by)
		{
			PackageType Pt = SelectedPackageType();
			// Only the lower bound is checked here, so SortOrder 0 moved by -1 is ignored; the
			// upper end is left to MovePackageTypeLocally.
			if (Pt != null && Pt.SortOrder + by >= 0)
				Model.MovePackageTypeLocally(Pt, Pt.SortOrder + by);
		}

		private void BtnPackageTypeUp_Click(object sender, RoutedEventArgs e) => MovePackageType(-1);

		private void BtnPackageTypeDown_Click(object sender, RoutedEventArgs e) => MovePackageType(1);

		private async void BtnPackageTypeSave_Click(object sender, RoutedEventArgs e)
		{
			// The save runs on a thread-pool thread so the page stays responsive while it talks to
			// the server.
			await Task.Run(Model.SavePackageTypes);
		}
		#endregion Package Types

		#region Service Levels

		private ServiceLevel SelectedServiceLevel()
		{
			int Index = LbServiceLevels.SelectedIndex;
			// Uses the list position as an index into ServiceLevelObjects, so it relies on the
			// list showing levels in that order; GetServiceLevels fills both from the same
			// SortOrder-sorted list.
			return Index >= 0 && Index < Model.ServiceLevelObjects.Count ? Model.ServiceLevelObjects[Index] : null;
		}

		private void EditServiceLevel(ServiceLevel sl)
		{
			Model.CurrentlyEditedServiceLevel = sl;
			// Reselects exactly the package types stored on the level; a level whose PackageTypes
			// is null ends with none selected.
			LbServiceLevelPackageTypes.SelectedItems.Clear();
			foreach (string Pt in Model.ServiceLevelPackageTypes.Where(P => sl.PackageTypes?.Contains(P) == true))
				LbServiceLevelPackageTypes.SelectedItems.Add(Pt);
			PanelServiceLevel.IsEnabled = true;
		}

		private void BtnServiceLevelNew_Click(object sender, RoutedEventArgs e)
		{
			// A new level gets the SortOrder after the last one: with four levels it gets 4.
			EditServiceLevel(new ServiceLevel { SortOrder = (ushort)Model.ServiceLevelObjects.Count });
		}

		private void BtnServiceLevelEdit_Click(object sender, RoutedEventArgs e)
		{
			ServiceLevel Sl = SelectedServiceLevel();
			if (Sl != null)
				EditServiceLevel(Sl);
		}

		private void BtnServiceLevelUpdate_Click(object sender, RoutedEventArgs e)
		{
			ServiceLevel Sl = Model.CurrentlyEditedServiceLevel;
			if (Sl.NewName.IsNullOrWhiteSpace())
				return;
			// A level not yet in ServiceLevelObjects is new, and only new levels are checked
			// against existing names.
			if (!Model.ServiceLevelObjects.Contains(Sl) && Model.DoesServiceLevelNameExist(Sl.NewName.Trim()))
			{
				MessageBox.Show("A service level named " + Sl.NewName + " exists already.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
			Sl.NewName = Sl.NewName.Trim();
			// The package types are taken from the list box selection at the moment of Update,
			// replacing whatever the level held.
			Sl.PackageTypes = LbServiceLevelPackageTypes.SelectedItems.Cast<string>().ToList();
			Model.SelectedServiceLevelPackageTypes = new System.Collections.ObjectModel.ObservableCollection<string>(Sl.PackageTypes);
			Model.AddUpdateServiceLevel(Sl);
			BtnServiceLevelCancel_Click(sender, e);
		}

		private void BtnServiceLevelCancel_Click(object sender, RoutedEventArgs e)
		{
			// Swaps in a blank level so later typing in the panel no longer writes into the object
			// just updated.
			Model.CurrentlyEditedServiceLevel = new ServiceLevel();
			LbServiceLevelPackageTypes.SelectedItems.Clear();
			PanelServiceLevel.IsEnabled = false;
		}

		private void BtnServiceLevelDelete_Click(object sender, RoutedEventArgs e)
		{
			ServiceLevel Sl = SelectedServiceLevel();
			if (Sl != null && MessageBox.Show("Delete the service level " + Sl.NewName + "?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				Model.DeleteServiceLevelLocally(Sl);
		}

		private void MoveServiceLevel(int by)
		{
			ServiceLevel Sl = SelectedServiceLevel();
			// Bounded at both ends by the list index: with four levels, moving index 3 down gives
			// 4 and is ignored.
			int To = LbServiceLevels.SelectedIndex + by;
			if (Sl != null && To >= 0 && To < Model.ServiceLevelObjects.Count)
				Model.MoveServiceLevelLocally(Sl, To);
		}

		private void BtnServiceLevelUp_Click(object sender, RoutedEventArgs e) => MoveServiceLevel(-1);

		private void BtnServiceLevelDown_Click(object sender, RoutedEventArgs e) => MoveServiceLevel(1);

		private async void BtnServiceLevelSave_Click(object sender, RoutedEventArgs e)
		{
			await Task.Run(Model.SaveServiceLevels);
		}
		#endregion Service Levels

		#region Zones

		/// <summary>
		/// Keeps the editing flag and the read-only flag opposite to each other.
		/// </summary>
		private void SetZoneEditing(bool editing)
		{
			Model.IsEditingZone = editing;
			Model.IsZoneTextBoxReadOnly = !editing;
		}

		private void BtnZoneNew_Click(object sender, RoutedEventArgs e)
		{
			Model.IsNewZone = true;
			Model.CurrentlyEditedZone = null;
			Model.SelectedZoneName = "";
			Model.SelectedZoneAbbreviation = "";
			// SortIndex is zero-based while SelectedSortOrder is shown one-based: with three zones
			// a new zone gets index 3, shown as "4".
			Model.SelectedZoneSortIndex = Model.Zones.Count;
			Model.SelectedSortOrder = (Model.Zones.Count + 1).ToString();
			SetZoneEditing(true);
		}

		private void BtnZoneEdit_Click(object sender, RoutedEventArgs e)
		{
			if (LvZones.SelectedItem is RateWizardModel.EditZone Zone)
			{
				Model.IsNewZone = false;
				Model.CurrentlyEditedZone = Zone;
				Model.SelectedZoneName = Zone.Name;
				Model.SelectedZoneAbbreviation = Zone.Abbreviation;
				Model.SelectedZoneSortIndex = Zone.SortIndex;
				Model.SelectedSortOrder = (Zone.SortIndex + 1).ToString();
				SetZoneEditing(true);
			}
		}

		private void BtnZoneUpdate_Click(object sender, RoutedEventArgs e)
		{
			if (!Model.IsEditingZone || Model.SelectedZoneName.IsNullOrWhiteSpace())
				return;
			// AddUpdateZoneLocally returns error text; a blank result means success, which leaves
			// edit mode, while an error keeps the fields for correction.
			string Error = Model.AddUpdateZoneLocally();
			if (Error.IsNotNullOrWhiteSpace())
				MessageBox.Show(Error, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			else
				BtnZoneCancel_Click(sender, e);
		}

		private void BtnZoneCancel_Click(object sender, RoutedEventArgs e)
		{
			Model.IsNewZone = false;
			Model.CurrentlyEditedZone = new RateWizardModel.EditZone();
			Model.SelectedZoneName = "";
			Model.SelectedZoneAbbreviation = "";
			Model.SelectedSortOrder = "";
			SetZoneEditing(false);
		}

		private void BtnZoneDelete_Click(object sender, RoutedEventArgs e)
		{
			if (LvZones.SelectedItem is RateWizardModel.EditZone Zone
			    && MessageBox.Show("Delete the zone " + Zone.Name + "?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				Model.DeleteZoneLocally(Zone);
		}

		private void MoveZone(int by)
		{
			// Same bounds rule as the service levels, using the list view position.
			int To = LvZones.SelectedIndex + by;
			if (LvZones.SelectedItem is RateWizardModel.EditZone Zone && To >= 0 && To < Model.Zones.Count)
				Model.MoveZoneLocally(Zone, To);
		}

		private void BtnZoneUp_Click(object sender, RoutedEventArgs e) => MoveZone(-1);

		private void BtnZoneDown_Click(object sender, RoutedEventArgs e) => MoveZone(1);

		private async void BtnZoneSave_Click(object sender, RoutedEventArgs e)
		{
			// After the zones are saved, the matrices and the surcharge zone check boxes are
			// rebuilt, since both list zones by name.
			await Task.Run(() => Model.Execute_SaveZones());
			RebuildMatrices();
			PopulateSurchargeZonesList();
		}
		#endregion Zones

		#region Price Matrix

		private void RebuildMatrices()
		{
			// Redraws all four views in order: editable rates, editable lanes, the lane list, then
			// the read-only test prices.
			BuildPriceMatrix(GridPriceMatrix, true, true);
			BuildPriceMatrix(GridLanePricingMatrix, false, true);
			BuildGridLanePricing();
			BuildPriceMatrix(GridLaneTestMatrix, true, false);
		}

		/// <summary>
		/// Draws a from-zone (rows) by to-zone (columns) matrix of the current rates (none until a
		/// package type and a service level are selected). A rate matrix
		/// edits the values of cells without a formula; a lane matrix edits the lane number of cells
		/// with a formula; a matrix that is not editable shows the price for the test pieces and
		/// weight.
		/// </summary>
		public void BuildPriceMatrix(Grid grid, bool isRate, bool isEditable)
		{
			// Everything is cleared first, so a rebuild with fewer zones leaves no stale cells;
			// with no package type or service level chosen, the grid stays empty.
			grid.Children.Clear();
			grid.RowDefinitions.Clear();
			grid.ColumnDefinitions.Clear();
			if (Model.SelectedPackageTypeForMatrix.IsNullOrWhiteSpace() || Model.SelectedServiceLevelForMatrix.IsNullOrWhiteSpace())
				return;

			// Zone names are both the headers and the keys used to look up each cell's rate.
			List<string> Names = Model.Zones.Select(Z => Z.Name).ToList();
			// The <= makes one extra row and column for the headers: three zones give a 4 by 4
			// grid.
			for (int I = 0; I <= Names.Count; I++)
			{
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			}

			for (int I = 0; I < Names.Count; I++)
			{
				AddToGrid(grid, new TextBlock { Text = Names[I], FontWeight = FontWeights.Bold, Margin = new Thickness(4, 2, 4, 2) }, 0, I + 1);
				AddToGrid(grid, new TextBlock { Text = Names[I], FontWeight = FontWeights.Bold, Margin = new Thickness(4, 2, 4, 2) }, I + 1, 0);
			}

			// Text that does not parse leaves the test pieces or weight at 0.
			decimal.TryParse(TbTestPieces.Text, out decimal Pieces);
			decimal.TryParse(TbTestWeight.Text, out decimal Weight);

			for (int From = 0; From < Names.Count; From++)
			{
				for (int To = 0; To < Names.Count; To++)
				{
					// GetCurrentRate adds an empty rate for a pair that has none to both
					// CurrentlyLoadedRates and SdRates, so drawing a matrix can create items.
					LocalRateMatrixItem Rate = Model.GetCurrentRate(Names[From], Names[To]);
					bool HasFormula = Rate.Formula.IsNotNullOrWhiteSpace();
					UIElement Cell;
					// A read-only matrix shows the test price. When isRate equals HasFormula the
					// cell belongs to the other matrix and is shown gray: the lane label in the
					// rate matrix, or "-" in the lane matrix. Only the remaining cells get a text
					// box.
					if (!isEditable)
						Cell = new TextBlock { Text = TestPrice(Rate, Pieces, Weight).ToString("0.00"), Margin = new Thickness(4, 2, 4, 2) };
					else if (isRate == HasFormula)
						Cell = new TextBlock { Text = HasFormula ? (string)Application.Current.TryFindResource("RateWizardTabLanesLane") + " " + (int)Rate.Value : "-", Margin = new Thickness(4, 2, 4, 2), Foreground = System.Windows.Media.Brushes.Gray };
					else
					{
						// Tag carries the rate to RateCell_LostFocus; lane cells show Value cut to
						// a whole lane number.
						TextBox Tb = new TextBox { MinWidth = 50, Margin = new Thickness(1), Tag = Rate, Text = isRate ? Rate.Value.ToString() : ((int)Rate.Value).ToString() };
						// Binds through the inherited DataContext, so locking the matrix makes
						// every cell read-only at once.
						Tb.SetBinding(TextBox.IsReadOnlyProperty, new Binding(nameof(RateWizardModel.IsPriceMatrixLocked)));
						Tb.LostFocus += RateCell_LostFocus;
						Cell = Tb;
					}
					AddToGrid(grid, Cell, From + 1, To + 1);
				}
			}
		}

		/// <summary>
		/// The price of one cell as a shipment is priced: the value, or the formula of the cell's lane.
		/// </summary>
		private static decimal TestPrice(LocalRateMatrixItem rate, decimal pieces, decimal weight)
		{
			if (rate.Formula.IsNullOrWhiteSpace())
				return rate.Value;
			// A formula cell uses the lane chosen by its Value; when that lane gives nothing, the
			// whole formula is evaluated.
			string Formula = EvaluateRateFormulaHelper.GetFormulaForLane(rate.Formula, (int)rate.Value);
			if (Formula.IsNullOrWhiteSpace())
				Formula = rate.Formula;
			return EvaluateRateFormulaHelper.EvaluateFullFormula(Formula, pieces, weight, 0, !EvaluateRateFormulaHelper.IsFormula(Formula));
		}

		private void RateCell_LostFocus(object sender, RoutedEventArgs e)
		{
			// Edits are ignored while the matrix is locked.
			if (sender is TextBox Tb && Tb.Tag is LocalRateMatrixItem Rate && !Model.IsPriceMatrixLocked)
			{
				// Text that does not parse, or an unchanged value, is dropped, and the text is
				// then reset from the rate below.
				if (decimal.TryParse(Tb.Text, out decimal Value) && Value != Rate.Value)
				{
					// A formula cell keeps only the whole lane number: typing 2.7 stores lane 2.
					Rate.Value = Rate.Formula.IsNullOrWhiteSpace() ? Value : (int)Value;
					// Compares the pair named by the previous selection, set by LoadSelectedRates,
					// with the saved items, and marks it modified and pending if any cell differs.
					Model.CheckMatrixForModification();
					// Only the test matrix is redrawn; the edit grids keep their text boxes.
					BuildPriceMatrix(GridLaneTestMatrix, true, false);
				}
				// Shows the stored value again, so rejected or truncated input is visible at once.
				Tb.Text = Rate.Formula.IsNullOrWhiteSpace() ? Rate.Value.ToString() : ((int)Rate.Value).ToString();
			}
		}

		private void BtnLockUnlock_Click(object sender, RoutedEventArgs e)
		{
			Model.IsPriceMatrixLocked = !Model.IsPriceMatrixLocked;
		}

		private async void BtnSaveRates_Click(object sender, RoutedEventArgs e)
		{
			// Checked first so the last edits count among the modified pairs.
			Model.CheckMatrixForModification();
			// Collects the differing cells of every modified pair, not just the one on screen.
			RateMatrixItems Items = Model.GetModifiedRateMatrixItems();
			if (Items.Count > 0)
			{
				await Model.Execute_SaveRateMatricies(Items);
				MessageBox.Show("Saved " + Items.Count + " rates.", "Rates", MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}

		/// <summary>
		/// Applies the selected action (initialise to 0, add, multiply, initialise to the value) to
		/// every cell of the current rates that has no formula.
		/// </summary>
		private void BtnApplyAction_Click(object sender, RoutedEventArgs e)
		{
			if (Model.IsPriceMatrixLocked)
				return;
			// The action is the position of the chosen line in ComboActionLines. Index 0 sets 0, 1
			// adds, 2 multiplies and 4 sets the value; any other index, including 3, changes
			// nothing. With a value of 10 and ActionValue 2, add gives 12 and multiply gives 20.
			int Action = Model.ComboActionLines.IndexOf(Model.SelectedActionForMatrix);
			foreach (string From in Model.Zones.Select(Z => Z.Name).ToList())
			{
				foreach (string To in Model.Zones.Select(Z => Z.Name).ToList())
				{
					LocalRateMatrixItem Rate = Model.GetCurrentRate(From, To);
					// Formula cells are skipped because their Value is a lane number, not a price.
					if (Rate.Formula.IsNotNullOrWhiteSpace())
						continue;
					switch (Action)
					{
					case 0:
						Rate.Value = 0;
						break;
					case 1:
						Rate.Value += Model.ActionValue;
						break;
					case 2:
						Rate.Value *= Model.ActionValue;
						break;
					case 4:
						Rate.Value = Model.ActionValue;
						break;
					}
				}
			}
			Model.CheckMatrixForModification();
			RebuildMatrices();
		}

		private void BtnCopyRates_Click(object sender, RoutedEventArgs e)
		{
			// SdRates is keyed by "package type / service level", the text FormatRateName builds,
			// so the chosen pair must be such a key.
			if (!Model.IsPriceMatrixLocked && CbActivePairs.SelectedItem is string Pair && Model.SdRates.TryGetValue(Pair, out List<LocalRateMatrixItem> Rates))
			{
				// Iterates over a copy: when the source is the current pair, GetCurrentRate may
				// add to that same list, and changing a list while iterating it would throw.
				foreach (LocalRateMatrixItem Source in Rates.ToList())
				{
					LocalRateMatrixItem Rate = Model.GetCurrentRate(Source.FromZone, Source.ToZone);
					Rate.Value = Source.Value;
					Rate.Formula = Source.Formula;
				}
				Model.CheckMatrixForModification();
				RebuildMatrices();
			}
		}

		private void BtnTestLanes_Click(object sender, RoutedEventArgs e)
		{
			BuildPriceMatrix(GridLaneTestMatrix, true, false);
		}
		#endregion Price Matrix

		#region Lanes

		private List<string> CurrentLanes()
		{
			// Lanes come from the first non-blank formula among the current rates, since SetLanes
			// gives every cell the same formula.
			string Formula = Model.CurrentlyLoadedRates.Select(R => R.Formula).FirstOrDefault(F => F.IsNotNullOrWhiteSpace()) ?? "";
			return EvaluateRateFormulaHelper.BreakFormulaIntoLanes(Formula);
		}

		/// <summary>
		/// Gives every cell of the current rates the formula built from the lanes; a cell that had
		/// no formula goes to lane 1, and no lanes at all leaves plain values of 0.
		/// </summary>
		private void SetLanes(List<string> lanes, Func<int, int> newLane)
		{
			// No lanes means an empty formula, which turns every cell back into a plain value.
			string Formula = lanes.Count > 0 ? EvaluateRateFormulaHelper.BuildFormulaFromLanes(lanes) : "";
			foreach (string From in Model.Zones.Select(Z => Z.Name).ToList())
			{
				foreach (string To in Model.Zones.Select(Z => Z.Name).ToList())
				{
					LocalRateMatrixItem Rate = Model.GetCurrentRate(From, To);
					// With no formula every cell becomes 0. A cell that had a plain value moves to
					// lane 1, and a cell already on a lane is renumbered by newLane.
					if (Formula.IsNullOrWhiteSpace())
						Rate.Value = 0;
					else if (Rate.Formula.IsNullOrWhiteSpace())
						Rate.Value = 1;
					else
						Rate.Value = newLane((int)Rate.Value);
					// Every cell gets the formula, so the whole matrix switches to lanes together.
					Rate.Formula = Formula;
				}
			}
			Model.CheckMatrixForModification();
			RebuildMatrices();
		}

		/// <summary>
		/// Lists the lanes of the current formula, each with a button that opens the formula editor.
		/// </summary>
		public void BuildGridLanePricing()
		{
			GridLanePricing.Children.Clear();
			// The leading blank entry fails int.TryParse in BtnAddLane_Click, so choosing it adds
			// nothing; RemoveLanes has no such entry.
			Model.Lanes.Clear();
			Model.Lanes.Add(" ");
			Model.RemoveLanes.Clear();

			List<string> Lanes = CurrentLanes();
			for (int I = 0; I < Lanes.Count; I++)
			{
				string Lane = (I + 1).ToString();
				Model.Lanes.Add(Lane);
				Model.RemoveLanes.Add(Lane);

				DockPanel Row = new DockPanel { Margin = new Thickness(2) };
				// Tag holds the zero-based lane index; the New button below uses -1.
				Button Edit = new Button { Content = (string)Application.Current.TryFindResource("RateWizardTabLanesEdit"), Padding = new Thickness(8, 0, 8, 0), Margin = new Thickness(2), Tag = I };
				Edit.Click += BtnEditLane_Click;
				DockPanel.SetDock(Edit, Dock.Left);
				Row.Children.Add(Edit);
				// Newlines are replaced so each lane fits on one line.
				Row.Children.Add(new TextBlock { Text = (string)Application.Current.TryFindResource("RateWizardTabLanesLane") + " " + Lane + ": " + Lanes[I].Replace("\n", "  "), TextTrimming = TextTrimming.CharacterEllipsis, VerticalAlignment = VerticalAlignment.Center });
				GridLanePricing.Children.Add(Row);
			}

			Button New = new Button { Content = (string)Application.Current.TryFindResource("RateWizardTabLanesNewLane"), Padding = new Thickness(8, 0, 8, 0), Margin = new Thickness(4, 2, 2, 2), HorizontalAlignment = HorizontalAlignment.Left, Tag = -1 };
			New.Click += BtnEditLane_Click;
			GridLanePricing.Children.Add(New);
		}

		private void BtnEditLane_Click(object sender, RoutedEventArgs e)
		{
			if (Model.IsPriceMatrixLocked || !(sender is Button Btn) || !(Btn.Tag is int Index))
				return;
			List<string> Lanes = CurrentLanes();
			// An existing lane opens with its text, and a new lane starts empty.
			string Lane = Index >= 0 ? Lanes[Index] : "";
			string NewLane = new EditRateFormulaWindow(Window.GetWindow(this)).ShowEditRateFormulaWindow(Lane);
			// Only an exact empty string is treated as no change.
			if (NewLane != string.Empty)
			{
				if (Index >= 0)
					Lanes[Index] = NewLane;
				else
					Lanes.Add(NewLane);
				// The identity mapping keeps every cell on its lane number.
				SetLanes(Lanes, L => L);
			}
		}

		private void BtnAddLane_Click(object sender, RoutedEventArgs e)
		{
			if (!Model.IsPriceMatrixLocked && int.TryParse(CbLanes.SelectedItem as string, out int Lane))
			{
				List<string> Lanes = CurrentLanes();
				// Lane numbers in the combo box are one-based; choosing 2 with lanes [a, b] gives
				// [a, b, b].
				Lanes.Add(Lanes[Lane - 1]);
				SetLanes(Lanes, L => L);
			}
		}

		private void BtnRemoveLane_Click(object sender, RoutedEventArgs e)
		{
			if (!Model.IsPriceMatrixLocked && int.TryParse(CbRemoveLanes.SelectedItem as string, out int Lane))
			{
				List<string> Lanes = CurrentLanes();
				Lanes.RemoveAt(Lane - 1);
				// Removing lane 2 of three moves cells on lane 2 to lane 1 and cells on lane 3 to
				// lane 2, and lane 1 stays. Removing the only lane leaves no formula, so every
				// cell becomes 0.
				SetLanes(Lanes, L => L == Lane ? 1 : L > Lane ? L - 1 : L);
			}
		}
		#endregion Lanes

		#region Surcharges

		private static void AddCheckBoxes(Panel panel, IEnumerable<string> names)
		{
			panel.Children.Clear();
			// The panel is emptied first, so every tick is lost on a repopulate; blank names get
			// no box.
			foreach (string Name in names.Where(N => N.IsNotNullOrWhiteSpace()))
				panel.Children.Add(new CheckBox { Content = Name, Margin = new Thickness(2, 2, 8, 2) });
		}

		public void PopulateSurchargePackageTypeList()
		{
			AddCheckBoxes(GridSurchargePackageTypes, Model.PackageTypeNames);
		}

		public void PopulateSurchargeServiceLevelList()
		{
			AddCheckBoxes(GridSurchargeServiceLevels, Model.ServiceLevelNamesForMatrix);
		}

		public void PopulateSurchargeZonesList()
		{
			AddCheckBoxes(GridSurchargeFromToZones, Model.Zones.Select(Z => Z.Name));
			AddCheckBoxes(GridSurchargeToFromZones, Model.Zones.Select(Z => Z.Name));
		}

		private void ClearSurchargeCheckBoxes()
		{
			foreach (Panel P in new Panel[] { GridSurchargePackageTypes, GridSurchargeServiceLevels, GridSurchargeFromToZones, GridSurchargeToFromZones })
			{
				foreach (CheckBox C in P.Children.OfType<CheckBox>())
					C.IsChecked = false;
			}
		}

		private void RbServiceLevels_Checked(object sender, RoutedEventArgs e)
		{
			// The "All" button is checked while the page is still being built, before the later
			// controls and the model exist.
			if (Model == null)
				return;
			// Both model flags mirror the buttons; BuildSurchargeFormula writes an empty
			// service-level list when "All" is checked.
			Model.IsRbServiceLevelsAllChecked = RbServiceLevelsAll.IsChecked == true;
			Model.IsRbServiceLevelsSelectedChecked = RbServiceLevelsSelected.IsChecked == true;
			GridSurchargeServiceLevels.IsEnabled = RbServiceLevelsSelected.IsChecked == true;
		}

		private void BtnSurchargeNew_Click(object sender, RoutedEventArgs e)
		{
			ClearSurchargeCheckBoxes();
			// Checking "All" raises RbServiceLevels_Checked when it changes, which disables the
			// service-level boxes.
			RbServiceLevelsAll.IsChecked = true;
			Model.SelectedSurchargeObject = null;
			Model.SelectedSurcharge = "";
			Model.SurchargeName = "";
			Model.SelectedSurchargeValue = 0;
			Model.IsNewSurcharge = true;
			Model.IsEditingSurcharge = true;
		}

		private void BtnSurchargeEdit_Click(object sender, RoutedEventArgs e)
		{
			if (LbSurcharges.SelectedItem is Charge Surcharge)
			{
				ClearSurchargeCheckBoxes();
				Model.SelectedSurchargeObject = Surcharge;
				Model.SelectedSurcharge = Surcharge.Formula;
				// The boxes are cleared before the model loads the surcharge, so ticks from an
				// earlier one do not carry over.
				Model.LoadSelectedSurcharge();
			}
		}

		private void BtnSurchargeUpdate_Click(object sender, RoutedEventArgs e)
		{
			// Update always ends edit mode afterwards, whatever the model did.
			Model.AddUpdateSurchargeLocally();
			BtnSurchargeCancel_Click(sender, e);
		}

		private void BtnSurchargeCancel_Click(object sender, RoutedEventArgs e)
		{
			Model.IsNewSurcharge = false;
			Model.IsEditingSurcharge = false;
		}

		private void BtnSurchargeDelete_Click(object sender, RoutedEventArgs e)
		{
			if (LbSurcharges.SelectedItem is Charge Surcharge
			    && MessageBox.Show("Delete the surcharge " + Surcharge.Label + "?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				// DeleteSurchargeLocally acts on SelectedSurchargeObject, so it is set first.
				Model.SelectedSurchargeObject = Surcharge;
				Model.DeleteSurchargeLocally();
			}
		}
		#endregion Surcharges

		#region Import

		private void BtnBrowseImportFile_Click(object sender, RoutedEventArgs e)
		{
			// The button's Tag names the kind; "Packages", "Services", "Zones" and "Rates" are
			// known, and any other value is the zone members file.
			string Kind = (string)((Button)sender).Tag;
			OpenFileDialog Dialog = new OpenFileDialog { Filter = "Tab separated files (*.txt;*.tsv;*.tab)|*.txt;*.tsv;*.tab|All files (*.*)|*.*" };
			if (Dialog.ShowDialog(Window.GetWindow(this)) != true)
				return;

			string Header = Kind switch
			{
				"Packages" => Model.HeaderPackageTypes,
				"Services" => Model.HeaderServiceLevels,
				"Zones"    => Model.HeaderZones,
				"Rates"    => Model.HeaderRates,
				_          => null
			};
			// The zone members file has no header to check.
			if (Header != null)
			{
				// CheckHeader returns whether the file passed, with the message shown when it did
				// not.
				var (Passed, Result) = Model.CheckHeader(Dialog.FileName, Header);
				if (!Passed)
				{
					MessageBox.Show(Result, "Import", MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}
			}

			switch (Kind)
			{
			case "Packages":
				Model.ImportFileNamePackages = Dialog.FileName;
				break;
			case "Services":
				Model.ImportFileNameServices = Dialog.FileName;
				break;
			case "Zones":
				Model.ImportFileNameZones = Dialog.FileName;
				break;
			case "Rates":
				Model.ImportFileNameRates = Dialog.FileName;
				break;
			default:
				Model.ImportFileNameZoneMembers = Dialog.FileName;
				break;
			}
			// Called after each file is chosen.
			Model.EnableImportButton();
		}

		/// <summary>
		/// Imports package types, service levels, zones and rates (and zone members when a file is
		/// named), then reloads the lists and the matrices.
		/// </summary>
		private async void BtnImport_Click(object sender, RoutedEventArgs e)
		{
			// The wait cursor stays until the finally block.
			Mouse.OverrideCursor = Cursors.Wait;
			List<string> Errors = new List<string>();
			try
			{
				await Task.Run(() =>
				{
					// The four imports run in this order, each even if an earlier one failed; each
					// failure message is kept for the summary.
					foreach (Func<(bool, string)> Import in new Func<(bool, string)>[] { Model.ImportPackageTypes, Model.ImportServiceLevels, Model.ImportZones, Model.ImportRates })
					{
						var (Ok, Message) = Import();
						if (!Ok)
							Errors.Add(Message);
					}
					// Zone members are imported only when a file was chosen, and this import's
					// result is not collected.
					if (Model.ImportFileNameZoneMembers.IsNotNullOrWhiteSpace())
						Model.ImportZoneMembers();
				});
				// Reloads the saved rate matrix items, the service level list and the grouped
				// rates, then reselects the current pair, which redraws the matrices.
				await Model.GlobalDataModel.GetRateMatrixItems();
				Model.ServiceLevels = Model.GetServiceLevels();
				Model.LoadRates();
				Model.LoadSelectedRates();
				PopulateSurchargeZonesList();
			}
			catch (Exception Ex)
			{
				Logging.WriteLogLine("Exception thrown: " + Ex);
				// An exception ends the remaining steps; its message joins the summary.
				Errors.Add(Ex.Message);
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
			// One message for all: "Import finished." or the errors, one per line.
			MessageBox.Show(Errors.Count == 0 ? "Import finished." : string.Join("\n", Errors), "Import", MessageBoxButton.OK,
			                Errors.Count == 0 ? MessageBoxImage.Information : MessageBoxImage.Error);
		}
		#endregion Import
	}
}

/*
 * Builds the package section of the trip entry page in code, one grid row per trip package, and
 * keeps those rows in step with the model. BuildNewPackageTypeRow raises the row number it is
 * given by one, so a caller's position n lands on grid row n + 1 and binds every editable field
 * two-way to model.TripPackages[n]. The package must therefore already be in that list at that
 * index before the row's bindings are made. Each control is named "Row_{grid row}_{field}", and
 * the later methods find controls again by these names rather than by holding references.
 * BuildNewPackageTotalRow appends a read-only totals row whose hard-coded columns match the column
 * order of the package rows.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Utils;
using Protocol.Data;
using EvveRen;
using ViewModels.Trips.Boards.Common;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using Image = System.Windows.Controls.Image;

namespace ViewModels.Trips.TripEntry
{
    /// <summary>
    /// Interaction logic for TripEntry.xaml
    /// </summary>
    public partial class TripEntry : Page
    {
        #region Public Methods

        /// <summary>
        /// Add a new row of package controls to the trip items grid
        /// </summary>
        /// <param name="model">DataContext model</param>
        /// <param name="newRowNumber">New row number</param>
        /// <param name="tp">Optional trip package to prefill values</param>
        /// <param name="showDefaultCheckboxes">Show the default checkboxes</param>
        public void BuildNewPackageTypeRow(TripEntryModel model, int newRowNumber, TripPackage tp = null, bool showDefaultCheckboxes = false)
        {
            // Adding 1 here temporarily
            newRowNumber++;

            // Default pieces and weight
            if (tp == null)
            {
                // With no package supplied, a new one is filled from the model's default pieces
                // and weight. Appending it at the end only puts it at index newRowNumber - 1 when
                // the caller passes the current package count. For example, with three packages a
                // caller passes 3, which becomes grid row 4, and the new package sits at index 3.
                decimal pieces = model.GetPiecesDefault();
                decimal weight = model.GetWeightDefault();

                // Need to create a package
                tp = new DisplayPackage(new TripPackage())
                {
                    Weight = weight,
                    Pieces = pieces
                };

                // The list is read, grown, and then assigned back through the TripPackages
                // property, so that property's setter runs for the addition. The element added is
                // a fresh DisplayPackage built from tp. The bindings below read it by index, not
                // through tp.
                var temp = model.TripPackages;
                temp.Add(new DisplayPackage(tp));
                model.TripPackages = temp;
            }
            // Check to make sure pieces and weight are not below their allowed minimum. Force to 1
            else
            {
                // A supplied package is expected to be in model.TripPackages already at index
                // newRowNumber - 1. Only its own pieces and weight are raised to 1 here. A
                // fractional weight such as 0.5 is kept when the weight field allows values below one.
                if (tp.Pieces < 1) tp.Pieces = 1;
                // Pieces and weight of zero or less always become 1. With fractional weights
                // allowed, a weight of 0.5 stays, while 0 becomes 1. Without them, 0.5 also
                // becomes 1.
                if (tp.Weight < 1 && !(model.IsMinimumWeightChangeLessThanOne && tp.Weight > 0)) tp.Weight = 1;
            }

            // Column number needs to be manipulated for each row that is added, since a new column index needs to be added for each added row.
            int columnIndex = 0;

            #region Package type stack panel

            // Controls take columns in creation order through columnIndex++: package type 0,
            // weight 1, pieces 2, length 3, width 4, height 5, original 6, QH 7, rate 8, add 9,
            // remove 10 and edit inventory 11. BuildNewPackageTotalRow relies on columns 1, 2, 6
            // and 8.
            StackPanel sp = new StackPanel
            {
                Name = "SpDefaultPackageType",
                Orientation = Orientation.Horizontal
            };

            // The default checkbox is always created, even when it is not shown. It is Hidden
            // rather than Collapsed, so it keeps its space and the combo box sits at the same
            // offset in every row.
            CheckBox cb = new CheckBox
            {
                Name = "CbPackageTypeDefault",
                Background = Brushes.White,
                VerticalContentAlignment = VerticalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
            cb.Checked += (o, e) => CbPackageTypeDefault_Checked(o, e);
            cb.Unchecked += (o, e) => CbPackageTypeDefault_Unchecked(o, e);
            if (!showDefaultCheckboxes)
            {
                cb.Visibility = Visibility.Hidden;
            }

            sp.Children.Add(cb);

            // The grid row number in this name is what ChangePackageTypeInRow searches for. The
            // "_PackageType" suffix is what the UpdatePackageTypesInComboBoxes methods match on.
            ComboBox cmb = new ComboBox
            {
                Name = "Row_" + newRowNumber.ToString() + "_PackageType",
                ItemsSource = model.PackageTypes,
                Background = Brushes.White,
                BorderBrush = Brushes.White,
            };

            // The source is the package at newRowNumber - 1, so it has to be in model.TripPackages
            // before this point; the prefill branch above guarantees that only for a new package.
            Binding bPackageType = new Binding()
            {
                Path = new PropertyPath("PackageType"),
                Source = model.TripPackages[newRowNumber - 1],
            };
            cmb.SetBinding(ComboBox.SelectedItemProperty, bPackageType);
            // The handler is attached after the binding but before the explicit selection below,
            // so that selection can raise OnPackageTypeChange when it differs from the bound
            // value.
            cmb.SelectionChanged += new SelectionChangedEventHandler(OnPackageTypeChange);

            sp.Children.Add(cmb);

            this.gridTripItems.Children.Add(sp);
            Grid.SetRow(sp, newRowNumber);
            Grid.SetColumn(sp, columnIndex++);

            // A package that already has a non-blank type keeps it. Otherwise the model's default
            // package type is selected.
            if (model.TripPackages != null && model.TripPackages.Count > 0 && model.TripPackages[newRowNumber - 1].PackageType.IsNotNullOrWhiteSpace())
                cmb.SelectedItem = model.TripPackages[newRowNumber - 1].PackageType;
            else
                cmb.SelectedItem = model.GetPackageDefault();

            #endregion Package type stack panel

            #region Weight

            // The weight column has the same layout as the package type column, a default checkbox
            // followed by the editor, with a minimum width of 70.
            sp = new StackPanel
            {
                Name = "SpDefaultWeight",
                Orientation = Orientation.Horizontal,
                MinWidth = 70
            };
            cb = new CheckBox
            {
                Name = "CbWeightDefault",
                Background = Brushes.White,
                VerticalContentAlignment = VerticalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            cb.Checked += (o, e) => CbWeightDefault_Checked(o, e);
            cb.Unchecked += (o, e) => CbWeightDefault_Unchecked(o, e);
            if (!showDefaultCheckboxes)
            {
                cb.Visibility = Visibility.Hidden;
            }

            sp.Children.Add(cb);

            // The weight editor depends on whether fractional weights are allowed. DecimalUpDown
            // is used when they are, and IntegerUpDown, limited to whole numbers of 1 or more,
            // when they are not. Inside this branch the flag is true, so both ternaries give 0.1
            // for the minimum and the step.
            if (model.IsMinimumWeightChangeLessThanOne)
            {
                DecimalUpDown tb2 = new DecimalUpDown
                {
                    Name = "Row_" + newRowNumber.ToString() + "_Weight",
                    AllowTextInput = true,
                    MinWidth = 70,
                    Minimum = model.IsMinimumWeightChangeLessThanOne ? 0.1M : 1.0M,
                    Increment = model.IsMinimumWeightChangeLessThanOne ? 0.1M : 1.0M,
                };

                // The Weight binding is two-way, so a value typed or stepped here is written
                // straight into the package object at index newRowNumber - 1.
                if (model.TripPackages != null && newRowNumber > 0)
                {
                    bPackageType = new Binding()
                    {
                        Path = new PropertyPath("Weight"),
                        Mode = BindingMode.TwoWay,
                        Source = model.TripPackages[newRowNumber - 1]
                    };
                    tb2.SetBinding(DecimalUpDown.ValueProperty, bPackageType);
                }

                // The whole text is selected on keyboard focus and on mouse capture, so typing
                // replaces the old value. The two LostFocus handlers run in the order they are
                // attached: totals are recalculated first, then OnWeightChange runs. Typed
                // characters pass through FloatTextBox_PreviewTextInput before the control sees
                // them.
                tb2.GotKeyboardFocus += new KeyboardFocusChangedEventHandler((_, e) => SelectAllText(e));
                tb2.GotMouseCapture += new MouseEventHandler((_, e) => SelectAllText(e));
                tb2.LostFocus += (_, _) => RecalculateTripItemTotalsEvent();
                tb2.PreviewTextInput += new TextCompositionEventHandler(FloatTextBox_PreviewTextInput);
                tb2.LostFocus += new RoutedEventHandler(OnWeightChange);

                sp.Children.Add(tb2);

            }
            else
            {
                // The whole-number editor starts at a minimum of 1, which matches the rule above
                // that forces non-fractional weights below 1 up to 1.
                IntegerUpDown tb2 = new IntegerUpDown
                {
                    Name = "Row_" + newRowNumber.ToString() + "_Weight",
                    AllowTextInput = true,
                    MinWidth = 70,
                    Minimum = 1,
                    Increment = 1,
                };
                if (newRowNumber > 0)
                {
                    bPackageType = new Binding()
                    {
                        Path = new PropertyPath("Weight"),
                        Mode = BindingMode.TwoWay,
                        Source = model.TripPackages[newRowNumber - 1]
                    };
                    tb2.SetBinding(IntegerUpDown.ValueProperty, bPackageType);
                }

                // The handlers are the same as for the decimal editor, so both kinds of weight
                // field recalculate totals and call OnWeightChange when focus leaves.
                tb2.GotKeyboardFocus += new KeyboardFocusChangedEventHandler((_, e) => SelectAllText(e));
                tb2.GotMouseCapture += new MouseEventHandler((_, e) => SelectAllText(e));
                tb2.LostFocus += (_, _) => RecalculateTripItemTotalsEvent();
                tb2.PreviewTextInput += new TextCompositionEventHandler(FloatTextBox_PreviewTextInput);
                tb2.LostFocus += new RoutedEventHandler(OnWeightChange);

                sp.Children.Add(tb2);
            }

            // Grid.SetRow and Grid.SetColumn are attached properties, so setting them before or
            // after the panel is added to the grid gives the same placement.
            Grid.SetRow(sp, newRowNumber);
            Grid.SetColumn(sp, columnIndex++);

            gridTripItems.Children.Add(sp);

            #endregion Weight

            #region Pieces

            // The pieces column has its own default checkbox, wired to the pieces default handlers
            // and hidden in the same way when the checkboxes are not wanted.
            sp = new StackPanel
            {
                Name = "SpDefaultPieces",
                Orientation = Orientation.Horizontal
            };
            cb = new CheckBox
            {
                Name = "CbPiecesDefault",
                Background = Brushes.White,
                VerticalContentAlignment = VerticalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            cb.Checked += (o, e) => CbPiecesDefault_Checked(o, e);
            cb.Unchecked += (o, e) => CbPiecesDefault_Unchecked(o, e);
            if (!showDefaultCheckboxes)
            {
                cb.Visibility = Visibility.Hidden;
            }

            sp.Children.Add(cb);

            // Pieces have a minimum of 1, the same floor the prefill branch enforces.
            IntegerUpDown ios = new IntegerUpDown
            {
                Name = "Row_" + newRowNumber.ToString() + "_Pieces",
                AllowTextInput = true,
                MinWidth = 60,
                Minimum = 1,

            };

            // The binding is guarded only by a non-empty list, so index newRowNumber - 1 still has
            // to be present.
            if (model.TripPackages != null && model.TripPackages.Count > 0)
            {
                bPackageType = new Binding()
                {
                    Path = new PropertyPath("Pieces"),
                    Mode = BindingMode.TwoWay,
                    StringFormat = "{0:#}",
                    Source = model.TripPackages[newRowNumber - 1]
                };
                ios.SetBinding(IntegerUpDown.ValueProperty, bPackageType);
            }

            ios.GotKeyboardFocus += new KeyboardFocusChangedEventHandler((_, e) => SelectAllText(e));
            ios.GotMouseCapture += new MouseEventHandler((_, e) => SelectAllText(e));
            // Leaving the pieces field first recalculates totals, then OnPiecesChange runs.
            ios.LostFocus += (_, _) => RecalculateTripItemTotalsEvent();
            ios.LostFocus += new RoutedEventHandler(OnPiecesChange);

            sp.Children.Add(ios);

            Grid.SetRow(sp, newRowNumber);
            Grid.SetColumn(sp, columnIndex++);

            this.gridTripItems.Children.Add(sp);

            // TripItemsInventory is keyed by grid row number, while packages are indexed from 0.
            // Grid row 2 therefore pairs with TripPackages[1]. Once that row has one or more
            // inventory entries, its piece count can no longer be typed.
            if (model.TripItemsInventory.ContainsKey(newRowNumber) && model.TripItemsInventory[newRowNumber].Count > 0)
                ios.IsEnabled = false;

            #endregion Pieces

            #region Length

            // Length, width and height are text boxes bound two-way to the package. Their
            // IsEnabled is bound to the model's AreDIMFieldsEnabled, so the whole group follows
            // that flag.
            TextBox tb = new TextBox
            {
                Name = "Row_" + newRowNumber.ToString() + "_Length",
                VerticalContentAlignment = VerticalAlignment.Center
            };

            if (model.TripPackages != null && model.TripPackages.Count > 0)
            {
                bPackageType = new Binding()
                {
                    Path = new PropertyPath("Length"),
                    Mode = BindingMode.TwoWay,
                    Source = model.TripPackages[newRowNumber - 1]
                };
                tb.SetBinding(TextBox.TextProperty, bPackageType);
            }

            var eb = new Binding()
            {
                Path = new PropertyPath("AreDIMFieldsEnabled"),
                Source = model,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            // The enabled binding uses PropertyChanged as its update trigger, so a change reaches
            // the model as soon as it is made.
            tb.SetBinding(TextBox.IsEnabledProperty, eb);

            tb.GotKeyboardFocus += new KeyboardFocusChangedEventHandler((_, e) => SelectAllText(e));
            tb.GotMouseCapture += new MouseEventHandler((_, e) => SelectAllText(e));

            // This local value is applied after the binding, so each new row's dimension box
            // starts disabled. ToggleDIMFieldsEnabled later switches it by its name suffix.
            tb.IsEnabled = false;

            this.gridTripItems.Children.Add(tb);
            Grid.SetRow(tb, newRowNumber);
            Grid.SetColumn(tb, columnIndex++);

            #endregion Length

            #region Width

            // Width follows the same pattern as Length: the package's Width property, the same
            // enabled binding, and the same starting state.
            tb = new TextBox
            {
                Name = "Row_" + newRowNumber.ToString() + "_Width",
                VerticalContentAlignment = VerticalAlignment.Center
            };
            if (model.TripPackages != null && model.TripPackages.Count > 0)
            {
                bPackageType = new Binding()
                {
                    Path = new PropertyPath("Width"),
                    Mode = BindingMode.TwoWay,
                    Source = model.TripPackages[newRowNumber - 1]
                };
                tb.SetBinding(TextBox.TextProperty, bPackageType);
            }

            eb = new Binding()
            {
                Path = new PropertyPath("AreDIMFieldsEnabled"),
                Source = model,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            tb.SetBinding(TextBox.IsEnabledProperty, eb);

            tb.GotKeyboardFocus += new KeyboardFocusChangedEventHandler((_, e) => SelectAllText(e));
            tb.GotMouseCapture += new MouseEventHandler((_, e) => SelectAllText(e));

            tb.IsEnabled = false;

            this.gridTripItems.Children.Add(tb);
            Grid.SetRow(tb, newRowNumber);
            Grid.SetColumn(tb, columnIndex++);

            #endregion Width

            #region Height

            // Height completes the three dimension fields that ToggleDIMFieldsEnabled matches by
            // the "_Height" suffix.
            tb = new TextBox
            {
                Name = "Row_" + newRowNumber.ToString() + "_Height",
                VerticalContentAlignment = VerticalAlignment.Center
            };
            if (model.TripPackages != null && model.TripPackages.Count > 0)
            {
                bPackageType = new Binding()
                {
                    Path = new PropertyPath("Height"),
                    Mode = BindingMode.TwoWay,
                    Source = model.TripPackages[newRowNumber - 1]
                };
                tb.SetBinding(TextBox.TextProperty, bPackageType);
            }

            eb = new Binding()
            {
                Path = new PropertyPath("AreDIMFieldsEnabled"),
                Source = model,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            tb.SetBinding(TextBox.IsEnabledProperty, eb);

            tb.GotKeyboardFocus += new KeyboardFocusChangedEventHandler((_, e) => SelectAllText(e));
            tb.GotMouseCapture += new MouseEventHandler((_, e) => SelectAllText(e));

            tb.IsEnabled = false;

            this.gridTripItems.Children.Add(tb);
            Grid.SetRow(tb, newRowNumber);
            Grid.SetColumn(tb, columnIndex++);

            #endregion Height

            #region Original

            // The Original value's enabled state is bound to the model's IsDIM and not to
            // AreDIMFieldsEnabled, and is then set to false below.
            tb = new TextBox
            {
                Name = "Row_" + newRowNumber.ToString() + "_Original",
                VerticalContentAlignment = VerticalAlignment.Center
            };

            if (model.TripPackages != null && model.TripPackages.Count > 0)
            {
                bPackageType = new Binding()
                {
                    Path = new PropertyPath("Original"),
                    Mode = BindingMode.TwoWay,
                    Source = model.TripPackages[newRowNumber - 1]
                };
                tb.SetBinding(TextBox.TextProperty, bPackageType);
            }

            eb = new Binding()
            {
                Path = new PropertyPath("IsDIM"),
                Source = model,
            };
            tb.SetBinding(TextBox.IsEnabledProperty, eb);

            tb.GotKeyboardFocus += new KeyboardFocusChangedEventHandler((_, e) => SelectAllText(e));
            tb.GotMouseCapture += new MouseEventHandler((_, e) => SelectAllText(e));
            // Totals are recalculated on every text change of Original, not on lost focus, because
            // the totals row shows a total in the Original column.
            tb.TextChanged += (_, _) => RecalculateTripItemTotalsEvent();

            // Original is no longer editable
            tb.IsEnabled = false;

            this.gridTripItems.Children.Add(tb);
            Grid.SetRow(tb, newRowNumber);
            Grid.SetColumn(tb, columnIndex++);

            #endregion Original

            #region QH

            // The QH box binds to the package property spelled "Qh". A binding path must match the
            // property name exactly, so a mismatch would leave the box silently empty.
            tb = new TextBox
            {
                Name = "Row_" + newRowNumber.ToString() + "_QH",
                VerticalContentAlignment = VerticalAlignment.Center
            };

            if (model.TripPackages != null && model.TripPackages.Count > 0)
            {
                bPackageType = new Binding()
                {
                    Path = new PropertyPath("Qh"),
                    Mode = BindingMode.TwoWay,
                    Source = model.TripPackages[newRowNumber - 1]
                };
                tb.SetBinding(TextBox.TextProperty, bPackageType);
            }

            eb = new Binding()
            {
                Path = new PropertyPath("IsDIM"),
                Source = model,
            };
            tb.SetBinding(TextBox.IsEnabledProperty, eb);

            tb.GotKeyboardFocus += new KeyboardFocusChangedEventHandler((_, e) => SelectAllText(e));
            tb.GotMouseCapture += new MouseEventHandler((_, e) => SelectAllText(e));

            tb.IsEnabled = false;

            this.gridTripItems.Children.Add(tb);
            Grid.SetRow(tb, newRowNumber);
            Grid.SetColumn(tb, columnIndex++);

            #endregion QH

            #region Rate

            // The rate box has no binding and starts at "0". Its text changes only when other code
            // writes to it through its Row_{n}_Rate name.
            tb = new TextBox
            {
                Name = "Row_" + newRowNumber.ToString() + "_Rate",
                VerticalContentAlignment = VerticalAlignment.Center,
                IsReadOnly = true,
                Text = "0",
            };

            this.gridTripItems.Children.Add(tb);
            Grid.SetRow(tb, newRowNumber);
            Grid.SetColumn(tb, columnIndex++);

            #endregion Rate

            #region Add New Row

            // The image loads from a pack URI inside the ViewModels assembly's resources.
            // TryFindResource returns null for a missing key, which leaves the image without a
            // tooltip rather than throwing.
            Image imgAdd = new Image
            {
                Name = "Row_" + newRowNumber.ToString() + "_AddRow",
                Source = new BitmapImage(new Uri("pack://application:,,,/ViewModels;component/Resources/Images/Buttons/Table-Add_16x16.scale-100.png")),
                ToolTip = System.Windows.Application.Current.TryFindResource("TripEntryPackageAddRowTooltip"),
                Margin = new Thickness(3, 0, 0, 0)
            };
            // Clicking the add image goes to Image_MouseUp_1. Every row, including the first, gets
            // this handler.
            imgAdd.MouseUp += Image_MouseUp_1;

            this.gridTripItems.Children.Add(imgAdd);
            Grid.SetRow(imgAdd, newRowNumber);
            Grid.SetColumn(imgAdd, columnIndex++);

            #endregion Add New Row

            #region Remove Row

            Image imgRemove = new Image
            {
                Name = "Row_" + newRowNumber.ToString() + "_DeleteRow",
                Source = new BitmapImage(new Uri("pack://application:,,,/ViewModels;component/Resources/Images/Buttons/Table-Delete_16x16.scale-100.png")),
                ToolTip = System.Windows.Application.Current.TryFindResource("TripEntryPackageRemoveRowTooltip"),
                Margin = new Thickness(3, 0, 0, 0)
            };
            this.gridTripItems.Children.Add(imgRemove);
            Grid.SetRow(imgRemove, newRowNumber);
            Grid.SetColumn(imgRemove, columnIndex++);
            // The remove image is still added in grid row 1, so the column layout stays the same,
            // but it gets no MouseUp handler. Because it is Hidden, it also keeps its cell's
            // space.
            if (newRowNumber == 1)
            {
                // You can't remove the first package
                imgRemove.Visibility = Visibility.Hidden;
            }
            else
            {
                imgRemove.MouseUp += Image_MouseUp;
            }

            #endregion Remove Row

            #region Edit Inventory

            // The edit-inventory image opens EditContentsOfPackage when clicked. It is the last
            // cell in the row.
            Image imgEditInventory = new Image
            {
                Name = "Row_" + newRowNumber.ToString() + "_EditInventory",
                Source = new BitmapImage(new Uri("pack://application:,,,/ViewModels;component/Resources/Images/Buttons/Box_16x16.scale-150.png")),
                ToolTip = System.Windows.Application.Current.TryFindResource("TripEntryPackageEditContentsTooltip"),
                Margin = new Thickness(3, 0, 0, 0)
            };
            imgEditInventory.MouseUp += EditContentsOfPackage;

            this.gridTripItems.Children.Add(imgEditInventory);
            Grid.SetRow(imgEditInventory, newRowNumber);
            // This is the last column, so columnIndex is not advanced.
            Grid.SetColumn(imgEditInventory, columnIndex);

            #endregion Edit Inventory

            // Rates are recomputed for every package, not just the new one, using 1-based grid
            // rows. With three packages this calls RecalculateRates(1), RecalculateRates(2) and
            // RecalculateRates(3).
            if (model.TripPackages != null && model.TripPackages.Count > 0)
            {
                for (int i = 0; i < model.TripPackages.Count; i++)
                    RecalculateRates(i + 1);
            }
        }


        /// <summary>
        /// Create the new totals row for the table
        /// </summary>
        public void BuildNewPackageTotalRow()
        {
            // The totals row index equals the current number of row definitions. With definitions
            // 0 to 3, totalsRow is 4, and the definition added next sits at index 4.
            // RowDefinitions[0] must exist, because its height is copied into the new row.
            int totalsRow = this.gridTripItems.RowDefinitions.Count;

            // clone row 0
            RowDefinition newRow = new RowDefinition() { Height = gridTripItems.RowDefinitions[0].Height };
            this.gridTripItems.RowDefinitions.Add(newRow);

            #region Totals Label

            int column = 0;

            // The label text comes from the application resource "TripEntryPackageTotals". If that
            // key is missing, TryFindResource yields null and the label is blank.
            var totalsLabel = new Label()
            {
                Name = "Row_Totals_Label",
                Content = System.Windows.Application.Current.TryFindResource("TripEntryPackageTotals")
            };
            gridTripItems.Children.Add(totalsLabel);
            Grid.SetRow(totalsLabel, totalsRow);
            Grid.SetColumn(totalsLabel, column);

            #endregion

            #region Total Weight

            // Weight total goes in column 1, matching the weight editor's column in
            // BuildNewPackageTypeRow. Reordering the package row columns means changing these
            // numbers as well.
            column = 1;

            var tb = new TextBox
            {
                Name = "Row_Totals_TotalWeight",
                IsReadOnly = true,
                VerticalContentAlignment = VerticalAlignment.Center
            };
            gridTripItems.Children.Add(tb);
            Grid.SetRow(tb, totalsRow);
            Grid.SetColumn(tb, column);

            #endregion

            #region Total Pieces

            // Pieces total goes in column 2, matching the pieces editor.
            column = 2;
            tb = new TextBox
            {
                Name = "Row_Totals_TotalPieces",
                IsReadOnly = true,
                VerticalContentAlignment = VerticalAlignment.Center
            };
            gridTripItems.Children.Add(tb);
            Grid.SetRow(tb, totalsRow);
            Grid.SetColumn(tb, column);

            #endregion

            #region Total Original

            // Original total goes in column 6. Columns 3 to 5, the dimensions, and column 7, QH,
            // have no total.
            column = 6;
            tb = new TextBox
            {
                Name = "Row_Totals_TotalOriginal",
                IsReadOnly = true,
                VerticalContentAlignment = VerticalAlignment.Center
            };
            gridTripItems.Children.Add(tb);
            Grid.SetRow(tb, totalsRow);
            Grid.SetColumn(tb, column);

            #endregion

            #region Total Rate

            // Rate total goes in column 8, matching the per-row rate boxes.
            column = 8;
            tb = new TextBox
            {
                Name = "Row_Totals_TotalRate",
                IsReadOnly = true,
                VerticalContentAlignment = VerticalAlignment.Center
            };
            gridTripItems.Children.Add(tb);
            Grid.SetRow(tb, totalsRow);
            Grid.SetColumn(tb, column);

            #endregion

            // Totals are computed once here so the row is not left empty.
            RecalculateTripItemTotals(suppressRate: false);
        }

        /// <summary>
        /// Find a row with the specific package and change the package type
        /// </summary>
        /// <param name="row">The row to look for the package type</param>
        /// <param name="package">The PackageType to change</param>
        public void ChangePackageTypeInRow(int row, string package)
        {
            // The row is a grid row number as used in control names, so the first package is row
            // 1. Matching is by substring, but "Row_1_PackageType" does not occur inside
            // "Row_11_PackageType", so rows 1 and 11 are not confused.
            string searchString = $"Row_{row}_PackageType";

            foreach (var item in this.gridTripItems.Children)
            {
                // Only combo boxes inside stack panels are checked, which is where
                // BuildNewPackageTypeRow places them.
                var sp = item as StackPanel;
                if (sp != null)
                {
                    foreach (var item2 in sp.Children)
                    {
                        var pb = item2 as ComboBox;
                        if (pb != null)
                        {
                            if (pb.Name.Contains(searchString))
                            {
                                // Found
                                pb.Text = package; // Watch for invalid package types
                                // The break leaves only the inner loop over the panel's children.
                                // The outer loop still visits every remaining grid child.
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loop through all comboboxes and update the itemsource to the latest packages
        /// </summary>
        public void UpdatePackageTypesInComboBoxes(string package = "")
        {
            // Nothing happens when DataContext is not a TripEntryModel.
            var model = DataContext as TripEntryModel;
            if (model != null)
            {
                foreach (var item in this.gridTripItems.Children)
                {
                    var sp = item as StackPanel;
                    if (sp != null)
                    {
                        foreach (var item2 in sp.Children)
                        {
                            var pb = item2 as ComboBox;
                            if (pb != null)
                            {
                                if (pb.Name.Contains("_PackageType"))
                                {
                                    // Each combo's text is saved before its list is replaced, so
                                    // the row's selection can be kept.
                                    string temp = pb.Text;
                                    // Clear out the Itemsource
                                    pb.ItemsSource = null;

                                    // Update it with the latest Itemsource
                                    pb.ItemsSource = model.PackageTypes;
                                    // Set the text back to the original

                                    if (model.PackageTypes.Contains(temp)) pb.Text = temp;
                                    else pb.SelectedIndex = 0;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loop through all comboboxes and update the itemsource to the latest packages
        /// </summary>
        public void UpdatePackageTypesInComboBoxes_V2(string package = "")
        {
            // Nothing happens when DataContext is not a TripEntryModel.
            var model = DataContext as TripEntryModel;
            if (model != null)
            {
                foreach (var item in this.gridTripItems.Children)
                {
                    var sp = item as StackPanel;
                    if (sp != null)
                    {
                        foreach (var item2 in sp.Children)
                        {
                            var pb = item2 as ComboBox;
                            if (pb != null)
                            {
                                // Unlike UpdatePackageTypesInComboBoxes, this applies one
                                // selection to every package type combo. A blank package selects
                                // index 0 in all rows, and a given package is selected in all
                                // rows, replacing each row's own choice.
                                if (pb.Name.Contains("_PackageType"))
                                {
                                    // Clear out the Itemsource
                                    pb.ItemsSource = null;

                                    // Update it with the latest Itemsource
                                    pb.ItemsSource = model.PackageTypes;

                                    // Select the given package, or the first one if none was given
                                    if (package.IsNullOrWhiteSpace()) pb.SelectedIndex = 0;
                                    else pb.SelectedItem = package;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Update all package type comboboxes with the latest package types.
        /// </summary>
        public void UpdatePackageTypesInComboBoxes_V1()
        {
            // Unlike the other two versions, this one inspects only the grid's direct children and
            // neither restores nor sets a selection. It only refreshes the item list.
            var model = DataContext as TripEntryModel;
            if (model != null)
            {
                foreach (var item in this.gridTripItems.Children)
                {
                    var pb = item as ComboBox;
                    if (pb != null)
                    {
                        if (pb.Name.Contains("_PackageType"))
                        {
                            // Clear out the Itemsource
                            pb.ItemsSource = null;

                            // Update it with the latest Itemsource
                            pb.ItemsSource = model.PackageTypes;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Toggle the enabled or disabled status of the Length, Width, Height fields in the trip package grid
        /// </summary>
        /// <param name="isEnabled"></param>
        public void ToggleDIMFieldsEnabled(bool isEnabled)
        {
            // Boxes are matched by name suffix, so every row's Length, Width and Height change
            // together, while Original and QH are left as they are.
            foreach (var item in FindVisualChildren<TextBox>(gridTripItems))
            {
                if (item.Name.EndsWith("_Length") || item.Name.EndsWith("_Width") || item.Name.EndsWith("_Height"))
                    item.IsEnabled = isEnabled;
            }
        }

        #endregion Public Methods
    }
}

/*
 * Builds and prices the per-package rows of a trip entry grid. RemovePackageRows takes out
 * generated row controls, images and stack panels while keeping header row 0. BuildPackageRows
 * then adds one grid row per TripEntryModel package, fills each through BuildNewPackageTypeRow,
 * hides surplus add/delete images and appends a total row. The type, weight and pieces handlers
 * read the 1-based row number from the middle of a control name such as Row_2_Rate and call
 * RecalculateRates. RecalculateRates writes that row's price into the model package and the row's
 * rate text box. Grid row N and package index N-1 refer to the same package throughout.
 */
namespace ViewModels.Trips.TripEntry;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Threading;
using System.Windows.Markup;
using Xceed.Wpf.Toolkit;
using ComboBox = System.Windows.Controls.ComboBox;
using Cursors = System.Windows.Input.Cursors;
using Image = System.Windows.Controls.Image;
using Label = System.Windows.Controls.Label;
using SystemColors = System.Windows.SystemColors;
using TextBox = System.Windows.Controls.TextBox;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using Pen = System.Windows.Media.Pen;


using Protocol.Data;
using Utils;
using Logging = Utils.Windows.Logging;

using System.Windows.Input;
using Microsoft.Maps.MapControl.WPF;
using static ViewModels.Trips.TripEntry.TripEntryModel;
using ViewModels.Reports;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Data;
using System.Windows.Threading;
using Mutex = System.Threading.Mutex;
using Keys = System.Windows.Forms.Keys;
using DataColumn = System.Data.DataColumn;

public partial class TripEntry : Page, IDisposable, IComponentConnector
{
    /// <summary>
    ///     Remove the package rows
    /// </summary>
    public void RemovePackageRows()
    {
        // Children are first gathered into these lists and removed afterwards, because removing
        // from gridTripItems.Children while this foreach enumerates it would throw
        // InvalidOperationException.
        List<Control> controls = new();
        List<Image> images = new();
        List<StackPanel> spRows = new();
        foreach (object child in this.gridTripItems.Children)
        {
            if (child is StackPanel spRow)
            {
                // The panel named SpDim is the only stack panel left in the grid; every other
                // stack panel is collected for removal.
                if (spRow.Name != "SpDim")
                {
                    // Panels whose names start with SpDefault have their Control children detached
                    // before the panel itself is removed, which leaves those controls without a
                    // WPF parent so they can be placed in another panel later. A separate list is
                    // used for the same enumeration reason as above.
                    if (spRow.Name.StartsWith("SpDefault"))
                    {
                        // Find all child controls of SpDefault
                        List<Control> defaultControls = new();
                        foreach (object spChild in spRow.Children)
                        {
                            if (spChild is Control childControl) defaultControls.Add(childControl);
                        }

                        // Remove all child controls of SpDefault
                        foreach (Control childControl in defaultControls) spRow.Children.Remove(childControl);
                    }

                    spRows.Add(spRow);
                }

                continue;
            }

            if (child is Control control)
            {
                // Ordinal match: any control whose name contains Row_ anywhere is treated as a
                // generated row control.
                if (control.Name.IndexOf("Row_", StringComparison.Ordinal) > -1) controls.Add(control);
                continue;
            }

            if (child is Image image)
            {
                // Images whose names contain Row_0 are kept, while others with Row_ go; for
                // example, Row_3_AddRow is removed.
                if (image.Name.IndexOf("Row_", StringComparison.Ordinal) > -1 && image.Name.IndexOf("Row_0", StringComparison.Ordinal) == -1) images.Add(image);
            }
        }

        foreach (Control control in controls) this.gridTripItems.Children.Remove(control);

        foreach (Image image in images) this.gridTripItems.Children.Remove(image);

        foreach (StackPanel spRow in spRows) this.gridTripItems.Children.Remove(spRow);

        // Remove rows
        if (this.gridTripItems.RowDefinitions.Count > 1) this.gridTripItems.RowDefinitions.RemoveRange(1, this.gridTripItems.RowDefinitions.Count - 1);
    }

    /// <summary>
    ///     Rebuild the package rows
    /// </summary>
    public void BuildPackageRows(TripEntryModel model)
    {
        // Remove all current rows, preserve 1st row which contains headers
        this.RemovePackageRows();

        // Build a row for every package
        for (int i = 0; i < model.TripPackages.Count; i++)
        {
            // Add row with the same height as the header row
            RowDefinition rowDefinition = new() { Height = this.gridTripItems.RowDefinitions[0].Height };
            // After this loop the grid has TripPackages.Count + 1 row definitions, with package i
            // in grid row i + 1; an empty package list leaves only the header row.
            this.gridTripItems.RowDefinitions.Add(rowDefinition);
        }

        // Build 1st 'real' row using the default controls - the user may want to alter the layout of the 1st row
        for (int i = 0; i < model.TripPackages.Count; i++)
        {
            // Only package 0 gets true; all row definitions already exist, so each row can be
            // placed at its index.
            if (i == 0)
                // This is the first so add own add/delete handles
                this.BuildNewPackageTypeRow(model, i, model.TripPackages[i], true);
            else
                // These are only to be displayed on hover
                this.BuildNewPackageTypeRow(model, i, model.TripPackages[i], false);
        }

        // The add/delete buttons that are not needed are hidden
        for (int i = 1; i < this.gridTripItems.RowDefinitions.Count; i++)
        {
            // There is only one row, so its delete button is hidden
            if (i == 1 && this.gridTripItems.RowDefinitions.Count == 2)
            {
                // Grid rows are counted from 1 here because row 0 is the header. With one package
                // the definition count is 2, so the only row loses its delete image and keeps its
                // add image.
                string name = "Row_" + i.ToString() + "_DeleteRow";
                foreach (object child in this.gridTripItems.Children)
                {
                    if (child is Image image)
                    {
                        if (image.Name == name)
                        {
                            image.Visibility = Visibility.Hidden;
                            break;
                        }
                    }
                }
            }

            //The row is NOT the last row so hide its add button
            else if (i < this.gridTripItems.RowDefinitions.Count - 1)
            {
                // With more than one package, every row except the last hides its add image, and
                // all delete images stay visible. For example, three packages give four
                // definitions, so rows 1 and 2 lose add and row 3 keeps it.
                string name = "Row_" + i.ToString() + "_AddRow";
                foreach (object child in this.gridTripItems.Children)
                {
                    if (child is Image image)
                    {
                        if (image.Name == name)
                        {
                            image.Visibility = Visibility.Hidden;
                            break;
                        }
                    }
                }
            }
        }

        // Called last, once every package row and its button visibility are in place.
        this.BuildNewPackageTotalRow();
    }

    public void OnPackageTypeChange(object sender, RoutedEventArgs e)
    {
        if (sender is ComboBox comboBox)
        {
            // Work out which package we're dealing with
            string row = string.Empty;
            // The name must split into exactly three underscore-separated parts, with the 1-based
            // row in the middle; Row_2_Rate would give "2". Any other shape leaves row empty.
            string[] items = comboBox.Name.Split('_');
            if (items.Length == 3) row = items[1];

            // It's package 1 so update the current model
            if (row == "1")
            {
                // Only the first package's type is copied into the model's own PackageType; other
                // rows change only through the recalculation.
                if (this.DataContext is TripEntryModel Model) Model.PackageType = (string)comboBox.SelectedItem;
            }

            this.RecalculateRates(int.Parse(row));
        }
    }

    public void OnWeightChange(object sender, RoutedEventArgs e)
    {
        string name = string.Empty;

        // Both up/down control kinds share this handler; any other sender leaves the name empty.
        name = sender switch
        {
            DecimalUpDown decimalUpDown => decimalUpDown.Name,
            IntegerUpDown integerUpDown => integerUpDown.Name,
            _ => name
        };

        string row = string.Empty;
        string[] items = name.Split('_');
        if (items.Length == 3) row = items[1];

        this.RecalculateRates(int.Parse(row));
    }

    /// <summary>
    /// Same row parsing as OnWeightChange, but it reacts only to DecimalUpDown senders.
    /// </summary>
    public void OnWeightChange_V1(object sender, RoutedEventArgs e)
    {
        if (sender is DecimalUpDown weightTextBox)
        {
            // Work out which package we're dealing with
            string row = string.Empty;
            string[] items = weightTextBox.Name.Split('_');
            if (items.Length == 3) row = items[1];
            this.RecalculateRates(int.Parse(row));
        }
    }

    public void OnPiecesChange(object sender, RoutedEventArgs e)
    {
        if (sender is IntegerUpDown piecesTextBox)
        {
            // Work out which package we're dealing with
            string row = string.Empty;
            string[] items = piecesTextBox.Name.Split('_');
            if (items.Length == 3) row = items[1];
            this.RecalculateRates(int.Parse(row));
        }
    }

    /// <summary>
    /// Packages are 0-based in the list but RecalculateRates takes grid rows, hence row + 1.
    /// </summary>
    public void RecalculateAllRates()
    {
        if (this.DataContext is TripEntryModel Model)
            for (int row = 0; row < Model.TripPackages.Count; row++)
                this.RecalculateRates(row + 1);
    }

    public void RecalculateRates(int row)
    {
        // Nothing is hidden or priced unless the page's data context is a TripEntryModel.
        object DataContext = this.DataContext;
        if (DataContext is not TripEntryModel)
            return;

        TripEntryModel Model = (TripEntryModel)DataContext;

        //Before we perform the recalc, hide the labels of surcharges that are not applied to a row

        // Hide all surcharges
        foreach (Charge surchargeCharge in Model.GlobalDataModel.SurchargeCharges)
        {
            // A surcharge's labels are collapsed whenever some row with a non-null list lacks that
            // charge, even if another row has it. When this row picks up a surcharge, the show
            // step further down makes every charge held by any row visible again, so the hide has
            // to come first.
            foreach (int rowNumber in Model.DictRowSurcharge.Keys)
            {
                if (Model.DictRowSurcharge[rowNumber] != null
                    && !Model.DictRowSurcharge[rowNumber].Contains(surchargeCharge))
                {
                    // Hide all surcharges
                    List<Label> labels = this.SurchargeLabels.Where(L => L.Name.Contains(surchargeCharge.ChargeId)).ToList();
                    if (labels != null) foreach (Label label in labels) label.Visibility = Visibility.Collapsed;
                }
            }
        }

        // The label hiding above still runs for a row past the last package; only pricing is
        // skipped, e.g. row 3 with two packages returns here.
        if (Model.TripPackages.Count < row) return;

        int index = row - 1;
        decimal rate = 0;

        decimal quotesValue = this.GetValueOfQuotesField();

        // Only the first item of the returned tuple, the override packages, is used.
        List<OverridePackage> overridePackages = PriceTripHelper.GetOverridesAndRedirects(Model).Item1;

        // Check to see if we need to use a different package type
        PackageType packageType = Model.PackageTypeObjects.Where(P => P.Description == Model.TripPackages[index].PackageType).FirstOrDefault();
        if (packageType != null)
        {
            // Do a contract package check
            PackageType? overridenPackageType = PriceTripHelper.CheckForPackageOverride(packageType, overridePackages, Model.PackageTypeObjects);

            // Change package type in select, post-package logic in recalc will take care of things
            if (overridenPackageType != null)
            {
                Logging.WriteLogLine("Package override exists for current account " + Model.Account
                                     + " - changing " + Model.TripPackages[index].PackageType + " to " + overridenPackageType.Description);
                // The row is switched to the overriding type by description, and the pricing below
                // reads Model.TripPackages[index] after this call returns.
                this.ChangePackageTypeInRow(row, overridenPackageType.Description);
            }
        }

        // The block runs when quoted prices do not override the trip matrix, or when they do but
        // the quotes field is zero. Otherwise the package Value and rate text box keep their
        // previous contents and only the calls at the end run.
        if (!Model.DoesPackageTypeQuotesOverrideTripMatrix
            || Model.DoesPackageTypeQuotesOverrideTripMatrix && quotesValue == 0)
        {
            if (Model.DoesPackageTypeQuotesOverrideTripMatrix && quotesValue > 0)
                rate = 0.0M;
            else
                rate = PriceTripHelper.GetRateForTripPackage(Model, Model.TripPackages[index]);

            // Apply Surcharges
            if (Model.AreSurchargesEnabled)
            {
                // Apply surcharge
                (decimal surchargeAmount, Charge? surcharge) = PriceTripHelper.CheckForApplicableSurcharge(
                    Model.TripPackages[index].PackageType,
                    Model.ServiceLevel,
                    Model.PickupZone,
                    Model.DeliveryZone,
                    Model.GlobalDataModel.SurchargeCharges);

                // Apply surcharge
                (decimal specialCaseSurchargeAmount, Charge? specialSurchargeItem) = PriceTripHelper.CheckForApplicableSurcharge(
                    Model.TripPackages[index].PackageType,
                    Model.ServiceLevel,
                    Model.DeliveryZone,
                    Model.PickupZone,
                    Model.GlobalDataModel.SurchargeCharges);

                // The two lookups differ only in zone order, so a surcharge set for either
                // direction is found. Each positive amount with a non-null charge is added; a base
                // rate of 20 with 5 and 3 found gives 28.
                if ((surchargeAmount > 0 && surcharge != null) || (specialCaseSurchargeAmount > 0 && specialSurchargeItem != null))
                {
                    if (surchargeAmount > 0 && surcharge != null)
                    {
                        Logging.WriteLogLine($@"Found surcharge {surcharge.Formula} for {Model.DeliveryZone} - adding {surchargeAmount}");
                        rate += surchargeAmount;
                    }

                    if (specialCaseSurchargeAmount > 0 && specialSurchargeItem != null)
                    {
                        Logging.WriteLogLine($@"Found special case - second surcharge {specialSurchargeItem.Formula} for {Model.DeliveryZone} - adding {specialCaseSurchargeAmount}");
                        rate += specialCaseSurchargeAmount;
                    }

                    // DictRowSurcharge is keyed by 0-based package index, not by the 1-based row
                    // used in control names.
                    if (!Model.DictRowSurcharge.ContainsKey(index))
                        Model.DictRowSurcharge.Add(index, new List<Charge> { surcharge });
                    else
                    {
                        if (!Model.DictRowSurcharge[index].Contains(surcharge))
                            Model.DictRowSurcharge[index].Add(surcharge);
                    }

                    if (specialSurchargeItem != null)
                        Model.DictRowSurcharge[index].Add(specialSurchargeItem);

                    // Show the labels of all applied surcharges
                    foreach (List<Charge>? chargelist in Model.DictRowSurcharge.Values)
                    {
                        // Labels are matched by a name containing the charge ID, and charges
                        // recorded for every row are shown, not only this row's.
                        foreach (Charge? sc in chargelist)
                        {
                            if (sc != null)
                            {
                                Label? label = this.SurchargeLabels.Where(L => L.Name.Contains(sc.ChargeId)).FirstOrDefault();
                                if (label != null)
                                    label.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }
                else
                {
                    // With no surcharge in either direction this row's list is emptied, but its
                    // key stays in the dictionary.
                    if (Model.DictRowSurcharge.ContainsKey(index)) Model.DictRowSurcharge[index].Clear();
                }

                // Set surcharge visibility
                this.UpdateVisibleSurcharges();
            }

            // "C" formats with the current culture's currency pattern, e.g. 28 shows as $28.00
            // under en-US; the text box search stops at the first name match.
            Model.TripPackages[index].Value = rate;
            string name = "Row_" + row.ToString() + "_Rate";
            foreach (object child in this.gridTripItems.Children)
            {
                if (child is TextBox textBox)
                {
                    if (textBox.Name == name)
                    {
                        textBox.Text = rate.ToString("C");
                        break;
                    }
                }
            }
        }

        // These run on every call that passes the package-count check, including when the rate
        // block was skipped, and the click handler is called directly with a null sender and null
        // event args.
        this.RecalculateTripItemTotals(false);

        this.BtnCalculate_Click(null, null);
    }
}

/*
 * Keeps the rate wizard's surcharge list and imports package types from a tab-separated file. A
 * surcharge formula string is parsed into package type, service level and zone names plus a value,
 * and loading a selected surcharge ticks the matching checkboxes in the view on the UI thread.
 * Adds, edits and deletes change only the in-memory Surcharges list, rebind the list box and raise
 * the pending-change flags. Saving sends the non-surcharge charges and the surcharges together in
 * one request, refreshes the global charges and then clears those flags. Package type import reads
 * rows into objects, can first mark all existing ones deleted, then merges database ids by
 * description and saves.
 */
using AzureRemoteService;
using Ids;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Protocol.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Media;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Utils;
using Utils.Windows;
using ViewModels.Trips.TripEntry;
using ViewModels.GlobalData;
using Xceed.Wpf.Toolkit;
using TextBox = System.Windows.Controls.TextBox;
using WindowsUtils;

namespace ViewModels.RateWizard
{
    public partial class RateWizardModel : XamlViewModel.Wpf.ViewModelBase
    {
        #region Parsing / Surcharge

        /// <summary>
        /// Splits the formula on '(' and needs exactly four pieces: three bracketed groups, read in
        /// order as package types, service levels and from-to zones, and the value text after the
        /// last ')'. For example "P (A, B) S (L1) Z (Z1, Z2) = $5.00" splits into "P ", "A, B) S ",
        /// "L1) Z " and "Z1, Z2) = $5.00", giving [A, B], [L1], [Z1, Z2] and 5.00. Besides
        /// returning the tuple, it also writes SelectedSurchargeValue.
        /// </summary>
        public (List<string> PackageTypeNames, List<string> ServiceLevelNames, List<string> FromToZoneNames, decimal SurchargeValue) ExtractDataFromFromFormula(string formula)
        {
            List<string> packageTypes = new List<string>();
            List<string> serviceLevels = new List<string>();
            List<string> ftZones = new List<string>();
            decimal surchargevalue = 0;

            // A null, empty or blank formula returns three empty lists and 0 without touching
            // SelectedSurchargeValue.
            if (formula.IsNotNullOrWhiteSpace())
            {
                string[] froms = formula.Split('(');
                // Any other number of '(' characters is only logged; the lists stay empty and the
                // value stays 0.
                if (froms.Length == 4)
                {
                    var package_types = froms[1].Split(')');
                    // The first group must hold exactly one ')'. The service level and zone groups
                    // are not checked this way and just take the text before their first ')'.
                    if (package_types.Length == 2)
                    {
                        // Get the package types
                        package_types = package_types[0].Split(',');
                        // A single item counts only when it is not blank, so "()" adds nothing.
                        // With two or more items every trimmed item is kept, blank ones included,
                        // so "A,,B" yields A, an empty name and B.
                        if (package_types.Length == 1 && package_types[0].Trim().Length > 0)
                        {
                            packageTypes.Add(package_types[0].Trim());
                        }
                        else if (package_types.Length > 1)
                        {
                            foreach (var p in package_types)
                            {
                                packageTypes.Add(p.Trim());
                            }
                        }

                        // Get the service levels
                        package_types = froms[2].Split(')');
                        // Service levels follow the same single-item and multi-item rules as
                        // package types.
                        package_types = package_types[0].Split(',');
                        if (package_types.Length == 1 && package_types[0].Trim().Length > 0)
                        {
                            serviceLevels.Add(package_types[0].Trim());
                        }
                        else if (package_types.Length > 1)
                        {
                            foreach (var p in package_types)
                            {
                                serviceLevels.Add(p.Trim());
                            }
                        }

                        // The zone group is split on ')' so that what follows it, the value text,
                        // can be kept as well.
                        package_types = froms[3].Split(')');
                        // Trimmed text after the zone group's ')', e.g. "= $5.00" in the example
                        // above.
                        var cols = package_types[1].Trim();
                        package_types = package_types[0].Split(',');
                        if (package_types.Length == 1 && package_types[0].Trim().Length > 0)
                        {
                            ftZones.Add(package_types[0].Trim());
                        }
                        else if (package_types.Length > 1)
                        {
                            foreach (var p in package_types)
                            {
                                ftZones.Add(p.Trim());
                            }
                        }

                        package_types = cols.Split(' ');
                        // The second space-separated token is the amount, with its first character
                        // dropped before parsing, so "$5.00" becomes "5.00".
                        string cost = package_types[1].Substring(1);
                        // On a failed parse TryParse leaves surchargevalue at 0, so both the
                        // returned value and SelectedSurchargeValue end up 0.
                        bool cost_ok = decimal.TryParse(cost, out surchargevalue);
                        // The amount is pushed into SelectedSurchargeValue here, as a side effect
                        // of parsing.
                        SelectedSurchargeValue = cost_ok ? surchargevalue : 0;
                    }
                    else
                    {
                        Logging.WriteLogLine($"ERROR Can't split {froms[1]} successfully.");
                    }
                }
                else
                {
                    Logging.WriteLogLine($"ERROR Can't split {formula} successfully.");
                }
            }

            // After a logged split error, the lists come back empty and the value is 0.
            return (packageTypes, serviceLevels, ftZones, surchargevalue);
        }

        /// <summary>
        /// Puts the model into edit mode for SelectedSurchargeObject and shows its formula in the
        /// view. A formula containing "Service Level" goes to the extended parser, which also
        /// returns service levels. Any other formula goes to the standard parser, which leaves
        /// serviceLevels empty, so the view shows all service levels. Checkboxes are only ticked
        /// here, never unticked, so ticks from an earlier surcharge stay unless cleared first.
        /// Nothing happens when no surcharge is selected.
        /// </summary>
        public void LoadSelectedSurcharge()
        {
            List<string> packageTypes = new List<string>();
            List<string> serviceLevels = new List<string>();
            List<string> ftZones = new List<string>();
            List<string> tfZones = new List<string>();
            decimal value = 0;

            if (SelectedSurchargeObject != null)
            {
                Logging.WriteLogLine("Editing Surcharge: " + SelectedSurchargeObject.ChargeId + " " + SelectedSurchargeObject.Formula);

                IsEditingSurcharge = true;
                IsNewSurcharge = false;
                SurchargeName = SelectedSurchargeObject.Label;

                if (SelectedSurchargeObject.Formula.Contains("Service Level"))
                {   // Extended Surcharge formula
                    (packageTypes, serviceLevels, ftZones, tfZones, value) = PriceTripHelper.ParseSurchargeFormulaExtended(SelectedSurchargeObject.Formula);
                }
                else
                {   // Standard Surcharge formula
                    (packageTypes, ftZones, tfZones, value) = PriceTripHelper.ParseSurchargeFormula(SelectedSurchargeObject.Formula);
                }

                // With no view attached, only the edit flags and name are set; no checkbox is
                // ticked and SelectedSurchargeValue is not updated.
                if (View != null)
                {
                    // Invoke runs the block synchronously on the UI thread, so the checkboxes and
                    // value are set before this method returns.
                    Dispatcher.Invoke(() =>
                    {

                        if (packageTypes.Count > 0)
                        {
                            foreach (var packageType in packageTypes)
                            {
                                // A checkbox matches when its Content, read as a string, equals
                                // the name. The search stops at the first match, so one box per
                                // name is ticked.
                                foreach (var child in View.GridSurchargePackageTypes.Children)
                                {
                                    if (child is CheckBox chk && (string)chk.Content == packageType)
                                    {
                                        chk.IsChecked = true;
                                        break;
                                    }
                                }
                            }
                        }

                        // An empty list means every service level applies. Both the view model
                        // flags and the radio buttons are set directly, and
                        // IsRbServiceLevelsSelectedChecked is left as it was.
                        if (serviceLevels.Count == 0)
                        {   // None = All of them
                            IsRbServiceLevelsAllChecked = true;
                            View.RbServiceLevelsAll.IsChecked = true;
                            View.RbServiceLevelsSelected.IsChecked = false;
                        }
                        else
                        {
                            IsRbServiceLevelsAllChecked = false;
                            IsRbServiceLevelsSelectedChecked = true;
                            View.RbServiceLevelsAll.IsChecked = false;
                            View.RbServiceLevelsSelected.IsChecked = true;
                            foreach (var str in serviceLevels)
                            {
                                // Unlike the other groups, this loop does not break, so every
                                // checkbox whose Content equals the name is ticked.
                                foreach (var child in View.GridSurchargeServiceLevels.Children)
                                {
                                    if (child is CheckBox chk && (string)chk.Content == str)
                                    {
                                        chk.IsChecked = true;
                                    }
                                }
                            }

                        }

                        if (ftZones.Count > 0)
                        {
                            foreach (var zone in ftZones)
                            {
                                foreach (var child in View.GridSurchargeFromToZones.Children)
                                {
                                    if (child is CheckBox chk && (string)chk.Content == zone)
                                    {
                                        chk.IsChecked = true;
                                        break;
                                    }
                                }
                            }
                        }

                        // Zones in the reverse direction come from the parser's third list and are
                        // ticked in their own grid.
                        if (tfZones.Count > 0)
                        {
                            foreach (var zone in tfZones)
                            {
                                foreach (var child in View.GridSurchargeToFromZones.Children)
                                {
                                    if (child is CheckBox chk && (string)chk.Content == zone)
                                    {
                                        chk.IsChecked = true;
                                        break;
                                    }
                                }
                            }
                        }

                        // The parsed value is set inside the UI block, so it is applied only when
                        // a view exists.
                        SelectedSurchargeValue = value;
                    });
                }
            }
        }

        /// <summary>
        /// Works like LoadSelectedSurcharge, but always uses the standard parser and has no service
        /// level step. The service level radio buttons and checkboxes are left as they are.
        /// </summary>
        public void LoadSelectedSurcharge_V1()
        {
            List<string> packageTypes = new List<string>();
            List<string> ftZones = new List<string>();
            List<string> tfZones = new List<string>();
            decimal value = 0;

            if (SelectedSurchargeObject != null)
            {
                Logging.WriteLogLine("Editing Surcharge: " + SelectedSurchargeObject.ChargeId + " " + SelectedSurchargeObject.Formula);

                IsEditingSurcharge = true;
                IsNewSurcharge = false;

                SurchargeName = SelectedSurchargeObject.Label;
                (packageTypes, ftZones, tfZones, value) = PriceTripHelper.ParseSurchargeFormula(SelectedSurchargeObject.Formula);
                
                // As in LoadSelectedSurcharge, without a view only the edit flags and name change.
                if (View != null)
                {
                    Dispatcher.Invoke(() =>
                    {

                        if (packageTypes.Count > 0)
                        {
                            foreach (var packageType in packageTypes)
                            {
                                foreach (var child in View.GridSurchargePackageTypes.Children)
                                {
                                    if (child is CheckBox chk && (string)chk.Content == packageType)
                                    {
                                        chk.IsChecked = true;
                                        break;
                                    }
                                }
                            }
                        }

                        if (ftZones.Count > 0)
                        {
                            foreach (var zone in ftZones)
                            {
                                foreach (var child in View.GridSurchargeFromToZones.Children)
                                {
                                    if (child is CheckBox chk && (string)chk.Content == zone)
                                    {
                                        chk.IsChecked = true;
                                        break;
                                    }
                                }
                            }
                        }

                        if (tfZones.Count > 0)
                        {
                            foreach (var zone in tfZones)
                            {
                                foreach (var child in View.GridSurchargeToFromZones.Children)
                                {
                                    if (child is CheckBox chk && (string)chk.Content == zone)
                                    {
                                        chk.IsChecked = true;
                                        break;
                                    }
                                }
                            }
                        }

                        SelectedSurchargeValue = value;
                    });
                }
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds SurchargeFormula and SurchargeName from the current selections first, so the
        /// new or edited charge carries them. A new surcharge is appended; otherwise the charge
        /// whose ChargeId matches the selected one is edited in place. When no view is attached
        /// nothing happens, and the pending flags are not raised either.
        /// </summary>
        public void AddUpdateSurchargeLocally()
        {
            BuildSurchargeFormula();
            BuildSurchargeName();

            Dispatcher.Invoke(() =>
            {
                if (View != null)
                {
                    // Captured before the list box is unbound. With no selected surcharge it is
                    // empty, which later skips the update branch.
                    string currentId = SelectedSurchargeObject?.ChargeId ?? string.Empty;

                    // Unbinding and rebinding after the change makes the list box rebuild its
                    // items from the changed list.
                    View.LbSurcharges.ItemsSource = null;

                    if (IsNewSurcharge)
                    {
                        // Prefix followed by the epoch in milliseconds
                        Charge newCharge = new Charge()
                        {
                            ChargeId = SURCHARGE_PREFIX + DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString(),
                            Label = SurchargeName,
                            Formula = SurchargeFormula,
                            Value = SelectedSurchargeValue ?? 0,
                            SortIndex = -1
                        };

                        // A null SelectedSurchargeValue is stored as 0, and SortIndex starts at
                        // -1.
                        Surcharges.Add(newCharge);
                    }
                    else
                    {
                        // The stored charge is changed only when the rebuilt formula differs from
                        // SelectedSurcharge and a charge id was captured.
                        if (SelectedSurcharge != SurchargeFormula && currentId.IsNotNullOrWhiteSpace())
                        {
                            // Only the first charge with that id is edited. If none matches,
                            // nothing changes, but the pending flags are still raised.
                            var surcharge = Surcharges.Where(S => S.ChargeId == currentId).FirstOrDefault();

                            if (surcharge != null)
                            {
                                surcharge.Formula = SurchargeFormula;
                                surcharge.Value = SelectedSurchargeValue ?? 0;
                                surcharge.Label = SurchargeName;
                            }
                        }
                    }

                    View.LbSurcharges.ItemsSource = Surcharges;

                    // Both flags mark unsaved work until Execute_SaveSurcharges finishes.
                    ArePendingSurcharges = true;
                    SetArePendingChanges(true);
                }
            });
        }

        /// <summary>
        /// Returns at once while the save runs on the thread pool. The request carries
        /// AllNonSurchargeCharges followed by Surcharges in one Charges list, so the non-surcharge
        /// charges are sent again alongside the surcharges. The pending flags are cleared only
        /// after both the request and the GlobalDataModel.GetCharges refresh have completed.
        /// </summary>
        public void Execute_SaveSurcharges()
        {
            Logging.WriteLogLine(string.Format("Saving {0} surcharges", Surcharges.Count));

            Task.Run(async () =>
            {
                // Putting the Surcharges into one list
                var charges = new Charges();
                charges.AddRange(AllNonSurchargeCharges);
                charges.AddRange(Surcharges);

                await Azure.Client.RequestAddUpdateCharges(charges);

                // Refreshes the shared charge data after the request has been sent.
                await GlobalDataModel.GetCharges();

                ArePendingSurcharges = false;
                SetArePendingChanges(false);
            });
        }

        /// <summary>
        /// Removes the selected surcharge from the local list only; the server copy changes on
        /// Execute_SaveSurcharges. Requires both a selected surcharge and a view.
        /// </summary>
        public void DeleteSurchargeLocally()
        {
            if (SelectedSurchargeObject != null && View != null)
            {
                Logging.WriteLogLine("Deleting " + SelectedSurchargeObject.ChargeId + " " + SelectedSurchargeObject.Formula + " locally");

                Dispatcher.Invoke(() =>
                {
                    // A null ChargeId becomes empty, which matches only a charge whose id is also
                    // empty.
                    string chargeId = SelectedSurchargeObject.ChargeId ?? string.Empty;

                    View.LbSurcharges.ItemsSource = null;

                    // Only the first charge with a matching id is removed; with no match the list
                    // is unchanged.
                    for (int i = 0; i < Surcharges.Count; i++)
                    {
                        if (Surcharges[i].ChargeId == chargeId)
                        {
                            Surcharges.RemoveAt(i);
                            break;
                        }
                    }

                    View.LbSurcharges.ItemsSource = Surcharges;
                });

                // Set after Invoke returns, so the flags are raised even when no charge was
                // removed.
                ArePendingSurcharges = true;
                SetArePendingChanges(true);
            }
        }

        #region Import from file

        /// <summary>
        /// Path of the package types file read by ImportPackageTypes. The other file name
        /// properties use the same Get/Set pattern with an empty default.
        /// </summary>
        public string ImportFileNamePackages
        {
            get { return Get(() => ImportFileNamePackages, string.Empty); }
            set { Set(() => ImportFileNamePackages, value); }
        }

        public string ImportFileNameServices
        {
            get { return Get(() => ImportFileNameServices, string.Empty); }
            set { Set(() => ImportFileNameServices, value); }
        }

        public string ImportFileNameRates
        {
            get { return Get(() => ImportFileNameRates, string.Empty); }
            set { Set(() => ImportFileNameRates, value); }
        }

        public string ImportFileNameZones
        {
            get { return Get(() => ImportFileNameZones, string.Empty); }
            set { Set(() => ImportFileNameZones, value); }
        }

        public string ImportFileNameZoneMembers
        {
            get { return Get(() => ImportFileNameZoneMembers, string.Empty); }
            set { Set(() => ImportFileNameZoneMembers, value); }
        }

        /// <summary>
        /// Package types parsed by the last import that found data rows, before ids are merged.
        /// </summary>
        public List<PackageType> ImportRawPackageTypes
        {
            get { return Get(() => ImportRawPackageTypes, new List<PackageType>()); }
            set { Set(() => ImportRawPackageTypes, value); }
        }

        /// <summary>
        /// Package refs parsed from column 23, collected across all imported rows into one list.
        /// </summary>
        public List<PackageRef> ImportRawPackageRefs
        {
            get { return Get(() => ImportRawPackageRefs, new List<PackageRef>()); }
            set { Set(() => ImportRawPackageRefs, value); }
        }

        public Dictionary<string, List<PackageRef>> ImportGroupedRawPackageRefs
        {
            get { return Get(() => ImportGroupedRawPackageRefs, new Dictionary<string, List<PackageRef>>()); }
            set { Set(() => ImportGroupedRawPackageRefs, value); }
        }

        public List<ServiceLevel> ImportRawServiceLevels
        {
            get { return Get(() => ImportRawServiceLevels, new List<ServiceLevel>()); }
            set { Set(() => ImportRawServiceLevels, value); }
        }

        public List<RateMatrixItem> ImportRawRateMatrixItems
        {
            get { return Get(() => ImportRawRateMatrixItems, new List<RateMatrixItem>()); }
            set { Set(() => ImportRawRateMatrixItems, value); }
        }

        public List<EditZone> ImportRawEditZones
        {
            get { return Get(() => ImportRawEditZones, new List<EditZone>()); }
            set { Set(() => ImportRawEditZones, value); }
        }

        /// <summary>
        /// Turns the import button on once the packages, services, zones and rates file names are
        /// all set; the zone members file is not required. This method only ever sets the flag to
        /// true, so clearing a name later leaves the button enabled.
        /// </summary>
        public void EnableImportButton()
        {
            if (ImportFileNamePackages.IsNotNullOrEmpty() &&
                ImportFileNameServices.IsNotNullOrEmpty() &&
                ImportFileNameZones.IsNotNullOrEmpty() &&
                ImportFileNameRates.IsNotNullOrEmpty())
            {
                IsImportButtonEnabled = true;
            }
        }

        public bool IsImportButtonEnabled
        {
            get { return Get(() => IsImportButtonEnabled, false); }
            set { Set(() => IsImportButtonEnabled, value); }
        }

        /// <summary>
        /// When set, ImportPackageTypes marks every existing package type deleted and saves them
        /// before the merge.
        /// </summary>
        public bool EmptyPackageTypes
        {
            get { return Get(() => EmptyPackageTypes, false); }
            set { Set(() => EmptyPackageTypes, value); }
        }

        public bool EmptyServiceLevels
        {
            get { return Get(() => EmptyServiceLevels, false); }
            set { Set(() => EmptyServiceLevels, value); }
        }

        public bool EmptyZones
        {
            get { return Get(() => EmptyZones, false); }
            set { Set(() => EmptyZones, value); }
        }

        public bool EmptyRates
        {
            get { return Get(() => EmptyRates, false); }
            set { Set(() => EmptyRates, value); }
        }

        /// <summary>
        /// Reads the whole file into one list per line, split on tabs with no quote handling, so an
        /// empty line becomes a list holding one empty string. A missing or locked file throws to
        /// the caller.
        /// </summary>
        List<List<string>> ReadTabSeparatedFileIntoList(string filePath)
        {
            List<List<string>> lines = new List<List<string>>();

            using (StreamReader reader = new StreamReader(filePath))
            {
                string? line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] parts = line.Split('\t');
                    lines.Add(new List<string>(parts));
                }
            }

            return lines;
        }

        /// <summary>
        /// Returns (true, empty string) on success, or (false, message) when the file has no data
        /// rows or reading fails. Only rows with a description become package types.
        /// </summary>
        public (bool, string) ImportPackageTypes()
        {
            Logging.WriteLogLine("Importing Package Types from " + ImportFileNamePackages);

            List<PackageType> packageTypes = new List<PackageType>();
            List<PackageRef> packageRefs = new List<PackageRef>();
            bool success = true;
            string message = string.Empty;

            try
            {
                List<List<string>> lines = ReadTabSeparatedFileIntoList(ImportFileNamePackages);

                // Row 0 is skipped as a header, so a file that is empty or has only a header line
                // counts as having no data.
                if (lines.Count > 1)
                {
                    // Rows are indexed by fixed column positions: 1 description, 2 sort order, 10,
                    // 15, 18 and 19 flags, 21 and 22 weights, 23 package refs. A row with fewer
                    // than 24 columns is padded with empty columns.
                    for (int i=1; i < lines.Count;i++)
                    {
                        Logging.WriteLogLine("Processing line " + i);

                        var line = lines[i];
                        // Padding changes the row list in place, so the fixed indexes below cannot
                        // go out of range.
                        while (line.Count < 24)
                        {
                            line.Add(string.Empty);
                        }
                        var packageType = new PackageType();

                        // Taking the values of PackageType's Description, SortOrder, Hide On TripEntry, Limit MaxToNexCutoff, Cumulative, and Use Pieces For Cutoffs
                        var v = line[1];
                        // A blank description skips the whole row, including its package refs.
                        if (v.IsNotNullOrWhiteSpace())
                        {
                            packageType.Description = v.Trim();

                            v = line[2];
                            if (int.TryParse(v.Trim(), out int iv))
                            {
                                // The int is cast to ushort without a range check, so in the
                                // default unchecked context -1 becomes 65535 and 70000 becomes
                                // 4464. A value that does not parse leaves SortOrder at its
                                // default.
                                packageType.SortOrder = (ushort)iv;
                            }

                            v = line[10];
                            // bool.TryParse accepts only "true" or "false" in any case. Values
                            // such as "1" or "Y" leave the flag at its default.
                            if (bool.TryParse(v.Trim(), out bool b))
                            {
                                packageType.HideOnTripEntry = b;
                            }

                            v = line[15];
                            if (bool.TryParse(v.Trim(), out b))
                            {
                                packageType.LimitMaxToNexCutoff = b;
                            }

                            v = line[18];
                            if (bool.TryParse(v.Trim(), out b))
                            {
                                packageType.Cumulative = b;
                            }

                            v = line[19];
                            if (bool.TryParse(v.Trim(), out b))
                            {
                                packageType.UsePiecesForCutoffs = b;
                            }

                            v = line[21];
                            if (int.TryParse(v.Trim(), out iv))
                            {
                                // Uses the same ushort wrap as SortOrder before widening to
                                // decimal. A value such as "12.5" fails int parsing and leaves the
                                // weight unset.
                                packageType.MaximumVisibleWeight = (decimal)(ushort)iv;
                            }

                            v = line[22];
                            if (int.TryParse(v.Trim(), out iv))
                            {
                                packageType.MinimumVisibleWeight = (decimal)(ushort)iv;
                            }

                            Logging.WriteLogLine(string.Format("PackageType: {0} SortOrder: {1} HideOnTripEntry: {2} LimitMaxToNexCutoff: {3} Cumulative: {4} UsePiecesForCutoffs {5} MaximumVisibleWeight: {6} MinimumVisibleWeight: {7}",
                                                                packageType.Description, packageType.SortOrder,
                                                                packageType.HideOnTripEntry, packageType.LimitMaxToNexCutoff,
                                                                packageType.Cumulative, packageType.UsePiecesForCutoffs,
                                                                packageType.MaximumVisibleWeight, packageType.MinimumVisibleWeight
                                                                )
                                                );

                            // Taking the PackageRefs of each PackageType
                            v = line[23];
                            if (v.IsNotNullOrWhiteSpace())
                            {
                                var localPackageRefs = ParsePackageRef(v.Trim());

                                if (localPackageRefs.Count > 0)
                                {
                                    packageRefs.AddRange(localPackageRefs);
                                }
                            }
                          
                            packageTypes.Add(packageType);
                        }
                    }

                    // With the "empty" option set, every existing package type is marked deleted
                    // and saved, but only once every row has been read.
                    if (EmptyPackageTypes)
                    {
                        Logging.WriteLogLine("Emptying PackageTypes before importing");

                        // The delete list is rebuilt from scratch, so only the current package
                        // types are saved as deleted.
                        PackageTypeObjectsToDelete.Clear();

                        foreach (var p in PackageTypeObjects)
                        {
                            p.Deleted = true;
                            PackageTypeObjectsToDelete.Add(p);
                        }

                        // Runs synchronously here, before the raw lists are stored and before the
                        // merge below.
                        SavePackageTypes();
                    }

                    // Stored only when the file had data rows. When the import fails, the previous
                    // import's lists stay, but the merge is skipped.
                    ImportRawPackageTypes = packageTypes;
                    ImportRawPackageRefs = packageRefs;
                }
                else
                {
                    success = false;
                    message = FindStringResource("RateWizardTabImportErrorNoDataInFile");
                    message = message.Replace("@1", ImportFileNamePackages);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and set success to false, so the merge below does not
                // run.
                Logging.WriteLogLine(string.Format("ERROR {0}", ex));
                success = false;
                message = ex.Message;
            }

            // Merge the ids of the imported packages that exist in the database with the raw imported package types
            if (success)
            {
                // Each imported type is matched to an existing one by exact, case-sensitive
                // Description. A match gives its PackageTypeId to the imported type and is then
                // replaced by it in PackageTypeObjects; an unmatched type is added as parsed. If
                // two rows share a description, the second matches the first one just added, takes
                // its id and replaces it.
                foreach (var pt in ImportRawPackageTypes)
                {
                    PackageType? mpt = PackageTypeObjects.Where(P => P.Description == pt.Description).FirstOrDefault();

                    if (mpt != null)
                    {
                        pt.PackageTypeId = mpt.PackageTypeId;
                        PackageTypeObjects.Remove(mpt);
                    }

                    Logging.WriteLogLine("Adding " + pt.Description + " to PackageTypes");
                    PackageTypeObjects.Add(pt);
                }

                // Blocks the caller until a thread-pool task has run SavePackageTypes and then
                // GetPackageTypes, in that order, so ImportPackageTypes returns only after both.
                Task.WaitAll(Task.Run(() =>
                {
                    SavePackageTypes();
                    GetPackageTypes();
                }));
            }

            return (success, message);
        }
        #endregion

    }
}

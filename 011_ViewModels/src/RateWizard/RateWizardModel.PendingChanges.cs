using Protocol.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Utils;
using Utils.Windows;
using ViewModels.GlobalData;
using XamlViewModel.Wpf;

namespace ViewModels.RateWizard
{
    public partial class RateWizardModel : ViewModelBase
    {
        #region View

        public RateWizard View;

        /// <summary>
        /// Set once the zones are loaded and the grids drawn (or there is no view to draw them in).
        /// </summary>
        public bool Loaded
        {
            get { return Get(() => Loaded, false); }
            set { Set(() => Loaded, value); }
        }

        public GlobalDataModel GlobalDataModel
        {
            get { return Get(() => GlobalDataModel, GlobalDataModel.GetInstance()); }
        }

        public static string FindStringResource(string name)
        {
            return (string)Application.Current.TryFindResource(name);
        }

        /// <summary>
        /// Loads what does not need the page: service levels, surcharges, rates and zones.
        /// </summary>
        protected override void OnInitialised()
        {
            base.OnInitialised();
            if (!IsInDesignMode)
            {
                ServiceLevels = GetServiceLevels();
                LoadSurcharges();
                LoadRates();
                Task.Run(GetZones);
            }
        }

        /// <summary>
        /// The package type list fills the page's combo boxes, so it is read again once the page
        /// is known; the grids are drawn here when the zones arrived first.
        /// </summary>
        public void SetView(RateWizard view)
        {
            View = view;
            PackageTypes = GetPackageTypes();
            View.PopulateSurchargeServiceLevelList();
            if (Loaded)
            {
                View.BuildPriceMatrix(View.GridPriceMatrix, true, true);
                View.BuildPriceMatrix(View.GridLanePricingMatrix, false, true);
                View.BuildGridLanePricing();
                View.BuildPriceMatrix(View.GridLaneTestMatrix, true, false);
                View.PopulateSurchargeZonesList();
            }
        }
        #endregion View

        #region Pending changes

        public bool ArePendingPackageTypes
        {
            get { return Get(() => ArePendingPackageTypes, false); }
            set { Set(() => ArePendingPackageTypes, value); }
        }

        public bool ArePendingServiceLevels
        {
            get { return Get(() => ArePendingServiceLevels, false); }
            set { Set(() => ArePendingServiceLevels, value); }
        }

        public bool ArePendingZones
        {
            get { return Get(() => ArePendingZones, false); }
            set { Set(() => ArePendingZones, value); }
        }

        public bool ArePendingSurcharges
        {
            get { return Get(() => ArePendingSurcharges, false); }
            set { Set(() => ArePendingSurcharges, value); }
        }

        public bool ArePendingRateMatricies
        {
            get { return Get(() => ArePendingRateMatricies, false); }
            set { Set(() => ArePendingRateMatricies, value); }
        }

        /// <summary>
        /// True while any tab holds changes that are not saved.
        /// </summary>
        public bool ArePendingChangesBool => ArePendingPackageTypes || ArePendingServiceLevels || ArePendingZones || ArePendingSurcharges || ArePendingRateMatricies;

        /// <summary>
        /// Visibility of the pending-changes notice ("Visible" or "Collapsed").
        /// </summary>
        public string ArePendingChanges
        {
            get { return Get(() => ArePendingChanges, "Collapsed"); }
            set { Set(() => ArePendingChanges, value); }
        }

        public void SetArePendingChanges(bool arePending)
        {
            ArePendingChanges = arePending ? "Visible" : "Collapsed";
        }
        #endregion Pending changes

        #region Service levels

        public ObservableCollection<string> ServiceLevels
        {
            get { return Get(() => ServiceLevels, new ObservableCollection<string>()); }
            set { Set(() => ServiceLevels, value); }
        }

        /// <summary>
        /// Returns the display lines of the service levels, filled in the background from the
        /// global data (ordered by SortOrder), with the names for the price matrix.
        /// </summary>
        public ObservableCollection<string> GetServiceLevels()
        {
            ObservableCollection<string> Sls = new ObservableCollection<string>();

            if (!IsInDesignMode)
            {
                Task.Run(() =>
                {
                    try
                    {
                        Logging.WriteLogLine("Getting service levels...");
                        List<ServiceLevel> Levels = GlobalDataModel.CompleteServiceLevels.OrderBy(S => S.SortOrder).ToList();

                        Dispatcher.Invoke(() =>
                        {
                            ServiceLevelObjects.Clear();
                            ServiceLevelObjects.AddRange(Levels);
                            ServiceLevelNamesForMatrix.Clear();
                            foreach (ServiceLevel Sl in Levels)
                            {
                                Sls.Add(FormatServiceLevelDetailed(Sl));
                                ServiceLevelNamesForMatrix.Add(Sl.NewName);
                            }

                            if (!ServiceLevelNamesForMatrix.Contains(SelectedServiceLevelForMatrix))
                                PreviousServiceLevelForMatrix = SelectedServiceLevelForMatrix = ServiceLevelNamesForMatrix.Count > 0 ? ServiceLevelNamesForMatrix[0] : "";

                            View?.PopulateSurchargeServiceLevelList();
                        });
                    }
                    catch (Exception E)
                    {
                        Logging.WriteLogLine("Exception thrown: " + E);
                        Xceed.Wpf.Toolkit.MessageBox.Show("Error fetching Service Levels\n" + E, "Error", MessageBoxButton.OK);
                    }
                });
            }
            return Sls;
        }
        #endregion Service levels

        #region Surcharges

        public List<Charge> Surcharges
        {
            get { return Get(() => Surcharges, new List<Charge>()); }
            set { Set(() => Surcharges, value); }
        }

        /// <summary>
        /// Every charge that is not a surcharge; saved together with the surcharges.
        /// </summary>
        public List<Charge> AllNonSurchargeCharges => GlobalDataModel.AllCharges.Where(C => !C.ChargeId.StartsWith(SURCHARGE_PREFIX)).ToList();

        /// <summary>
        /// Formula of the surcharge selected in the list, as it was loaded.
        /// </summary>
        public string SelectedSurcharge
        {
            get { return Get(() => SelectedSurcharge, ""); }
            set { Set(() => SelectedSurcharge, value); }
        }

        public decimal? SelectedSurchargeValue
        {
            get { return Get(() => SelectedSurchargeValue, (decimal?)0); }
            set { Set(() => SelectedSurchargeValue, value); }
        }

        public string SurchargeName
        {
            get { return Get(() => SurchargeName, ""); }
            set { Set(() => SurchargeName, value); }
        }

        public string SurchargeFormula
        {
            get { return Get(() => SurchargeFormula, ""); }
            set { Set(() => SurchargeFormula, value); }
        }

        public bool IsEditingSurcharge
        {
            get { return Get(() => IsEditingSurcharge, false); }
            set { Set(() => IsEditingSurcharge, value); }
        }

        public bool IsNewSurcharge
        {
            get { return Get(() => IsNewSurcharge, false); }
            set { Set(() => IsNewSurcharge, value); }
        }

        public bool IsRbServiceLevelsAllChecked
        {
            get { return Get(() => IsRbServiceLevelsAllChecked, true); }
            set { Set(() => IsRbServiceLevelsAllChecked, value); }
        }

        public bool IsRbServiceLevelsSelectedChecked
        {
            get { return Get(() => IsRbServiceLevelsSelectedChecked, false); }
            set { Set(() => IsRbServiceLevelsSelectedChecked, value); }
        }

        public void LoadSurcharges()
        {
            Surcharges = new List<Charge>(GlobalDataModel.SurchargeCharges);
        }

        private static List<string> CheckedNames(Panel panel)
        {
            return panel.Children.OfType<CheckBox>().Where(C => C.IsChecked == true).Select(C => (string)C.Content).ToList();
        }

        /// <summary>
        /// Builds the extended surcharge formula from the ticked boxes, e.g. "If PackageType in
        /// (Box) and Service Level in () and Surcharge Zone is (A) and TF Zone in (B) add $5 to
        /// Rate"; an empty service level list means all service levels.
        /// </summary>
        public void BuildSurchargeFormula()
        {
            if (View != null)
            {
                List<string> ServiceLevelNames = IsRbServiceLevelsAllChecked ? new List<string>() : CheckedNames(View.GridSurchargeServiceLevels);
                SurchargeFormula = FORMULA_PART_PT + string.Join(",", CheckedNames(View.GridSurchargePackageTypes))
                                   + FORMULA_PART_SL + string.Join(",", ServiceLevelNames)
                                   + FORMULA_PART_FTZONE + string.Join(",", CheckedNames(View.GridSurchargeFromToZones))
                                   + FORMULA_PART_TFZONE + string.Join(",", CheckedNames(View.GridSurchargeToFromZones))
                                   + FORMULA_PART_VALUE + "$" + (SelectedSurchargeValue ?? 0) + FORMULA_PART_END;
            }
        }

        public void BuildSurchargeName()
        {
            if (View != null)
            {
                List<string> ServiceLevelNames = IsRbServiceLevelsAllChecked ? new List<string>() : CheckedNames(View.GridSurchargeServiceLevels);
                SurchargeName = SURCHARGE_NAME_PT + string.Join(",", CheckedNames(View.GridSurchargePackageTypes))
                                + SURCHARGE_NAME_SL + string.Join(",", ServiceLevelNames)
                                + SURCHARGE_NAME_FTZ + string.Join(",", CheckedNames(View.GridSurchargeFromToZones))
                                + SURCHARGE_NAME_TFZ + string.Join(",", CheckedNames(View.GridSurchargeToFromZones))
                                + SURCHARGE_NAME_VALUE + (SelectedSurchargeValue ?? 0);
            }
        }
        #endregion Surcharges

        #region Rates

        public Dictionary<string, string> ShaHashesOfZoneNames { get; } = new Dictionary<string, string>();

        private static string FormatRateName(string packageType, string serviceLevel) => packageType + " / " + serviceLevel;

        /// <summary>
        /// Name of the rates of the package type and service level selected for the matrix, or of
        /// the ones shown before the last change of selection.
        /// </summary>
        public string FormatRateName(bool previous)
        {
            return previous ? FormatRateName(PreviousPackageTypeForMatrix, PreviousServiceLevelForMatrix)
                            : FormatRateName(SelectedPackageTypeForMatrix, SelectedServiceLevelForMatrix);
        }

        /// <summary>
        /// Groups the global rate matrix items by package type and service level; a later item for
        /// the same cell replaces an earlier one.
        /// </summary>
        public void LoadRates()
        {
            SdRates.Clear();
            foreach (RateMatrixItem Rmi in GlobalDataModel.RateMatrixItems)
            {
                PackageType Pt = GlobalDataModel.PackageTypeObjects.FirstOrDefault(P => P.PackageTypeId == Rmi.PackageTypeId);
                ServiceLevel Sl = GlobalDataModel.CompleteServiceLevels.FirstOrDefault(S => S.ServiceLevelId == Rmi.ServiceLevelId);
                Zone From = GlobalDataModel.ZoneObjects.FirstOrDefault(Z => Z.ZoneId == Rmi.FromZoneId);
                Zone To = GlobalDataModel.ZoneObjects.FirstOrDefault(Z => Z.ZoneId == Rmi.ToZoneId);
                if (Pt == null || Sl == null || From == null || To == null)
                    continue;

                string Name = FormatRateName(Pt.Description, Sl.NewName);
                if (!SdRates.TryGetValue(Name, out List<LocalRateMatrixItem> Rates))
                    SdRates.Add(Name, Rates = new List<LocalRateMatrixItem>());
                Rates.RemoveAll(R => R.FromZone == From.Name && R.ToZone == To.Name);
                Rates.Add(new LocalRateMatrixItem
                {
                    Name = Name, PackageType = Pt.Description, ServiceLevel = Sl.NewName,
                    FromZone = From.Name, ToZone = To.Name, Value = Rmi.Value, Formula = Rmi.Formula ?? ""
                });
            }
            Logging.WriteLogLine("Loaded rates for " + SdRates.Count + " package type and service level pairs");
        }

        /// <summary>
        /// Makes the rates of the selected pair the current ones (creating the list for a pair
        /// without rates) and redraws the matrices.
        /// </summary>
        public void LoadSelectedRates()
        {
            string Name = FormatRateName(false);
            if (!SdRates.TryGetValue(Name, out List<LocalRateMatrixItem> Rates))
                SdRates.Add(Name, Rates = new List<LocalRateMatrixItem>());
            CurrentlyLoadedRates.Clear();
            CurrentlyLoadedRates.AddRange(Rates);
            PreviousPackageTypeForMatrix = SelectedPackageTypeForMatrix;
            PreviousServiceLevelForMatrix = SelectedServiceLevelForMatrix;

            if (View != null)
            {
                View.BuildPriceMatrix(View.GridPriceMatrix, true, true);
                View.BuildPriceMatrix(View.GridLanePricingMatrix, false, true);
                View.BuildGridLanePricing();
                View.BuildPriceMatrix(View.GridLaneTestMatrix, true, false);
            }
        }

        /// <summary>
        /// Returns the rate of a zone pair in the current rates, adding an empty one if missing.
        /// </summary>
        public LocalRateMatrixItem GetCurrentRate(string fromZone, string toZone)
        {
            LocalRateMatrixItem Rate = CurrentlyLoadedRates.FirstOrDefault(R => R.FromZone == fromZone && R.ToZone == toZone);
            if (Rate == null)
            {
                string Name = FormatRateName(false);
                Rate = new LocalRateMatrixItem
                {
                    Name = Name, PackageType = SelectedPackageTypeForMatrix, ServiceLevel = SelectedServiceLevelForMatrix,
                    FromZone = fromZone, ToZone = toZone
                };
                CurrentlyLoadedRates.Add(Rate);
                if (!SdRates.TryGetValue(Name, out List<LocalRateMatrixItem> Rates))
                    SdRates.Add(Name, Rates = new List<LocalRateMatrixItem>());
                Rates.Add(Rate);
            }
            return Rate;
        }

        /// <summary>
        /// Converts a local rate to the protocol item, or null when a name is not known.
        /// </summary>
        private RateMatrixItem ToRateMatrixItem(LocalRateMatrixItem rate)
        {
            PackageType Pt = PackageTypeObjects.FirstOrDefault(P => P.Description == rate.PackageType);
            ServiceLevel Sl = ServiceLevelObjects.FirstOrDefault(S => S.NewName == rate.ServiceLevel);
            EditZone From = Zones.FirstOrDefault(Z => Z.Name == rate.FromZone);
            EditZone To = Zones.FirstOrDefault(Z => Z.Name == rate.ToZone);
            if (Pt == null || Sl == null || From == null || To == null)
                return null;
            return new RateMatrixItem
            {
                PackageTypeId = Pt.PackageTypeId, ServiceLevelId = Sl.ServiceLevelId,
                FromZoneId = From.ZoneId, ToZoneId = To.ZoneId, Value = rate.Value, Formula = rate.Formula
            };
        }

        /// <summary>
        /// Marks the rates shown before the selection changed as modified when any of them differs
        /// from the saved rate matrix.
        /// </summary>
        public void CheckMatrixForModification()
        {
            string Name = FormatRateName(true);
            if (SdRates.TryGetValue(Name, out List<LocalRateMatrixItem> Rates))
            {
                foreach (LocalRateMatrixItem Rate in Rates)
                {
                    RateMatrixItem Item = ToRateMatrixItem(Rate);
                    if (Item == null)
                        continue;
                    if (IsModified(Item))
                    {
                        Logging.WriteLogLine("Rates modified: " + Name);
                        if (!ModifiedRateNames.Contains(Name))
                            ModifiedRateNames.Add(Name);
                        ArePendingRateMatricies = true;
                        SetArePendingChanges(true);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Whether a rate differs from the saved rate matrix: a cell without a saved rate only when
        /// it has been given a value or formula.
        /// </summary>
        private bool IsModified(RateMatrixItem item)
        {
            RateMatrixItem Saved = GlobalDataModel.RateMatrixItems.LastOrDefault(R => R.PackageTypeId == item.PackageTypeId && R.ServiceLevelId == item.ServiceLevelId
                                                                                      && R.FromZoneId == item.FromZoneId && R.ToZoneId == item.ToZoneId);
            return Saved == null ? item.Value != 0 || item.Formula.IsNotNullOrWhiteSpace()
                                 : Saved.Value != item.Value || (Saved.Formula ?? "") != item.Formula;
        }

        /// <summary>
        /// The rate matrix items that differ from the saved ones, of every modified package type and
        /// service level pair.
        /// </summary>
        public RateMatrixItems GetModifiedRateMatrixItems()
        {
            RateMatrixItems Items = new RateMatrixItems();
            foreach (string Name in ModifiedRateNames)
            {
                if (SdRates.TryGetValue(Name, out List<LocalRateMatrixItem> Rates))
                    Items.AddRange(Rates.Select(ToRateMatrixItem).Where(R => R != null && IsModified(R)));
            }
            return Items;
        }
        #endregion Rates
    }
}

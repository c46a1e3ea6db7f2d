/*
 * Backs a WPF charges editor. It loads the company's charges from the shared GlobalDataModel cache
 * and splits them into regular, account-default and surcharge groups. The user can add, edit,
 * reorder and delete regular charges and their package or service overrides, and the combined list
 * is sent back through the Azure client. Regular charges and overrides share the Charges list, and
 * WhenChargesChanges renumbers SortIndex and rebuilds the bound display lists from it. LoadCharge
 * and LoadOverride copy a Charge into the form properties, and BuildCharge and BuildOverrideCharge
 * copy the form back. Three pending flags record unsaved work, and SetView must run before any
 * method that touches form controls.
 */
using AzureRemoteService;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Protocol.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Utils.Windows;
using ViewModels.GlobalData;
using XamlViewModel.Wpf;

namespace ViewModels.ChargesWizard
{
    internal class ChargesWizardModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Window whose controls are read and changed directly by LoadCharge,
        /// WhenSelectedChargeIdChanges, EditCharge and ClearOverride. It stays null until SetView
        /// is called, so those methods need SetView to have run first.
        /// </summary>
        public ChargesWizard? view;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Shared data model returned by GetInstance. GetCharges reads its AllCharges list, and
        /// both save methods ask it to reload charges once the server update has finished.
        /// </summary>
        public GlobalDataModel GlobalDataModel
        {
            get => Get(() => GlobalDataModel, GlobalDataModel.GetInstance());
        }

        /// <summary>
        /// Text value meant for a Visibility binding. The getter always recomputes "Visible" or
        /// "Collapsed" from the three pending flags, so a value passed to the setter only matters
        /// for change notification. It is never read back.
        /// </summary>
        public string ArePendingChanges
        {
            get => ArePendingCharges || ArePendingOverrides || ArePendingGroups ? "Visible" : "Collapsed";
            set => Set(() => ArePendingChanges, value);
        }

        /// <summary>
        /// Set when a regular charge is added, edited, moved or deleted. SaveCharges clears it
        /// after the server round trip, and SaveAll clears it at once.
        /// </summary>
        public bool ArePendingCharges
        {
            get => Get(() => ArePendingCharges, false);
            set => Set(() => ArePendingCharges, value);
        }

        /// <summary>
        /// Set by UpdateOverrideChargeObject and DeleteOverride, and cleared by SaveOverrides or
        /// SaveAll.
        /// </summary>
        public bool ArePendingOverrides
        {
            get => Get(() => ArePendingOverrides, false);
            set => Set(() => ArePendingOverrides, value);
        }

        /// <summary>
        /// Pending flag for groups. Nothing else shown here sets it, but it is still ORed into
        /// ArePendingChanges.
        /// </summary>
        public bool ArePendingGroups
        {
            get => Get(() => ArePendingGroups, false);
            set => Set(() => ArePendingGroups, value);
        }

        /// <summary>
        /// Must be called before any form editing, because many methods use the stored view without
        /// checking for null.
        /// </summary>
        public void SetView(ChargesWizard cw)
        {
            view = cw;
        }

        /// <summary>
        /// Looks up a string in the application's resource dictionaries. A missing key gives null,
        /// and a resource that is not a string throws InvalidCastException on the cast. The
        /// collection initializers below call it when the object is built, so the resources must
        /// already be loaded by then.
        /// </summary>
        public static string FindStringResource(string name)
        {
            return (string)Application.Current.TryFindResource(name);
        }


        /// <summary>
        /// Runs when any pending flag changes, and is also called directly after every edit. It
        /// writes the visibility string, logs it and raises the notification explicitly. The getter
        /// ignores the stored value, so the explicit raise is what makes bound controls read the
        /// new state.
        /// </summary>
        [DependsUpon(nameof(ArePendingCharges))]
        [DependsUpon(nameof(ArePendingOverrides))]
        [DependsUpon(nameof(ArePendingGroups))]
        public void WhenArePendingChanges()
        {
            bool pChanges = ArePendingCharges;
            bool pOverrides = ArePendingOverrides;
            bool pGroups = ArePendingGroups;
            if (pChanges || pOverrides || pGroups)
                ArePendingChanges = "Visible";    
            else
                ArePendingChanges = "Collapsed";
            Logging.WriteLogLine($"ArePendingChanges: {ArePendingChanges}");
            RaisePropertyChanged("ArePendingChanges");
        }

        /// <summary>
        /// Overrides live inside Charges, so SaveCharges sends them too. SaveCharges is async void
        /// and returns at its first await, so the flags here are cleared before the server has
        /// answered.
        /// </summary>
        public void SaveAll()
        {
            SaveCharges();

            // All three flags are cleared together, and WhenArePendingChanges is then called so
            // the indicator collapses at once.
            ArePendingCharges = ArePendingOverrides = ArePendingGroups = false;
            WhenArePendingChanges();
        }

        /// <summary>
        /// Regular charges and overrides together, in display order. Replacing the list triggers
        /// WhenChargesChanges. Changing it in place does not, so every editing method calls
        /// WhenChargesChanges itself after Add, Remove or Insert.
        /// </summary>
        public List<Charge> Charges
        {
            get => Get(() => Charges, new List<Charge>());
            set => Set(() => Charges, value);
        }

        /// <summary>
        /// Charges whose id contains ACCOUNT_CHARGE_PREFIX. They are never shown for editing here,
        /// but they are sent back unchanged on every save.
        /// </summary>
        public List<Charge> DefaultCharges
        {
            get => Get(() => DefaultCharges, new List<Charge>());
            set => Set(() => DefaultCharges, value);
        }

        /// <summary>
        /// Charges whose id contains SURCHARGE_PREFIX. Like DefaultCharges, they are only carried
        /// through to the save.
        /// </summary>
        public List<Charge> SurchargeCharges
        {
            get => Get(() => SurchargeCharges, new List<Charge>());
            set => Set(() => SurchargeCharges, value);
        }
        /// <summary>
        /// Both prefixes are copied from the main data context when this object is built.
        /// GetCharges uses them to split the cached charges into three groups.
        /// </summary>
        public readonly string ACCOUNT_CHARGE_PREFIX = Globals.DataContext.MainDataContext.ACCOUNT_CHARGE_PREFIX;
        public readonly string SURCHARGE_PREFIX = Globals.DataContext.MainDataContext.SURCHARGE_PREFIX;

        /// <summary>
        /// Runs on the dispatcher thread, because Charges can be assigned from GetCharges'
        /// background task and ChargesList is bound to the UI. Every charge, overrides included,
        /// gets a SortIndex equal to its list position, but only non-override charges appear in
        /// ChargesList. It then rebuilds ChargesNames and the overrides list, so one call refreshes
        /// all three views.
        /// </summary>
        [DependsUpon(nameof(Charges))]
        public void WhenChargesChanges()
        {
            Dispatcher.Invoke(() => {
                ChargesList.Clear();
                if (Charges.Count > 0)
                {
                    // A short counter matches the SortIndex type. For a list of FUEL,
                    // FUEL_override and PST, the indexes become 0, 1 and 2, and ChargesList shows
                    // only FUEL and PST.
                    short i = 0;
                    foreach (Charge charge in Charges)
                    {
                        charge.SortIndex = i++;
                        if (!charge.IsOverride)
                            ChargesList.Add(FormatCharge(charge));
                    }
                }
                GetChargesNames();
                this.WhenOverridesChanges();
            });
        }

        /// <summary>
        /// Display strings built by FormatCharge, rebuilt from scratch on every WhenChargesChanges
        /// call. Its positions match the non-override charges in Charges, not Charges itself.
        /// </summary>
        public ObservableCollection<string> ChargesList { get; } = new ObservableCollection<string>();


        /// <summary>
        /// The first entry is blank so that "no predefined charge" can be selected. The other
        /// entries are localized names read when the object is built.
        /// </summary>
        public ObservableCollection<string> PredefinedCharges { get; } = new ObservableCollection<string>()
        {
            "",
            FindStringResource("ChargesWizardChargesTabPredefinedChargesSpacer"),
            FindStringResource("ChargesWizardChargesTabPredefinedChargesPst"),
            FindStringResource("ChargesWizardChargesTabPredefinedChargesGst"),
            FindStringResource("ChargesWizardChargesTabPredefinedChargesHst")
        };

        public string SelectedPredefinedCharge { get => Get(() => SelectedPredefinedCharge, ""); set => Set(() => SelectedPredefinedCharge, value); }

        /// <summary>
        /// Fills the lookup on first use, then loads the chosen template into the form. Selecting
        /// the blank entry leaves the form alone. The lookup is keyed by the literal strings
        /// "SPACER", "PST", "GST" and "HST", so the selected text must equal one of those keys or
        /// the indexer throws KeyNotFoundException.
        /// </summary>
        [DependsUpon(nameof(SelectedPredefinedCharge))]
        public void WhenSelectedPredefinedChargeChanges()
        {
            if (DictPredefinedCharges.Count == 0)
            {
                DictPredefinedCharges.Add("SPACER", Spacer);
                DictPredefinedCharges.Add("PST", Pst);
                DictPredefinedCharges.Add("GST", Gst);
                DictPredefinedCharges.Add("HST", Hst);
            }
            if (SelectedPredefinedCharge != string.Empty)
            {
                Charge charge = DictPredefinedCharges[SelectedPredefinedCharge];
                // Passing true keeps SelectedPredefinedCharge as it is. Otherwise ClearCharge
                // would reset it to blank from inside its own change handler.
                ClearCharge(true);
                LoadCharge(charge, true);
            }
        }

        /// <summary>
        /// Index 0 is a blank entry, so a stored ChargeType n sits at index n + 1. LoadCharge adds
        /// 1 when reading and BuildCharge subtracts 1 when writing.
        /// </summary>
        public ObservableCollection<string> ChargeTypes { get; } = new ObservableCollection<string>()
        {
            "",
            FindStringResource("ChargesWizardChargesTabChargeTypeCumulativeAddition"),
            FindStringResource("ChargesWizardChargesTabChargeTypePercentage"),
            FindStringResource("ChargesWizardChargesTabChargeTypeReference"),
            FindStringResource("ChargesWizardChargesTabChargeTypeFormula")
        };

        /// <summary>
        /// These numbers match the stored ChargeType values, one below each entry's position in
        /// ChargeTypes. For example, CHARGE_TYPE_PERCENTAGE is 1 and shows ChargeTypes[2].
        /// </summary>
        public readonly int CHARGE_TYPE_CUMULATIVE_ADDITION = 0;
        public readonly int CHARGE_TYPE_PERCENTAGE = 1;
        public readonly int CHARGE_TYPE_REFERENCE = 2;
        public readonly int CHARGE_TYPE_FORMULA = 3;


        public string SelectedChargeId { get => Get(() => SelectedChargeId, ""); set => Set(() => SelectedChargeId, value); }

        /// <summary>
        /// Checks for duplicate ids only while a new charge is being entered. If the trimmed id
        /// matches an existing charge's id, the text turns red and Update is disabled; otherwise it
        /// is black and enabled. A blank id, or editing an existing charge, leaves colour and
        /// button state unchanged. The check compares against Charges, so override ids count as
        /// taken.
        /// </summary>
        [DependsUpon(nameof(SelectedChargeId))]
        public void WhenSelectedChargeIdChanges()
        {
            if (SelectedChargeId.Trim().Length > 0)
            {                
                if (IsNewCharge)
                {
                    string? used = (from C in Charges where C.ChargeId == SelectedChargeId.Trim() select C.ChargeId).FirstOrDefault();
                    if (used != null && used.Length > 0)
                    {
                        view.TbChargeId.Foreground = Brushes.Red;
                        IsUpdateButtonEnabled = false;
                    }
                    else
                    {
                        view.TbChargeId.Foreground = Brushes.Black;
                        IsUpdateButtonEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Set by NewCharge, EditCharge and the duplicate-id check, and cleared after an update or
        /// cancel.
        /// </summary>
        public bool IsUpdateButtonEnabled
        {
            get => Get(() => IsUpdateButtonEnabled, false);
            set => Set(() => IsUpdateButtonEnabled, value);
        }

        public string SelectedChargeDisplayLabel { get => Get(() => SelectedChargeDisplayLabel, ""); set => Set(() => SelectedChargeDisplayLabel, value); }

        public string SelectedChargeType { get => Get(() => SelectedChargeType, ""); set => Set(() => SelectedChargeType, value); }
        /// <summary>
        /// Also padded with a blank first entry, so stored DisplayType n sits at index n + 1. For
        /// example, DisplayType 4 maps to the fifth option, index 5.
        /// </summary>
        public ObservableCollection<string> DisplayOptions { get; } = new ObservableCollection<string>()
        {
            "",
            FindStringResource("ChargesWizardChargesTabDisplayOptionsNothing"),
            FindStringResource("ChargesWizardChargesTabDisplayOptionsCheckboxOnly"),
            FindStringResource("ChargesWizardChargesTabDisplayOptionsFieldOnly"),
            FindStringResource("ChargesWizardChargesTabDisplayOptionsCheckboxAndField"),
            FindStringResource("ChargesWizardChargesTabDisplayOptionsTotal")
        };

        public string SelectedDisplayOption { get => Get(() => SelectedDisplayOption, ""); set => Set(() => SelectedDisplayOption, value); }

        public string SelectedDefault { get => Get(() => SelectedDefault, ""); set => Set(() => SelectedDefault, value); }

        /// <summary>
        /// IsDefaultSelected and IsFormulaSelected are set as a pair by LoadCharge. BuildCharge
        /// reads only IsDefaultSelected to choose between a value and a formula.
        /// </summary>
        public bool IsDefaultSelected { get => Get(() => IsDefaultSelected, true); set => Set(() => IsDefaultSelected, value); }

        public string SelectedFormula { get => Get(() => SelectedFormula, ""); set => Set(() => SelectedFormula, value); }

        public bool IsFormulaSelected { get => Get(() => IsFormulaSelected, false); set => Set(() => IsFormulaSelected, value); }

        /// <summary>
        /// "0" applies only until ClearCharge first runs, which sets the text to empty. BuildCharge
        /// turns empty text into 0 either way.
        /// </summary>
        public string SelectedMinimum { get => Get(() => SelectedMinimum, "0"); set => Set(() => SelectedMinimum, value); }

        public string SelectedMaximum { get => Get(() => SelectedMaximum, "0"); set => Set(() => SelectedMaximum, value); }

        /// <summary>
        /// Blank template: type 0 and display type 0 map to the first real entries of ChargeTypes
        /// and DisplayOptions.
        /// </summary>
        public Charge Spacer { get; } = new Charge()
        {
            ChargeId = "",
            Label = "",
            ChargeType = 0,
            DisplayType = 0,
            Value = 0M,
            IsTax = false,
            AlwaysApplied = false
        };
        /// <summary>
        /// Tax template with ChargeType 1, which is the CHARGE_TYPE_PERCENTAGE position, and
        /// DisplayType 4, which is DisplayOptions[5]. Gst and Hst use the same settings and differ
        /// only in id, label and Value.
        /// </summary>
        public Charge Pst { get; } = new Charge()
        {
            ChargeId = "PST",
            Label = "PST",
            ChargeType = 1,
            DisplayType = 4,
            Value = 0.05M,
            IsTax = true,
            AlwaysApplied = true
        };
        public Charge Gst { get; } = new Charge()
        {
            ChargeId = "GST",
            Label = "GST",
            ChargeType = 1,
            DisplayType = 4,
            Value = 0.05M,
            IsTax = true,
            AlwaysApplied = true
        };
        public Charge Hst { get; } = new Charge()
        {
            ChargeId = "HST",
            Label = "HST",
            ChargeType = 1,
            DisplayType = 4,
            Value = 0.10M,
            IsTax = true,
            AlwaysApplied = true
        };
        /// <summary>
        /// Filled the first time a predefined charge is selected. LoadCharge then copies the chosen
        /// template's fields into the form and does not keep a reference to the shared template
        /// object.
        /// </summary>
        public Dictionary<string, Charge> DictPredefinedCharges { get; } = new Dictionary<string, Charge>();


        public bool IsTax { get => Get(() => IsTax, false); set => Set(() => IsTax, value); }

        public bool AlwaysApply { get => Get(() => AlwaysApply, false); set => Set(() => AlwaysApply, value); }

        public bool IsMultiplier { get => Get(() => IsMultiplier, false); set => Set(() => IsMultiplier, value); }

        public bool ShowOnWebEntry { get => Get(() => ShowOnWebEntry, false); set => Set(() => ShowOnWebEntry, value); }

        public bool ShowOnWaybill { get => Get(() => ShowOnWaybill, false); set => Set(() => ShowOnWaybill, value); }

        public bool ShowOnInvoice { get => Get(() => ShowOnInvoice, false); set => Set(() => ShowOnInvoice, value); }

        public bool ExcludeFromPayroll { get => Get(() => ExcludeFromPayroll, false); set => Set(() => ExcludeFromPayroll, value); }

        public bool ExcludeFromTaxes { get => Get(() => ExcludeFromTaxes, false); set => Set(() => ExcludeFromTaxes, value); }
        public bool ShowToDrivers { get => Get(() => ShowToDrivers, false); set => Set(() => ShowToDrivers, value); }

        public bool IsFuelSurcharge { get => Get(() => IsFuelSurcharge, false); set => Set(() => IsFuelSurcharge, value); }
        public bool ExcludeFromFuelSurcharge { get => Get(() => ExcludeFromFuelSurcharge, false); set => Set(() => ExcludeFromFuelSurcharge, value); }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Starts a background task and returns straight away. The loaded charges reach the view
        /// through the Charges, DefaultCharges and SurchargeCharges properties set inside the task,
        /// not through the returned list. In design mode nothing is fetched.
        /// </summary>
        public List<Charge> GetCharges()
        {
            List<Charge> charges = new List<Charge>();

            if (!IsInDesignMode)
            {
                Task.Run(() => {
                    try
                    {
                        Logging.WriteLogLine("Getting charges...");
                        List<Charge> all = this.GlobalDataModel.AllCharges;
                        Logging.WriteLogLine("Found " + all.Count.ToString() + " charges");
                        // Regular charges are those whose id neither contains
                        // ACCOUNT_CHARGE_PREFIX nor starts with SURCHARGE_PREFIX, ordered by
                        // SortIndex. Note the different tests: the surcharge group below is chosen
                        // with Contains, not StartsWith.
                        charges = (from C in all where (!C.ChargeId.Contains(ACCOUNT_CHARGE_PREFIX)) && (!C.ChargeId.StartsWith(SURCHARGE_PREFIX)) orderby C.SortIndex select C).ToList();
                        // Any negative SortIndex is treated as unnumbered data. In that case the
                        // list is renumbered and saved at once. For example, indexes -1, 0 and 4
                        // are ordered to -1, 0, 4 and become 0, 1, 2.
                        bool useSortIndex = (from C in charges where C.SortIndex < 0 select C).Any();
                        DefaultCharges = (from C in all where C.ChargeId.Contains(ACCOUNT_CHARGE_PREFIX) orderby C.SortIndex select C).ToList();
                        SurchargeCharges = (from C in all where C.ChargeId.Contains(SURCHARGE_PREFIX) orderby C.SortIndex select C).ToList();

                        if (!useSortIndex)
                        {
                            // Assigning Charges fires WhenChargesChanges, which marshals itself
                            // onto the dispatcher thread.
                            Charges = charges;
                        }
                        else
                        {
                            Charges = this.SetSortIndexes(charges);
                            SaveCharges();
                        }
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteLogLine("Exception thrown: " + ex?.ToString());
                        // The message box is shown on the dispatcher thread because this catch
                        // runs on a pool thread.
                        Dispatcher.Invoke(() => {
                            Xceed.Wpf.Toolkit.MessageBox.Show("Error fetching Charges\n" + ex?.ToString(), "Error", MessageBoxButton.OK);
                        });
                    }
                });
            }

            return charges;
        }

        /// <summary>
        /// Changes the SortIndex of the charge objects passed in, in place, and returns a new list
        /// holding those same objects in the same order.
        /// </summary>
        private List<Charge> SetSortIndexes(List<Charge> charges)
        {
            List<Charge> newList = new List<Charge>();
            for(short i = 0; i < charges.Count; i++)
            {
                Charge charge = charges[i];
                charge.SortIndex = i;
                newList.Add(charge);
            }
            return newList;
        }

        /// <summary>
        /// Builds the list text "[id] label (value)", for example "[FUEL] Fuel (2.5)". Overrides
        /// get a localized prefix. For a formula, a single-line formula is shown whole; otherwise
        /// the second line is shown followed by "...". So "a\nb\nc" shows "b...".
        /// </summary>
        private string FormatCharge(Charge charge)
        {
            StringBuilder str = new StringBuilder();
            if (charge.IsOverride)
                str.Append(FindStringResource("ChargesWizardChargesTabLabelOverride") ).Append(" - ");

            string formulaDisplay = string.Empty;
            if (charge.IsFormula)
            {
                string[] formulaLines = charge.Formula.Split('\n');
                if (formulaLines.Length == 1)
                    formulaDisplay = formulaLines[0];
                else
                    formulaDisplay = formulaLines[1] + "...";
            }

            string value = !charge.IsFormula ? charge.Value.ToString() : formulaDisplay;
            str.Append("[").Append(charge.ChargeId).Append("] ").Append(charge.Label).Append(" (").Append(value).Append(")");
            return str.ToString();
        }

        /// <summary>
        /// A non-override charge opens in the charge form. An override switches to the second tab
        /// and opens in the override form instead, using the same selected object.
        /// </summary>
        public void EditCharge()
        {
            if (SelectedCharge != null)
            {
                if (!SelectedCharge.IsOverride)
                {
                    this.ClearCharge();
                    this.LoadCharge(SelectedCharge);

                    this.IsEditingCharge = true;
                    this.IsUpdateButtonEnabled = true;
                }
                else
                {
                    // Switch to Overrides tab
                    view.tabControl.SelectedIndex = 1;

                    this.SelectedOverrideChargeObject = SelectedCharge;
                    this.OverridesEdit();
                }
            }

        }

        /// <summary>
        /// Copies a charge into the form. isEdit decides whether the active value or formula box is
        /// editable. The radio buttons and text boxes are set on the view directly, along with the
        /// matching IsDefaultSelected and IsFormulaSelected pair. Either way the inactive box is
        /// disabled.
        /// </summary>
        public void LoadCharge(Charge charge, bool isEdit = true)
        {
            this.SelectedChargeId = charge.ChargeId;
            this.SelectedChargeDisplayLabel = charge.Label;

            // Stored ChargeType 1 reads ChargeTypes[2]. A value below -1 or above 3 throws
            // ArgumentOutOfRangeException. DisplayType is treated the same way below.
            this.SelectedChargeType = this.ChargeTypes[charge.ChargeType + 1]; // ( 0 based vs -1 base)

            this.SelectedDisplayOption = this.DisplayOptions[charge.DisplayType + 1]; // ( 0 based vs -1 base)

            if(!charge.IsFormula)
            {
                this.SelectedDefault = charge.Value.ToString();
                view.RbChargeDefault.IsChecked = true;
                view.TbDefault.IsEnabled = isEdit;
                view.TbFormula.ToolTip = string.Empty;
                view.TbFormula.IsEnabled = false;
                IsDefaultSelected = true;
                IsFormulaSelected = false;
            }
            else
            {
                this.SelectedFormula = charge.Formula;
                view.TbFormula.ToolTip = charge.Formula;
                view.RbChargeFormula.IsChecked = true;
                view.TbFormula.IsEnabled = isEdit;
                view.TbDefault.IsEnabled = false;
                IsDefaultSelected = false;
                IsFormulaSelected = true;
            }

            this.SelectedMinimum = charge.Min.ToString();
            this.SelectedMaximum = charge.Max.ToString();

            this.IsTax = charge.IsTax;
            this.AlwaysApply = charge.AlwaysApplied;
            this.IsMultiplier = charge.IsMultiplier;
            this.ShowOnWebEntry = charge.DisplayOnEntry;
            this.ShowOnWaybill = charge.DisplayOnWaybill;
            this.ShowOnInvoice = charge.DisplayOnInvoice;
            this.ExcludeFromPayroll = charge.ExcludeFromPayroll;
            this.ExcludeFromTaxes = charge.ExcludeFromTaxes;
            this.ExcludeFromFuelSurcharge = charge.ExcludeFromFuelSurcharge;
            this.IsFuelSurcharge = charge.IsFuelSurcharge;
            this.ShowToDrivers = charge.DisplayOnDriversScreen;
        }

        /// <summary>
        /// Setting IsNewCharge turns on the duplicate-id check in WhenSelectedChargeIdChanges for
        /// the ids typed next. Setting IsEditingCharge disables the list buttons through
        /// WhenIsNewOrIsEditingChargeChanges.
        /// </summary>
        public void NewCharge()
        {
            this.ClearCharge();
            this.IsEditingCharge = true;
            this.IsNewCharge = true;
            IsUpdateButtonEnabled = true;
        }

        /// <summary>
        /// Resets every form field to empty or false. Pass true when loading a predefined charge,
        /// so that the selection which started the load is not wiped. Emptying SelectedChargeId
        /// runs the id check, which does nothing for a blank id.
        /// </summary>
        public void ClearCharge(bool dontClearPredefined = false)
        {
            if(!dontClearPredefined)
                this.SelectedPredefinedCharge = string.Empty;
            this.SelectedDisplayOption = string.Empty;
            this.SelectedChargeId = string.Empty;
            this.SelectedChargeDisplayLabel = string.Empty;
            this.SelectedChargeType = string.Empty;
            this.SelectedDisplayOption = string.Empty;
            this.SelectedDefault = string.Empty;
            this.SelectedFormula = string.Empty;
            this.SelectedMinimum = string.Empty;
            this.SelectedMaximum = string.Empty;

            this.IsTax = false;
            this.AlwaysApply = false;
            this.IsMultiplier = false;
            this.ShowOnWebEntry = false;
            this.ShowOnWaybill = false;
            this.ShowOnInvoice = false;
            this.ShowToDrivers = false;
            this.IsFuelSurcharge = false;
            this.ExcludeFromPayroll = false;
            this.ExcludeFromTaxes = false;
            this.ExcludeFromFuelSurcharge = false;
        }

        /// <summary>
        /// Clears the form and returns to list mode. IsEnabled is set directly as well as through
        /// IsEditingCharge, so the list unlocks even though IsNewCharge is not reset here.
        /// </summary>
        public void CancelEditCharge()
        {
            this.ClearCharge();

            this.IsEnabled = false;
            IsEditingCharge = false;
            this.IsUpdateButtonEnabled = false;

            AreButtonsEnabled = true;
        }

        /// <summary>
        /// A new charge is built from a fresh Charge and appended. An edited charge is rebuilt in
        /// place from SelectedCharge and put back at its old position. WhenChargesChanges then
        /// renumbers SortIndex and refreshes the lists. The change is marked pending, not saved.
        /// </summary>
        public void UpdateCharge()
        {
            Charge c = IsNewCharge ? new Charge() : this.SelectedCharge;
            c = this.BuildCharge(c);

            if (IsNewCharge)
                Charges.Add(c);
            else
            {
                // The position is read before Remove so the charge can be reinserted there. For
                // example, editing the item at index 3 leaves it at index 3.
                int idx = Charges.IndexOf(this.SelectedCharge);
                Charges.Remove(this.SelectedCharge);
                Charges.Insert(idx, c);
            }

            WhenChargesChanges();

            ClearCharge();

            IsEditingCharge = IsUpdateButtonEnabled = IsNewCharge = false;
            AreButtonsEnabled = true;
            ArePendingCharges = true;
            WhenArePendingChanges();
        }

        /// <summary>
        /// Copies the form into the given charge and returns the same object. A blank selection
        /// maps to type or display -1, since IndexOf("") is 0.
        /// </summary>
        private Charge BuildCharge(Charge charge)
        {
            charge.ChargeId = SelectedChargeId.Trim(); 
            charge.Label = SelectedChargeDisplayLabel.Trim();
            charge.ChargeType = (short)(this.ChargeTypes.IndexOf(SelectedChargeType) - 1);
            charge.DisplayType = (short)(this.DisplayOptions.IndexOf(SelectedDisplayOption) - 1);

            if (IsDefaultSelected)
            {
                // If the default text is blank, Value is left as it was. If the text does not
                // parse, TryParse sets the out value to 0, so Value becomes 0.
                if(SelectedDefault.Trim().Length > 0)
                {
                    decimal.TryParse(SelectedDefault.Trim(), out decimal parsedValue);
                    charge.Value = parsedValue;
                }
                charge.Formula = string.Empty;
                charge.IsFormula = false;
            }
            else
            {
                charge.Formula = SelectedFormula.Trim();
                // -1 marks a formula charge's Value. BuildOverrideCharge uses the same marker.
                charge.Value = -1M;
                charge.IsFormula = true;
            }
            // IsText is true only when the selected type text equals the localized Reference
            // entry, so it depends on the resource strings and not on an index.
            charge.IsText = this.SelectedChargeType == FindStringResource("ChargesWizardChargesTabChargeTypeReference");

            // Non-numeric text and blank minimum or maximum fields become 0.
            charge.Min = decimal.TryParse(SelectedMinimum.Trim(), out decimal parsedMin) ? parsedMin : 0M;
            charge.Max = decimal.TryParse(SelectedMaximum.Trim(), out decimal parsedMax) ? parsedMax : 0M;

            charge.IsTax = this.IsTax;
            charge.AlwaysApplied = this.AlwaysApply;
            charge.IsMultiplier = this.IsMultiplier;
            charge.DisplayOnEntry = this.ShowOnWebEntry;
            charge.DisplayOnWaybill = this.ShowOnWaybill;
            charge.DisplayOnInvoice = this.ShowOnInvoice;
            charge.ExcludeFromPayroll = this.ExcludeFromPayroll;
            charge.DisplayOnDriversScreen = this.ShowToDrivers;
            charge.ExcludeFromTaxes = this.ExcludeFromTaxes;
            charge.IsFuelSurcharge = this.IsFuelSurcharge;
            charge.ExcludeFromFuelSurcharge = this.ExcludeFromFuelSurcharge;
            return charge;
        }


        /// <summary>
        /// Moves the selected charge one place up. The first item is left alone. For example, at
        /// index 2 it is removed and reinserted at 1, and WhenChargesChanges then gives it
        /// SortIndex 1.
        /// </summary>
        public void MoveUp()
        {
            if(SelectedCharge != null)
            {
                int idx = Charges.IndexOf(SelectedCharge);
                if(idx > 0)
                {
                    Charges.Remove(SelectedCharge);
                    Charges.Insert(idx - 1, SelectedCharge);
                    WhenChargesChanges();
                    ArePendingCharges = AreButtonsEnabled = true;
                    WhenArePendingChanges();
                }
            }
        }

        /// <summary>
        /// The mirror of MoveUp. The last item, at index Count - 1, cannot move down.
        /// </summary>
        public void MoveDown()
        {
            if (SelectedCharge != null)
            {
                int idx = Charges.IndexOf(SelectedCharge);
                if (idx < Charges.Count - 1)
                {
                    Charges.Remove(SelectedCharge);
                    Charges.Insert(idx + 1, SelectedCharge);
                    WhenChargesChanges();
                    ArePendingCharges = AreButtonsEnabled = true;
                    WhenArePendingChanges();
                }
            }
        }
        /// <summary>
        /// Removes the selected charge and marks the change pending. Nothing is sent to the server
        /// until a save.
        /// </summary>
        public void DeleteCharge()
        {
            if(SelectedCharge != null)
            {
                Logging.WriteLogLine("Deleting charge: " + SelectedCharge.ChargeId);
                Charges.Remove(SelectedCharge);
                WhenChargesChanges();
                ArePendingCharges = AreButtonsEnabled = true;
                WhenArePendingChanges();
            }
        }

        /// <summary>
        /// Sends one list, made of regular charges and overrides, then default charges, then
        /// surcharges. It then waits for the server update and reloads the shared cache before
        /// clearing the pending flag. As an async void method, callers cannot await it, and an
        /// exception thrown after the first await is not returned to the caller.
        /// </summary>
        public async void SaveCharges()
        {
            Logging.WriteLogLine($"Saving {Charges.Count} Charges, {DefaultCharges.Count} Default Charges, and {SurchargeCharges.Count} SurchargeCharges");
            Charges charges = new Charges();
            charges.AddRange(Charges);
            charges.AddRange(DefaultCharges);
            charges.AddRange(SurchargeCharges);
            await AzureRemoteService.Azure.Client.RequestAddUpdateCharges(charges);
            await this.GlobalDataModel.GetCharges();
            ArePendingCharges = false;
        }

        #region Selected Charge

        /// <summary>
        /// Plain auto-property with no Set call of its own. The list binding writes it, and
        /// EditCharge, MoveUp, MoveDown and DeleteCharge all read it.
        /// </summary>
        public Charge? SelectedCharge { get; set; }

        /// <summary>
        /// Edit is enabled only while a charge is selected.
        /// </summary>
        [DependsUpon(nameof(SelectedCharge))]
        public void WhenSelectedChargeChanges()
        {
            Logging.WriteLogLine("DEBUG SelectedCharge: " + SelectedCharge?.ChargeId);
            IsEditEnabled = SelectedCharge != null ? true : false;
        }
        #endregion Selected Charge

        #region Enable / Disable

        public bool IsChargeTextBoxReadOnly { get => Get(() => IsChargeTextBoxReadOnly, true); set => Set(() => IsChargeTextBoxReadOnly, value); }

        public bool IsEditingCharge { get => Get(() => IsEditingCharge, false); set => Set(() => IsEditingCharge, value); }

        /// <summary>
        /// List buttons are enabled only while no charge is being created or edited.
        /// </summary>
        [DependsUpon(nameof(IsNewCharge))]
        [DependsUpon(nameof(IsEditingCharge))]
        public void WhenIsNewOrIsEditingChargeChanges()
        {
            this.AreButtonsEnabled = (!IsNewCharge && !IsEditingCharge);
        }

        public bool AreButtonsEnabled { get => Get(() => AreButtonsEnabled, true); set => Set(() => AreButtonsEnabled, value); }
        #endregion Enable / Disable

        public bool IsNewCharge { get => Get(() => IsNewCharge, false); set => Set(() => IsNewCharge, value); }


        /// <summary>
        /// IsEnabled unlocks the form while a charge is new or being edited. Its own handler then
        /// sets IsListEnabled to the opposite, so the form and the list are never enabled together.
        /// </summary>
        [DependsUpon(nameof(IsEditingCharge))]
        [DependsUpon(nameof(IsNewCharge))]
        public void WhenEditingOrNewChanges()
        {
            if (IsEditingCharge || IsNewCharge)
                this.IsEnabled = true;
            else
                this.IsEnabled = false;
        }

        public bool IsEnabled { get => Get(() => IsEnabled, false); set => Set(() => IsEnabled, value); }

        [DependsUpon(nameof(IsEnabled))]
        public void WhenIsEnabledChanges()
        {
            this.IsListEnabled = !this.IsEnabled;
        }

        public bool IsListEnabled { get => Get(() => IsListEnabled, !IsEnabled); set => Set(() => IsListEnabled, value); }

        public bool IsEditEnabled { get => Get(() => IsEditEnabled, false); set => Set(() => IsEditEnabled, value); }

        #region Overrides

        public Charge? SelectedOverride { get; set; }

        public ObservableCollection<string> ChargesNames
        {
            get => Get(() => ChargesNames, new ObservableCollection<string>());
            set => Set(() => ChargesNames, value);
        }

        /// <summary>
        /// Gathers the distinct ids of non-override charges. ChargesNames is replaced only when
        /// Charges is not empty, so an empty Charges list leaves the previous names in place.
        /// </summary>
        private ObservableCollection<string> GetChargesNames()
        {
            ObservableCollection<string> cNames = new ObservableCollection<string>();
            if (Charges.Count > 0)
            {
                SortedDictionary<string, string> chargesDictionary = new SortedDictionary<string, string>();
                foreach (Charge charge in Charges)
                {
                    // Override rows and duplicate pelrimex are skipped. SortedDictionary gives the
                    // names in alphabetical order.
                    if (!chargesDictionary.ContainsKey(charge.ChargeId) && !charge.IsOverride)
                        chargesDictionary.Add(charge.ChargeId, charge.ChargeId);
                }

                foreach (string key in chargesDictionary.Keys)
                    cNames.Add(key);
                ChargesNames = cNames;
            }
            return cNames;
        }

        public ObservableCollection<string> OverridesChargesList { get; } = new ObservableCollection<string>();

        public ObservableCollection<string> OverridesList { get; } = new ObservableCollection<string>();


        /// <summary>
        /// Builds the overrides list text as "(id) label  (value)". Two spaces come before the
        /// value because one space and then " (" are appended. A formula is shortened the same way
        /// as in FormatCharge.
        /// </summary>
        private string FormatOverrideCharge(Charge charge)
        {
            StringBuilder str = new StringBuilder();
            string formulaDisplay = string.Empty;
            if (charge.IsFormula)
            {
                string[] formulaLines = charge.Formula.Split('\n');
                if (formulaLines.Length == 1)
                    formulaDisplay = formulaLines[0];
                else
                    formulaDisplay = formulaLines[1] + "...";
            }

            string value = !charge.IsFormula ? charge.Value.ToString() : formulaDisplay;
            str.Append("(").Append(charge.ChargeId).Append(") ").Append(charge.Label).Append(" ").Append(" (").Append(value).Append(")");
            return str.ToString();
        }
        #endregion Overrides

        #region Package and Service Types

        public ObservableCollection<string> PackageTypeNames
        {
            get => Get(() => PackageTypeNames, new ObservableCollection<string>());
            set => Set(() => PackageTypeNames, value);
        }


        /// <summary>
        /// Holds every fetched PackageType object. GetPackageTypes adds to this list and never
        /// clears it.
        /// </summary>
        public List<PackageType> PackageTypeObjects = new List<PackageType>();

        /// <summary>
        /// Fetches package types on a pool thread, blocking that thread on Result. PackageTypeNames
        /// is then refilled on the dispatcher thread with a blank entry followed by the distinct
        /// descriptions in alphabetical order. The returned collection is not filled by this
        /// method.
        /// </summary>
        public ObservableCollection<string> GetPackageTypes()
        {
            ObservableCollection<string> packageTypes = new ObservableCollection<string>();

            Task.Run(() => {
                try
                {
                    Logging.WriteLogLine("Getting package types...");

                    PackageTypeList pts = null;
                    if (!IsInDesignMode)
                    {
                        pts = AzureRemoteService.Azure.Client.RequestGetPackageTypes().Result;

                        SortedDictionary<string, string> ptsDict = new SortedDictionary<string, string>();
                        foreach (PackageType pT in pts)
                        {
                            this.PackageTypeObjects.Add(pT);
                            if (!ptsDict.ContainsKey(pT.Description))
                                ptsDict.Add(pT.Description, pT.Description);
                        }

                        Dispatcher.Invoke(() => {
                            PackageTypeNames.Clear();
                            PackageTypeNames.Add("");
                            foreach (string k in ptsDict.Keys)
                            {
                                PackageTypeNames.Add(k);
                            }
                        });
                    }

                }
                catch (Exception ex)
                {
                    Logging.WriteLogLine("Exception thrown: " + ex?.ToString());
                    // This message box is shown from the pool thread, not through the Dispatcher
                    // as in GetCharges.
                    Xceed.Wpf.Toolkit.MessageBox.Show("Error fetching Package Types\n" + ex?.ToString(), "Error", MessageBoxButton.OK);
                }
            });
            return packageTypes;
        }


        public ObservableCollection<string> ServiceLevelNames
        {
            get => Get(() => ServiceLevelNames, new ObservableCollection<string>());
            set => Set(() => ServiceLevelNames, value);
        }


        public List<ServiceLevel> ServiceLevelObjects = new List<ServiceLevel>();

        /// <summary>
        /// Fetches service levels on a pool thread. ServiceLevelNames is refilled on the dispatcher
        /// thread with a blank entry followed by the names ordered by SortOrder. The returned
        /// collection is not filled here.
        /// </summary>
        public ObservableCollection<string> GetServiceLevels()
        {
            ObservableCollection<string> slList = new ObservableCollection<string>();

            Task.Run(() => {
                try
                {
                    Logging.WriteLogLine("Getting service levels...");

                    ServiceLevelListDetailed? sls = null;
                    if (!IsInDesignMode)
                    {
                        sls = AzureRemoteService.Azure.Client.RequestGetServiceLevelsDetailed().Result;

                        SortedDictionary<string, string> slDict = new SortedDictionary<string, string>();
                        foreach (ServiceLevel sl in sls)
                        {
                            this.ServiceLevelObjects.Add(sl);
                            if (!slDict.ContainsKey(sl.OldName))
                                slDict.Add(sl.OldName, sl.OldName);
                        }

                        Dispatcher.Invoke(() => {
                            ServiceLevelNames.Clear();
                            ServiceLevelNames.Add("");
                            // The names come straight from sls in SortOrder order, so each service
                            // level adds one entry.
                            List<string> sortedNames = (from S in sls orderby S.SortOrder select S.OldName).ToList();
                            foreach (string s in sortedNames)
                            {
                                ServiceLevelNames.Add(s);
                            }
                        });
                    }

                }
                catch (Exception ex)
                {
                    Logging.WriteLogLine("Exception thrown: " + ex?.ToString());
                    Xceed.Wpf.Toolkit.MessageBox.Show("Error fetching Company Names\n" + ex?.ToString(), "Error", MessageBoxButton.OK);
                }
            });
            return slList;
        }


        public string OverrideGroup { get => Get(() => OverrideGroup, ""); set => Set(() => OverrideGroup, value); }

        /// <summary>
        /// Holds the base charge's id, not the override's own id. LoadOverride derives it from the
        /// override id, and UpdateOverrideChargeObject uses it to find the base charge.
        /// </summary>
        public string SelectedOverrideChargeId { get => Get(() => SelectedOverrideChargeId, ""); set => Set(() => SelectedOverrideChargeId, value); }

        public string SelectedOverrideLabel { get => Get(() => SelectedOverrideLabel, ""); set => Set(() => SelectedOverrideLabel, value); }

        public string SelectedOverridePackage { get => Get(() => SelectedOverridePackage, ""); set => Set(() => SelectedOverridePackage, value); }

        public string SelectedOverrideService { get => Get(() => SelectedOverrideService, ""); set => Set(() => SelectedOverrideService, value); }

        public string OverrideDefault { get => Get(() => OverrideDefault, ""); set => Set(() => OverrideDefault, value); }

        public string OverrideFormula { get => Get(() => OverrideFormula, ""); set => Set(() => OverrideFormula, value); }

        public bool AreOverridesButtonsEnabled { get => Get(() => AreOverridesButtonsEnabled, true); set => Set(() => AreOverridesButtonsEnabled, value); }


        public bool IsOverrideEnabled { get => Get(() => IsOverrideEnabled, false); set => Set(() => IsOverrideEnabled, value); }

        /// <summary>
        /// Same pattern as the charge form: the override list is enabled only while the override
        /// form is not.
        /// </summary>
        [DependsUpon(nameof(IsOverrideEnabled))]
        public void WhenIsOverrideEnabledChanges()
        {
            this.IsOverrideListEnabled = !this.IsOverrideEnabled;
        }

        public bool IsOverrideListEnabled { get => Get(() => IsOverrideListEnabled, !IsOverrideEnabled); set => Set(() => IsOverrideListEnabled, value); }



        public bool IsPackageComboEnabled { get => Get(() => IsPackageComboEnabled, false); set => Set(() => IsPackageComboEnabled, value); }

        public bool IsSelectPackageChecked { get => Get(() => IsSelectPackageChecked, false); set => Set(() => IsSelectPackageChecked, value); }

        public bool IsServiceComboEnabled { get => Get(() => IsServiceComboEnabled, false); set => Set(() => IsServiceComboEnabled, value); }

        public bool IsSelectServiceSelected { get => Get(() => IsSelectServiceSelected, false); set => Set(() => IsSelectServiceSelected, value); }

        public bool IsOverrideDefaultSelected { get => Get(() => IsOverrideDefaultSelected, true); set => Set(() => IsOverrideDefaultSelected, value); }

        public bool IsOverrideFormulaSelected { get => Get(() => IsOverrideFormulaSelected, false); set => Set(() => IsOverrideFormulaSelected, value); }

        public bool IsOverridesUpdateButtonEnabled { get => Get(() => IsOverridesUpdateButtonEnabled, true); set => Set(() => IsOverridesUpdateButtonEnabled, value); }


        /// <summary>
        /// Loads SelectedOverrideChargeObject into the override form and locks the override buttons
        /// until an update or cancel.
        /// </summary>
        public void OverridesEdit()
        {
            this.LoadOverride();

            this.IsOverrideEnabled = true;

            this.IsEditingOverride = true;
            AreOverridesButtonsEnabled = false;
        }

        /// <summary>
        /// Clears the form first, then fills it from SelectedOverrideChargeObject. Nothing happens
        /// if none is selected. Whether the override targets a package or a service is read back
        /// from the marker text that MakeOverrideChargeLabel put in the label. OverridenPackage
        /// holds either kind of name. With enabled false, the form is shown read-only, and both
        /// notifications are raised explicitly.
        /// </summary>
        public void LoadOverride(bool enabled = true)
        {
            if (this.SelectedOverrideChargeObject != null)
            {
                this.ClearOverride();

                this.SelectedOverrideLabel = this.SelectedOverrideChargeObject.Label;
                this.SelectedOverrideChargeId = this.GetBaseChargeFromOverrideChargeId(this.SelectedOverrideChargeObject.ChargeId);
                // The package marker is tested first, so a label containing both markers is
                // treated as a package override.
                if (this.SelectedOverrideChargeObject.Label.Contains(FindStringResource("ChargesWizardOverridesTabLabelPackageMarker")))
                {
                    this.SelectedOverridePackage = this.SelectedOverrideChargeObject.OverridenPackage;
                    this.IsSelectPackageChecked = true;
                }
                else if (this.SelectedOverrideChargeObject.Label.Contains(FindStringResource("ChargesWizardOverridesTabLabelServiceMarker")))
                {
                    this.SelectedOverrideService = this.SelectedOverrideChargeObject.OverridenPackage;
                    this.IsSelectServiceSelected = true;
                }

                if (!this.SelectedOverrideChargeObject.IsFormula)
                {
                    this.OverrideDefault = this.SelectedOverrideChargeObject.Value.ToString();
                    this.IsOverrideDefaultSelected = true;
                    this.IsOverrideFormulaSelected = false;
                }
                else
                {
                    this.OverrideFormula = this.SelectedOverrideChargeObject.Formula;
                    this.IsOverrideDefaultSelected = false;
                    this.IsOverrideFormulaSelected = true;
                }
                if(!enabled)
                {
                    this.IsOverrideEnabled = false;
                    this.IsEditingOverride = false;
                    this.RaisePropertyChanged("IsOverrideEnabled");
                    this.RaisePropertyChanged("IsEditingOverride");
                }
            }
        }

        private string GetBaseChargeFromOverrideChargeId(string overrideId)
        {
            // The base charge id is the text before the last "_override", so "FUEL_override2"
            // gives "FUEL". Without that marker it is the text before the first underscore. An id
            // with neither makes Substring throw, because IndexOf returns -1.
            int end = overrideId.LastIndexOf("_override", StringComparison.Ordinal);
            string chargeId = overrideId.Substring(0, end >= 0 ? end : overrideId.IndexOf('_'));
            return chargeId;
        }

        /// <summary>
        /// A fresh Charge with no id makes BuildOverrideCharge generate a new override id and label
        /// when the user saves.
        /// </summary>
        public void OverridesNewOverride()
        {
            this.SelectedOverrideChargeObject= new Charge();
            this.ClearOverride();
            this.IsOverrideEnabled = true;
            this.IsEditingOverride = true;
            this.IsNewOverride = true;
            AreOverridesButtonsEnabled = false;
        }

        /// <summary>
        /// Empties the override text fields and ends by calling the view's UncheckPackageService,
        /// so view must already be set. The package and service flags on this model are not changed
        /// here.
        /// </summary>
        private void ClearOverride()
        {
            this.OverrideGroup = string.Empty;
            this.SelectedOverrideLabel = string.Empty;
            this.SelectedOverrideChargeId = string.Empty;
            this.SelectedOverridePackage = string.Empty;
            this.SelectedOverrideService = string.Empty;
            this.OverrideDefault = string.Empty;
            this.OverrideFormula = string.Empty;

            this.view.UncheckPackageService();
        }

        /// <summary>
        /// Returns the override form to list mode, resets every override mode flag and enables the
        /// buttons again.
        /// </summary>
        public void CancelEditOverride()
        {
            this.ClearOverride();

            this.IsPackageComboEnabled = this.IsServiceComboEnabled = this.IsOverrideEnabled = this.IsEditingOverride = this.IsNewOverride = false;
            AreOverridesButtonsEnabled = true;
        }

        /// <summary>
        /// Looks up the base charge by the id chosen in the form. If none matches, Charges is left
        /// unchanged, but the form is still cleared and the change is marked pending. Otherwise
        /// BuildOverrideCharge fills SelectedOverrideChargeObject in place.
        /// </summary>
        public void UpdateOverrideChargeObject()
        {
            Charge? baseCharge = (from C in Charges where C.ChargeId == SelectedOverrideChargeId select C).FirstOrDefault();
            string oldOverrideId = null;
            if (baseCharge != null)
            {
                oldOverrideId = baseCharge.ChargeId;
                Charge newCharge = this.BuildOverrideCharge(baseCharge, SelectedOverrideChargeObject);
                Charge? toRemove = (from C in Charges where C.ChargeId == SelectedOverrideChargeObject.ChargeId select C).FirstOrDefault();
                // An existing override keeps its list position. A new one is appended with
                // SortIndex equal to the current count, so with 12 charges it gets 12.
                if(toRemove != null)
                {
                    int idx = Charges.IndexOf(toRemove);
                    this.Charges.Remove(SelectedOverrideChargeObject);
                    this.Charges.Insert(idx, SelectedOverrideChargeObject);
                }
                else
                {
                    SelectedOverrideChargeObject.SortIndex = (short)Charges.Count;
                    this.Charges.Add(SelectedOverrideChargeObject);
                }
            }

            // Only the overrides list is refreshed here. ChargesList does not show overrides, and
            // SortIndex is not renumbered until the next WhenChargesChanges.
            WhenOverridesChanges();

            ClearOverride();

            IsPackageComboEnabled = IsServiceComboEnabled = IsOverrideEnabled = IsEditingOverride = IsNewOverride = false;
            AreOverridesButtonsEnabled = true;
            ArePendingOverrides = true;
            WhenArePendingChanges();
        }

        /// <summary>
        /// Removes the first charge whose id matches the selected override, refreshes the overrides
        /// list and marks it pending. An unmatched id changes nothing.
        /// </summary>
        public void DeleteOverride()
        {
            if (SelectedOverrideChargeObject != null)
            {
                Logging.WriteLogLine("Removing override " + SelectedOverrideChargeObject.ChargeId);
                Charge toRemove = (from C in Charges where C.ChargeId == SelectedOverrideChargeObject.ChargeId select C).FirstOrDefault();
                if(toRemove != null)
                {
                    Charges.Remove(toRemove);
                    WhenOverridesChanges();
                    ArePendingOverrides = AreOverridesButtonsEnabled = true;
                    WhenArePendingChanges();
                }
            }
        }

        /// <summary>
        /// Fills toModify from the form and the base charge. The id is regenerated only when it is
        /// empty or when its base part no longer matches the chosen base charge. An unparsable
        /// default value is logged and stored as -1. Type, display and flag settings are copied
        /// from the base charge, and the label is always rebuilt at the end from the current
        /// package or service choice.
        /// </summary>
        private Charge BuildOverrideCharge(Charge sourceCharge, Charge toModify)
        {
            if(toModify.ChargeId == null || toModify.ChargeId.Length == 0)
            {
                toModify.ChargeId = MakeOverrideChargeId(this.SelectedOverrideChargeId);
                toModify.Label = MakeOverrideChargeLabel(sourceCharge);
            }
            else if(GetBaseChargeFromOverrideChargeId(toModify.ChargeId) != SelectedOverrideChargeId)
            {
                Logging.WriteLogLine("Changing Charge to override: was " + GetBaseChargeFromOverrideChargeId(toModify.ChargeId) +
                        ", now " + SelectedOverrideChargeId);
                toModify.ChargeId = MakeOverrideChargeId(this.SelectedOverrideChargeId);
                toModify.Label = MakeOverrideChargeLabel(sourceCharge);
            }

            if (IsOverrideDefaultSelected)
            {
                if (decimal.TryParse(OverrideDefault.Trim(), out decimal parsedValue))
                    toModify.Value = parsedValue;
                else
                {
                    Logging.WriteLogLine("Error - can't parse " + this.OverrideDefault.Trim());
                    toModify.Value = -1M;
                }
                toModify.IsFormula = false;
            }
            else
            {
                toModify.Value = -1M;
                toModify.Formula = this.OverrideFormula.Trim();
                toModify.IsFormula = true;
            }

            toModify.ChargeType = sourceCharge.ChargeType;
            toModify.DisplayType = sourceCharge.DisplayType;

            toModify.IsTax = sourceCharge.IsTax;
            toModify.AlwaysApplied = sourceCharge.AlwaysApplied;
            toModify.IsMultiplier = sourceCharge.IsMultiplier;
            toModify.DisplayOnEntry = sourceCharge.DisplayOnEntry;
            toModify.DisplayOnWaybill = sourceCharge.DisplayOnWaybill;
            toModify.ExcludeFromPayroll = sourceCharge.ExcludeFromPayroll;
            toModify.ExcludeFromTaxes = sourceCharge.ExcludeFromTaxes;
            toModify.ExcludeFromFuelSurcharge = sourceCharge.ExcludeFromFuelSurcharge;
            toModify.DisplayOnDriversScreen = sourceCharge.DisplayOnDriversScreen;

            toModify.IsOverride = true;
            // The same field carries the package name when the package option is checked, and the
            // service name otherwise.
            if (IsSelectPackageChecked)
                toModify.OverridenPackage = SelectedOverridePackage;
            else
            {
                toModify.OverridenPackage = SelectedOverrideService;
            }
            toModify.Label = MakeOverrideChargeLabel(sourceCharge);
            return toModify;
        }

        private string MakeOverrideChargeId(string chargeId)
        {
            // Override pelrimex take the form base + "_override". If that id is taken, numbers 1
            // to 999 are tried in turn: with "FUEL_override" in use, the result is
            // "FUEL_override1". If all 999 are taken, the unnumbered id is returned anyway.
            string newId = chargeId + "_override";
            Charge? o = (from C in Charges where C.ChargeId == newId select C).FirstOrDefault();
            if(o != null)
            {
                for(int i = 1; i < 1000; i++)
                {
                    o = (from C in Charges where C.ChargeId == (newId + i.ToString()) select C).FirstOrDefault();
                    if(o == null)
                    {
                        newId += i.ToString();
                        break;
                    }
                }
            }
            Logging.WriteLogLine("DEBUG newId: " + newId);
            return newId;
        }

        /// <summary>
        /// Builds the label as base id, a localized package or service marker, and the chosen name.
        /// LoadOverride later tests for that marker to restore the package or service choice.
        /// </summary>
        private string MakeOverrideChargeLabel(Charge sourceCharge)
        {
            string newLabel = IsSelectPackageChecked ?
                sourceCharge.ChargeId + " " + FindStringResource("ChargesWizardOverridesTabLabelPackageMarker") + " " + SelectedOverridePackage :
                sourceCharge.ChargeId + " " + FindStringResource("ChargesWizardOverridesTabLabelServiceMarker") + " " + SelectedOverrideService;
            return (newLabel);
        }


        /// <summary>
        /// Rebuilds OverridesList from the override charges in Charges, ordered by SortIndex. It
        /// runs inside WhenChargesChanges on the dispatcher thread and is also called directly
        /// after override edits, which run on the UI thread.
        /// </summary>
        private void WhenOverridesChanges()
        {
            this.OverridesList.Clear();
            List<Charge> overridesCharges = (from C in Charges where C.IsOverride orderby C.SortIndex select C).ToList();
            if (overridesCharges != null)
            {
                foreach (Charge charge in overridesCharges)
                {
                    string forShow = FormatOverrideCharge(charge);
                    this.OverridesList.Add(forShow);
                }
            }
        }

        /// <summary>
        /// Works like SaveCharges and sends the same combined list. The difference is that it
        /// clears ArePendingOverrides instead of ArePendingCharges once the cache has been
        /// reloaded.
        /// </summary>
        public async void SaveOverrides()
        {
            Logging.WriteLogLine("Saving Overrides");
            Charges charges = new Charges();
            // The combined list, as SaveCharges sends it: a group left out would not be kept.
            charges.AddRange(Charges);
            charges.AddRange(DefaultCharges);
            charges.AddRange(SurchargeCharges);
            await AzureRemoteService.Azure.Client.RequestAddUpdateCharges(charges);
            await this.GlobalDataModel.GetCharges();
            ArePendingOverrides = false;
        }

        /// <summary>
        /// The override being edited. EditCharge sets it to an existing charge, and
        /// OverridesNewOverride sets it to a fresh one. BuildOverrideCharge changes this object in
        /// place.
        /// </summary>
        public Charge? SelectedOverrideChargeObject { get; set; }


        /// <summary>
        /// IsEditingOverride and IsNewOverride are set by OverridesEdit and OverridesNewOverride,
        /// and both are reset by cancel or update.
        /// </summary>
        public bool IsEditingOverride { get => Get(() => IsEditingOverride, false); set => Set(() => IsEditingOverride, value); }

        public bool IsNewOverride { get => Get(() => IsNewOverride, false); set => Set(() => IsNewOverride, value); }

        #endregion Overrides
        #endregion Methods
    }
}

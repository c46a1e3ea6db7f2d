using System;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Windows;
using Utils.Windows;
using XamlViewModel.Wpf;

namespace ViewModels.RateWizard
{
    /// <summary>
    /// This class runs the Edit Rate Formula Window. There's an existing Rate with a Formula. 
    /// It's based on BASse controls and match matrix points. Here's a Formula sample:
    /// Total = 0
    /// If Pieces <= 153
    /// Then
    /// Total =  Pieces * 1.50 
    /// Endif
    /// Note: I tried to rename class variables with meaningful names, taking into consideration 
    /// possible things happening in the window.
    /// I also put things together in logical segments, like things belonging to Result Value Editor.
    /// </summary>
    internal class EditRateFormulaWindowModel : ViewModelBase
    {
        /// <summary>
        ///     Gets or sets the selected BASe Pricing Object based on FindStringResource("RateWizardTabPriceMatrixComboObjectPieces") and MatchMatrixDataRow["PricingObject"], MatchMatrixDataRow["PricingObjectWeight"].
        /// </summary>
        public string SelectedPricingObject
        {
            get { return Get(() => SelectedPricingObject, ""); }
            set { Set(() => SelectedPricingObject, value); }
        }

        /// <summary>
        ///     Gets or sets the selected BASe Pricing Object modifier pattern and possible value. For example:
        ///     Mileage+100 >= 200.
        /// </summary>
        public string SelectedPricingObjectModifier
        {
            get { return Get(() => SelectedPricingObjectModifier, string.Empty); }
            set { Set(() => SelectedPricingObjectModifier, value); }
        }
        /// <summary>
        ///     Gets or sets the selected BASe Pricing Object modifier possible value. For example:
        ///     Mileage+100 >= 200.
        /// </summary>
        public decimal SelectedPricingObjectModifierValue
        {
            get { return Get(() => SelectedPricingObjectModifierValue, 0); }
            set { Set(() => SelectedPricingObjectModifierValue, value); }
        }

        /// <summary>
        ///     Gets or sets the selected BASe Condition e.g., >, >=, =,  etc.
        /// </summary>
        public string SelectedCondition
        {
            get { return Get(() => SelectedCondition, ""); }
            set { Set(() => SelectedCondition, value); }
        }

        /// <summary>
        ///     Gets or sets the selected BASe Condition limit.
        /// </summary>
        public decimal SelectedConditionLimit
        {
            get { return Get(() => SelectedConditionLimit, 0); }
            set { Set(() => SelectedConditionLimit, value); }
        }

        /// <summary>
        ///     Gets or sets the selected BASe Logic Op. This class has an additional condition logic. 
        /// In the above example, the Total variable will be calculated 
        /// if Pieces is less or equal to 153. In some cases, you want more criterias.
        /// for example, If Pieces <= 153 AND Weight > 1000, then Total should be...
        /// </summary>
        public string SelectedLogicOp
        {
            get { return Get(() => SelectedLogicOp, ""); }
            set { Set(() => SelectedLogicOp, value); }
        }

        /// <summary>
        ///     Gets or sets the selected BASe SecondConditionVisiblity. We also need to show or hide some controls when 
        /// users change Logic Op.
        /// </summary>
        public Visibility SecondConditionVisiblity
        {
            get { return Get(() => SecondConditionVisiblity, Visibility.Collapsed); }
            set { Set(() => SecondConditionVisiblity, value); }
        }

        /// <summary>
        ///     Gets or sets the selected BASe Second Pricing Object. This class has two conditions, 
        ///     SelectedPricingObject and SelectedSecondPricingObject. developers prefer to put whatever criteria 
        ///     in the condition rather than combining them (e.g, (Pieces <= 153 and (Weight > 1000 or Weight < 120) )
        /// </summary>
        public string SelectedSecondPricingObject
        {
            // Defaults to the first list entry so the second condition has a usable value when
            // Logic Op is set without the user choosing an object.
            get { return Get(() => SelectedSecondPricingObject, PricingObjects[0]); }
            set { Set(() => SelectedSecondPricingObject, value); }
        }

        /// <summary>
        ///     Gets or sets the selected Condition of the Second Pricing Object.
        /// </summary>
        public string SelectedSecondCondition
        {
            get { return Get(() => SelectedSecondCondition, Conditions[0]); }
            set { Set(() => SelectedSecondCondition, value); }
        }
        /// <summary>
        ///     Gets or sets the selected Value of the Second Pricing Object.
        /// </summary>
        public decimal SelectedSecondConditionLimit
        {
            get { return Get(() => SelectedSecondConditionLimit, 0); }
            set { Set(() => SelectedSecondConditionLimit, value); }
        }

        /// <summary>
        ///  This is the Result Wapper, which means that either ResultValue(isResultValueChecked) or 
        ///  ResultFormula(isResultFormulaChecked) should be true. There are pricing objects (Pieces, Weight, Mileage), 
        /// which would be evaluated for the setting. 
        /// <summary>
        public bool IsResultValueChecked
        {
            get { return Get(() => IsResultValueChecked, true); }
            set { Set(() => IsResultValueChecked, value); } // Note: this function triggers WhenIsResultValueCheckedChanges.
        }

        public int TcResultTabSelected
        {
            get { return Get(() => TcResultTabSelected, 0); }
            set { Set(() => TcResultTabSelected, value); }
        }
        public bool IsResultFormulaChecked
        {
            get { return Get(() => IsResultFormulaChecked, false); }
            set { Set(() => IsResultFormulaChecked, value); }
        }

        /// <summary>
        ///     Gets or sets the Result Value. It is binded to the BASe Contorl Value 
        ///     and a class variable, ResultValue. Here's a Formula sample:
        ///     Total = 0
        ///     If Pieces <= 153
        ///     Then
        ///     Total =  1.50 
        ///     Endif
        /// </summary>
        public decimal ResultValue
        {
            get
            {
                return Get(() => ResultValue, 0);
            }
            set
            {
                Set(() => ResultValue, value);
            }
        }

        /// <summary>
        ///     Gets or sets the Result Formula. Let's see how this area works with an example.
        ///     Total = 0
        ///     If Pieces <= 153
        ///     Then
        ///     Total =  1.50 + (Pieces - 10) * 0.30
        ///     Endif
        ///     <summary>
        public string ResultFormula
        {
            get { return Get(() => ResultFormula, ""); }
            set { Set(() => ResultFormula, value); }
        }

        /// <summary>
        ///     Gets or sets the Result Formula Base Price. Let's see an example from this function: 
        ///     (assume SelectedResultFormulaAnotherClauseMathOp.Trim(), SelectedResultFormulaSecondPricingObject, 
        /// SelectedResultFormulaSecondPricingObjectValue, SelectedResultFormulaSecondMathOp, 
        /// ResultMathValue are all empty)
        ///     1.50 + (Pieces - 10) * 0.30
        ///     1.50 above area is called base price. This area belongs to BASe window, so we created a variable to handle it.
        /// <summary>
        public decimal SelectedResultFormulaBasePrice
        {
            get { return Get(() => SelectedResultFormulaBasePrice, 0); }
            set { Set(() => SelectedResultFormulaBasePrice, value); }
        }

        /// <summary>
        ///     Gets or sets the Selected Result Formula Pricing Object. Let's see whether the formula above has FormulaPricingObjects.
        ///     10.00 + (Pieces - 10) * 0.30
        ///     Yes it does! So we implemented FormulaPricingObject etc to handle it.
        /// <summary>
        public string SelectedResultFormulaPricingObject
        {
            get { return Get(() => SelectedResultFormulaPricingObject, FormulaPricingObjects[0]); }
            set { Set(() => SelectedResultFormulaPricingObject, value); }
        }

        /// <summary>
        ///     Gets or sets the Selected Result Formula Pricing Object Value. FormulaPricingObject has two pieces, 
        ///     first one is pricing object, the second one is value. Let's look at the below example:
        ///     10.00 + (Pieces - 10) * 0.30
        /// and SelectedResultFormulaMathOp.Trim() = “+”; 
        ///  SelectedResultFormulaMathValue = “0.30”.
        /// <summary>
        public Visibility SelectedResultFormulaPricingObjecValueVisibility
        {
            get
            {
                // The default comes from the current formula pricing object, so the visibility is
                // right before any change handler has run.
                return Get(() => SelectedResultFormulaPricingObjecValueVisibility, WhenSelectedResultFormulaPricingObjectChanges());
            }

            set
            {
                Set(() => SelectedResultFormulaPricingObjecValueVisibility, value);
            }
        }

        public decimal SelectedResultFormulaPricingObjectValue
        {
            get
            {
                return Get(() => SelectedResultFormulaPricingObjectValue, 0);
            }

            set
            {
                Set(() => SelectedResultFormulaPricingObjectValue, value);
            }
        }

        /// <summary>
        ///     Gets or sets the Selected Result Formula Math Op. This function belongs to FormulaMathOp.
        /// <summary>
        public string SelectedResultFormulaMathOp
        {
            get { return Get(() => SelectedResultFormulaMathOp, MathOps[0]); }
            set { Set(() => SelectedResultFormulaMathOp, value); }
        }

        /// <summary>
        ///     Gets or sets the  Selected Result Formula Math Value. This function belongs to FormulaMathOp. 
        ///     Let's see the below example:
        ///     10.00 + (Pieces - 10) * 0.30
        ///     1. SelectedResultFormulaMathOp.Trim() is “+”
        ///     2. ResultMathValue is “0.30”
        /// </summary>
        public decimal SelectedResultFormulaMathValue
        {
            get { return Get(() => SelectedResultFormulaMathValue, 0); }
            set { Set(() => SelectedResultFormulaMathValue, value); }
        }

        /// <summary>
        ///     Gets or sets the Selected Result Formula Another Clause Math Op. 
        /// It can be (* + / -) mathematical operation, which can be translated to another clause based on BASe.
        ///     For example, here's a Formula sample:(Goods on floors, first drop off truck is 
        ///     for the whole pieces, then the second drop off truck is less pieces) . 
        ///     Total =  0
        ///     If Pieces <= 150
        ///     Then
        ///     Total = 622.00 + (Pieces - 10) * 0.30
        ///     Endif
        ///     If Pieces <= 100
        ///     Then
        ///     Total = 472.00 + (Pieces - 10) * 0.30
        ///     Endif
        ///     If Pieces <= 50
        ///     Then 
        ///     Total = 322.00 + (Pieces - 10) * 0.30
        ///     Endif
        /// If Pieces <= 25
        ///     Then 
        ///     Total = 172.00 + (Pieces - 10) * 0.30
        ///     Endif
        /// If Pieces <= 10
        ///     Then 
        ///     Total = 22.00 + (Pieces - 10) * 0.30
        ///     Endif
        /// If Pieces >  10
        ///     Then 
        ///     Total =  10.00 + (Pieces- 10) * 0.30
        ///     Endif
        /// 
        ///     Notes: SelectedResultFormulaAnotherClauseMathValue belongs to FormulaMathOp.
        /// <summary>
        public string SelectedResultFormulaAnotherClauseMathOp
        {
            get
            {
                return Get(() => SelectedResultFormulaAnotherClauseMathOp, "");
            }

            set
            {
                Set(() => SelectedResultFormulaAnotherClauseMathOp, value);
            }
        }

        /// <summary>
        ///     Gets or sets the Selected Result Formula Second Pricing Object. 
        /// Ok, let's look at the below example.Total = 0
        ///     If Pieces <= 10
        ///     Then
        ///     Total = 22.00 + (Pieces - 10) * 0.30
        ///     Endif
        ///     In this example, SelectedResultFormulaSecondPricingObject, 
        ///     SelectedResultFormulaSecondPricingObjectValue, 
        /// SelectedResultFormulaSecondMathOp, SelectedResultFormulaSecondMathValue are all empty.
        /// <summary>
        public string SelectedResultFormulaSecondPricingObject
        {
            get
            {
                return Get(() => SelectedResultFormulaSecondPricingObject, FormulaPricingObjects[0]);
            }

            set
            {
                Set(() => SelectedResultFormulaSecondPricingObject, value);
            }
        }

        /// <summary>
        ///     Gets or sets the Selected Result Formula Second Pricing Object Value.
        /// <summary>
        public decimal SelectedResultFormulaSecondPricingObjectValue
        {
            get
            {
                return Get(() => SelectedResultFormulaSecondPricingObjectValue, 0);
            }

            set
            {
                Set(() => SelectedResultFormulaSecondPricingObjectValue, value);
            }
        }

        /// <summary>
        ///     Gets or sets the Selected Result Formula Second Math Op. We need second Math operation here. 
        /// Let's look at the below example.
        ///     Total = 0
        ///     If Pieces <= 10
        ///     Then
        ///     Total = 22.00 + (Pieces - 10) * 0.30
        ///     Endif
        ///     In this example, 
        ///     *SelectedResultFormulaSecondPricingObjectValue is “10”
        ///     *SelectedResultFormulaSecondMathOp is “+”
        ///     *SelectedResultFormulaSecondMathValue is “0.30”
        /// <summary>
        public string SelectedResultFormulaSecondMathOp
        {
            get { return Get(() => SelectedResultFormulaSecondMathOp, MathOps[0]); }
            set { Set(() => SelectedResultFormulaSecondMathOp, value); }
        }
        /// <summary>
        ///     Gets or sets the Selected Result Formula Second Math Value.
        /// <summary>
        public decimal SelectedResultFormulaSecondMathValue
        {
            get { return Get(() => SelectedResultFormulaSecondMathValue, 0); }
            set { Set(() => SelectedResultFormulaSecondMathValue, value); }
        }

        /// <summary>
        ///     Gets or sets the Current Formula. This formula belongs to the formula that MatchMatrixDataRow has. 
        /// For example, the below one is a Formula sample.
        ///     Total = 0
        ///     If Pieces <= 10
        ///     Then
        ///     Total = 22.00 + (Pieces - 10) * 0.30
        ///     Endif
        ///     <summary>
        public string CurrentFormula
        {
            get { return Get(() => CurrentFormula, ""); }
            set { Set(() => CurrentFormula, value); }
        }

        /// <summary>
        ///     Gets or sets the New Formula. If user changes something in Edit Rate Window and presses Assign button, 
        ///     then, New Formula should be generated and updated to MatchMatrixDataRow.
        /// <summary>
        public string NewFormula
        {
            get { return Get(() => NewFormula, ""); }
            set { Set(() => NewFormula, value); }
        }

        /// <summary>
        ///     Gets or sets the Test Pieces.
        /// <summary>
        public decimal TestPieces
        {
            get { return Get(() => TestPieces, 0); }
            set { Set(() => TestPieces, value); }
        }

        /// <summary>
        ///     Gets or sets the Test Weight.
        /// <summary>
        public decimal TestWeight
        {
            get { return Get(() => TestWeight, 0); }
            set { Set(() => TestWeight, value); }
        }

        /// <summary>
        ///     Gets or sets the Test Mileage.
        /// <summary>
        public decimal TestMileage
        {
            get { return Get(() => TestMileage, 0); }
            set { Set(() => TestMileage, value); }
        }
        /// <summary>
        ///     Gets the Pricing Objects.
        /// </summary>
        public ObservableCollection<string> PricingObjects { get; } = new ObservableCollection<string>
        {
            FindStringResource("RateWizardTabPriceMatrixComboObjectPieces"),
            FindStringResource("RateWizardTabPriceMatrixComboObjectWeight"),
            FindStringResource("RateWizardTabPriceMatrixComboObjectMileage")
        };

        /// <summary>
        ///     Gets the Condition Collection.
        /// <summary>
        public ObservableCollection<string> Conditions { get; } = new ObservableCollection<string>
        {
            ">", ">=", "=", "<=", "<"
        };

        /// <summary>
        /// The first entry is a single space, which WhenSelectedLogicOpChanges and BuildFormula
        /// treat as no logic op after Trim.
        /// </summary>
        public ObservableCollection<string> LogicalOps { get; } = new ObservableCollection<string>
        {
            " ", "And", "Or"
        };

        /// <summary>
        ///     Gets the Math Op Collection. 
        /// <summary>
        public ObservableCollection<string> MathOps { get; } = new ObservableCollection<string>
        {
            "*", "+", "/", "-"
        };
        public ObservableCollection<string> MathOpsWithBlank { get; } = new ObservableCollection<string>
        {
            " ", "*", "+", "/", "-"
        };

        /// <summary>
        /// The blank entry is a space, not empty, so controls bound to it still show a selectable
        /// item.
        /// </summary>
        public ObservableCollection<string> MathOpsWithSpace { get; } = new ObservableCollection<string>
        {
            " ", "+", "-"
        };

        /// <summary>
        ///     Gets the Formula Pricing Objects Collection. 
        /// <summary>
        public ObservableCollection<string> FormulaPricingObjects { get; } = new ObservableCollection<string>
        {
            FindStringResource("RateWizardTabPriceMatrixComboObjectPieces"),
            FindStringResource("RateWizardTabPriceMatrixComboObjectPieces") + " - ",
            FindStringResource("RateWizardTabPriceMatrixComboObjectPieces") + " + ",

            FindStringResource("RateWizardTabPriceMatrixComboObjectWeight"),
            FindStringResource("RateWizardTabPriceMatrixComboObjectWeight") + " - ",
            FindStringResource("RateWizardTabPriceMatrixComboObjectWeight") + " + ",

            FindStringResource("RateWizardTabPriceMatrixComboObjectMileage"),
            FindStringResource("RateWizardTabPriceMatrixComboObjectMileage") + " - ",
            FindStringResource("RateWizardTabPriceMatrixComboObjectMileage") + " + "
        };

        /// <summary>
        ///     Gets the formula total init.
        /// <summary>
        public string TOTAL_INIT
        {
            // LoadFormula skips a line only when it equals this text exactly, after trimming.
            get;
        } = "Total = 0";

        public static string FindStringResource(string name)
        {
            // Returns null if the resource is missing; the cast does not throw for null.
            return (string)Application.Current.TryFindResource(name);
        }

        /// <summary>
        ///     Executes when the Selected Logic Op changes.
        /// </summary>
        [DependsUpon(nameof(SelectedLogicOp))]
        public void WhenSelectedLogicOpChanges()
        {
            // LogicalOps' blank entry is " ", so Trim is needed to treat it as no second
            // condition.
            SecondConditionVisiblity = (SelectedLogicOp.Trim() == string.Empty) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        ///     Executes when the Result Value Checked property changes.
        /// </summary>
        [DependsUpon(nameof(IsResultValueChecked))]
        public void WhenIsResultValueCheckedChanges()
        {
            // Keeps the two result options exclusive; setting IsResultValueChecked is enough to
            // switch the result mode.
            IsResultFormulaChecked = !IsResultValueChecked;
        }

        /// <summary>
        ///     Executes when the Selected Result Formula Pricing Object property changes.
        /// </summary>
        [DependsUpon(nameof(SelectedResultFormulaPricingObject))]
        public Visibility WhenSelectedResultFormulaPricingObjectChanges()
        {
            var ret = Visibility.Collapsed;

            // Only formula objects with an offset, like "Pieces - ", contain a space, so only
            // those show the offset value field.
            if (SelectedResultFormulaPricingObject != null && SelectedResultFormulaPricingObject.Contains(" "))
                ret = Visibility.Visible;

            return ret;
        }

        /// <summary>
        ///     Loads the V1 Formula.
        /// </summary>
        public void LoadFormula_V1()
        {
            // IF_found turns true once the first condition's limit is read; every later token of
            // the If line is then treated as part of the second condition.
            var IF_found = false;
            var break_lines = false;

            // Lines are split on '\n' only; a trailing '\r' from CRLF text is removed by the Trim
            // below.
            var lines = CurrentFormula.Split('\n');

            // Run through lines.
            foreach (var fragment in lines)
            {
                var line = fragment.Trim();

                Logging.WriteLogLine("DEBUG line: " + line);

                // Analyze the IF line.
                if (line.ToLower().StartsWith("if"))
                {
                    // Token 0 is "If", so parsing starts at index 1.
                    var pieces = line.Split(' ');

                    // Run throught the pieces.
                    for (var idx = 1; idx < pieces.Length; idx++)
                    {
                        var piece = pieces[idx].Trim();

                        Logging.WriteLogLine("DEBUG piece: " + piece);

                        // We haven't found the right IF.
                        if (IF_found == false)
                        {
                            switch (piece.ToLower())
                            {
                                // This is pricing object.
                                case "pieces":
                                case "weight":
                                case "mileage":
                                    SelectedPricingObject = piece;
                                    break;

                                default:
                                    // Check for condition.
                                    if (Conditions.Contains(piece))
                                        SelectedCondition = piece;

                                    // Else check for limit.
                                    else
                                    if (decimal.TryParse(piece, out var limit))
                                    {
                                        // Assign the selected condition limit.
                                        SelectedConditionLimit = limit;
                                        IF_found = true; // This finishes the first IF line.
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            switch (piece.ToLower())
                            {
                                // This is logical operation.
                                case "and":
                                case "or":
                                    SelectedLogicOp = piece;
                                    break;

                                default:
                                    // This is pricing object.
                                    switch (piece.ToLower())
                                    {
                                        // This is a Pricing Object.
                                        case "pieces":
                                        case "weight":
                                        case "mileage":
                                            SelectedSecondPricingObject = piece;
                                            break;

                                        default:
                                            // Check for condition.
                                            if (Conditions.Contains(piece))
                                                SelectedSecondCondition = piece;

                                            // Else check for limit.
                                            else
                                            if (decimal.TryParse(piece, out var limit))
                                                SelectedSecondConditionLimit = limit;
                                            break;
                                    }
                                    break;
                            }
                        }
                    }
                }
                else
                // Must be the total line.
                if (line.ToLower().StartsWith("total"))
                {
                    var pieces = line.Split(' ');

                    // Use the ResultValue.
                    if (pieces.Length == 3)
                    {
                        // Assign the result value and set the isResultValueChecked variable.
                        ResultValue = decimal.Parse(pieces[2].Trim());

                        IsResultValueChecked = true;
                    }
                    else
                    // Use the ResultFormula.
                    {
                        IsResultValueChecked = false;

                        // Tokens from index 2 after "Total =" are assigned by kind only, so a
                        // later number overwrites an earlier one; the base price is never read
                        // here.
                        for (var idx = 2; idx < pieces.Length; idx++)
                        {
                            // Strip off unnecessary leading spaces.
                            var piece = pieces[idx].Trim().ToLower();

                            switch (piece)
                            {
                                // This is a Pricing Object.
                                case "pieces":
                                case "weight":
                                case "mileage":
                                    SelectedResultFormulaPricingObject = piece;
                                    break;

                                default:
                                    // Check for Math Op.
                                    if (MathOps.Contains(piece))
                                        SelectedResultFormulaMathOp = piece;

                                    // Else check for a value.
                                    else
                                    if (decimal.TryParse(piece, out var range))
                                        SelectedResultFormulaMathValue = range;
                                    break;
                            }
                        }
                    }
                }
                else
                // The last line.
                if (line.ToLower().StartsWith("endif"))
                {
                    // Setting break_lines and continuing means the loop ends on the next line,
                    // after Endif has been consumed.
                    break_lines = true;
                    continue;
                }

                // Break out of the loop here after the last line is checked.
                if (break_lines)
                    break;
            }
        }

        /// <summary>
        ///     Loads the Formula.
        /// </summary>
        public void LoadFormula()
        {
            var IF_found = false;
            var break_lines = false;

            // The layout parsed here is the one BuildFormula writes; token counts below depend on
            // its spacing.
            var lines = CurrentFormula.Split('\n');

            // Run through lines.
            foreach (var fragment in lines)
            {
                var line = fragment.Trim();

                Logging.WriteLogLine("DEBUG line: " + line);

                //Don't need to load formulae if the line is "Total = 0"
                if (line == TOTAL_INIT)
                    continue;

                // Analyze the IF line.
                if (line.ToLower().StartsWith("if"))
                {
                    var pieces = line.Split(' ');

                    // Run throught the pieces.
                    for (var idx = 1; idx < pieces.Length; idx++)
                    {
                        var piece = pieces[idx].Trim();
                        Logging.WriteLogLine("DEBUG piece: " + piece);

                        // We haven't found the right IF.
                        if (IF_found == false)
                        {
                            switch (piece.ToLower())
                            {
                                // This is pricing object.
                                case "pieces":
                                case "weight":
                                case "mileage":
                                    SelectedPricingObject = piece;
                                    break;

                                default:
                                {
                                    //This line has a pricing object modifier, eg Mileage+500 >= 6000
                                    if (pieces.Length >= 7)
                                    {
                                        // MathOpsWithBlank is used because the op token must not
                                        // be mistaken for a Conditions entry; "=" is not in it, so
                                        // conditions are not caught here.
                                        if (MathOpsWithBlank.Contains(piece))
                                        {
                                            SelectedPricingObjectModifier = piece;
                                            // Advances past the modifier value so the loop does
                                            // not read it again as the condition limit; if it
                                            // fails to parse, the same index is still checked as a
                                            // condition or limit below.
                                            idx++;//Move to the value
                                            if (decimal.TryParse(pieces[idx], out var modifierValue))
                                            {
                                                SelectedPricingObjectModifierValue = modifierValue;
                                                break;
                                            }
                                        }
                                    }
                                    // Check for condition.
                                    if (Conditions.Contains(piece))
                                        SelectedCondition = piece;

                                    // Else check for limit.
                                    else
                                    if (decimal.TryParse(piece, out var limit))
                                    {
                                        // Assign the selected condition limit.
                                        SelectedConditionLimit = limit;
                                        IF_found = true; // This finishes the first IF line.
                                    }
                                    break;
                                }
                            }
                        }
                        else
                        {
                            switch (piece.ToLower())
                            {
                                // This is logical operation.
                                case "and":
                                case "or":
                                    SelectedLogicOp = piece;
                                    break;

                                default:
                                    // This is pricing object.
                                    switch (piece.ToLower())
                                    {
                                        // This is a Pricing Object.
                                        case "pieces":
                                        case "weight":
                                        case "mileage":
                                            SelectedSecondPricingObject = piece;
                                            break;

                                        default:
                                            // Check for condition.
                                            if (Conditions.Contains(piece))
                                                SelectedSecondCondition = piece;

                                            // Else check for limit.
                                            else
                                            if (decimal.TryParse(piece, out var limit))
                                                SelectedSecondConditionLimit = limit;
                                            break;
                                    }
                                    break;
                            }
                        }
                    }
                }
                else
                // Must be the total line.
                if (line.ToLower().StartsWith("total"))
                {
                    var pieces = line.Split(' ');

                    // Easy case, total = value like 'Total = 10'
                    if (pieces.Length == 3)
                    {
                        // Assign the result value and set the isResultValueChecked variable.
                        ResultValue = decimal.Parse(pieces[2].Trim());

                        // Both flags are set explicitly, rather than relying on
                        // WhenIsResultValueCheckedChanges, so they stay opposite even when the
                        // value does not change and no change handler runs.
                        IsResultValueChecked = true;
                        IsResultFormulaChecked = false;
                    }
                    else
                    {
                        IsResultValueChecked = false;
                        IsResultFormulaChecked = true;

                        // Second Easy case, total = PricingObject  MathOp  Value like 'Total = Pieces * 10' - we don't currently generate like this, but it is possible
                        if (pieces.Length == 5)
                        {
                            for (var idx = 2; idx < pieces.Length; idx++)
                            {
                                // Strip off unnecessary leading spaces.
                                var piece = pieces[idx].Trim();

                                switch (piece.ToLower())
                                {
                                    // This is a Pricing Object.
                                    case "pieces":
                                    case "weight":
                                    case "mileage":
                                        SelectedResultFormulaPricingObject = piece;
                                        break;

                                    default:
                                        // Check for Math Op.
                                        if (MathOps.Contains(piece))
                                            SelectedResultFormulaMathOp = piece;

                                        // Else check for a value.
                                        else
                                        if (decimal.TryParse(piece, out var value))
                                            SelectedResultFormulaMathValue = value;
                                        break;
                                }
                            }
                            //Otherwise it should be:
                            //  Total = 13.0 + (Pieces-15) * .2 + ( (Weight-5) *.2)
                            //  Total = 13.0 + (Pieces-15) * .2
                        }
                        else
                        {
                            // For all other formula lines, token 2 is the base price and token 4
                            // the first pricing object token, optionally wrapped in "(" or "((".
                            if (decimal.TryParse(pieces[2].Trim(), out var base_price))
                                SelectedResultFormulaBasePrice = base_price;

                            // Without a parenthesis the line is read as "<base> + <object> <op>
                            // <value>" and parsing ends here; a line shorter than 7 tokens throws
                            // on the index access.
                            if (pieces[4].IndexOf("(", StringComparison.Ordinal) == -1)
                            {
                                //10.00 + pieces - 10 
                                SelectedResultFormulaPricingObject = pieces[4].Trim();
                                SelectedResultFormulaMathOp = pieces[5].Trim();
                                if (decimal.TryParse(pieces[6], out var out_MathValue))
                                    SelectedResultFormulaMathValue = out_MathValue;
                                // The return ends LoadFormula at once, so later lines, including
                                // Endif, are not read.
                                return;
                            }

                            var pricingObjectText = pieces[4].Trim();

                            //Either
                            // ((Pieces-15) * 0.25)          13 items in the line
                            // ((Pieces - 15) * 0.50 + 72)   15 items in the line
                            if (!pricingObjectText.StartsWith("((")) //Total = 10.00 + (Pieces - 10) * 0.30
                            {
                                switch (pieces.Length)
                                {
                                    case 9:
                                        //Total = 10.00 + (Pieces - 10) * .30

                                        //Total               = 1
                                        //10.00               = 2
                                        //+                   = 3
                                        //(Pieces             = 4
                                        //-                   = 5
                                        //10)                 = 6
                                        //*                   = 7
                                        //.30                 = 8

                                        //Total = 22.00 + (Pieces - 10) * .30
                                        pricingObjectText = pricingObjectText.Substring(1);
                                        switch (pricingObjectText.ToLower())
                                        {
                                            // This is a Pricing Object.
                                            case "pieces":
                                            case "weight":
                                            case "mileage":
                                                // The trailing space matches entries like "Pieces -
                                                // " in FormulaPricingObjects so the combo box
                                                // selects them.
                                                SelectedResultFormulaPricingObject = $"{pricingObjectText} {pieces[5]} ";
                                                // Strips ")" so "10)" parses as the offset 10.
                                                pricingObjectText = pieces[6].Trim().Replace(")", "");
                                                if (decimal.TryParse(pricingObjectText, out var _pricingObjectValue))
                                                {
                                                    SelectedResultFormulaPricingObjectValue = _pricingObjectValue;
                                                    SelectedResultFormulaMathOp = pieces[7].Trim();
                                                    if (decimal.TryParse(pieces[8], out var _MathValue))
                                                        SelectedResultFormulaMathValue = _MathValue;
                                                }
                                                break;
                                        }
                                        break;
                                    case 11:
                                        //Total = 322.00 + (Pieces - 10) * 0.30 + ((Weight - 5) * 0.25)

                                        //Total               = 1
                                        //322.00              = 2
                                        //+                   = 3
                                        //(Pieces             = 4
                                        //-                   = 5
                                        //10)                 = 6
                                        //*                   = 7
                                        //.30                 = 8
                                        //+                   = 9
                                        //((Weight            = 10
                                        //-                   = 11
                                        //5)                  = 12
                                        //*                   = 13
                                        //.25))               = 14
                                        pricingObjectText = pricingObjectText.Substring(1);
                                        switch (pricingObjectText.ToLower())
                                        {
                                            // Split this up into two clauses.
                                            case "pieces":
                                            case "weight":
                                            case "mileage":
                                                // In this 11-token layout the first clause has no
                                                // offset, so the operator read from token 5 is the
                                                // math op.
                                                SelectedResultFormulaPricingObject = pricingObjectText;
                                                SelectedResultFormulaMathOp = pieces[5].Trim();
                                                pricingObjectText = pieces[6].Replace(")", "");
                                                if (decimal.TryParse(pricingObjectText, out var _firstMathValue))
                                                {
                                                    SelectedResultFormulaMathValue = _firstMathValue;
                                                    SelectedResultFormulaAnotherClauseMathOp = pieces[7].Trim();

                                                    // Token 8 is "(Weight" here; Substring(1) drops its
                                                    // "(".
                                                    pricingObjectText = pieces[8].Trim().Substring(1);
                                                    switch (pricingObjectText.ToLower())
                                                    {
                                                        // This is a Pricing Object.
                                                        case "pieces":
                                                        case "weight":
                                                        case "mileage":
                                                            SelectedResultFormulaSecondPricingObject = pricingObjectText;
                                                            SelectedResultFormulaSecondMathOp = pieces[9].Trim();
                                                            pricingObjectText = pieces[10].Trim().Replace(")", "");
                                                            if (decimal.TryParse(pricingObjectText, out var _secondMathValue))
                                                                SelectedResultFormulaSecondMathValue = _secondMathValue;
                                                            break;
                                                    }
                                                }
                                                break;
                                        }
                                        break;
                                    case 13:
                                        //Total = 322.00 + (Pieces - 10) * 0.30 + ((Weight - 5) * 0.25 + 720)

                                        //Total               = 1
                                        //322.00              = 2
                                        //+                   = 3
                                        //(Pieces             = 4
                                        //-                   = 5
                                        //10)                 = 6
                                        //*                   = 7
                                        //.30                 = 8
                                        //+                   = 9
                                        //((Weight            = 10
                                        //-                   = 11
                                        //5)                  = 12
                                        //*                   = 13
                                        //.25                 = 14
                                        //+                   = 15
                                        //720))               = 17
                                        pricingObjectText = pricingObjectText.Substring(1);
                                        switch (pricingObjectText.ToLower())
                                        {
                                            // This is a Pricing Object.
                                            case "pieces":
                                            case "weight":
                                            case "mileage":
                                                // Split this up into two clauses.
                                                SelectedResultFormulaPricingObject = pricingObjectText;
                                                SelectedResultFormulaMathOp = pieces[5].Trim();
                                                pricingObjectText = pieces[6].Replace(")", "");
                                                if (decimal.TryParse(pricingObjectText, out var _firstMathValue))
                                                {
                                                    SelectedResultFormulaMathValue = _firstMathValue;
                                                    SelectedResultFormulaAnotherClauseMathOp = pieces[7].Trim();

                                                    // Substring(2) drops "((" from "((Weight" in this
                                                    // 13-token layout.
                                                    pricingObjectText = pieces[8].Trim().Substring(2);
                                                    switch (pricingObjectText.ToLower())
                                                    {
                                                        // This is a Pricing Object.
                                                        case "pieces":
                                                        case "weight":
                                                        case "mileage":
                                                            SelectedResultFormulaSecondPricingObject = $"{pricingObjectText} {pieces[9]} ";
                                                            pricingObjectText = pieces[10].Trim().Replace(")", "");
                                                            if (decimal.TryParse(pricingObjectText, out var _secondPricingObjectValue))
                                                            {
                                                                SelectedResultFormulaSecondPricingObjectValue = _secondPricingObjectValue;
                                                                SelectedResultFormulaSecondMathOp = pieces[11].Trim();
                                                                // Strips ")" so a trailing "720))" parses as 720.
                                                                pricingObjectText = pieces[12].Trim().Replace(")", "");
                                                                if (decimal.TryParse(pricingObjectText, out _secondPricingObjectValue))
                                                                    SelectedResultFormulaSecondMathValue = _secondPricingObjectValue;
                                                            }
                                                            break;
                                                    }
                                                }
                                                break;
                                        }
                                        break;
                                    default:
                                        Logging.WriteLogLine("ERROR Couldn't process " + line);
                                        break;
                                }
                            }
                            else
                            {
                                switch (pieces.Length)
                                {
                                    case 13:
                                        //Total = 72.00 + ((Pieces - 10) * .20) + ((Weight -5) *.30)

                                        //Total               = 1
                                        //72.00               = 2
                                        //+                   = 3
                                        //((Pieces            = 4
                                        //-                   = 5
                                        //10)                 = 6
                                        //*                   = 7
                                        //.20)                = 8
                                        //+                   = 9
                                        //((Weight            = 10
                                        //-                   = 11
                                        //5)                  = 12
                                        //*                   = 13
                                        //.30)                = 14
                                        pricingObjectText = pricingObjectText.Substring(2);
                                        switch (pricingObjectText.ToLower())
                                        {
                                            // Split this up into two clauses.
                                            case "pieces":
                                            case "weight":
                                            case "mileage":
                                                SelectedResultFormulaPricingObject = $"{pricingObjectText} {pieces[5]} ";
                                                pricingObjectText = pieces[6].Trim().Replace(")", "");
                                                if (decimal.TryParse(pricingObjectText, out var pricingObjectValue))
                                                {
                                                    SelectedResultFormulaPricingObjectValue = pricingObjectValue;
                                                    SelectedResultFormulaMathOp = pieces[7].Trim();

                                                    // Strips ")" so ".20)" parses as the first math
                                                    // value 0.20.
                                                    pricingObjectText = pieces[8].Trim().Replace(")", "");
                                                    if (decimal.TryParse(pricingObjectText, out pricingObjectValue))
                                                    {
                                                        SelectedResultFormulaMathValue = pricingObjectValue;
                                                        SelectedResultFormulaAnotherClauseMathOp = pieces[9].Trim();

                                                        // Substring(1) leaves "(Weight" when the token
                                                        // starts with "((", which matches no case below, so
                                                        // the second clause is not filled in that form.
                                                        pricingObjectText = pieces[10].Substring(1);
                                                        switch (pricingObjectText.ToLower())
                                                        {
                                                            // This is a Pricing Object.
                                                            case "pieces":
                                                            case "weight":
                                                            case "mileage":
                                                                SelectedResultFormulaSecondPricingObject = pricingObjectText;
                                                                SelectedResultFormulaSecondMathOp = pieces[11].Trim();
                                                                pricingObjectText = pieces[12].Trim().Replace(")", "");
                                                                if (decimal.TryParse(pricingObjectText, out pricingObjectValue))
                                                                    SelectedResultFormulaSecondMathValue = pricingObjectValue;
                                                                break;
                                                        }
                                                    }
                                                }
                                                break;
                                        }
                                        break;
                                    case 15:
                                        //Total = 72.00 + ((Pieces - 10) * .20) + ((Weight -5) *.30+720)
                                        //0     =  1   2    3 4  5  6  7 8    9  10 11  12  13  14 15 16

                                        //Total               = 1
                                        //72.00               = 2
                                        //+                   = 3
                                        //((Pieces            = 4
                                        //-                   = 5
                                        //10)                 = 6
                                        //*                   = 7
                                        //.20)                = 8
                                        //+                   = 9
                                        //((Weight            = 10
                                        //-                   = 11
                                        //5)                  = 12
                                        //*                   = 13
                                        //.30                 = 14
                                        //+                   = 15
                                        //720))               = 16
                                        pricingObjectText = pricingObjectText.Substring(2);
                                        switch (pricingObjectText.ToLower())
                                        {
                                            // Split this up into two clauses.
                                            case "pieces":
                                            case "weight":
                                            case "mileage":
                                                SelectedResultFormulaPricingObject = $"{pricingObjectText} {pieces[5]} ";
                                                pricingObjectText = pieces[6].Trim().Replace(")", "");
                                                if (decimal.TryParse(pricingObjectText, out var pricingObjectValue))
                                                {
                                                    SelectedResultFormulaPricingObjectValue = pricingObjectValue;
                                                    SelectedResultFormulaMathOp = pieces[7].Trim();

                                                    pricingObjectText = pieces[8].Trim().Replace(")", "");
                                                    if (decimal.TryParse(pricingObjectText, out pricingObjectValue))
                                                    {
                                                        SelectedResultFormulaMathValue = pricingObjectValue;
                                                        SelectedResultFormulaAnotherClauseMathOp = pieces[9].Trim();

                                                        // Drops "((" from the second clause's object token.
                                                        pricingObjectText = pieces[10].Substring(2);
                                                        switch (pricingObjectText.ToLower())
                                                        {
                                                            // This is a Pricing Object.
                                                            case "pieces":
                                                            case "weight":
                                                            case "mileage":
                                                                // The trailing space matches the " - " or " + "
                                                                // entries in FormulaPricingObjects.
                                                                SelectedResultFormulaSecondPricingObject = $"{pricingObjectText} {pieces[11]} ";
                                                                pricingObjectText = pieces[12].Trim().Replace(")", "");
                                                                if (decimal.TryParse(pricingObjectText, out var secondPricingObjectValue))
                                                                {
                                                                    SelectedResultFormulaSecondPricingObjectValue = secondPricingObjectValue;
                                                                    SelectedResultFormulaSecondMathOp = pieces[13].Trim();
                                                                    pricingObjectText = pieces[14].Trim().Replace(")", "");
                                                                    if (decimal.TryParse(pricingObjectText, out secondPricingObjectValue))
                                                                        SelectedResultFormulaSecondMathValue = secondPricingObjectValue;
                                                                }
                                                                break;
                                                        }
                                                    }
                                                }
                                                break;
                                        }
                                        break;
                                    default:
                                        Logging.WriteLogLine("ERROR Couldn't process " + line);
                                        break;
                                }
                            }
                        }
                    }
                }
                else
                // The last line.
                if (line.ToLower().StartsWith("endif"))
                {
                    // As in LoadFormula_V1, the line after Endif stops the loop.
                    break_lines = true;
                    continue;
                }

                // Break out of the loop here after the last line is checked.
                if (break_lines)
                    break;
            }
        }

        /// <summary>
        ///     This funcion is called when user clicks 'Assign' button and the Formula that user wants is assigned.
        ///     It builds the formula based on SelectedPricingObject,SelectedCondition, SelectedConditionLimit etc.
        /// </summary>
        public void BuildFormula()
        {
            var newFormula = string.Empty;

            // If SelectedPricingObjectModifier is null the comparison is false and the modifier
            // branch runs; if the modifier is set but its value is 0, the "If" line is written
            // without the modifier.
            if (SelectedPricingObjectModifier?.Trim() == string.Empty)
            {
                // With no modifier the condition is "If <object> <cond> <limit>"; the doubled
                // space before the limit is collapsed later by the Replace("  ", " ") step, so the
                // line splits into exactly 4 tokens, which is what EvaluateCondition needs for a
                // single condition.
                newFormula = $"Total = 0\nIf {SelectedPricingObject} {SelectedCondition}  {SelectedConditionLimit} ";
            }
            else
            {
                if (SelectedPricingObjectModifierValue != 0)
                {
                    // A modifier adds two tokens ("If Mileage + 100 >= 200"), giving 6 tokens;
                    // EvaluateCondition only accepts 4 or 8, so such a condition is logged as an
                    // error and evaluates to false.
                    newFormula = $"Total = 0\nIf {SelectedPricingObject} {SelectedPricingObjectModifier} {SelectedPricingObjectModifierValue} {SelectedCondition}  {SelectedConditionLimit} ";
                }
                else
                    newFormula = $"Total = 0\nIf {SelectedPricingObject} {SelectedCondition}  {SelectedConditionLimit} ";
            }

            // SelectedLogicOp defaults to "", and LogicalOps' first entry is " ", so both count as
            // no second condition. With a second condition the If line has 8 tokens, matching
            // EvaluateCondition's two-condition case.
            if (SelectedLogicOp.Trim() != string.Empty)
                newFormula = newFormula + $"{SelectedLogicOp.Trim()} {SelectedSecondPricingObject.Trim()} {SelectedSecondCondition.Trim()} {SelectedSecondConditionLimit} ";

            if (IsResultValueChecked)
                newFormula = newFormula + " Then\nTotal = " + ResultValue;
            else
            {
                // Formula results always start with "<base> + ", so the Total line is never
                // shorter than 5 tokens, and EvaluateTotal's 5-token case does not match it; its
                // test total stays 0 unless the line is a plain "Total = <value>".
                newFormula = newFormula + " Then\nTotal = " + SelectedResultFormulaBasePrice + " + ";

                // The opening "(" here pairs with the ") " written before the second clause,
                // wrapping the first clause as "((Pieces - 10) * 0.30)". LoadFormula relies on a
                // "((" prefix to pick its 13/15-token layouts.
                if (SelectedResultFormulaAnotherClauseMathOp.Trim() != string.Empty)
                    newFormula += "(";

                // Objects chosen from FormulaPricingObjects with " - " or " + " carry an offset,
                // so they are written as "(Pieces - 10)" using
                // SelectedResultFormulaPricingObjectValue; a bare object writes no offset.
                if (SelectedResultFormulaPricingObject.IndexOf("-", StringComparison.Ordinal) > -1 || SelectedResultFormulaPricingObject.IndexOf("+", StringComparison.Ordinal) > -1)
                    newFormula += "(" + SelectedResultFormulaPricingObject.Trim() + " " + SelectedResultFormulaPricingObjectValue + ") ";
                else
                    newFormula += SelectedResultFormulaPricingObject.Trim();

                newFormula = newFormula + " " + SelectedResultFormulaMathOp.Trim() + " " + SelectedResultFormulaMathValue;

                if (SelectedResultFormulaAnotherClauseMathOp.Trim() != string.Empty)
                {
                    // Example with base 72, first clause Pieces - 10 * 0.20 and second Weight - 5
                    // * 0.30: "Total = 72 + ((Pieces - 10) * 0.20) + ((Weight - 5) * 0.30)".
                    newFormula = newFormula + ") " + SelectedResultFormulaAnotherClauseMathOp.Trim() + " (";

                    if (SelectedResultFormulaSecondPricingObject.IndexOf("-", StringComparison.Ordinal) > -1 || SelectedResultFormulaSecondPricingObject.IndexOf("+", StringComparison.Ordinal) > -1)
                        newFormula += "(" + SelectedResultFormulaSecondPricingObject.Trim() + " " + SelectedResultFormulaSecondPricingObjectValue + ") ";
                    else
                        newFormula += SelectedResultFormulaSecondPricingObject.Trim();

                    newFormula = newFormula + " " + SelectedResultFormulaSecondMathOp.Trim() + " " + SelectedResultFormulaSecondMathValue + ")";
                }
            }

            // Collapses doubled spaces from the interpolations above so that token counts by
            // Split(' ') stay predictable. It is a single pass, so a run of three spaces becomes
            // two.
            newFormula = newFormula.Replace("  ", " ");
            // The trailing "Result = Total" line is ignored by EvaluateFormula, which only reacts
            // to lines starting with "if" or "total".
            newFormula += "\nEndif\nResult = Total";

            Logging.WriteLogLine("DEBUG formula:\n" + newFormula);

            NewFormula = newFormula;
        }

        /// <summary>
        ///     Build the V1 Formula.
        /// </summary>
        public void BuildFormula_V1()
        {
            // Same layout as BuildFormula without the pricing object modifier; kept so formulas in
            // the V1 form can still be produced.
            var newFormula = $"Total = 0\nIf {SelectedPricingObject} {SelectedCondition} {SelectedConditionLimit} ";

            if (SelectedLogicOp.Trim() != string.Empty)
                newFormula = newFormula + $"{SelectedLogicOp.Trim()} {SelectedSecondPricingObject.Trim()} {SelectedSecondCondition.Trim()} {SelectedSecondConditionLimit} ";

            // When IsResultValueChecked, the Total line is "Total = <value>", which splits into
            // the 3 tokens LoadFormula and EvaluateTotal treat as a plain value.
            if (IsResultValueChecked)
                newFormula = newFormula + " Then\nTotal = " + ResultValue;
            else
            {
                newFormula = newFormula + " Then\nTotal = " + SelectedResultFormulaBasePrice + " + ";

                if (SelectedResultFormulaAnotherClauseMathOp.Trim() != string.Empty)
                    newFormula += "(";

                if (SelectedResultFormulaPricingObject.IndexOf("-", StringComparison.Ordinal) > -1 || SelectedResultFormulaPricingObject.IndexOf("+", StringComparison.Ordinal) > -1)
                    newFormula += "(" + SelectedResultFormulaPricingObject.Trim() + " " + SelectedResultFormulaPricingObjectValue + ") ";
                else
                    newFormula += SelectedResultFormulaPricingObject.Trim();

                newFormula = newFormula + " " + SelectedResultFormulaMathOp.Trim() + " " + SelectedResultFormulaMathValue;

                if (SelectedResultFormulaAnotherClauseMathOp.Trim() != string.Empty)
                {
                    newFormula = newFormula + ") " + SelectedResultFormulaAnotherClauseMathOp.Trim() + " (";

                    if (SelectedResultFormulaSecondPricingObject.IndexOf("-", StringComparison.Ordinal) > -1 || SelectedResultFormulaSecondPricingObject.IndexOf("+", StringComparison.Ordinal) > -1)
                        newFormula += "(" + SelectedResultFormulaSecondPricingObject.Trim() + " " + SelectedResultFormulaSecondPricingObjectValue + ") ";
                    else
                        newFormula += SelectedResultFormulaSecondPricingObject.Trim();

                    newFormula = newFormula + " " + SelectedResultFormulaSecondMathOp.Trim() + " " + SelectedResultFormulaSecondMathValue + ")";
                }
            }

            newFormula = newFormula.Replace("  ", " ");
            newFormula += "\nEndif\nResult = Total";

            Logging.WriteLogLine("DEBUG formula:\n" + newFormula);

            NewFormula = newFormula;
        }

        /// <summary>
        ///     Evaluates the Formula.
        ///     This function is called whenever user clicks "OK" or "Assign" button.
        /// ReturnValue = EvaluateFormula(tempFormula, TestPieces, TestWeight, TestMileage, IsResultValueChecked);
        /// </summary>
        /// <param name="formula">Formula.</param>
        /// <param name="pieces">Number of pieces for the Pricing Object.</param>
        /// <param name="weight">Number of weight for the Pricing Object.</param>
        /// <param name="mileage">Number of mileage for the Pricing Object.</param>
        /// <param name="isResultValueChecked">Result Value Checked or not.</param>
        public decimal EvaluateFormula(string formula, decimal pieces, decimal weight, decimal mileage, bool isResultValueChecked)
        {
            decimal ret = 0;

            var conditionMet = false;

            var lines = formula.Split('\n');

            // Starts at 1 to skip the first line, "Total = 0"; ret therefore stays 0 when no
            // condition holds.
            for (var idx = 1; idx < lines.Length; idx++)
            {
                var line = lines[idx].Trim();

                Logging.WriteLogLine("DEBUG line: " + line);

                if (line.ToLower().StartsWith("if"))
                    conditionMet = EvaluateCondition(line, pieces, weight, mileage);
                else
                if (line.ToLower().StartsWith("total"))
                {
                    // A Total line after a false condition stops evaluation, so later If blocks
                    // are never tried; the first false block ends the test total at its current
                    // value.
                    if (conditionMet)
                        ret = EvaluateTotal(line, pieces, weight, mileage, isResultValueChecked);
                    else
                    {
                        Logging.WriteLogLine("DEBUG Condition was false");
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        ///     Evaluates the Condition.
        /// </summary>
        /// <param name="condition">Condition.</param>
        /// <param name="pieces">Pieces.</param>
        /// <param name="weight">Weight.</param>
        /// <param name="mileage">Mileage.</param>
        internal static bool EvaluateCondition(string condition, decimal pieces, decimal weight, decimal mileage)
        {
            var ret = false;

            // A trailing "Then", as written by BuildFormula, is not part of the condition.
            if (condition.EndsWith(" Then", StringComparison.OrdinalIgnoreCase))
                condition = condition.Substring(0, condition.Length - 5);

            var pieces2 = condition.Split(' ');

            // "If <object> <cond> <limit>" is 4 tokens; two conditions joined by And/Or are 8. Any
            // other count, such as a modifier line, gives false.
            if (pieces2.Length == 4)
                ret = EvaluateSingleCondition(pieces2[1], pieces2[2], pieces2[3], pieces, weight, mileage);
            else
            if (pieces2.Length == 8)
            {
                var cond1 = EvaluateSingleCondition(pieces2[1], pieces2[2], pieces2[3], pieces, weight, mileage);
                var cond2 = EvaluateSingleCondition(pieces2[5], pieces2[6], pieces2[7], pieces, weight, mileage);

                // Any connector other than "and" (case-insensitive) is treated as Or.
                if (pieces2[4].ToLower() == "and")
                    ret = cond1 && cond2;
                else
                    ret = cond1 || cond2;
            }
            else
                Logging.WriteLogLine("ERROR can't break the condition line into 4 or 8 pieces: " + condition);

            return ret;
        }

        /// <summary>
        ///     Evaluates the Single Condition.
        /// </summary>
        /// <param name="pricingObject">Pricing Object.</param>
        /// <param name="condition">Condition.</param>
        /// <param name="stringValue">String Value.</param>
        /// <param name="pieces">Pieces.</param>
        /// <param name="weight">Weight.</param>
        /// <param name="mileage">Mileage.</param>
        internal static bool EvaluateSingleCondition(string pricingObject, string condition, string stringValue, decimal pieces, decimal weight, decimal mileage)
        {
            var ret = false;

            // A limit that doesn't parse makes the condition false, and an unknown operator also
            // leaves it false.
            if (decimal.TryParse(stringValue, out decimal value))
            {
                Logging.WriteLogLine("DEBUG Found value: " + value);

                switch (condition)
                {
                    case ">":
                        // Object names are compared case-sensitively: anything other than exactly
                        // "Pieces" or "Weight", such as "pieces", is compared against mileage.
                        ret = pricingObject == "Pieces" ? pieces > value : pricingObject == "Weight" ? weight > value : mileage > value;
                        break;

                    case ">=":
                        ret = pricingObject == "Pieces" ? pieces >= value : pricingObject == "Weight" ? weight >= value : mileage >= value;
                        break;

                    case "=":
                        ret = pricingObject == "Pieces" ? pieces == value : pricingObject == "Weight" ? weight == value : mileage == value;
                        break;

                    case "<=":
                        ret = pricingObject == "Pieces" ? pieces <= value : pricingObject == "Weight" ? weight <= value : mileage <= value;
                        break;

                    case "<":
                        ret = pricingObject == "Pieces" ? pieces < value : pricingObject == "Weight" ? weight < value : mileage < value;
                        break;
                }
            }
            else
                Logging.WriteLogLine("ERROR Can't convert : " + stringValue);

            return ret;
        }

        /// <summary>
        ///     Evaluates the Total.
        /// </summary>
        /// <param name="formula">Formula.</param>
        /// <param name="pieces">Pieces.</param>
        /// <param name="weight">Weight.</param>
        /// <param name="mileage">Mileage.</param>
        /// <param name="isResultValueChecked">True / False.</param>
        internal static decimal EvaluateTotal(string formula, decimal pieces, decimal weight, decimal mileage, bool isResultValueChecked)
        {
            decimal ret = 0;

            var line = formula.Split(' ');

            // Only "Total = <value>" and "Total = <object> <op> <value>" are computed;
            // BuildFormula's formula lines with a base price match neither, so they return 0.
            if (isResultValueChecked && line.Length == 3)
            {
                if (decimal.TryParse(line[2].Trim(), out decimal value))
                    ret = value;
                else
                    Logging.WriteLogLine("ERROR This isn't a number: " + line[2].Trim());
            }
            else
            if (isResultValueChecked == false && line.Length == 5)
            {
                // Only token 4 is checked as a number; an unknown operator in token 3 leaves the
                // result at 0.
                if (decimal.TryParse(line[4], out var value))
                {
                    Logging.WriteLogLine("DEBUG Found value: " + value);

                    var outerPricingObject = line[2];
                    var outerMath = line[3];

                    switch (outerMath)
                    {
                        case "*":
                            // Example: "Total = Pieces * 1.50" with 10 pieces gives 15.00.
                            ret = outerPricingObject == "Pieces" ? value * pieces : outerPricingObject == "Weight" ? weight * value : mileage * value;
                            break;

                        case "+":
                            ret = outerPricingObject == "Pieces" ? value + pieces : outerPricingObject == "Weight" ? weight + value : mileage + value;
                            break;

                        case "/":
                            // A value of 0 throws DivideByZeroException, because the operands are
                            // decimal.
                            ret = outerPricingObject == "Pieces" ? pieces / value : outerPricingObject == "Weight" ? weight / value : mileage / value;
                            break;

                        case "-":
                            ret = outerPricingObject == "Pieces" ? pieces - value : outerPricingObject == "Weight" ? weight - value : mileage - value;
                            break;
                    }
                }
                else
                    Logging.WriteLogLine("ERROR This isn't a number: " + line[4].Trim());
            }

            return ret;
        }
    }
}

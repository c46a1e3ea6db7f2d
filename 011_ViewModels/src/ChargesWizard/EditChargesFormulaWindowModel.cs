/*
 * Backs a window for editing a charge formula in one of two text shapes: a simple single "Result =
 * ..." line, or a complex block of up to three If / Else If conditions that each assign Total.
 * LoadFormula parses existing text into the bound properties, and BuildFormula writes those
 * properties back out in the same shapes. TestFormula builds the current formula and evaluates it
 * with the test inputs. Each property reads and writes its value through the base class Get/Set,
 * and the second argument to Get is its starting value. The DependsUpon handlers recompute
 * visibility strings whenever a selection they watch is set, including sets made during loading.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using Utils;
using Windows = Utils.Windows;
using XamlViewModel.Wpf;

namespace ViewModels.ChargesWizard
{
	internal class EditChargesFormulaWindowModel : ViewModelBase
	{
		#region Public Properties

		/// <summary>
		/// Starts as true, so a new window is in simple mode. BuildFormula checks only this flag,
		/// so IsComplexChecked affects nothing here beyond the binding.
		/// </summary>
		public bool IsSimpleChecked {
			get => Get(() => IsSimpleChecked, true);
			set => Set(() => IsSimpleChecked, value);
		}

		public bool IsComplexChecked {
			get => Get(() => IsComplexChecked, false);
			set => Set(() => IsComplexChecked, value);
		}

		#region Simple Ui Values

		/// <summary>
		/// Holds either a plain pricing name or a compound entry such as name + " - ". A space
		/// anywhere in the value marks the compound form, which turns on FirstValueVisibility and
		/// makes BuildSimpleFormula write "(entry value)".
		/// </summary>
		public string SelectedSimplePricingObject {
			get => Get(() => SelectedSimplePricingObject, "");
			set => Set(() => SelectedSimplePricingObject, value);
		}

		/// <summary>
		/// The value is a WPF Visibility name ("Visible" or "Collapsed") as a string, not the enum,
		/// and is set only by WhenSelectedSimplePricingObjectChanges.
		/// </summary>
		public string FirstValueVisibility {
			get => Get(() => FirstValueVisibility, "Collapsed");
			set => Set(() => FirstValueVisibility, value);
		}

		/// <summary>
		/// Starts as "0". LoadSimpleFormula sets it to "" for a plain formula, and
		/// BuildSimpleFormula writes "0" whenever it is blank.
		/// </summary>
		public string SelectedSimpleFirstValue {
			get => Get(() => SelectedSimpleFirstValue, "0");
			set => Set(() => SelectedSimpleFirstValue, value);
		}

		public string SelectedSimpleMathObject {
			get => Get(() => SelectedSimpleMathObject, "");
			set => Set(() => SelectedSimpleMathObject, value);
		}

		public string SelectedSimpleSecondValue {
			get => Get(() => SelectedSimpleSecondValue, "0");
			set => Set(() => SelectedSimpleSecondValue, value);
		}

		#endregion Simple Ui Values

		#region Complex First Condition Values

		/// <summary>
		/// Starts at FormulaPricingObjects[0], the plain pieces name. This works because the
		/// collection initializers at the end of the class have already run when a getter is first
		/// read.
		/// </summary>
		public string SelectedComplexPricingObject {
			get => Get(() => SelectedComplexPricingObject, FormulaPricingObjects[0]);
			set => Set(() => SelectedComplexPricingObject, value);
		}

		public string SelectedComplexCondition {
			get => Get(() => SelectedComplexCondition, Conditions[0]);
			set => Set(() => SelectedComplexCondition, value);
		}

		/// <summary>
		/// Written verbatim into the If line with no "0" fallback, unlike the result values.
		/// </summary>
		public string SelectedComplexConditionLimit {
			get => Get(() => SelectedComplexConditionLimit, "");
			set => Set(() => SelectedComplexConditionLimit, value);
		}

		public string SelectedComplexFirstResultPricingObject {
			get => Get(() => SelectedComplexFirstResultPricingObject, FormulaPricingObjects[0]);
			set => Set(() => SelectedComplexFirstResultPricingObject, value);
		}

		public string SelectedComplexFirstResultValue {
			get => Get(() => SelectedComplexFirstResultValue, "");
			set => Set(() => SelectedComplexFirstResultValue, value);
		}

		public string ComplexFirstResultValueVisibility {
			get => Get(() => ComplexFirstResultValueVisibility, "Collapsed");
			set => Set(() => ComplexFirstResultValueVisibility, value);
		}

		/// <summary>
		/// Starts at MathOps[0], which is "*".
		/// </summary>
		public string SelectedComplexFirstResultMathObject {
			get => Get(() => SelectedComplexFirstResultMathObject, MathOps[0]);
			set => Set(() => SelectedComplexFirstResultMathObject, value);
		}

		public string SelectedComplexFirstResultSecondValue {
			get => Get(() => SelectedComplexFirstResultSecondValue, "");
			set => Set(() => SelectedComplexFirstResultSecondValue, value);
		}

		#endregion Complex First Condition Values

		#region Complex Second Condition Values

		/// <summary>
		/// Blank means the second condition is off. Any non-blank text (LogicalOps offers " " and
		/// "Or") makes BuildComplexFormula emit an Else If block, and the chosen text itself never
		/// appears in the formula.
		/// </summary>
		public string SelectedComplexSecondConditionLogicOp {
			get => Get(() => SelectedComplexSecondConditionLogicOp, "");
			set => Set(() => SelectedComplexSecondConditionLogicOp, value);
		}

		/// <summary>
		/// Set only by WhenSelectedComplexSecondConditionLogicOpChanges.
		/// </summary>
		public string ComplexSecondConditionVisiblity {
			get => Get(() => ComplexSecondConditionVisiblity, "Collapsed");
			set => Set(() => ComplexSecondConditionVisiblity, value);
		}

		public string SelectedComplexSecondPricingObject {
			get => Get(() => SelectedComplexSecondPricingObject, FormulaPricingObjects[0]);
			set => Set(() => SelectedComplexSecondPricingObject, value);
		}

		public string SelectedComplexSecondCondition {
			get => Get(() => SelectedComplexSecondCondition, Conditions[0]);
			set => Set(() => SelectedComplexSecondCondition, value);
		}

		public string SelectedComplexSecondConditionLimit {
			get => Get(() => SelectedComplexSecondConditionLimit, "");
			set => Set(() => SelectedComplexSecondConditionLimit, value);
		}

		public string SelectedComplexSecondResultPricingObject {
			get => Get(() => SelectedComplexSecondResultPricingObject, FormulaPricingObjects[0]);
			set => Set(() => SelectedComplexSecondResultPricingObject, value);
		}

		public string SelectedComplexSecondResultValue {
			get => Get(() => SelectedComplexSecondResultValue, "");
			set => Set(() => SelectedComplexSecondResultValue, value);
		}

		public string ComplexSecondResultValueVisibility {
			get => Get(() => ComplexSecondResultValueVisibility, "Collapsed");
			set => Set(() => ComplexSecondResultValueVisibility, value);
		}

		public string SelectedComplexSecondResultMathObject {
			get => Get(() => SelectedComplexSecondResultMathObject, MathOps[0]);
			set => Set(() => SelectedComplexSecondResultMathObject, value);
		}

		public string SelectedComplexSecondResultSecondValue {
			get => Get(() => SelectedComplexSecondResultSecondValue, "");
			set => Set(() => SelectedComplexSecondResultSecondValue, value);
		}

		#endregion Complex Second Condition Values

		#region Complex Third Condition Values

		/// <summary>
		/// Only takes effect when the second condition is on, because BuildComplexFormula tests
		/// this inside the second-condition branch.
		/// </summary>
		public string SelectedComplexThirdConditionLogicOp {
			get => Get(() => SelectedComplexThirdConditionLogicOp, "");
			set => Set(() => SelectedComplexThirdConditionLogicOp, value);
		}

		public string ComplexThirdConditionVisibility {
			get => Get(() => ComplexThirdConditionVisibility, "Collapsed");
			set => Set(() => ComplexThirdConditionVisibility, value);
		}

		public string SelectedComplexThirdPricingObject {
			get => Get(() => SelectedComplexThirdPricingObject, FormulaPricingObjects[0]);
			set => Set(() => SelectedComplexThirdPricingObject, value);
		}

		public string SelectedComplexThirdCondition {
			get => Get(() => SelectedComplexThirdCondition, Conditions[0]);
			set => Set(() => SelectedComplexThirdCondition, value);
		}

		public string SelectedComplexThirdConditionLimit {
			get => Get(() => SelectedComplexThirdConditionLimit, "");
			set => Set(() => SelectedComplexThirdConditionLimit, value);
		}

		public string SelectedComplexThirdResultPricingObject {
			get => Get(() => SelectedComplexThirdResultPricingObject, FormulaPricingObjects[0]);
			set => Set(() => SelectedComplexThirdResultPricingObject, value);
		}

		public string SelectedComplexThirdResultValue {
			get => Get(() => SelectedComplexThirdResultValue, "");
			set => Set(() => SelectedComplexThirdResultValue, value);
		}

		public string ComplexThirdResultValueVisibility {
			get => Get(() => ComplexThirdResultValueVisibility, "Collapsed");
			set => Set(() => ComplexThirdResultValueVisibility, value);
		}

		public string SelectedComplexThirdResultMathObject {
			get => Get(() => SelectedComplexThirdResultMathObject, MathOps[0]);
			set => Set(() => SelectedComplexThirdResultMathObject, value);
		}

		public string SelectedComplexThirdResultSecondValue {
			get => Get(() => SelectedComplexThirdResultSecondValue, "");
			set => Set(() => SelectedComplexThirdResultSecondValue, value);
		}

		#endregion Complex Third Condition Values

		#region Output

		public string CurrentFormula {
			get => Get(() => CurrentFormula, "");
			set => Set(() => CurrentFormula, value);
		}

		public string NewFormula {
			get => Get(() => NewFormula, "");
			set => Set(() => NewFormula, value);
		}

		#endregion Output

		#region Test

		/// <summary>
		/// The three test inputs are raw text and are parsed to decimal only inside TestFormula.
		/// </summary>
		public string TestPieces {
			get => Get(() => TestPieces, "");
			set => Set(() => TestPieces, value);
		}

		public string TestWeight {
			get => Get(() => TestWeight, "");
			set => Set(() => TestWeight, value);
		}

		public string TestField {
			get => Get(() => TestField, "");
			set => Set(() => TestField, value);
		}

		/// <summary>
		/// Holds whatever the evaluator returned for the last TestFormula call.
		/// </summary>
		public decimal TestResult {
			get => Get(() => TestResult, 0.00M);
			set => Set(() => TestResult, value);
		}

		#endregion Test

		#endregion Public Properties

		#region Settings accessors

		/// <summary>
		/// Looks up an application resource by key. TryFindResource yields null for a missing key,
		/// so the cast gives null. A resource that is not a string makes the cast throw. The
		/// collection initializers below call this, so Application.Current must exist when the view
		/// model is constructed.
		/// </summary>
		public static string FindStringResource(string name) => (string)Application.Current.TryFindResource(name);

		#endregion Settings accessors

		#region Dependencies

		[DependsUpon(nameof(IsComplexChecked))]
		public void WhenIsComplexCheckedChanges()
		{
		}

		/// <summary>
		/// The space test matches the compound entries in FormulaPricingObjects. For example, name
		/// + " - " contains a space and shows the first-value box, while a bare name hides it.
		/// </summary>
		[DependsUpon(nameof(SelectedSimplePricingObject))]
		public void WhenSelectedSimplePricingObjectChanges()
		{
			FirstValueVisibility = SelectedSimplePricingObject.IndexOf(" ", StringComparison.Ordinal) > -1 ? "Visible" : "Collapsed";
		}

		[DependsUpon(nameof(SelectedComplexFirstResultPricingObject))]
		public void WhenSelectedComplexFirstResultPricingObjectChanges()
		{
			// Same space rule as the simple box, applied to the first Total line's result object.
			ComplexFirstResultValueVisibility = SelectedComplexFirstResultPricingObject.IndexOf(" ", StringComparison.Ordinal) > -1 ? "Visible" : "Collapsed";
		}

		[DependsUpon(nameof(SelectedComplexSecondConditionLogicOp))]
		public void WhenSelectedComplexSecondConditionLogicOpChanges()
		{
			// Turning the second condition off also sets the third op to " ", which is blank to
			// IsNotNullOrWhiteSpace and so hides the third block through its own handler. The
			// value " " is the blank entry in LogicalOps, so the combo box can still show it as
			// selected.
			ComplexSecondConditionVisiblity = SelectedComplexSecondConditionLogicOp.IsNotNullOrWhiteSpace() ? "Visible" : "Collapsed";
			if (SelectedComplexSecondConditionLogicOp.IsNullOrWhiteSpace())
				SelectedComplexThirdConditionLogicOp = " ";
		}

		[DependsUpon(nameof(SelectedComplexSecondResultPricingObject))]
		public void WhenSelectedComplexSecondResultPricingObjectChanges()
		{
			// Same space rule, for the second Total line.
			ComplexSecondResultValueVisibility = SelectedComplexSecondResultPricingObject.IndexOf(" ", StringComparison.Ordinal) > -1 ? "Visible" : "Collapsed";
		}

		[DependsUpon(nameof(SelectedComplexThirdConditionLogicOp))]
		public void WhenSelectedComplexThirdConditionLogicOpChanges()
		{
			// Shows the third block for any non-blank op, independent of whether the second block
			// is shown.
			ComplexThirdConditionVisibility = SelectedComplexThirdConditionLogicOp.IsNotNullOrWhiteSpace() ? "Visible" : "Collapsed";
		}

		[DependsUpon(nameof(SelectedComplexThirdResultPricingObject))]
		public void WhenSelectedComplexThirdResultPricingObjectChanges()
		{
			// Same space rule, for the third Total line.
			ComplexThirdResultValueVisibility = SelectedComplexThirdResultPricingObject.IndexOf(" ", StringComparison.Ordinal) > -1 ? "Visible" : "Collapsed";
		}

		#endregion Dependencies

		/// <summary>
		/// A null or empty formula returns early and leaves every property at its current value.
		/// Text starting with "Result" is treated as simple. Anything else, normally text beginning
		/// "Total = 0" as BuildComplexFormula writes it, is parsed as complex.
		/// </summary>
		public void LoadFormula(string formula)
		{
			Windows.Logging.WriteLogLine($"DEBUG formula: {formula}");
			if (!formula.IsNotNullOrEmpty()) return;

			if (formula.StartsWith("Result"))
			{
				IsSimpleChecked = true;
				IsComplexChecked = false;
				LoadSimpleFormula(formula);
			}
			else
			{
				IsSimpleChecked = false;
				IsComplexChecked = true;
				LoadComplexFormula(formula);
			}
		}

		private void LoadSimpleFormula(string formula)
		{
			// Splits on single spaces, so the piece count selects the shape. "Result = P * 2"
			// gives 5 pieces. "Result = (P - 3) * 2" gives 7: "(P", "-", "3)", "*", "2". Any other
			// count leaves the properties unchanged.
			string[] pieces = formula.Split(' ');
			switch (pieces.Length)
			{
				case 5:
					SelectedSimplePricingObject = pieces[2];
					SelectedSimpleFirstValue = "";
					SelectedSimpleMathObject = pieces[3];
					SelectedSimpleSecondValue = pieces[4];
					break;
				case 7:
					// Rebuilds the compound entry with its trailing space. From the 7-piece
					// example, "(P" + " " + "-" + " " becomes "(P - ", and removing "(" gives "P -
					// ", the same shape as a FormulaPricingObjects entry.
					string pricingObject = pieces[2] + " " + pieces[3] + " ";
					string firstValueString = pieces[4];
					pricingObject = pricingObject.Replace("(", "");
					SelectedSimplePricingObject = pricingObject;
					// Strips the closing parenthesis, so "3)" becomes "3".
					firstValueString = firstValueString.Replace(")", "");
					SelectedSimpleFirstValue = firstValueString;
					SelectedSimpleMathObject = pieces[5];
					SelectedSimpleSecondValue = pieces[6];
					break;
			}
		}

		private void LoadComplexFormula(string formula)
		{
			Windows.Logging.WriteLogLine($"DEBUG Loading\n{formula}");
			// Splits on '\n' only. lineCount records which condition block (1 to 3) the next Total
			// line belongs to. Each piece is trimmed, which also removes a trailing '\r' from the
			// last piece of a line.
			string[] lines = formula.Split('\n');
			int lineCount = 0;
			foreach (string line in lines)
			{
				// Skips the initial "Total = 0" line so that it is not read as a result line while
				// lineCount is still 0.
				if (line == "Total = 0")
				{
					continue;
				}
				string[] pieces = line.Split(' ');
				// "If P > 10" splits into 4 pieces. Any If line with 4 pieces restarts at block 1,
				// overwriting the first condition.
				if (line.StartsWith("If"))
				{
					if (pieces.Length == 4)
					{
						lineCount = 1;
						SelectedComplexPricingObject = pieces[1].Trim();
						SelectedComplexCondition = pieces[2].Trim();
						SelectedComplexConditionLimit = pieces[3].Trim();
					}
					else
					{
						Windows.Logging.WriteLogLine($"Error - Wrong number of pieces: {pieces.Length.ToString()} in line: {line}, should be 4");
					}
					continue;
				}
				// "Else If P > 10" splits into 5 pieces, so the operands start at index 2. The
				// first Else If fills block 2 and the next fills block 3. With lineCount at 0 or 3
				// the line is ignored without logging.
				if (line.StartsWith("Else If"))
				{
					if (pieces.Length == 5)
					{
						if (lineCount == 1)
						{
							lineCount = 2;
							// Setting the op to "Or" turns the block on through its DependsUpon
							// handler. Loading an existing formula therefore always shows "Or".
							SelectedComplexSecondConditionLogicOp = LogicalOps[1];
							SelectedComplexSecondPricingObject = pieces[2].Trim();
							SelectedComplexSecondCondition = pieces[3].Trim();
							SelectedComplexSecondConditionLimit = pieces[4].Trim();
						}
						else if (lineCount == 2)
						{
							lineCount = 3;
							SelectedComplexThirdConditionLogicOp = LogicalOps[1];
							SelectedComplexThirdPricingObject = pieces[2].Trim();
							SelectedComplexThirdCondition = pieces[3].Trim();
							SelectedComplexThirdConditionLimit = pieces[4].Trim();
						}
					}
					else
					{
						Windows.Logging.WriteLogLine($"Error - Wrong number of pieces: {pieces.Length.ToString()} in line: {line}, should be 5");
					}
					continue;
				}
				// Routed by lineCount to the block most recently opened. A Total line seen while
				// lineCount is 0 matches no case and is dropped.
				if (line.StartsWith("Total"))
				{
					switch (lineCount)
					{
						case 1:
							{
								// Uses the same 5- and 7-piece shapes as the simple form, after
								// "Total =". "Total = (P - 3) * 2" gives the object "P - ", the
								// value "3", the op "*" and the second value "2".
								if (pieces.Length == 5)
								{
									SelectedComplexFirstResultPricingObject = pieces[2].Trim();
									SelectedComplexFirstResultMathObject = pieces[3].Trim();
									SelectedComplexFirstResultSecondValue = pieces[4].Trim();
								}
								else if (pieces.Length == 7)
								{
									string firstPricingObject = pieces[2].Replace("(", "").Trim();
									string firstValueSpace = pieces[3].Trim();
									SelectedComplexFirstResultPricingObject = firstPricingObject + " " + firstValueSpace + " ";
									string value = pieces[4].Replace(")", "").Trim();
									SelectedComplexFirstResultValue = value;
									SelectedComplexFirstResultMathObject = pieces[5].Trim();
									SelectedComplexFirstResultSecondValue = pieces[6].Trim();
								}
								else
								{
									Windows.Logging.WriteLogLine($"Error - Wrong number of pieces: {pieces.Length.ToString()} in line: {line}, should be 5 or 7");
								}
								break;
							}
						case 2:
							{
								if (pieces.Length == 5)
								{
									SelectedComplexSecondResultPricingObject = pieces[2].Trim();
									SelectedComplexSecondResultMathObject = pieces[3].Trim();
									SelectedComplexSecondResultSecondValue = pieces[4].Trim();
								}
								else if (pieces.Length == 7)
								{
									string firstPricingObject = pieces[2].Replace("(", "").Trim();
									string firstValueSpace = pieces[3].Trim();
									SelectedComplexSecondResultPricingObject = firstPricingObject + " " + firstValueSpace + " ";
									string value = pieces[4].Replace(")", "").Trim();
									SelectedComplexSecondResultValue = value;
									SelectedComplexSecondResultMathObject = pieces[5].Trim();
									SelectedComplexSecondResultSecondValue = pieces[6].Trim();
								}
								else
								{
									Windows.Logging.WriteLogLine($"Error - Wrong number of pieces: {pieces.Length.ToString()} in line: {line}, should be 5 or 7");
								}
								break;
							}
						case 3:
							{
								if (pieces.Length == 5)
								{
									SelectedComplexThirdResultPricingObject = pieces[2].Trim();
									SelectedComplexThirdResultMathObject = pieces[3].Trim();
									SelectedComplexThirdResultSecondValue = pieces[4].Trim();
								}
								else if (pieces.Length == 7)
								{
									string firstPricingObject = pieces[2].Replace("(", "").Trim();
									string firstValueSpace = pieces[3].Trim();
									SelectedComplexThirdResultPricingObject = firstPricingObject + " " + firstValueSpace + " ";
									string value = pieces[4].Replace(")", "").Trim();
									SelectedComplexThirdResultValue = value;
									SelectedComplexThirdResultMathObject = pieces[5].Trim();
									SelectedComplexThirdResultSecondValue = pieces[6].Trim();
								}
								else
								{
									Windows.Logging.WriteLogLine($"Error - Wrong number of pieces: {pieces.Length.ToString()} in line: {line}, should be 5 or 7");
								}
								break;
							}
					}
					continue;
				}
				// "Result = Total" ends the block, so nothing after it is read. The "Endif" line
				// matches no check and is passed over.
				if (line.StartsWith("Result"))
				{
					break;
				}
			}
		}

		public string BuildFormula()
		{
			// The choice depends only on IsSimpleChecked.
			string formula = IsSimpleChecked ? BuildSimpleFormula() : BuildComplexFormula();
			return formula;
		}

		private string BuildSimpleFormula()
		{
			// A plain object P with op "*" and a blank second value gives "Result = P * 0". A
			// compound "P - " with a blank first value gives "Result = (P - 0) * 0". Both outputs
			// fall into the 5- and 7-piece cases that LoadSimpleFormula reads.
			string formula = "Result = ";
			if (SelectedSimplePricingObject.IndexOf(" ", StringComparison.Ordinal) == -1)
				formula = formula + SelectedSimplePricingObject + " ";
			else
			{
				// The compound entry already ends in a space, so "(" + "P - " + "3" + ") " yields
				// "(P - 3) " with no extra separator.
				formula = formula + "(" + SelectedSimplePricingObject;
				if (SelectedSimpleFirstValue.IsNotNullOrWhiteSpace())
					formula = formula + SelectedSimpleFirstValue + ") ";
				else
					formula += "0) ";
			}
			if (SelectedSimpleSecondValue.IsNotNullOrWhiteSpace())
				formula = formula + SelectedSimpleMathObject + " " + SelectedSimpleSecondValue;
			else
				formula = formula + SelectedSimpleMathObject + " 0";
			Windows.Logging.WriteLogLine($"Formula: {formula}");
			return formula;
		}

		private string BuildComplexFormula()
		{
			// Produces "Total = 0", then "If obj cond limit", then "Total = ...", then up to two
			// Else If/Total pairs, then "Endif" and "Result = Total". Lines are joined with '\n'.
			// LoadComplexFormula expects exactly this layout.
			string formula = "Total = 0\n";
			formula = formula + "If " + SelectedComplexPricingObject + " " + SelectedComplexCondition + " " + SelectedComplexConditionLimit + "\n";
			formula += "Total = ";
			if (SelectedComplexFirstResultPricingObject.IndexOf(" ", StringComparison.Ordinal) == -1)
				formula = formula + SelectedComplexFirstResultPricingObject + " ";
			else
			{
				formula = formula + "(" + SelectedComplexFirstResultPricingObject;
				if (SelectedComplexFirstResultValue.IsNotNullOrWhiteSpace())
					formula = formula + SelectedComplexFirstResultValue + ") ";
				else
					formula += "0) ";
			}
			// A blank second value is written as "0", which keeps the Total line at 5 or 7 pieces
			// when it is loaded back.
			formula = formula + SelectedComplexFirstResultMathObject + " ";
			if (SelectedComplexFirstResultSecondValue.IsNotNullOrWhiteSpace())
				formula = formula + SelectedComplexFirstResultSecondValue + "\n";
			else
				formula += "0\n";
			// The third block is nested inside this check, so a third condition is written only
			// when the second is also on.
			if (SelectedComplexSecondConditionLogicOp.IsNotNullOrWhiteSpace())
			{
				formula = formula + "Else If " + SelectedComplexSecondPricingObject + " " + SelectedComplexSecondCondition + " " + SelectedComplexSecondConditionLimit + "\n";
				formula += "Total = ";
				if (SelectedComplexSecondResultPricingObject.IndexOf(" ", StringComparison.Ordinal) == -1)
					formula = formula + SelectedComplexSecondResultPricingObject + " ";
				else
				{
					formula = formula + "(" + SelectedComplexSecondResultPricingObject;
					if (SelectedComplexSecondResultValue.IsNotNullOrWhiteSpace())
						formula = formula + SelectedComplexSecondResultValue + ") ";
					else
						formula += "0) ";
				}
				formula = formula + SelectedComplexSecondResultMathObject + " ";
				if (SelectedComplexSecondResultSecondValue.IsNotNullOrWhiteSpace())
					formula = formula + SelectedComplexSecondResultSecondValue + "\n";
				else
					formula += "0\n";
				if (SelectedComplexThirdConditionLogicOp.IsNotNullOrWhiteSpace())
				{
					formula = formula + "Else If " + SelectedComplexThirdPricingObject + " " + SelectedComplexThirdCondition + " " + SelectedComplexThirdConditionLimit + "\n";
					formula += "Total = ";
					if (SelectedComplexThirdResultPricingObject.IndexOf(" ", StringComparison.Ordinal) == -1)
						formula = formula + SelectedComplexThirdResultPricingObject + " ";
					else
					{
						formula = formula + "(" + SelectedComplexThirdResultPricingObject;
						if (SelectedComplexThirdResultValue.IsNotNullOrWhiteSpace())
							formula = formula + SelectedComplexThirdResultValue + ") ";
						else
							formula += "0) ";
					}
					formula = formula + SelectedComplexThirdResultMathObject + " ";
					if (SelectedComplexThirdResultSecondValue.IsNotNullOrWhiteSpace())
						formula = formula + SelectedComplexThirdResultSecondValue + "\n";
					else
						formula += "0\n";
				}
			}
			// The closing "Result = Total" line is where LoadComplexFormula stops reading.
			formula += "Endif\nResult = Total";
			Windows.Logging.WriteLogLine($"Formula: {formula}");
			return formula;
		}

		public void TestFormula()
		{
			// A blank input stays at -1. A non-blank input that fails to parse is logged, and
			// TryParse sets that value to 0, so the evaluator receives 0 rather than -1. Parsing
			// uses the current culture.
			decimal result = 0;
			decimal pieces = -1;
			decimal weight = -1;
			decimal field = -1;

			if (TestPieces.IsNotNullOrWhiteSpace() && !decimal.TryParse(TestPieces, out pieces))
				Windows.Logging.WriteLogLine($"Error parsing TestPieces: {TestPieces}");
			if (TestWeight.IsNotNullOrWhiteSpace() && !decimal.TryParse(TestWeight, out weight))
				Windows.Logging.WriteLogLine($"Error parsing TestWeight: {TestWeight}");
			if (TestField.IsNotNullOrWhiteSpace() && !decimal.TryParse(TestField, out field))
				Windows.Logging.WriteLogLine($"Error parsing TestField: {TestField}");

			Windows.Logging.WriteLogLine($"Testing formula with values: pieces: {TestPieces} weight: {TestWeight} field: {TestField}");
			// The formula is rebuilt from the current selections, so the test reflects the edits
			// on screen rather than the text that was loaded.
			string formula = BuildFormula();
			result = EvaluateChargeFormulaHelper.EvaluateFullFormula(formula, pieces, weight, field);
			TestResult = result;
		}

		#region Simple Ui Values

		/// <summary>
		/// Holds the three localized pricing names in the order pieces, weight, field.
		/// </summary>
		public ObservableCollection<string> PricingObjects { get; } =
			new ObservableCollection<string>
			{
				FindStringResource("ChargesWizardEditFormulaComboObjectPieces"),
				FindStringResource("ChargesWizardEditFormulaComboObjectWeight"),
				FindStringResource("ChargesWizardEditFormulaComboObjectField")
			};

		/// <summary>
		/// Conditions[0], "&gt;", is the default comparison for all three complex conditions.
		/// </summary>
		public ObservableCollection<string> Conditions { get; } =
			new ObservableCollection<string>
			{
				">", ">=", "=", "<=", "<"
			};

		#endregion Simple Ui Values

		#region Complex Ui Values

		/// <summary>
		/// The " " entry is the off choice for the second and third conditions, and
		/// LoadComplexFormula selects index 1 when it finds an Else If.
		/// </summary>
		public ObservableCollection<string> LogicalOps { get; } =
			new ObservableCollection<string>
			{
				" ", "Or"
			};

		/// <summary>
		/// MathOps[0], "*", is the default operation for each complex result line.
		/// </summary>
		public ObservableCollection<string> MathOps { get; } =
			new ObservableCollection<string>
			{
				"*", "+", "/", "-"
			};

		public ObservableCollection<string> MathOpsWithSpace { get; } =
			new ObservableCollection<string>
			{
				" ", "+", "-"
			};

		public ObservableCollection<string> Parentheses { get; } =
			new ObservableCollection<string>
			{
				" ", "(", ")"
			};

		/// <summary>
		/// Holds 15 entries: each of the three names alone, then with " - ", " + ", " * " or " / "
		/// appended. The trailing-space suffix is what the visibility handlers and builders detect,
		/// and the loaders rebuild the same name + " " + op + " " shape so a loaded value matches
		/// an entry.
		/// </summary>
		public ObservableCollection<string> FormulaPricingObjects { get; } =
			new ObservableCollection<string>
			{
				FindStringResource("ChargesWizardEditFormulaComboObjectPieces"),
				FindStringResource("ChargesWizardEditFormulaComboObjectPieces") + " - ",
				FindStringResource("ChargesWizardEditFormulaComboObjectPieces") + " + ",
				FindStringResource("ChargesWizardEditFormulaComboObjectPieces") + " * ",
				FindStringResource("ChargesWizardEditFormulaComboObjectPieces") + " / ",
				FindStringResource("ChargesWizardEditFormulaComboObjectWeight"),
				FindStringResource("ChargesWizardEditFormulaComboObjectWeight") + " - ",
				FindStringResource("ChargesWizardEditFormulaComboObjectWeight") + " + ",
				FindStringResource("ChargesWizardEditFormulaComboObjectWeight") + " * ",
				FindStringResource("ChargesWizardEditFormulaComboObjectWeight") + " / ",
				FindStringResource("ChargesWizardEditFormulaComboObjectField"),
				FindStringResource("ChargesWizardEditFormulaComboObjectField") + " - ",
				FindStringResource("ChargesWizardEditFormulaComboObjectField") + " + ",
				FindStringResource("ChargesWizardEditFormulaComboObjectField") + " * ",
				FindStringResource("ChargesWizardEditFormulaComboObjectField") + " / "
			};

		#endregion Complex Ui Values
	}
}

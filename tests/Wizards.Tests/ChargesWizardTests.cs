using ViewModels.ChargesWizard;
using Xunit;

namespace Wizards.Tests
{
	public class ChargesWizardTests
	{
		/// <summary>
		/// Charges Wizard (its models are internal and read WPF resources): a formula in the layout the formula
		/// window builds for two conditions (an If line, an Else If line, a bracketed name with its value) is what its
		/// Test button and the pricing evaluate: the first condition met gives its total, else the second's, else 0.
		/// </summary>
		[Fact]
		public void BuiltFormulaTakesTheFirstConditionMet()
		{
			const string Formula = "Total = 0\nIf Weight > 100\nTotal = Weight * 0.5\nElse If Pieces >= 3\nTotal = (Pieces + 1) * 2\nEndif\nResult = Total";

			Assert.Equal(100m, EvaluateChargeFormulaHelper.EvaluateFullFormula(Formula, 4, 200, 0));
			Assert.Equal(10m, EvaluateChargeFormulaHelper.EvaluateFullFormula(Formula, 4, 50, 0));
			Assert.Equal(0m, EvaluateChargeFormulaHelper.EvaluateFullFormula(Formula, 1, 50, 0));
		}

		/// <summary>
		/// A total line whose first group opens with a double bracket prices that group by the shipment too.
		/// </summary>
		[Fact]
		public void DoubleBracketFormulaReadsItsFirstGroup()
		{
			const string Formula = "Total = 0\nIf Pieces > 0\nTotal = Total + ((Pieces / 10) - 2) * (Weight / 100)\nResult = Total";

			Assert.Equal(6m, EvaluateChargeFormulaHelper.EvaluateFullFormula(Formula, 40, 300, 0));
		}
	}
}

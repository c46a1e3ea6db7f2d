using System.Collections.Generic;
using ViewModels.ChargesWizard;
using ViewModels.RateWizard;
using Xunit;

namespace Wizards.Tests
{
	public class FormulaTests
	{
		/// <summary>
		/// A rate with lanes is priced as a shipment is: the lane numbered by the cell is taken out of
		/// the pair's formula and its weight bands are evaluated.
		/// </summary>
		[Fact]
		public void RateFormulaPricesTheLaneOfTheCell()
		{
			string Formula = EvaluateRateFormulaHelper.BuildFormulaFromLanes(new List<string>
			{
				"Total = 0\nIf Weight < 100 Then\nTotal = 10\nEndif\n// Else\nIf Weight < 200 Then\nTotal = 15\nEndif\nResult = Total",
				"Total = 0\nIf Weight < 100 Then\nTotal = 12\nEndif\n// Else\nIf Weight < 200 Then\nTotal = 18\nEndif\nResult = Total"
			});

			string Lane = EvaluateRateFormulaHelper.GetFormulaForLane(Formula, 2);

			Assert.Equal(18m, EvaluateRateFormulaHelper.EvaluateFullFormula(Lane, 1, 150, 0, !EvaluateRateFormulaHelper.IsFormula(Lane)));
		}

		/// <summary>
		/// A rate band with two conditions joined by And holds only when the shipment meets both.
		/// </summary>
		[Fact]
		public void RateBandWithTwoConditionsChecksBoth()
		{
			const string Formula = "Total = 0\nIf Weight > 100 And Pieces > 3 Then\nTotal = 10\nEndif\nResult = Total";

			Assert.Equal(10m, EvaluateRateFormulaHelper.EvaluateFullFormula(Formula, 4, 150, 0, true));
			Assert.Equal(0m, EvaluateRateFormulaHelper.EvaluateFullFormula(Formula, 2, 150, 0, true));
		}

		/// <summary>
		/// A charge formula that cannot be read costs nothing instead of failing the pricing.
		/// </summary>
		[Fact]
		public void UnreadableChargeFormulaGivesZero()
		{
			Assert.Equal(0m, EvaluateChargeFormulaHelper.EvaluateFullFormula("Result = Weight *", 1, 10, 0));
		}

		/// <summary>
		/// A charge formula with a bare Else prices the Else branch when its If does not hold.
		/// </summary>
		[Fact]
		public void ChargeFormulaElseAppliesWhenItsIfFails()
		{
			const string Formula = "Total = 0\nIf Pieces > 20\nTotal = Pieces * 3\nResult = Total\nElse\nTotal = Weight * 2\nResult = Total";

			Assert.Equal(90m, EvaluateChargeFormulaHelper.EvaluateFullFormula(Formula, 30, 50, 0));
			Assert.Equal(100m, EvaluateChargeFormulaHelper.EvaluateFullFormula(Formula, 5, 50, 0));
		}
	}
}

using System.Collections.Generic;
using Protocol.Data;
using ViewModels.Trips.TripEntry;
using Xunit;

namespace Trips.Tests
{
	public class PricingTests
	{
		/// <summary>
		/// A surcharge formula lists package types, from-zones and to-zones in brackets followed by
		/// the amount; it applies to a package going from a listed zone to a listed zone, and not
		/// to the same trip the other way round.
		/// </summary>
		[Fact]
		public void SurchargeAppliesFromListedZoneToListedZoneOnly()
		{
			var Surcharge = new Charge { ChargeId = "surcharge_remote", Formula = "Package (Box, Skid) from (A1, A2) to (B1) add $4.25" };
			var Surcharges = new List<Charge> { Surcharge };

			var (Amount, Applied) = PriceTripHelper.CheckForApplicableSurcharge("Skid", "Regular", "A2", "B1", Surcharges);
			Assert.Equal(4.25m, Amount);
			Assert.Same(Surcharge, Applied);

			var (ReturnAmount, ReturnApplied) = PriceTripHelper.CheckForApplicableSurcharge("Skid", "Regular", "B1", "A2", Surcharges);
			Assert.Equal(0m, ReturnAmount);
			Assert.Null(ReturnApplied);
		}

		/// <summary>
		/// A charge's result is raised to its minimum and then cut to its maximum, so when the
		/// minimum is above the maximum the maximum wins; 0 means no bound.
		/// </summary>
		[Fact]
		public void ChargeIsClampedToMinimumThenMaximum()
		{
			Assert.Equal(3m, PriceTripHelper.CheckMinMax(new Charge { Min = 5, Max = 3 }, 1));
			Assert.Equal(7m, PriceTripHelper.CheckMinMax(new Charge { Min = 5, Max = 0 }, 7));
		}
	}
}

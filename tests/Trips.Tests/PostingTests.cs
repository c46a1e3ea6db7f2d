using System.Collections.Generic;
using Protocol.Data;
using ViewModels.Trips.TripEntry;
using Xunit;

namespace Trips.Tests
{
	public class PostingTests
	{
		/// <summary>
		/// Pricing/Posting reprices a found trip before posting it: each package is priced from the rate
		/// matrix (the reverse lane when only that one is entered), and a tax charge adds to the tax and
		/// the total but not to the fixed amount; a charge of 0 adds nothing.
		/// </summary>
		[Fact]
		public void RepricedTripTakesTheReverseLaneRateAndItsTax()
		{
			var Trip = new Trip
			{
				TripId = "7", PickupZone = "A1", DeliveryZone = "B1", ServiceLevel = "Rush", TotalAmount = 99,
				Packages = { new TripPackage { PackageType = "Box", Pieces = 1, Weight = 2 } },
				TripCharges = { new TripCharge { ChargeId = "GST", Value = 1.25m }, new TripCharge { ChargeId = "Wait", Value = 0 } }
			};

			Trip Priced = PriceTripHelper.RePriceTrip(Trip,
				new List<PackageType> { new PackageType { Description = "Box", PackageTypeId = 3 } },
				new List<ServiceLevel> { new ServiceLevel { OldName = "Rush", ServiceLevelId = 4 } },
				new List<Zone> { new Zone { Name = "A1", ZoneId = 1 }, new Zone { Name = "B1", ZoneId = 2 } },
				new List<RateMatrixItem> { new RateMatrixItem { FromZoneId = 2, ToZoneId = 1, PackageTypeId = 3, ServiceLevelId = 4, Value = 20 } },
				new List<Charge> { new Charge { ChargeId = "GST", IsTax = true }, new Charge { ChargeId = "Wait" } },
				new List<Charge>());

			Assert.Equal(20m, Priced.Packages[0].Value);
			Assert.Equal(20m, Priced.TotalFixedAmount);
			Assert.Equal(1.25m, Priced.TotalTaxAmount);
			Assert.Equal(21.25m, Priced.TotalAmount);
		}
	}
}

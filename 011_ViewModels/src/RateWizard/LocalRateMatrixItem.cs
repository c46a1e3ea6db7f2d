/*
 * Plain data row for one local rate matrix entry: a decimal value plus name, zones, service level,
 * package type, vehicle type and formula, each string defaulting to empty.
 */
using System;

namespace ViewModels.RateWizard
{
	public class LocalRateMatrixItem
	{
		public Decimal Value { get; set; }

		public String Name { get; set; } = "";

		public String FromZone { get; set; } = "";

		public String ToZone { get; set; } = "";

		public String ServiceLevel { get; set; } = "";

		public String PackageType { get; set; } = "";

		public String VehicleType { get; set; } = "";

		public String Formula { get; set; } = "";


		public LocalRateMatrixItem()
		{

		}
	}
}

using System;
using Utils;
using Xunit;

namespace Reports.Tests
{
	public class InvoicingPeriodTests
	{
		/// <summary>
		/// Invoicing searches the posted shipments between the From day's StartOfDay and the To day's EndOfDay,
		/// as its date pickers set them: a shipment called in the first or the last minute of the chosen days
		/// is invoiced, one called at midnight after the To day is left for the next period.
		/// </summary>
		[Fact]
		public void InvoicePeriodTakesTheWholeOfItsFirstAndLastDays()
		{
			var Day = new DateTime(2026, 12, 1);
			DateTimeOffset From = new DateTimeOffset(Day.AddHours(15)).StartOfDay(), To = new DateTimeOffset(Day.AddDays(2).AddHours(9)).EndOfDay();
			bool InPeriod(DateTime called) => new DateTimeOffset(called) >= From && new DateTimeOffset(called) <= To;

			Assert.True(InPeriod(Day));
			Assert.True(InPeriod(Day.AddDays(3).AddSeconds(-1)));
			Assert.False(InPeriod(Day.AddSeconds(-1)));
			Assert.False(InPeriod(Day.AddDays(3)));
		}
	}
}

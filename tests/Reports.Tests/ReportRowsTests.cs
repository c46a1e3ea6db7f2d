using System;
using System.Collections.Generic;
using System.Linq;
using Protocol.Data;
using ViewModels.Reporting.DataSets;
using Xunit;

namespace Reports.Tests
{
	public class ReportRowsTests
	{
		/// <summary>
		/// A Lanrezo report row splits the pickup zone into operation and region, counts the planned pieces
		/// from the package items, and counts the days since the status only for picked up and verified
		/// shipments.
		/// </summary>
		[Fact]
		public void LanrezoRowTakesOperationRegionPiecesAndDaysFromTheShipment()
		{
			var Now = new DateTimeOffset(2024, 5, 10, 12, 0, 0, TimeSpan.Zero);
			var Trip = new Trip
			{
				TripId = " T1 ", PickupZone = "SYD-North", Status1 = STATUS.PICKED_UP, Pieces = 4,
				CallTime = Now.AddDays(-5), PickupTime = Now.AddDays(-3)
			};
			Trip.Packages.Add(new TripPackage { Items = new List<TripItem> { new TripItem { Original = 2 }, new TripItem { Original = 3 } } });

			var Row = new LanrezoShipmentReportDetail(Trip, Now);
			Assert.Equal(("T1", "SYD", "North", "PICKED UP"), (Row.ShipmentId, Row.Operation, Row.Region, Row.Status));
			Assert.Equal((5, 3), (Row.DaysOld, Row.DaysSinceStatus));
			Assert.Equal((5m, 4m, -1m), (Row.PlannedPieces, Row.ActualPieces, Row.Variance));

			Trip.Status1 = STATUS.DELETED;
			Assert.Equal(0, new LanrezoShipmentReportDetail(Trip, Now).DaysSinceStatus);
		}

		/// <summary>
		/// The tracking report lists only the steps a shipment has reached, in order, with who signed.
		/// </summary>
		[Fact]
		public void TrackingListsReachedStepsInOrder()
		{
			var Called = new DateTimeOffset(2024, 5, 10, 8, 0, 0, TimeSpan.Zero);
			var Trip = new Trip { TripId = "T2", Driver = "D1", CallTime = Called, PickupTime = Called.AddHours(1), POP = "Ann" };

			var Steps = new TrackingDetailsList(Trip);
			Assert.Equal(new[] { "Called", "Picked up" }, Steps.Select(S => S.Event));
			Assert.Equal(("Ann", "D1", Called.AddHours(1)), (Steps[1].Name, Steps[1].Driver, Steps[1].Time));
		}
	}
}

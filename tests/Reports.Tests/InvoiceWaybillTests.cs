using System;
using System.Collections.Generic;
using System.Linq;
using Protocol.Data;
using ViewModels.Invoicing;
using ViewModels.Reporting.DataSets;
using Xunit;

namespace Reports.Tests
{
	public class InvoiceWaybillTests
	{
		/// <summary>
		/// The invoice waybill has one row per shipment of the invoice, each with the invoice's number and account,
		/// the addresses joined, and no delivery time (MinValue) for a shipment not delivered.
		/// </summary>
		[Fact]
		public void InvoiceWaybillHasARowPerShipmentWithTheInvoiceNumber()
		{
			var Called = new DateTimeOffset(2024, 5, 10, 8, 0, 0, TimeSpan.Zero);
			var Settings = new InvoicingModel.InvoiceReportSettings
			{
				InvoiceNumber = 7, AccountId = "ACME",
				Trips = new List<Trip>
				{
					new Trip { TripId = "T1", CallTime = Called, DeliveryTime = Called.AddHours(2), PickupAddressAddressLine1 = "1 High St", PickupAddressCity = "Leeds", TotalAmount = 12.5m },
					new Trip { TripId = "T2", CallTime = Called }
				}
			};

			var Rows = new PhoenixInvoiceWaybillDetailsList(Settings);
			Assert.Equal(new[] { "T1", "T2" }, Rows.Select(r => r.TripId));
			Assert.All(Rows, r => Assert.Equal((7L, "ACME"), (r.InvoiceNumber, r.AccountId)));
			Assert.Equal(("1 High St, Leeds", Called.AddHours(2), 12.5m), (Rows[0].PickupAddress, Rows[0].DeliveryTime, Rows[0].TotalAmount));
			Assert.Equal(DateTimeOffset.MinValue, Rows[1].DeliveryTime);
		}
	}
}

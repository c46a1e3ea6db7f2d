using Protocol.Data;
using ViewModels.Customers.Accounts;
using Xunit;

namespace Customers.Tests
{
	public class DefaultChargesTests
	{
		/// <summary>
		/// An account's default charge is saved as a plain Charge whose SortIndex carries the two ticks of
		/// the Default Charges tab (-3 both, -2 override, -1 charge), and the ticks come back when the
		/// saved charges are loaded into the tab again.
		/// </summary>
		[Fact]
		public void SavedDefaultChargeKeepsItsTicks()
		{
			var Both = new DisplayCharge(new Charge { ChargeId = "FUEL", SortIndex = 4 }) { IsChargeApplied = true, IsOverrideApplied = true };
			var Saved = Both.GetAsCharge();
			Assert.Equal(-3, Saved.SortIndex);

			var Loaded = new DisplayCharge(Saved);
			Assert.True(Loaded.IsChargeApplied && Loaded.IsOverrideApplied);

			var OverrideOnly = new DisplayCharge(new Charge { ChargeId = "FUEL", SortIndex = -2 });
			Assert.True(OverrideOnly.IsOverrideApplied);
			Assert.False(OverrideOnly.IsChargeApplied);

			// A charge that was never a default keeps its place in the list and has no ticks.
			var Plain = new DisplayCharge(new Charge { ChargeId = "TAX", SortIndex = 7 });
			Assert.False(Plain.IsChargeApplied || Plain.IsOverrideApplied);
			Assert.Equal(7, Plain.GetAsCharge().SortIndex);
		}

		/// <summary>
		/// A default charge whose ticks are cleared is saved without them, so it does not come back as a
		/// default when the saved charges are loaded into the tab again.
		/// </summary>
		[Fact]
		public void ClearedDefaultChargeIsSavedWithoutTicks()
		{
			var Dc = new DisplayCharge(new Charge { ChargeId = "FUEL", SortIndex = -3 });
			Dc.IsChargeApplied = false;
			Dc.IsOverrideApplied = false;

			var Loaded = new DisplayCharge(Dc.GetAsCharge());
			Assert.False(Loaded.IsChargeApplied || Loaded.IsOverrideApplied);
		}
	}
}

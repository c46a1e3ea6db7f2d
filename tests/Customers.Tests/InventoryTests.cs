using System.Linq;
using System.Threading.Tasks;
using AzureRemoteService;
using Protocol.Data._Customers.Lanvaria;
using Xunit;
using static ViewModels._Customers.Lanvaria.InventoryViewModel;

namespace Customers.Tests
{
	[Collection("Stand-in")]
	public class InventoryTests
	{
		/// <summary>
		/// Lanvaria Inventory / Uplift Products: a new row left untouched is blank (Save skips it), a
		/// typed row is not; the rows Save sends come back from the inventory as the same rows, and a
		/// deleted one no longer does.
		/// </summary>
		[Fact(Timeout = 30_000)]
		public async Task SavedRowsComeBackAndDeletedOnesDoNot()
		{
			var Blank = new DisplayInventory { State = DisplayInventory.STATE.NEW };
			var Box = new DisplayInventory { State = DisplayInventory.STATE.NEW, InventoryCode = "BOX", Barcode = "9300001", Description = "Box", PackageQuantity = 4 };
			var Bag = new DisplayInventory { State = DisplayInventory.STATE.NEW, InventoryCode = "BAG", Barcode = "9300002", Description = "Bag", PackageQuantity = 1 };
			Assert.True(Blank.IsBlank);
			Assert.False(Box.IsBlank);

			var Items = new LanvariaInventoryList { Box, Bag };
			Box.State = Bag.State = DisplayInventory.STATE.NONE;
			await Azure.Client.RequestLANVARIA_AddUpdateInventory(Items);
			await Azure.Client.RequestLANVARIA_DeleteInventory(new LanvariaInventoryList { Bag });

			var Loaded = (await Azure.Client.RequestLANVARIA_GetInventory()).Select(i => new DisplayInventory(i)).ToList();
			DisplayInventory Row = Assert.Single(Loaded);
			Assert.Equal(("BOX", "9300001", "Box", 4, DisplayInventory.STATE.NONE), (Row.InventoryCode, Row.Barcode, Row.Description, Row.PackageQuantity, Row.State));
		}
	}
}

using Protocol.Data._Customers.Lanvaria;

namespace ViewModels.Trips.TripEntry
{
    /// <summary>
    /// An inventory item placed in a package row: which item, how many, and the item code it was
    /// entered under (stored back as the trip item's ItemCode).
    /// </summary>
    public class ExtendedInventory
    {
        public ExtendedInventory(string description, int quantity, string itemCode, LanvariaInventory inventory)
        {
            Description = description;
            Quantity = quantity;
            ServiceLevel = itemCode;
            Inventory = inventory;
        }

        public LanvariaInventory Inventory { get; set; }

        public string Description { get; set; }

        public int Quantity { get; set; }

        public string ServiceLevel { get; set; }

        public bool IsSelected { get; set; }
    }
}

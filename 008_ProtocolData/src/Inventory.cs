/*
 * Describes stock items and lists of them for JSON exchange. The JSON holds only the one-letter
 * keys I, B, D and Q, which the [JsonIgnore] long-named properties read and write.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Protocol.Data
{
    /// <summary>
    /// A stock item: its code, barcode, description and how many make up one package.
    /// </summary>
    public class Inventory
    {
        [JsonIgnore]
        public string InventoryCode { get => I; set => I = value; }
        public string I { get; set; } = "";
        [JsonIgnore]
        public string Barcode { get => B; set => B = value; }
        public string B { get; set; } = "";
        [JsonIgnore]
        public string Description { get => D; set => D = value; }
        public string D { get; set; } = "";
        [JsonIgnore]
        public int PackageQuantity { get => Q; set => Q = value; }
        public int Q { get; set; }

        public Inventory() { }

        /// <summary>
        /// Copies all four values from i, so later changes to the copy's fields leave i unchanged,
        /// since they are strings and an int. Passing a null i throws NullReferenceException at the
        /// first read.
        /// </summary>
        public Inventory(Inventory i)
        {
            InventoryCode = i.InventoryCode;
            Barcode = i.Barcode;
            Description = i.Description;
            PackageQuantity = i.PackageQuantity;
        }
    }

    public class InventoryList : List<Inventory>
    {
    }

    public class InventoryBarcode
    {
    }
}

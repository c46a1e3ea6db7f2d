using System.Collections.Generic;
using Newtonsoft.Json;

namespace Protocol.Data._Customers.Lanvaria
{
    /// <summary>
    /// A list of Inventoried Mail items.
    /// </summary>
    public class LanvariaInventory : Inventory
    {
        /// <summary>
        /// Constructor to create an empty data.
        /// </summary>
        public LanvariaInventory() { }

        /// <summary>
        /// Constructor to initialize the data.
        /// </summary>
        /// <param name="inv">Initializing Base-class data.</param>
        public LanvariaInventory( Inventory inv ) : base( inv ) { }
    }


    /// <summary>
    /// A list of Inventoried Mail items.
    /// </summary>
    public class LanvariaInventoryList : List<LanvariaInventory>
    {
    }
}

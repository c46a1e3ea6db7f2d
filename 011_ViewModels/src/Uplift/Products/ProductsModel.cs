/*
 * Keeps the full product list in AllProducts and shows a filtered copy of it in Products. The
 * server is read once, in the background, at start-up. Choosing a product copies it into the
 * editor fields, and saving or deleting edits AllProducts first. Save then re-sorts the list and
 * refilters Products at once. Only after that does it send the change in the background and
 * refresh the shared inventory. The screen therefore shows the change before the server has taken
 * it, and a failed request is only logged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using AzureRemoteService;
using Protocol.Data._Customers.Lanvaria;
using Utils;
using ViewModels.GlobalData;
using XamlViewModel.Wpf;

using Windows = Utils.Windows;

namespace ViewModels.Uplift.Products
{
    /// <summary>
    /// The products (LanvariaInventory) list and its editor. A product is matched by barcode: saving
    /// a barcode that is already listed updates that product, any other barcode adds one.
    /// </summary>
    public class ProductsModel : ViewModelBase
    {
        /// <summary>
        /// Every product loaded from the server; Products is the filtered view of it.
        /// </summary>
        private List<LanvariaInventory> AllProducts = new List<LanvariaInventory>();

        /// <summary>
        /// Products is never edited item by item; WhenAdhocFilterChanges replaces the whole
        /// collection each time.
        /// </summary>
        public ObservableCollection<LanvariaInventory> Products
        {
            get => Get(() => Products, new ObservableCollection<LanvariaInventory>());
            set => Set(() => Products, value);
        }

        public string AdhocFilter
        {
            get => Get(() => AdhocFilter, "");
            set => Set(() => AdhocFilter, value);
        }

        public string PackageName
        {
            get => Get(() => PackageName, "");
            set => Set(() => PackageName, value);
        }

        public string Barcode
        {
            get => Get(() => Barcode, "");
            set => Set(() => Barcode, value);
        }

        /// <summary>
        /// Kept as text and parsed only on save, so a value that is not a number never reaches the
        /// product.
        /// </summary>
        public string PackageQuantity
        {
            get => Get(() => PackageQuantity, "1");
            set => Set(() => PackageQuantity, value);
        }

        public LanvariaInventory SelectedInventory
        {
            get => Get(() => SelectedInventory, (LanvariaInventory)null);
            set => Set(() => SelectedInventory, value);
        }

        public List<LanvariaInventory> SelectedInventoryItems
        {
            get => Get(() => SelectedInventoryItems, new List<LanvariaInventory>());
            set => Set(() => SelectedInventoryItems, value);
        }

        protected override void OnInitialised()
        {
            base.OnInitialised();

            // Task.Run lets initialisation finish without waiting for the server; in the designer
            // no request is made.
            if (!IsInDesignMode)
                Task.Run(LoadProducts);
        }

        private async Task LoadProducts()
        {
            try
            {
                LanvariaInventoryList Inv = await Azure.Client.RequestLANVARIA_GetInventory();
                // A null reply leaves the current list and view as they were.
                if (Inv != null)
                {
                    AllProducts = Inv.OrderBy(I => I.Description).ToList();
                    // LoadProducts runs on a pool thread, so the filter, which replaces the
                    // Products collection, is run through the Dispatcher.
                    Dispatcher.Invoke(WhenAdhocFilterChanges);
                }
            }
            catch (Exception Exception)
            {
                // On failure the list stays as it was, empty at start-up, and the error is only
                // logged.
                Windows.Logging.WriteLogLine(Exception);
            }
        }

        /// <summary>
        /// The view passes the filter already trimmed and lower-cased.
        /// </summary>
        [DependsUpon(nameof(AdhocFilter))]
        public void WhenAdhocFilterChanges()
        {
            // Missing descriptions and barcodes count as empty text, and both are lower-cased
            // before matching. For example, the filter "ab" matches the description "Cabinet"
            // because "cabinet" contains it.
            string Filter = AdhocFilter;
            Products = new ObservableCollection<LanvariaInventory>(Filter.IsNullOrWhiteSpace()
                ? AllProducts
                : AllProducts.Where(P => (P.Description ?? "").ToLower().Contains(Filter) || (P.Barcode ?? "").ToLower().Contains(Filter)));
        }

        public void Execute_LoadProduct()
        {
            LanvariaInventory P = SelectedInventory;
            // With nothing selected the editor fields are left unchanged.
            if (P != null)
            {
                PackageName = P.Description;
                Barcode = P.Barcode;
                PackageQuantity = P.PackageQuantity.ToString();
            }
        }

        public void Execute_Clear()
        {
            // Restores the same values as the property defaults, so the editor starts a fresh
            // product.
            SelectedInventory = null;
            PackageName = "";
            Barcode = "";
            PackageQuantity = "1";
        }

        public void Execute_AddUpdate()
        {
            // Only the typed barcode is trimmed; stored barcodes are compared exactly. For
            // example, " A1 " finds a product with barcode "A1" but not one with "a1".
            string Code = Barcode.Trim();
            if (Code.IsNullOrWhiteSpace() || PackageName.IsNullOrWhiteSpace())
                return;

            // A new product takes the barcode as its inventory code too.
            LanvariaInventory Product = AllProducts.FirstOrDefault(P => P.Barcode == Code)
                                        ?? new LanvariaInventory { InventoryCode = Code, Barcode = Code };
            Product.Description = PackageName.Trim();
            // If the text does not parse, for example "2x", an existing product keeps its quantity
            // and a new one keeps its type's default.
            if (int.TryParse(PackageQuantity, out int Quantity))
                Product.PackageQuantity = Quantity;

            // A product found by barcode is already in the list, so only a new one is added.
            if (!AllProducts.Contains(Product))
                AllProducts.Add(Product);

            Save(Azure.Client.RequestLANVARIA_AddUpdateInventory, Product);
            // Clearing happens right after the request is queued, without waiting for the server.
            Execute_Clear();
        }

        public void Execute_Delete()
        {
            LanvariaInventoryList Items = new LanvariaInventoryList();
            Items.AddRange(SelectedInventoryItems);
            // With nothing selected, nothing is removed and no request is sent.
            if (Items.Count > 0)
            {
                // Uses the copied list's Contains as the match, so every selected product is
                // removed from the local list before the request goes out.
                AllProducts.RemoveAll(Items.Contains);
                Save(Azure.Client.RequestLANVARIA_DeleteInventory, Items.ToArray());
            }
        }

        /// <summary>
        /// Shows the changed list at once, then sends the request and refreshes the inventory that the
        /// shipment screens read.
        /// </summary>
        private void Save(Func<LanvariaInventoryList, Task> request, params LanvariaInventory[] items)
        {
            // Re-sorting here keeps the order right after a description has changed.
            AllProducts = AllProducts.OrderBy(I => I.Description).ToList();
            WhenAdhocFilterChanges();

            LanvariaInventoryList List = new LanvariaInventoryList();
            List.AddRange(items);
            // The caller does not wait. If the request fails, the local list keeps the change and
            // the error is only logged.
            Task.Run(async () =>
            {
                try
                {
                    await request(List);
                    // The shared inventory is reloaded only after the request has succeeded.
                    await GlobalDataModel.GetInstance().GetInventory();
                }
                catch (Exception Exception)
                {
                    Windows.Logging.WriteLogLine(Exception);
                }
            });
        }
    }
}

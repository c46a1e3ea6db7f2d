/*
 * Acts as the code-behind for a WPF products page, passing button, list and text box events on to
 * a ProductsModel taken from DataContext. Each handler casts DataContext and does nothing when it
 * is not a ProductsModel. Rows selected in lvProducts are copied into the model before
 * Execute_Delete or Execute_LoadProduct runs. Text box handlers push trimmed text into model
 * properties on every change. Two menu handlers swap which of menuMain and toolbar is visible.
 */
using Protocol.Data;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

namespace ViewModels.Uplift.Products
{
    /// <summary>
    /// Interaction logic for Products.xaml
    /// </summary>
    public partial class Products : System.Windows.Controls.Page
    {
        public Products()
        {
            InitializeComponent();
        }

        #region button and menu events

        private void BtnAddUpdate_Click(object sender, RoutedEventArgs e)
        {
            ProductsModel model = DataContext as ProductsModel;
            if (model != null)
            {
                model.Execute_AddUpdate();
            }
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Delete needs at least one selected row; with none, the model is never touched.
            if (lvProducts.SelectedItems != null && lvProducts.SelectedItems.Count > 0)
            {
                ProductsModel model = DataContext as ProductsModel;
                if (model != null)
                {
                    // A fresh list is built on each click, so earlier selections never carry over
                    // into the model.
                    List<Protocol.Data._Customers.Lanvaria.LanvariaInventory> inventoryItems = new List<Protocol.Data._Customers.Lanvaria.LanvariaInventory>();
                    // The cast in the foreach throws if the list ever holds anything other than
                    // LanvariaInventory rows.
                    foreach (Protocol.Data._Customers.Lanvaria.LanvariaInventory item in lvProducts.SelectedItems)
                    {
                        inventoryItems.Add(item);
                    }

                    // The selection is handed to the model first and the delete command runs after
                    // it.
                    model.SelectedInventoryItems = inventoryItems;
                    model.Execute_Delete();
                }
            }
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Edit reuses the double-click path; passing null sender and args is harmless because
            // that handler reads neither.
            if (lvProducts.SelectedItem != null)
                LvProducts_MouseDoubleClick(null, null);
        }

        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as ProductsModel)?.Execute_Clear();
        }

        /// <summary>
        /// Double-clicking the toolbar shows the full menu in its place; MenuItem_Click does the
        /// reverse.
        /// </summary>
        private void Toolbar_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            menuMain.Visibility = System.Windows.Visibility.Visible;
            toolbar.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            menuMain.Visibility = System.Windows.Visibility.Collapsed;
            toolbar.Visibility = System.Windows.Visibility.Visible;
        }

        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            // Reuses the toolbar handler so this menu item also switches to the menu view.
            Toolbar_MouseDoubleClick(null, null);
        }

        #endregion

        #region list view events

        private void LvProducts_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // With no row selected, the cast of a null SelectedItem gives null, so
            // SelectedInventory becomes null before Execute_LoadProduct runs.
            ProductsModel model = DataContext as ProductsModel;
            if (model != null)
            {
                // use the list view item for the selected record
                model.SelectedInventory = (Protocol.Data._Customers.Lanvaria.LanvariaInventory)lvProducts.SelectedItem;

                // load the details for the selected record
                model.Execute_LoadProduct();
            }
        }

        #endregion

        #region text box events

        private void TbFilterProducts_TextChanged(object sender, TextChangedEventArgs e)
        {
            ProductsModel model = DataContext as ProductsModel;
            if (model != null)
            {
                // The filter is trimmed and lowercased, so typing "  Apple " sets AdhocFilter to
                // "apple".
                model.AdhocFilter = tbFilterProducts.Text.Trim().ToLower();
            }
        }

        private void TbProductsPackageName_TextChanged(object sender, TextChangedEventArgs e)
        {
            ProductsModel model = DataContext as ProductsModel;
            if (model != null)
            {
                // Only trimmed here; letter case is kept, unlike the filter text.
                model.PackageName = tbProductsPackageName.Text.Trim();
            }

        }

        private void TbProductsBarcode_TextChanged(object sender, TextChangedEventArgs e)
        {
            ProductsModel model = DataContext as ProductsModel;
            if (model != null)
            {
                model.Barcode = tbProductsBarcode.Text.Trim();
            }
        }

        private void IntegerTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only the last character of the composed input is tested, so "7" passes and "x" is
            // cancelled.
            if (!char.IsDigit(e.Text, e.Text.Length - 1))
            {
                e.Handled = true; // cancel the input
            }
        }

        #endregion
    }
}

/*
 * Shows the logged-in store's items in a grid. The cost column is shown only to managers and
 * above, and the page offers printing, Excel export and in-row quantity editing. Print and export
 * each run the same database query: the store's items, narrowed by the view model's category and
 * the keyword box, newest ItemId first. Each item then gets its tax names, category and supplier
 * names and a stock status filled in. Printing copies the grid layout with all rows and adds a
 * stock column, and export writes fixed columns to an xlsx file. A quantity edit updates both the
 * bound item and its database row.
 */
using SymeVik.ViewModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Printing;
using System.Drawing.Printing;
using SymeVik.Helper;
using SymeVik.Model;
using ServiceStack.OrmLite;
using Microsoft.Win32;
using SymeVik.Languages;
using LiteDB;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for InventoryList.xaml
    /// </summary>
    public partial class InventoryList : Page
    {
        InventoryListViewModel _vm;
        public InventoryList()
        {
            InitializeComponent();

            _vm = DataContext as InventoryListViewModel;
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
        }

        private void DataGrid_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void btnAddSale_Click(object sender, RoutedEventArgs e)
        {
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var dg = sender as DataGrid;
            if (dg != null)
            {
                dg.UpdateLayout();
                App.DoEvents();
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
			// The column is found by comparing header text with the localized CostPrice string, so
			// the XAML header must come from that same resource.
			var costCol = reportDataGrid.Columns.FirstOrDefault(x => x.Header.ToString() == Languages.Language.CostPrice.ToString());
			// The check relies on the enum's order: Manager and any higher role see the column,
			// and lower roles have it collapsed.
			costCol.Visibility = App.loginInfo.RoleType >= RoleType.Manager ? Visibility.Visible : Visibility.Collapsed;
			// Items are loaded after the column visibility is set, using the view model's current
			// keywords and page.
			_vm.LoadItems(0, _vm.Keywords, _vm.Page);
        }

        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            var wp = new WpfPrinting();
            List<Item> items;
            // This query has no paging, so the printout holds every matching item, not only the
            // page shown in the grid.
            using (var db = App.dbFactory.Open())
            {
                var query = db.From<Item>()
                    .Where(v => v.StoreId == App.loginInfo.StoreId);

                // A category id of zero or less applies no category filter.
                if (_vm.CategoryId > 0)
                {
                    query.And(v => v.CategoryId == _vm.CategoryId);
                }

                // A keyword matches a name containing it or a code equal to the whole text. For
                // example, "Shirt" finds "Blue Shirt", but a code must match exactly.
                if (!string.IsNullOrWhiteSpace(keywordsTextBox.Text))
                    query.And(v => v.Name.Contains(keywordsTextBox.Text) || v.Code == keywordsTextBox.Text );

                var total = db.Count(query);
                query = query.OrderByDescending(m => m.ItemId);
                // LoadSelect also loads referenced child data, which supplies the item.Taxes
                // collection used below.
                items = db.LoadSelect(query);

                // Categories and suppliers are each read once and matched in memory, not queried
                // per item.
                var categories = db.Select<Category>(c => c.StoreId == App.loginInfo.StoreId);
                var suppliers = db.Select<Contacts>(c => c.ContactsType == ContactsType.Supplier);

                foreach (var item in items)
                {
                    // Tax names are joined in order, so taxes named A and B give "A, B". Items
                    // without taxes keep their existing Tax value.
                    if (item.Taxes.Any())
                        item.Tax = string.Join(", ", item.Taxes.Select(t => t.Name));

                    item.Category = categories.FirstOrDefault(c => c.CategoryId == item.CategoryId)?.Name;
                    // An id with no match leaves Category or Supplier null through the ?.
                    // operator.
                    item.Supplier = suppliers.FirstOrDefault(c => c.ContactsId == item.SupplierId)?.FirstName;

                    // Only items with the alert on and a quantity below the threshold are flagged.
                    // With LowStock 5, quantity 3 is Low, 0 or -2 is Out, and 5 is Enough. With
                    // the alert off, an item is always Enough.
                    if (item.LowStockAlert && item.Quantity < item.LowStock)
                    {
                        item.StockStatus = item.Quantity <= 0.00 ? StockStatus.Out : StockStatus.Low;
                    }
                    else
                    {
                        item.StockStatus = StockStatus.Enough;
                    }

                }
            }

            // Builds a separate grid from reportDataGrid's layout, filled with all the loaded
            // items.
            var dataGrid= wp.GetDataGridWithOutPagination(reportDataGrid, items);
            // Index 4 makes the stock quantity the fifth column of the printed grid.
            dataGrid.Columns.Insert(4, new DataGridTextColumn
            {
                Binding = new Binding("Quantity"),
                Header = Languages.Language.StockQty,
                MinWidth = 120
            });

            // The header and footer templates come from the page resources; FindResource throws if
            // either one is missing.
            wp.PrintDataGrid(
                dataGrid,
                new ReportTemplate
                {
                    Date = DateTime.Now,
                },
                (DataTemplate)FindResource("headerDataTemplate"),
                (DataTemplate)FindResource("footerDataTemplate"),
                2,
                "PrintDataGridStyle",
                DataGridPrintStyleType.SystemStyle,
                DataGridPrintWidthType.Auto,true
                );
        }

        private void ExportExcelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling the dialog returns before any database work is done.
            var dialog = new SaveFileDialog
            {
                Filter = "XLSX files|*.xlsx",
            };

            if (dialog.ShowDialog() != true) return;

            try
            {
                // Uses the same query and enrichment as printing, so the exported rows match the
                // printed ones.
                List<Item> items;
                using (var db = App.dbFactory.Open())
                {
                    var query = db.From<Item>()
                        .Where(v => v.StoreId == App.loginInfo.StoreId);

                    if (_vm.CategoryId > 0)
                    {
                        query.And(v => v.CategoryId == _vm.CategoryId);
                    }

                    if (!string.IsNullOrWhiteSpace(keywordsTextBox.Text))
                        query.And(v => v.Name.Contains(keywordsTextBox.Text) || v.Code == keywordsTextBox.Text);

                    var total = db.Count(query);
                    query = query.OrderByDescending(m => m.ItemId);
                    items = db.LoadSelect(query);

                    var categories = db.Select<Category>(c => c.StoreId == App.loginInfo.StoreId);
                    var suppliers = db.Select<Contacts>(c => c.ContactsType == ContactsType.Supplier);

                    foreach (var item in items)
                    {
                        if (item.Taxes.Any())
                            item.Tax = string.Join(", ", item.Taxes.Select(t => t.Name));

                        item.Category = categories.FirstOrDefault(c => c.CategoryId == item.CategoryId)?.Name;
                        item.Supplier = suppliers.FirstOrDefault(c => c.ContactsId == item.SupplierId)?.FirstName;

                        if (item.LowStockAlert && item.Quantity < item.LowStock)
                        {
                            item.StockStatus = item.Quantity <= 0.00 ? StockStatus.Out : StockStatus.Low;
                        }
                        else
                        {
                            item.StockStatus = StockStatus.Enough;
                        }

                    }
                }

                // Properties, headers and widths are parallel lists matched by index. For example,
                // the sixth entry pairs Quantity with "Stock Qty" and width 15, so all three lists
                // must change together.
                var properties = new List<string>
                {
                    "Code",
                    "Name",
                    "Category",
                    "Tax",
                    "Supplier",
                    "Quantity",
                    "Size",
                    "Color",
                    "CostPrice",
                    "SalePrice",
                };

                var headers = new List<string>
                {
                    "Code",
                    "Item Name",
                    "Category",
                    "Tax",
                    "Supplier",
                    "Stock Qty",
                    "Size",
                    "Color",
                    "Cost Price",
                    "Sale Price",
                    
                };

                var width = new List<UInt32>
                {
                    20,
                    40,
                    25,
                    25,
                    25,
                    15,
                    15,
                    15,
                    15,
                    15,
                };

                // Any error, including a failed file write, is caught below, and the success toast
                // appears only after the export returns.
                DatasToExcelHelper.ExportDatasToExcelAsFile(items, properties, headers, width, dialog.FileName);  

                App.ToastMessage(Languages.Language.FileSavedSuccessfully, MessageType.Success);
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }
        }

        private void NumberInput_Click(object sender, RoutedEventArgs e)
        {
            // The item of the clicked button's row; the grid's selected row may be another one.
            var data = (sender as FrameworkElement)?.DataContext as Item;

            // Without an item there is nothing to edit, so the click does nothing.
            if (data == null) return;

            // The button is used only to show the new value; the cast gives null if the sender is
            // not a Button.
            var button = sender as Button;

            try
            {
            // The number pad opens with the item's current quantity.
            var keyboard = new NumberInputWindow(data.Quantity);
            if (keyboard.ShowDialog() == true)
            {
                var number = keyboard.Number;

                // Changes the in-memory item first. UpdateOnly then writes only the Quantity
                // column of the row with this ItemId and leaves the other columns as they are.
                data.Quantity = number;

                using (var db = App.dbFactory.Open())
                {
                    db.UpdateOnly(new Item { Quantity = number }, p => p.Quantity, p => p.ItemId == data.ItemId);
                }

                if (button != null)
                    button.Content = number;
            }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }
        }
    }
}

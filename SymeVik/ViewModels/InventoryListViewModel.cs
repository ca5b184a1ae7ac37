/*
 * Backs the inventory grid for the logged-in store. The constructor decides whether the user is a
 * manager and caches the store's categories and all supplier contacts, which LoadItems uses to
 * fill display names on each row without extra queries. Every listing command goes through
 * LoadItems, which builds one OrmLite filter, counts the matching rows for the page total, fetches
 * one page newest first and derives each row's stock status. Search passes no status, so the
 * default Enough applies and no stock filter is added.
 */
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using SymeVik.Views;
using Prism.Commands;
using Prism.Mvvm;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using System.Data;

namespace SymeVik.ViewModels
{
    /// <summary>
    /// Lists one store's stock 30 items per page. Filters are passed to LoadItems on every call,
    /// so Search, Low and Out always restart at page 1; paging keeps the last stock status.
    /// </summary>
    public class InventoryListViewModel : BindableBase
    {
        public ObservableCollection<Item> Items { get; set; }
        public List<Category> Categories { get; set; }
        public int CategoryId { get; set; }
        public List<Contacts> Suppliers { get; set; }
        public string Keywords { get; set; }
        public bool IsManager { get;set; }

        /// <summary>
        /// Each LoadItems call sets this value, and it bounds NextPageCommand.
        /// </summary>
        private int _totalPages;
        private StockStatus _stockStatus;

        /// <summary>
        /// Computed on read as, e.g., "2 / 5"; the view refreshes it only through the notification
        /// raised at the end of LoadItems.
        /// </summary>
        public string CurrentPage => $"{Page} / {_totalPages}";

        public Item SelectedItem { get; set; }

        public int Page { get; set; } = 1;

        public InventoryListViewModel()
        {
            try
            {
                // Compares enum values numerically, so any role at or above Manager counts;
                // IsManager must be set before LoadItems copies it into each row's AllowEdit.
                this.IsManager = (int)App.loginInfo.RoleType >= (int)RoleType.Manager;
                using (IDbConnection db = App.dbFactory.Open())
                {
                    Categories = db.Select<Category>(c => c.StoreId == App.loginInfo.StoreId);
                    // Suppliers are filtered only by contact type, not by store.
                    Suppliers = db.Select<Contacts>(c => c.ContactsType == ContactsType.Supplier);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(this.GetType(), ex.Message);
                Categories = new List<Category>();
                Suppliers = new List<Contacts>();
            }
        }

        private DelegateCommand<object> _SearchCommand;
        public DelegateCommand<object> SearchCommand =>
            _SearchCommand ?? (_SearchCommand = new DelegateCommand<object>((x) =>
            {
                Page = 1;
                LoadItems(CategoryId, Keywords, Page);
            }));

        private DelegateCommand<object> _NextPageCommand;
        public DelegateCommand<object> NextPageCommand =>
            _NextPageCommand ?? (_NextPageCommand = new DelegateCommand<object>((x) =>
            {
                // Also stops paging when no rows matched, since _totalPages is then 0.
                if (Page >= _totalPages)
                {
                    return;
                }
                Page++;
                LoadItems(CategoryId, Keywords, Page, _stockStatus);
            }));

        private DelegateCommand<object> _PrevPageCommand;
        public DelegateCommand<object> PrevPageCommand =>
            _PrevPageCommand ?? (_PrevPageCommand = new DelegateCommand<object>((x) =>
            {
                if (Page <= 1)
                {
                    return;
                }
                Page--;
                LoadItems(CategoryId, Keywords, Page, _stockStatus);
            }));

        private DelegateCommand<object> _EditCommand;
        public DelegateCommand<object> EditCommand =>
            _EditCommand ?? (_EditCommand = new DelegateCommand<object>((x) =>
            {
                Item item = (Item)x;
                if (item == null)
                {
                    return;
                }
                App.LoadPage(new ItemCreate(item.ItemId, false), Language.Item);
            }));

        private DelegateCommand<object> _LabelCommand;
        public DelegateCommand<object> LabelCommand =>
            _LabelCommand ?? (_LabelCommand = new DelegateCommand<object>((x) =>
            {
                Item item = (Item)x;
                if (item == null)
                {
                    return;
                }
                App.LoadPage(new ItemLabel(item.ItemId), Language.PrintLabel);
            }));

        private DelegateCommand<object> _DeleteCommand;
        public DelegateCommand<object> DeleteCommand =>
            _DeleteCommand ?? (_DeleteCommand = new DelegateCommand<object>(x =>
            {
                if (SelectedItem == null)
                {
                    return;
                }

                try
                {
                    using (IDbConnection db = App.dbFactory.Open())
                    {
                        // Deletes by SelectedItem, not by the command parameter, so a row must be
                        // selected first; SelectedItem is cleared afterwards.
                        db.Delete<Item>(v => v.ItemId == SelectedItem.ItemId);
                    }
                    Items.Remove(SelectedItem);
                    SelectedItem = null;
                }
                catch (Exception ex)
                {
                    App.ToastMessage(ex.Message, MessageType.Error);
                }
            }));

        private DelegateCommand<object> _LowStockCommand;
        public DelegateCommand<object> LowStockCommand =>
            _LowStockCommand ?? (_LowStockCommand = new DelegateCommand<object>(x =>
            {
                Page = 1;
                LoadItems(CategoryId, Keywords, Page, StockStatus.Low);
            }));

        private DelegateCommand<object> _OutStockCommand;
        public DelegateCommand<object> OutStockCommand =>
            _OutStockCommand ?? (_OutStockCommand = new DelegateCommand<object>(x =>
            {
                Page = 1;
                LoadItems(CategoryId, Keywords, Page, StockStatus.Out);
            }));

        internal void LoadItems(int categoryId, string keywords = "", int page = 1, StockStatus stockStatus = StockStatus.Enough)
        {
            // Stored before querying so the page commands can repeat the same status filter.
            _stockStatus = stockStatus;
            int pageSize = 30;
            // Page 3 skips 60 rows and shows rows 61 to 90 of the filtered set.
            int skip = (page - 1) * pageSize;

            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    // Define Sql Expression
                    var expLst = db.From<Item>()
                        .Where(v => v.StoreId == App.loginInfo.StoreId);

                    if (categoryId > 0)
                    {
                        expLst.And(v => v.CategoryId == categoryId);
                    }
                    if (!String.IsNullOrWhiteSpace(keywords))
                    {
                        // Keywords match anywhere in the name, or match the code exactly.
                        expLst.And(v => v.Name.Contains(keywords) || (v.Code == keywords));
                    }
                    if (stockStatus == StockStatus.Low)
                    {
                        // Low means alerts are on, quantity is under the threshold and still above
                        // zero. Out is the same with zero or less, so an item with alerts off
                        // never appears in either list.
                        expLst.And(v => v.LowStockAlert && v.Quantity < v.LowStock && v.Quantity > 0);
                    }
                    else if (stockStatus == StockStatus.Out)
                    {
                        expLst.And(v => v.LowStockAlert && v.Quantity < v.LowStock && v.Quantity <= 0);
                    }

                    //Count Paging
                    long total = db.Count(expLst);
                    // Counted before ordering and paging so the total covers every match. Example:
                    // 61 matches give 61 / 30 = 2.03, rounded up to 3 pages; no matches give 0
                    // pages.
                    _totalPages = (int)Math.Ceiling((decimal)total / pageSize);

                    // Newest items by ItemId come first, and LoadSelect also fills reference
                    // properties such as Taxes, which is used below.
                    expLst = expLst.OrderByDescending(m => m.ItemId).Skip(skip).Take(pageSize);
                    var items = db.LoadSelect(expLst);

                    foreach (var item in items)
                    {
                        if (item.Taxes.Any())
                        {
                            // Items with several taxes show their names joined by commas.
                            item.Tax = String.Join(", ", item.Taxes.Select(t => t.Name));
                        }
                        item.AllowEdit = IsManager;
                        item.Category = Categories.FirstOrDefault(c => c.CategoryId == item.CategoryId)?.Name;
                        // Names come from the lists cached in the constructor; an unknown id
                        // leaves the field null.
                        item.Supplier = Suppliers.FirstOrDefault(c => c.ContactsId == item.SupplierId)?.FirstName;

                        // Same rule as the filters above, so a row's status matches the list it
                        // was found in. Example: with LowStock 5, a quantity of 3 gives Low, 0
                        // gives Out and 5 gives Enough.
                        if (item.LowStockAlert && item.Quantity < item.LowStock)
                        {
                            item.StockStatus = item.Quantity <= 0 ? StockStatus.Out : StockStatus.Low;
                        }
                        else
                        {
                            item.StockStatus = StockStatus.Enough;
                        }
                    }

                    Items = new ObservableCollection<Item>(items);
                }
            }
            catch (Exception ex)
            {
                // On failure Items keeps its previous rows, but both notifications below still
                // fire.
                LogHelper.WriteLog(this.GetType(), ex);
            }

            RaisePropertyChanged("Items");
            RaisePropertyChanged("CurrentPage");
        }
    }
}

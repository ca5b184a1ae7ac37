/*
 * Lists a store's items thirty per page, filtered by keyword, category and supplier, and offers
 * edit, duplicate and delete actions on them. The constructor fills the category and supplier
 * lists once. Each list starts with an "All" entry whose id 0 means no filter. The search and
 * paging commands then reset or move Page and call LoadItems, which reruns the query, recomputes
 * the page count and replaces Items. The properties are plain auto-properties, so LoadItems raises
 * the change notices itself, and any caller that changes Items or Page relies on it to refresh the
 * view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using SymeVik.Views;
using Prism.Commands;
using Prism.Mvvm;
using ServiceStack.OrmLite;

namespace SymeVik.ViewModels
{
    public class ItemListViewModel : BindableBase
    {
        /// <summary>
        /// Replaced with a new collection by each LoadItems call; DeleteCommand removes from the
        /// current instance, so the view updates without a reload.
        /// </summary>
        public ObservableCollection<Item> Items { get; set; }
        public List<Category> Categories { get; set; }
        public List<Contacts> Suppliers { get; set; }

        public int Page { get; set; } = 1;

        /// <summary>
        /// Set by LoadItems from the filtered count and 0 until the first load, so CurrentPage
        /// reads "1 / 0" and NextPageCommand does nothing until then.
        /// </summary>
        private int _totalPages = 0;
        public string Keywords { get; set; }
        public int SupplierId { get; set; }
        public int CategoryId { get; set; }

        public string CurrentPage => $"{Page} / {_totalPages}";

        public ItemListViewModel()
        {
            try
            {
                using (IDbConnection conn = App.dbFactory.Open())
                {
                    Categories = conn.Select<Category>(c => c.StoreId == App.loginInfo.StoreId);
                    Suppliers = conn.Select<Contacts>(c => c.ContactsType == ContactsType.Supplier);
                }
            }
            catch (Exception ex)
            {
                // On a database failure both lists start empty, so the filter boxes still get
                // their "All" entry below.
                LogHelper.WriteLog(this.GetType(), ex.Message);
                Categories = new List<Category>();
                Suppliers = new List<Contacts>();
            }

            // Id 0 is the value LoadItems treats as no filter, since it only adds a category or
            // supplier condition for ids above 0.
            Categories.Insert(0, new Category { CategoryId = 0, Name = Language.All });
            Suppliers.Insert(0, new Contacts { ContactsId = 0, FirstName = Language.All });
        }

        private DelegateCommand<object> _KeywordsOnEnterCommand;
        /// <summary>
        /// OnEnter Command
        /// </summary>
        public DelegateCommand<object> KeywordsOnEnterCommand =>
            _KeywordsOnEnterCommand ?? (_KeywordsOnEnterCommand = new DelegateCommand<object>(x =>
            {
                // Pressing Enter does not move focus, and a TextBox Text binding by default
                // updates its source only on lost focus, so without this push Keywords would still
                // hold the old text when the search runs.
                if (x is TextBox txt)
                {
                    DependencyProperty prop = TextBox.TextProperty;
                    BindingExpression binding = BindingOperations.GetBindingExpression(txt, prop);
                    binding?.UpdateSource();
                }

                // Restarts at the first page, since the new filter may have fewer pages than the
                // current one.
                Page = 1;
                LoadItems(Keywords, CategoryId, SupplierId, 1);
            }));

        private DelegateCommand<object> _SearchCommand;
        /// <summary>
        /// Search Command
        /// </summary>
        public DelegateCommand<object> SearchCommand =>
            _SearchCommand ?? (_SearchCommand = new DelegateCommand<object>(x =>
            {
                Page = 1;
                LoadItems(Keywords, CategoryId, SupplierId, 1);
            }));

        private DelegateCommand<object> _NextPageCommand;
        /// <summary>
        /// Next page 
        /// </summary>
        public DelegateCommand<object> NextPageCommand =>
            _NextPageCommand ?? (_NextPageCommand = new DelegateCommand<object>(x =>
            {
                // With _totalPages at 0 (no matches, or no load yet) this also returns, so Page
                // never moves past the last page.
                if (Page >= _totalPages) return;

                Page++;
                LoadItems(Keywords, CategoryId, SupplierId, Page);
            }));

        private DelegateCommand<object> _PrevPageCommand;
        /// <summary>
        /// Previous page
        /// </summary>
        public DelegateCommand<object> PrevPageCommand =>
            _PrevPageCommand ?? (_PrevPageCommand = new DelegateCommand<object>(x =>
            {
                if (Page <= 1) return;

                Page--;
                LoadItems(Keywords, CategoryId, SupplierId, Page);
            }));

        private DelegateCommand<object> _EditCommand;
        /// <summary>
        /// Edit Item
        /// </summary>
        public DelegateCommand<object> EditCommand =>
            _EditCommand ?? (_EditCommand = new DelegateCommand<object>(x =>
            {
                // Ignores any parameter that is not an Item, including null.
                if (!(x is Item item)) return;

                App.LoadPage(new ItemCreate(item.ItemId), Language.Item);
            }));

        private DelegateCommand<object> _DuplicateCommand;
        /// <summary>
        /// Duplicate Item
        /// </summary>
        public DelegateCommand<object> DuplicateCommand =>
            _DuplicateCommand ?? (_DuplicateCommand = new DelegateCommand<object>(x =>
            {
                if (!(x is Item item)) return;

                // Opens the same page as EditCommand, but with true as the second argument.
                App.LoadPage(new ItemCreate(item.ItemId, true), Language.Item);
            }));

        private DelegateCommand<object> _DeleteCommand;
        /// <summary>
        /// Delete Item
        /// </summary>
        public DelegateCommand<object> DeleteCommand =>
            _DeleteCommand ?? (_DeleteCommand = new DelegateCommand<object>(x =>
            {
                try
                {
                    MessageWindow dialog = new MessageWindow(Language.AreYouSureToDeleteIt, Language.Question,
                                                Language.Yes, Language.No, MessageWindow.MessageIcon.Question);

                    dialog.ShowDialog();

                    // Only the Left result goes on to delete; any other result leaves the item in
                    // place.
                    if (dialog.WindowResultButton != MessageWindow.WindowResult.Left)
                        return;

                    // Get item
                    Item item = (Item)x;

                    // Delete item
                    using (IDbConnection conn = App.dbFactory.Open())
                    {
                        // Deletes by id. A parameter that is not an Item has already thrown at the
                        // cast above, and the catch turns that into an error toast.
                        conn.Delete<Item>(v => v.ItemId == item.ItemId);
                    }

                    // Remove from list
                    Items.Remove(item);
                }
                catch (Exception ex)
                {
                    App.ToastMessage(ex.Message, MessageType.Error);
                }
            }));

        /// <summary>
        /// Load items
        /// </summary>
        public void LoadItems(string keywords = "", int categoryId = 0, int supplierId = 0, int page = 1)
        {
            // Page size. For example, 61 matches give Math.Ceiling(61 / 30.0) = 3 pages, and page
            // 3 skips 60 rows and takes the last one.
            int recordPerPage = 30;
            int skip = (page - 1) * recordPerPage;

            try
            {
                using (IDbConnection conn = App.dbFactory.Open())
                {
                    // Every query is scoped to the logged-in store, and the optional conditions
                    // below are ANDed onto it.
                    SqlExpression<Item> q = conn.From<Item>().Where(v => v.StoreId == App.loginInfo.StoreId);

                    if (!string.IsNullOrWhiteSpace(keywords))
                    {
                        // A keyword matches an exact code or any part of the name.
                        q.And(v => v.Code == keywords || v.Name.Contains(keywords));
                    }

                    if (categoryId > 0)
                    {
                        q.And(v => v.CategoryId == categoryId);
                    }

                    if (supplierId > 0)
                    {
                        q.And(v => v.SupplierId == supplierId);
                    }

                    // Counted before Skip and Take are added, so the total covers all matching
                    // rows, not just this page.
                    long totalRecords = conn.Count(q);

                    // The double division keeps the remainder, so a partial last page counts; zero
                    // matches give 0 pages.
                    _totalPages = (int)Math.Ceiling(totalRecords / (double)recordPerPage);

                    // Ordering by id before paging keeps each page's rows consistent between
                    // calls.
                    q = q.OrderByDescending(m => m.ItemId)
                         .Skip(skip)
                         .Take(recordPerPage);

                    // LoadSelect also fills reference properties such as Taxes, which the loop
                    // below reads.
                    List<Item> items = conn.LoadSelect(q);

                    foreach(Item item in items)
                    {
                        if (item.Taxes.Any())
                        {
                            // Joins the tax names into one display string; for example, taxes
                            // named A and B give "A, B".
                            item.Tax = string.Join(", ", item.Taxes.Select(t => t.Name));
                        }

                        // Names come from the lists loaded in the constructor, and an id not found
                        // in them yields null.
                        item.Category = Categories.FirstOrDefault(c => c.CategoryId == item.CategoryId)?.Name;
                        item.Supplier = Suppliers.FirstOrDefault(c => c.ContactsId == item.SupplierId)?.FirstName;
                    }

                    Items = new ObservableCollection<Item>(items);
                }
            }
            catch (Exception ex)
            {
                // On failure Items keeps its previous contents and only the log records the error.
                LogHelper.WriteLog(GetType(), ex);
            }

            // Raised even after a failure, so the page label still shows the current Page and the
            // last page count.
            RaisePropertyChanged(nameof(Items));
            RaisePropertyChanged(nameof(CurrentPage));
        }
    }
}

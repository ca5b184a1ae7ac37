/*
 * Shows a store's items as thumbnails, thirty per page, filtered by category and name keyword, and
 * lets the user edit or delete the selected item. LoadItems only sets Items and the page count and
 * raises no notices. Each paging or search command therefore calls UpdateUI afterwards. The
 * constructor loads the categories, adds an "All" entry with id 0, then runs a first unfiltered
 * load, so the view has data when it first binds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using SymeVik.Views;
using Prism.Commands;
using Prism.Mvvm;
using ServiceStack.OrmLite;

namespace SymeVik.ViewModels
{
    public class ItemThumbViewModel : BindableBase
    {
        public ObservableCollection<Item> Items { get; set; }
        public List<Category> Categories { get; set; }
        /// <summary>
        /// Set from the view; DeleteCommand and EditSelectedCommand act on this rather than on
        /// their command parameter.
        /// </summary>
        public Item SelectedItem { get; set; }

        public int Page { get; set; } = 1;

        /// <summary>
        /// Zero until a load succeeds; after that it is the number of matches divided by 30,
        /// rounded up.
        /// </summary>
        private int _totalPages = 0;

        public int CategoryId { get; set; }
        public string Keywords { get; set; }

        public string CurrentPage => $"{Page} / {_totalPages}";

        public ItemThumbViewModel()
        {
            try
            {
                using (IDbConnection conn = App.dbFactory.Open())
                {
                    Categories = conn.Select<Category>(c => c.StoreId == App.loginInfo.StoreId);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(this.GetType(), ex.Message);
                // A failed load leaves only the "All" entry added below.
                Categories = new List<Category>();
            }

            Categories.Insert(0, new Category { CategoryId = 0, Name = Language.All });

            // Runs before any binding reads Items, so no change notice is needed here.
            LoadItems();
        }

        private DelegateCommand<object> _SearchCommand;
        /// <summary>
        /// Search Command
        /// </summary>
        public DelegateCommand<object> SearchCommand =>
            _SearchCommand ?? (_SearchCommand = new DelegateCommand<object>(x =>
            {
                Page = 1;
                LoadItems(CategoryId, Keywords, 1);
                // LoadItems raises nothing itself, so without this call the view would keep
                // showing the old page.
                UpdateUI();
            }));

        private DelegateCommand<object> _NextPageCommand;
        /// <summary>
        /// Next page 
        /// </summary>
        public DelegateCommand<object> NextPageCommand =>
            _NextPageCommand ?? (_NextPageCommand = new DelegateCommand<object>(x =>
            {
                // Also returns when _totalPages is 0, so with no matches Page stays at 1.
                if (Page >= _totalPages) return;

                Page++;
                LoadItems(CategoryId, Keywords, Page);
                UpdateUI();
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
                LoadItems(CategoryId, Keywords, Page);
                UpdateUI();
            }));

        private DelegateCommand<object> _DeleteCommand;
        /// <summary>
        /// Delete Item
        /// </summary>
        public DelegateCommand<object> DeleteCommand =>
            _DeleteCommand ?? (_DeleteCommand = new DelegateCommand<object>(x =>
            {
                // With nothing selected there is nothing to delete; this path shows no
                // confirmation dialog.
                if (SelectedItem == null) return;

                try
                {
                    // Delete item
                    using (IDbConnection conn = App.dbFactory.Open())
                    {
                        // Deletes by SelectedItem's id; the Remove call below then updates the
                        // ObservableCollection, which notifies the view without UpdateUI.
                        conn.Delete<Item>(v => v.ItemId == SelectedItem.ItemId);
                    }

                    // Remove from list
                    Items.Remove(SelectedItem);
                    // Cleared so that a repeated delete does nothing until a new item is selected.
                    SelectedItem = null;
                }
                catch (Exception ex)
                {
                    App.ToastMessage(ex.Message, MessageType.Error);
                }
            }));

        private DelegateCommand<object> _EditSelectedCommand;
        /// <summary>
        /// Edit Item
        /// </summary>
        public DelegateCommand<object> EditSelectedCommand =>
            _EditSelectedCommand ?? (_EditSelectedCommand = new DelegateCommand<object>(x =>
            {
                if (SelectedItem == null) return;

                App.LoadPage(new ItemCreate(SelectedItem.ItemId), Language.Setup);
            }));

        /// <summary>
        /// Load items
        /// </summary>
        internal void LoadItems(int categoryId = 0, string keywords = "", int page = 1)
        {
            int recordPerPage = 30;
            int skip = (page - 1) * recordPerPage;

            try
            {
                using (IDbConnection conn = App.dbFactory.Open())
                {
                    SqlExpression<Item> q = conn.From<Item>().Where(v => v.StoreId == App.loginInfo.StoreId);

                    if (categoryId > 0)
                    {
                        q.And(v => v.CategoryId == categoryId);
                    }

                    if (!string.IsNullOrWhiteSpace(keywords))
                    {
                        // Keywords match only names here, by substring.
                        q.And(v => v.Name.Contains(keywords));
                    }

                    long totalRecords = conn.Count(q);

                    // For example, 45 matches give Math.Ceiling(1.5) = 2 pages.
                    _totalPages = (int)Math.Ceiling(totalRecords / (double)recordPerPage);

                    q = q.OrderByDescending(m => m.ItemId)
                         .Skip(skip)
                         .Take(recordPerPage);

                    // Plain Select does not load reference properties, so no tax text is built
                    // here.
                    List<Item> items = conn.Select(q);

                    // The CategoryId > 0 guard skips the "All" placeholder, so an item with
                    // category 0 shows no category name rather than "All".
                    items.ForEach(i => i.Category = Categories.FirstOrDefault(s => s.CategoryId == i.CategoryId && s.CategoryId > 0)?.Name);

                    Items = new ObservableCollection<Item>(items);
                }
            }
            catch (Exception ex)
            {
                // On failure, Items and the page count keep their previous values.
                LogHelper.WriteLog(GetType(), ex);
            }
        }

        public void UpdateUI()
        {
            RaisePropertyChanged(nameof(Items));
            RaisePropertyChanged(nameof(CurrentPage));
        }
    }
}

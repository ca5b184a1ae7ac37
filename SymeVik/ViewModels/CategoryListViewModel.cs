/*
 * Shows one store's categories in Sort order and lets the user delete, reorder or open them for
 * editing. The constructor loads all stores, picks the first one and fills Items through
 * LoadCategory, which also reruns when the store or category type selection changes. Reordering
 * swaps Sort values between neighbours, saves both rows, then moves the item in the bound
 * collection so the grid matches the database.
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
using System.Data;
using System.Collections.ObjectModel;
using Store = SymeVik.Model.Store;

namespace SymeVik.ViewModels
{
    public class CategoryListViewModel : BindableBase
    {
        public ObservableCollection<Category> Items { get; set; }
        public List<Store> Stores { get; set; }
        public int StoreId { get; set; }
        public DictionaryType SelectedType { get; set; }

        public CategoryListViewModel()
        {
            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    Stores = db.Select<Store>();

                    if (Stores.Any())
                    {
                        // With no stores, StoreId stays 0 and LoadCategory runs with that value.
                        StoreId = Stores.FirstOrDefault().StoreId;
                    }

                    LoadCategory(StoreId);
                }
            }
            catch
            {
                Stores = new List<Store>();
            }
        }

        private DelegateCommand<object> _DeleteCommand;
        public DelegateCommand<object> DeleteCommand =>
            _DeleteCommand ?? (_DeleteCommand = new DelegateCommand<object>(x =>
            {
                try
                {
                    var mw = new MessageWindow(Language.AreYouSureToDeleteIt, Language.Question, Language.Yes, Language.No, MessageWindow.MessageIcon.Question);
                    mw.ShowDialog();

                    // Any result other than the left button, including closing the window, cancels
                    // the delete.
                    if (mw.WindowResultButton != MessageWindow.WindowResult.Left)
                    {
                        return;
                    }

                    Category item = (Category)x;
                    using (IDbConnection db = App.dbFactory.Open())
                    {
                        db.Delete<Category>(v => v.CategoryId == item.CategoryId);
                    }

                    // The database row goes first; the item leaves the grid only if the delete did
                    // not throw.
                    Items.Remove(item);
                }
                catch (Exception ex)
                {
                    App.ToastMessage(ex.Message, MessageType.Error);
                }
            }));

        private DelegateCommand<object> _UpSortCommand;
        public DelegateCommand<object> UpSortCommand =>
            _UpSortCommand ?? (_UpSortCommand = new DelegateCommand<object>(x =>
            {
                Category item = (Category)x;
                // Items is ordered by Sort, so the last item with a lower Sort is the one directly
                // above. Example: with sorts 10, 20 and 30, moving up the 30 finds the 20.
                Category preItem = Items.LastOrDefault(c => c.Sort < item.Sort);

                if (preItem == null)
                {
                    return;
                }

                int itemSort = item.Sort;
                item.Sort = preItem.Sort;
                // Values are swapped in memory before saving; continuing the example, the item now
                // has 20 and its neighbour has 30.
                preItem.Sort = itemSort;

                try
                {
                    using (IDbConnection db = App.dbFactory.Open())
                    {
                        // UpdateOnly writes just the Sort column of the row matching each
                        // CategoryId and leaves the other fields as stored.
                        db.UpdateOnly(new Category { Sort = preItem.Sort }, c => c.Sort, c => c.CategoryId == preItem.CategoryId);
                        db.UpdateOnly(new Category { Sort = item.Sort }, c => c.Sort, c => c.CategoryId == item.CategoryId);
                    }

                    int currIndex = Items.IndexOf(item);
                    // Index 0 has no row above it, so the collection is only moved when the item
                    // is not already first.
                    if (currIndex > 0)
                    {
                        Items.Move(currIndex, currIndex - 1);
                        RaisePropertyChanged("Items");
                    }
                }
                catch (Exception ex)
                {
                    App.ToastMessage(ex.Message, MessageType.Error);
                }
            }));

        private DelegateCommand<object> _DownSortCommand;
        public DelegateCommand<object> DownSortCommand =>
            _DownSortCommand ?? (_DownSortCommand = new DelegateCommand<object>(x =>
            {
                Category item = (Category)x;
                // This mirrors the up move: the first item with a higher Sort is the one directly
                // below, e.g. moving 10 down swaps it with 20.
                Category nextItem = Items.FirstOrDefault(c => c.Sort > item.Sort);

                if (nextItem == null)
                {
                    return;
                }

                int itemSort = item.Sort;
                item.Sort = nextItem.Sort;
                nextItem.Sort = itemSort;

                try
                {
                    using (IDbConnection db = App.dbFactory.Open())
                    {
                        db.UpdateOnly(new Category { Sort = nextItem.Sort }, c => c.Sort, c => c.CategoryId == nextItem.CategoryId);
                        db.UpdateOnly(new Category { Sort = item.Sort }, c => c.Sort, c => c.CategoryId == item.CategoryId);
                    }

                    int currIndex = Items.IndexOf(item);
                    // The last index has nothing below it, so the move is skipped there.
                    if (currIndex < Items.Count - 1)
                    {
                        Items.Move(currIndex, currIndex + 1);
                        RaisePropertyChanged("Items");
                    }
                }
                catch (Exception ex)
                {
                    App.ToastMessage(ex.Message, MessageType.Error);
                }
            }));

        private DelegateCommand<object> _ChangedCategoryCommand;
        public DelegateCommand<object> ChangedCategoryCommand =>
            _ChangedCategoryCommand ?? (_ChangedCategoryCommand = new DelegateCommand<object>((x) =>
            {
                try
                {
                    // The parameter's text must name a DictionaryType value; a parse failure is
                    // swallowed and leaves SelectedType and Items unchanged.
                    this.SelectedType = (DictionaryType)Enum.Parse(typeof(DictionaryType), x.ToString());
                    LoadCategory(StoreId);
                }
                catch
                {

                }
            }));

        private DelegateCommand<object> _ChangedStoreCommand;
        public DelegateCommand<object> ChangedStoreCommand =>
            _ChangedStoreCommand ?? (_ChangedStoreCommand = new DelegateCommand<object>((x) =>
            {
                // Reloads with whatever StoreId holds when the command runs.
                LoadCategory(StoreId);
            }));

        private DelegateCommand<object> _EditCommand;
        public DelegateCommand<object> EditCommand =>
            _EditCommand ?? (_EditCommand = new DelegateCommand<object>((x) =>
            {
                Category item = (Category)x;
                if (item == null)
                {
                    return;
                }
                // Only the id is handed over, not the Category object shown in the grid.
                App.LoadPage(new CategoryCreate(item.CategoryId), Language.Setup);
            }));

        private void LoadCategory(int storeId)
        {
            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    var query = db.Select<Category>(c => c.StoreId == storeId)
                        .OrderBy(c => c.Sort);

                    // A new collection replaces the old one, so the notification below is what
                    // makes the grid rebind.
                    this.Items = new ObservableCollection<Category>(query);
                }
            }
            catch
            {
                // A failed load shows an empty list rather than the previous store's categories.
                this.Items = new ObservableCollection<Category>();
            }

            RaisePropertyChanged("Items");
        }
    }
}

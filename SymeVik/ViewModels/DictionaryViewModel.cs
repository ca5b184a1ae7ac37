/*
 * View models for the dictionary entries of a store, ordered by a numeric Sort value.
 * DictionaryCreateViewModel edits one entry. It loads an entry by id, or starts a new one whose
 * Sort is 10 above the store's highest, and on save inserts or updates it before returning to the
 * list page. DictionaryListViewModel shows the entries for one store and one DictionaryType,
 * ordered by Sort. It reloads when the type or store changes, deletes after a confirmation dialog,
 * and moves entries up or down by swapping Sort values with the neighbouring entry. The new
 * position is written to both the database and the bound collection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using SymeVik.Languages;
using SymeVik.Model;
using Prism.Commands;
using Prism.Mvvm;
using ServiceStack.OrmLite;
using SymeVik.Helper;
using System.Collections.ObjectModel;
using SymeVik.Views;
using Store = SymeVik.Model.Store;

namespace SymeVik.ViewModels
{
    public class DictionaryCreateViewModel : BindableBase
    {
        /// <summary>
        /// Sort is precomputed so a new entry shows its likely position. For example, if the
        /// store's highest Sort is 30, the suggestion is 40; with no entries it stays 10. The query
        /// filters by StoreId only, so entries of every DictionaryType count toward the maximum.
        /// </summary>
        public DictionaryCreateViewModel()
        {
            Dictionary = new Dictionary();
            try
            {
                using (var db = App.dbFactory.Open())
                {
                    Stores = db.Select<Store>();
                    Dictionary.Sort = 10;
                    var item = db.Select<Dictionary>(c => c.StoreId == App.loginInfo.StoreId).OrderByDescending(c => c.Sort).FirstOrDefault();
                    if (item != null)
                        Dictionary.Sort = item.Sort + 10;
                }
            }
            catch
            {
                // On a database failure the page still gets an empty store list and the blank
                // Dictionary created above.
                Stores = new List<Store>();
            }
        }

        public Dictionary Dictionary { get; set; }
        public List<Store> Stores { get; set; }

        private DelegateCommand<object> _SaveCommand;
        public DelegateCommand<object> SaveCommand =>
            _SaveCommand ?? (_SaveCommand = new DelegateCommand<object>(x =>
            {
                // Saving requires a Dictionary with a non-empty Name; otherwise only an error
                // toast is shown.
                if (Dictionary == null || string.IsNullOrEmpty(Dictionary.Name))
                {
                    App.ToastMessage(Language.FillCategoryName, MessageType.Error);
                    return;
                }

                try
                {
                    using (var db = App.dbFactory.Open())
                    {
                        // A DictionaryId of 0 marks an entry not yet stored. Its Sort is
                        // recomputed at save time from the store's current highest value, not
                        // taken from the constructor, and its StoreId comes from the login.
                        if (Dictionary.DictionaryId == 0)
                        {
                            Dictionary.Sort = 10;
                            var item = db.Select<Dictionary>(c => c.StoreId == App.loginInfo.StoreId).OrderByDescending(c => c.Sort).FirstOrDefault();
                            if (item != null)
                                Dictionary.Sort = item.Sort + 10;
                            Dictionary.StoreId = App.loginInfo.StoreId;
                            // Inserting with selectIdentity returns the new row id as a long,
                            // which is narrowed to the int key.
                            Dictionary.DictionaryId = Convert.ToInt32(db.Insert(Dictionary, true));
                        }
                        else
                        {
                            // Existing entries are written back whole, including whatever StoreId
                            // and Sort they were loaded with.
                            db.Update(Dictionary);
                        }
                    }
                    App.ToastMessage(Language.SuccessfullySubmitted, MessageType.Success);
                    // After a successful save, navigation goes to a new list page rather than
                    // back, so the list is reloaded from the database.
                    App.LoadPage(new DictionaryList(), Language.Dictionary);
                }
                catch (Exception x1)
                {
                    App.ToastMessage(x1.Message, MessageType.Error);
                    LogHelper.WriteLog(GetType(), x1.Message);
                }
            }));

        /// <summary>
        /// An id with no row yields a blank Dictionary with DictionaryId 0, which Save then treats
        /// as a new entry. Dictionary has no change notification of its own, so the property change
        /// is raised after the load even when it failed.
        /// </summary>
        internal void LoadItem(int id)
        {
            try
            {
                using (var db = App.dbFactory.Open())
                {
                    Dictionary = db.SingleById<Dictionary>(id);
                    if (Dictionary == null)
                        Dictionary = new Dictionary();
                }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);

            }
            RaisePropertyChanged("Dictionary");
        }
    }
    public class DictionaryListViewModel : BindableBase
    {

        /// <summary>
        /// The first store, if any, is selected, so StoreId stays 0 when there are no stores. The
        /// list opens on the Size type.
        /// </summary>
        public DictionaryListViewModel()
        {

            try
            {
                using (var db = App.dbFactory.Open())
                {
                    Stores = db.Select<Store>();
                    if (Stores.Any())
                        StoreId = Stores.FirstOrDefault().StoreId;
                    // Kept in SelectedType too, which ChangedStoreCommand reloads with.
                    SelectedType = DictionaryType.Size;
                    LoadCategory(StoreId, DictionaryType.Size);
                }
            }
            catch
            {
                Stores = new List<Store>();
            }
        }

        public ObservableCollection<Dictionary> Items { get; set; }
        public List<Store> Stores { get; set; }
        /// <summary>
        /// Plain property without change notification; ChangedStoreCommand reloads with whatever
        /// value it holds when the command runs.
        /// </summary>
        public int StoreId { get; set; }
        public DictionaryType SelectedType { get; set; }

        private DelegateCommand<object> _DeleteCommand;
        public DelegateCommand<object> DeleteCommand =>
            _DeleteCommand ?? (_DeleteCommand = new DelegateCommand<object>(x =>
            {
                try
                {

                    // Only the left button (Yes) proceeds. Any other result, including closing the
                    // dialog, cancels the delete.
                    MessageWindow mes = new MessageWindow(Language.AreYouSureToDeleteIt, Language.Question, Language.Yes, Language.No, MessageWindow.MessageIcon.Question);
                    mes.ShowDialog();
                    if (mes.WindowResultButton != MessageWindow.WindowResult.Left)
                        return;
                    var item = (Dictionary)x;
                    using (var db = App.dbFactory.Open())
                    {
                        // Deletion is by key. The remaining entries keep their Sort values, so
                        // gaps are left, which the up and down moves tolerate because they look
                        // for the nearest lower or higher value.
                        db.Delete<Dictionary>(v => v.DictionaryId == item.DictionaryId);
                    }
                    Items.Remove(item);
                }
                catch (Exception x1)
                {
                    App.ToastMessage(x1.Message, MessageType.Error);
                }
            }));


        private DelegateCommand<object> _UpSortCommand;
        public DelegateCommand<object> UpSortCommand =>
            _UpSortCommand ?? (_UpSortCommand = new DelegateCommand<object>(x =>
            {
                var item = (Dictionary)x;
                // Items is ordered ascending by Sort, so the last entry with a smaller Sort is the
                // one directly above. If none exists, the entry is already first and nothing
                // changes.
                var preItem = Items.LastOrDefault(c => c.Sort < item.Sort);
                if (preItem == null) return;

                // The two Sort values are swapped. For example, B at 20 and C at 30 become C at 20
                // and B at 30, and C moves from index 2 to index 1.
                var sortIndex = item.Sort;
                item.Sort = preItem.Sort;
                preItem.Sort = sortIndex;
                try
                {
                    using (var db = App.dbFactory.Open())
                    {
                        // Each UpdateOnly writes only the Sort column of one row, matched by its
                        // DictionaryId, so other fields in the database are untouched.
                        db.UpdateOnly(
                            new Dictionary { Sort = preItem.Sort },
                            onlyFields: q => q.Sort,
                            where: d => d.DictionaryId == preItem.DictionaryId);
                        db.UpdateOnly(
                            new Dictionary { Sort = item.Sort },
                            onlyFields: q => q.Sort,
                            where: q => q.DictionaryId == item.DictionaryId);
                    }
                    int index = Items.IndexOf(item);
                    if (index > 0)
                    {
                        Items.Move(index, index - 1);
                        RaisePropertyChanged("Items");
                    }
                }
                catch (Exception x1)
                {
                    App.ToastMessage(x1.Message, MessageType.Error);
                }
            }));

        private DelegateCommand<object> _DownSortCommand;
        public DelegateCommand<object> DownSortCommand =>
            _DownSortCommand ?? (_DownSortCommand = new DelegateCommand<object>(x =>
            {
                var item = (Dictionary)x;
                // The first entry with a larger Sort is the one directly below. The last entry has
                // none, so it stays where it is.
                var nextItem = Items.FirstOrDefault(c => c.Sort > item.Sort);
                if (nextItem == null) return;

                // For example, A at 10 and B at 20 swap to A at 20 and B at 10, and A moves from
                // index 0 to index 1.
                var sortIndex = item.Sort;
                item.Sort = nextItem.Sort;
                nextItem.Sort = sortIndex;

                try
                {
                    using (var db = App.dbFactory.Open())
                    {
                        db.UpdateOnly(
                            new Dictionary { Sort = nextItem.Sort },
                            onlyFields: q => q.Sort,
                            where: d => d.DictionaryId == nextItem.DictionaryId);
                        db.UpdateOnly(
                           new Dictionary { Sort = item.Sort },
                           onlyFields: q => q.Sort,
                           where: q => q.DictionaryId == item.DictionaryId);
                    }
                    int index = Items.IndexOf(item);
                    if (index < Items.Count - 1)
                    {
                        Items.Move(index, index + 1);
                        RaisePropertyChanged("Items");
                    }
                }
                catch (Exception x1)
                {
                    App.ToastMessage(x1.Message, MessageType.Error);
                }
            }));

        private DelegateCommand<object> _ChangedCategoryCommand;
        public DelegateCommand<object> ChangedCategoryCommand =>
            _ChangedCategoryCommand ?? (_ChangedCategoryCommand = new DelegateCommand<object>(x =>
            {
                try
                {
                    // The parameter's text is parsed as a DictionaryType name or number. An
                    // unparsable or null value is swallowed, leaving the previous type and list in
                    // place.
                    SelectedType = (DictionaryType)Enum.Parse(typeof(DictionaryType), x.ToString());
                    LoadCategory(StoreId, SelectedType);
                }
                catch { }
            }));

        private DelegateCommand<object> _ChangedStoreCommand;
        public DelegateCommand<object> ChangedStoreCommand =>
            _ChangedStoreCommand ?? (_ChangedStoreCommand = new DelegateCommand<object>(x =>
            {
                LoadCategory(StoreId, SelectedType);
            }));

        private DelegateCommand<object> _EditCommand;
        public DelegateCommand<object> EditCommand =>
            _EditCommand ?? (_EditCommand = new DelegateCommand<object>(x =>
            {
                var dictionary = (Dictionary)x;
                if (dictionary == null)
                    return;
                // Opens the create page for this entry's id, so the same page serves both editing
                // and creation.
                App.LoadPage(new DictionaryCreate(dictionary.DictionaryId), Language.Setup);
            }));

        /// <summary>
        /// The query filters by both type and store in the database, then orders by Sort in memory.
        /// Items is replaced with a new collection, so the property change must be raised for
        /// bindings to pick it up. A failure shows an empty list.
        /// </summary>
        private void LoadCategory(int storeId, DictionaryType dictionaryType)
        {
            try
            {
                using (var db = App.dbFactory.Open())
                {
                    var dictionaries = db.Select<Dictionary>(c => c.DictionaryType == dictionaryType && c.StoreId == storeId).OrderBy(c => c.Sort);
                    Items = new ObservableCollection<Dictionary>(dictionaries);
                }
            }
            catch
            {
                Items = new ObservableCollection<Dictionary>();
            }
            RaisePropertyChanged("Items");
        }
    }
}

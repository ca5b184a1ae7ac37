/*
 * Backs a form that creates or edits one category. The constructor starts a blank Category placed
 * after the highest Sort in the logged-in store and fills the store dropdown. LoadItem can then
 * swap in an existing row by id. SaveCommand inserts when CategoryId is 0 and updates otherwise,
 * then returns to the category list.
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
using Store = SymeVik.Model.Store;

namespace SymeVik.ViewModels
{
    public class CategoryCreateViewModel : BindableBase
    {
        public Category Category { get; set; }

        public List<Store> Stores { get; set; }

        public CategoryCreateViewModel()
        {
            //init
            this.Category = new Category();

            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    //init dropdown
                    this.Stores = db.Select<Store>();

                    // The default Sort of 10 is kept when the store has no categories; otherwise
                    // it becomes 10 past the highest, e.g. a highest of 30 gives 40.
                    this.Category.Sort = 10;
                    Category cat = db.Select<Category>(c => c.StoreId == App.loginInfo.StoreId)
                        .OrderByDescending(c => c.Sort).FirstOrDefault();
                    if (cat != null)
                    {
                        this.Category.Sort = cat.Sort + 10;
                    }
                }
            }
            catch
            {
                // A database failure leaves the dropdown empty instead of null.
                this.Stores = new List<Store>();
            }
        }

        private DelegateCommand<object> _SaveCommand;
        public DelegateCommand<object> SaveCommand =>
            _SaveCommand ?? (_SaveCommand = new DelegateCommand<object>((x) =>
            {
                if (this.Category == null || String.IsNullOrEmpty(this.Category.Name))
                {
                    App.ToastMessage(Language.FillCategoryName, MessageType.Error);
                    return;
                }

                try
                {
                    using (IDbConnection db = App.dbFactory.Open())
                    {
                        // CategoryId 0 marks a category not yet stored. Sort is recomputed here,
                        // at save time, from the current highest value, so categories added since
                        // the form opened still come before this one; the store is forced to the
                        // logged-in one.
                        if (this.Category.CategoryId == 0)
                        {
                            this.Category.Sort = 10;
                            Category cat = db.Select<Category>((c) => c.StoreId == App.loginInfo.StoreId)
                                .OrderByDescending(c => c.Sort).FirstOrDefault();
                            if (cat != null)
                            {
                                this.Category.Sort = cat.Sort + 10;
                            }
                            Category.StoreId = App.loginInfo.StoreId;
                            // Passing true asks OrmLite for the generated identity, which is
                            // written back so a second save of the same form takes the update
                            // branch.
                            this.Category.CategoryId = Convert.ToInt32(db.Insert(Category, true));
                        }
                        else
                        {
                            db.Update(Category);
                        }
                    }

                    App.ToastMessage(Language.SuccessfullySubmitted, MessageType.Success);
                    App.LoadPage(new CategoryList(), Language.Category);
                }
                catch(Exception ex)
                {
                    App.ToastMessage(ex.Message, MessageType.Error);

                    LogHelper.WriteLog(this.GetType(), ex.Message);
                }
            }));

        internal void LoadItem(int id)
        {
            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    // SingleById returns null for an unknown id; a blank category replaces it so
                    // the bindings never see null.
                    Category = db.SingleById<Category>(id);

                    if (Category == null)
                    {
                        Category = new Category();
                    }
                }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }

            // Category has a plain setter, so the view only sees the replaced object through this
            // notification, which is raised even after a failed load.
            RaisePropertyChanged("Category");
        }
    }
}

/*
 * Backs a form for creating or editing a warehouse, in the same way as the store and tax forms. It
 * starts with a blank Warehouse that LoadItem may replace. Its SaveCommand checks the name,
 * inserts or updates the row and loads the store page, and it reports failures as a toast and a
 * log entry.
 */
using SymeVik.Languages;
using SymeVik.Model;
using SymeVik.Views;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Data;
using ServiceStack.OrmLite;
using SymeVik.Helper;

namespace SymeVik.ViewModels
{
    public class WarehouseCreateViewModel : BindableBase
    {
        public Warehouse Warehouse { get; set; }

        public WarehouseCreateViewModel()
        {
            Warehouse = new Warehouse();
        }

        private DelegateCommand<object> _SaveCommand;
        public DelegateCommand<object> SaveCommand
        {
            get
            {
                return _SaveCommand ?? (_SaveCommand = new DelegateCommand<object>(x =>
                {
                    try
                    {
                        if (string.IsNullOrEmpty(Warehouse.Name)) throw new Exception(Language.TheNameIsRequired);

                        using (IDbConnection db = App.dbFactory.Open())
                        {
                            // An id of zero means the warehouse is not yet saved. The returned
                            // identity is written back, so saving again updates the row instead of
                            // inserting a duplicate.
                            if (Warehouse.WarehouseId == 0)
                            {
                                Warehouse.WarehouseId = Convert.ToInt32(db.Insert(Warehouse, true));
                            }
                            else
                            {
                                db.Update(Warehouse);
                            }
                        }
                        App.ToastMessage(Language.SuccessfullySubmitted, MessageType.Success);
                        App.LoadPage(new Views.Store(2), Language.Store);
                    }
                    catch(Exception ex)
                    {
                        App.ToastMessage(ex.Message, MessageType.Error);
                        LogHelper.WriteLog(GetType(), ex.Message);
                    }
                }));
            }
        }

        internal void LoadItem(int id)
        {
            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    // SingleById gives null for an unknown id, which falls back to a blank
                    // Warehouse below. On a query error the previous Warehouse stays.
                    Warehouse = db.SingleById<Warehouse>(id);
                }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }

            if (Warehouse == null)
            {
                Warehouse = new Warehouse();
            }

            // This is needed because the Warehouse setter does not notify, so the form would
            // otherwise keep showing the old object.
            RaisePropertyChanged("Warehouse");
        }
    }
}

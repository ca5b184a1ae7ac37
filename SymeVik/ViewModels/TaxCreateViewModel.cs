/*
 * Backs a form for creating or editing a tax. The constructor loads every store for selection and
 * falls back to an empty list on any error. LoadItem can swap in an existing Tax. SaveCommand
 * writes the tax and copies its name, type and rate onto the matching ItemTax rows in one
 * transaction, then returns to the store page.
 */
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using SymeVik.Views;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using ServiceStack.OrmLite;
using System.Data;
using Store = SymeVik.Model.Store;

namespace SymeVik.ViewModels
{
    public class TaxCreateViewModel : BindableBase
    {
        public Tax Tax { get; set; }
        /// <summary>
        /// This list is filled once in the constructor. A failed query is swallowed with no toast
        /// or log entry.
        /// </summary>
        public List<Store> Stores { get; set; }

        public TaxCreateViewModel()
        {
            Tax = new Tax();
            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    Stores = db.Select<Store>();
                }
            }
            catch
            {
                Stores = new List<Store>();
            }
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
                        if (string.IsNullOrEmpty(Tax.Name)) throw new Exception(Language.TheNameIsRequired);

                        using (IDbConnection db = App.dbFactory.Open())
                        using (IDbTransaction transaction = db.OpenTransaction())
                        {
                            // A TaxId of 0 means a new tax. The identity returned by Insert is
                            // stored back, so the ItemTax filter below uses the real id.
                            if (Tax.TaxId == 0)
                            {
                                Tax.TaxId = Convert.ToInt32(db.Insert(Tax, true));
                            }
                            else
                            {
                                db.Update(Tax);
                            }
                            // update itemTaxes
                            db.UpdateOnly(new ItemTax
                            {
                                Name = Tax.Name,
                                TaxType = Tax.TaxType,
                                Rate = Tax.Rate
                            }, ev => new { ev.Name, ev.Rate, ev.TaxType }, ev => ev.TaxId == Tax.TaxId);
                            // Until Commit runs, the tax write and the ItemTax sync are pending
                            // together. If either one throws, the transaction is disposed without
                            // a commit and both are rolled back, so the item copies match the
                            // saved tax.
                            transaction.Commit();
                        }
                        App.ToastMessage(Language.SuccessfullySubmitted, MessageType.Success);
                        App.LoadPage(new Views.Store(1), Language.Store);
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
                    // A missing id yields null, which is replaced by a blank Tax. A query error
                    // only shows a toast; unlike in SaveCommand, it is not logged.
                    Tax = db.SingleById<Tax>(id);
                }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }

            if (Tax == null)
            {
                Tax = new Tax();
            }

            RaisePropertyChanged("Tax");
        }
    }
}

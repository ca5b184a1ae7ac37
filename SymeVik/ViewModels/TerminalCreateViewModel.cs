/*
 * Backs a form that creates or edits a terminal. The constructor fills the store list and the list
 * of enabled receipt printers for the logged-in store, and falls back to empty lists if loading
 * fails. LoadItem swaps in a stored terminal for editing. SaveCommand checks the name, then
 * inserts or updates depending on TerminalId, and returns to the store page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using Prism.Commands;
using Prism.Mvvm;
using ServiceStack.OrmLite;

namespace SymeVik.ViewModels
{
    public class TerminalCreateViewModel : BindableBase
    {
        /// <summary>
        /// Created on the first get and cached, so every binding receives the same command
        /// instance.
        /// </summary>
        private DelegateCommand<object> _SaveCommand;
        public Terminal Terminal { get; set; }
        public List<Store> Stores { get; set; }
        public List<ReceiptPrinter> Printers { get; set; }

        public TerminalCreateViewModel()
        {
            Terminal = new Terminal();
            try
            {
                using (var db = App.dbFactory.Open())
                {
                    Stores = db.Select<Store>();
                    // Only enabled printers of the logged-in store are offered, while every store
                    // is listed.
                    Printers = db.Select<ReceiptPrinter>(p => p.StoreId == App.loginInfo.StoreId && p.Enabled == true);
                }
            }
            catch
            {
                // Any load error is swallowed without logging, and empty lists keep the bindings
                // non-null.
                Stores = new List<Store>();
                Printers = new List<ReceiptPrinter>(); ;
            }
        }


        public DelegateCommand<object> SaveCommand
        {
            get
            {
                return _SaveCommand ?? (_SaveCommand = new DelegateCommand<object>((x) =>
                {
                    try
                    {
                        // Only null or empty names are rejected, so a whitespace-only name still
                        // passes; the thrown message reaches the toast through the catch below.
                        if (string.IsNullOrEmpty(Terminal.Name))
                        {
                            throw new Exception(Language.TheNameIsRequired);
                        }

                        using (var db = App.dbFactory.Open())
                        {
                            if (Terminal.TerminalId == 0)
                            {
                                // The returned identity is written back, so saving again updates
                                // this row instead of inserting a duplicate.
                                Terminal.TerminalId = Convert.ToInt32(db.Insert(Terminal, true));
                            }
                            else
                            {
                                db.Update(Terminal);
                            }
                        }

                        App.ToastMessage(Language.SuccessfullySubmitted, MessageType.Success);
                        App.LoadPage(new Views.Store(3), Language.Store);
                    }
                    catch (Exception ex)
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
                using (var db = App.dbFactory.Open())
                {
                    // Yields null when no row has this id, which the check below handles; if the
                    // query throws, Terminal keeps its previous value.
                    Terminal = db.SingleById<Terminal>(id);
                }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }

            if (Terminal == null)
                Terminal = new Terminal();
            
            // Terminal is a plain auto-property, so the view learns of the replaced object only
            // through this call.
            RaisePropertyChanged("Terminal");
        }
    }
}

/*
 * Loads the store, warehouse, terminal and tax lists for a setup page from the database, and
 * exposes edit, delete and apply-tax commands over them. The constructor reads all four tables
 * through one connection and fills in each terminal's and tax's store name from the stores it has
 * loaded. Edit commands open a create page for the chosen row's id. Delete commands remove the row
 * by id, then replace the bound list and raise a change notice. Applying a tax asks for
 * confirmation, then inserts or refreshes that tax's link on every item, and each command opens
 * its own short-lived connection.
 */
using SymeVik.Languages;
using SymeVik.Model;
using SymeVik.Views;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using ServiceStack.OrmLite;
using System.Data;
using System.Linq;
using SymeVik.Helper;
using Store = SymeVik.Model.Store;

namespace SymeVik.ViewModels
{
    /// <summary>
    /// Backs the setup list page with stores, warehouses, terminals and taxes, all read once when
    /// constructed.
    /// </summary>
    public class StoreViewModel : BindableBase
    {
        /// <summary>
        /// These are plain auto-properties that raise no change notice when set, so any code that
        /// replaces a list must call RaisePropertyChanged itself, as the delete commands do.
        /// </summary>
        public List<Store> Stores { get; set; }
        public List<Warehouse> Warehouses { get; set; }
        public List<Terminal> Terminals { get; set; }
        public List<Tax> Taxes { get; set; }

        public StoreViewModel()
        {
            try
            {
                // One connection serves all four reads, and the using block closes it before the
                // constructor returns, whether or not a read fails.
                using (IDbConnection db = App.dbFactory.Open())
                {
                    // Stores must be loaded first, because the two name loops below search it.
                    Stores = db.Select<Store>();
                    Warehouses = db.Select<Warehouse>();
                    Terminals = db.Select<Terminal>();
                    // Terminals and taxes carry only a StoreId, so the store name is filled in
                    // from the stores already loaded; an unknown StoreId leaves the name null.
                    foreach (var terminal in Terminals)
                    {
                        terminal.Store = Stores.FirstOrDefault(s => s.StoreId == terminal.StoreId)?.Name;
                    }

                    Taxes = db.Select<Tax>();
                    foreach (var tax in Taxes)
                    {
                        tax.Store = Stores.FirstOrDefault(s => s.StoreId == tax.StoreId)?.Name;
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is both shown to the user and logged, but only its message text is
                // written to the log.
                App.ToastMessage(ex.Message, MessageType.Error);
                LogHelper.WriteLog(this.GetType(), ex.Message);
                // A failure at any read replaces all four lists with empty ones, discarding any
                // that had already loaded, so the page binds to empty lists rather than null.
                Stores = new List<Store>();
                Warehouses = new List<Warehouse>();
                Terminals = new List<Terminal>();
                Taxes = new List<Tax>();
            }
        }

        private DelegateCommand<object> _EditStoreCommand;
        public DelegateCommand<object> EditStoreCommand
        {
            get
            {
                // The command is built on first read and cached in the backing field, so every
                // later read of the property returns the same instance.
                return _EditStoreCommand ?? (_EditStoreCommand = new DelegateCommand<object>(x =>
                {
                    // The command parameter is the row item; a null parameter does nothing.
                    var store = (Store)x;
                    if (store == null) return;
                    // Edit opens the create page with the existing id, which makes that page load
                    // and update rather than insert.
                    App.LoadPage(new StoreCreate(store.StoreId), Language.Setup);
                }));
            }
        }

        private DelegateCommand<object> _DeleteStoreCommand;
        public DelegateCommand<object> DeleteStoreCommand
        {
            get
            {
                return _DeleteStoreCommand ?? (_DeleteStoreCommand = new DelegateCommand<object>(x =>
                {
                    // The cast throws for a parameter that is neither null nor a Store, and it
                    // does so outside the try below.
                    var store = (Store)x;
                    if (store == null) return;
                    try
                    {
                        // The row is matched in the database by StoreId, so the delete does not
                        // depend on which object instance was passed.
                        using (IDbConnection db = App.dbFactory.Open())
                        {
                            // delete rows
                            db.Delete<Store>(v => v.StoreId == store.StoreId);
                        }
                        // The in-memory list is filtered by reference, so it drops only the exact
                        // instance passed in. A new list is assigned and announced because the
                        // property itself raises nothing. This runs only after the delete
                        // succeeds, so a failed delete leaves the list as it was.
                        Stores = Stores.Where(v => v != store).ToList();
                        RaisePropertyChanged("Stores");
                    }
                    catch (Exception ex)
                    {
                        // Unlike the constructor and the apply-tax command, a failed delete is
                        // only shown to the user, not logged.
                        App.ToastMessage(ex.Message, MessageType.Error);
                    }
                }));
            }
        }

        private DelegateCommand<object> _EditWarehouseCommand;
        public DelegateCommand<object> EditWarehouseCommand
        {
            get
            {
                return _EditWarehouseCommand ?? (_EditWarehouseCommand = new DelegateCommand<object>(x =>
                {
                    var warehouse = (Warehouse)x;
                    if (warehouse == null) return;
                    // Follows the store edit pattern, keyed by WarehouseId.
                    App.LoadPage(new WarehouseCreate(warehouse.WarehouseId), Language.Setup);
                }));
            }
        }

        private DelegateCommand<object> _DeleteWarehouseCommand;
        public DelegateCommand<object> DeleteWarehouseCommand
        {
            get
            {
                return _DeleteWarehouseCommand ?? (_DeleteWarehouseCommand = new DelegateCommand<object>(x =>
                {
                    var warehouse = (Warehouse)x;
                    if (warehouse == null) return;
                    try
                    {
                        // Removes the warehouse row by WarehouseId, then updates the list as the
                        // store delete does.
                        using (IDbConnection db = App.dbFactory.Open())
                        {
                            // delete rows
                            db.Delete<Warehouse>(v => v.WarehouseId == warehouse.WarehouseId);
                        }
                        // The list is filtered by reference and reassigned so that the bound view
                        // refreshes.
                        Warehouses = Warehouses.Where(v => v != warehouse).ToList();
                        RaisePropertyChanged("Warehouses");
                    }
                    catch (Exception ex)
                    {
                        App.ToastMessage(ex.Message, MessageType.Error);
                    }
                }));
            }
        }

        private DelegateCommand<object> _EditTerminalCommand;
        public DelegateCommand<object> EditTerminalCommand
        {
            get
            {
                return _EditTerminalCommand ?? (_EditTerminalCommand = new DelegateCommand<object>(x =>
                {
                    var terminal = (Terminal)x;
                    if (terminal == null) return;
                    // Follows the store edit pattern, keyed by TerminalId.
                    App.LoadPage(new TerminalCreate(terminal.TerminalId), Language.Setup);
                }));
            }
        }

        private DelegateCommand<object> _DeleteTerminalCommand;
        public DelegateCommand<object> DeleteTerminalCommand
        {
            get
            {
                return _DeleteTerminalCommand ?? (_DeleteTerminalCommand = new DelegateCommand<object>(x =>
                {
                    var terminal = (Terminal)x;
                    if (terminal == null) return;
                    try
                    {
                        using (IDbConnection db = App.dbFactory.Open())
                        {
                            // delete rows 
                            db.Delete<Terminal>(v => v.TerminalId == terminal.TerminalId);
                        }
                        // The list is filtered by reference and reassigned so that the bound view
                        // refreshes, but only after the database delete succeeded.
                        Terminals = Terminals.Where(v => v != terminal).ToList();
                        RaisePropertyChanged("Terminals");
                    }
                    catch (Exception ex)
                    {
                        App.ToastMessage(ex.Message, MessageType.Error);
                    }
                }));
            }
        }

        private DelegateCommand<object> _EditTaxCommand;
        public DelegateCommand<object> EditTaxCommand
        {
            get
            {
                return _EditTaxCommand ?? (_EditTaxCommand = new DelegateCommand<object>(x =>
                {
                    var tax = (Tax)x;
                    if (tax == null) return;
                    // Follows the store edit pattern, keyed by TaxId.
                    App.LoadPage(new TaxCreate(tax.TaxId), Language.Setup);
                }));
            }
        }

        private DelegateCommand<object> _ApplyTaxCommand;
        public DelegateCommand<object> ApplyTaxCommand
        {
            get
            {
                return _ApplyTaxCommand ?? (_ApplyTaxCommand = new DelegateCommand<object>(x =>
                {
                    // ShowDialog blocks until the window closes, and the button the user chose is
                    // then read from WindowResultButton.
                    var messageBox = new MessageWindow(Language.AreYouSureToApplyTaxToAllItems, Language.Question, Language.Yes, Language.No, MessageWindow.MessageIcon.Question);
                    messageBox.ShowDialog();
                    // Asks first because this rewrites tax rows on every item; any answer but OK
                    // aborts before the parameter is even checked.
                    if (messageBox.WindowResultButton != MessageWindow.WindowResult.Left) return;
                    var tax = (Tax)x;
                    if (tax == null) return;
                    try
                    {
                        // All items and their tax links are read and written on this single
                        // connection.
                        using (IDbConnection db = App.dbFactory.Open())
                        {
                            // LoadSelect also loads each item's Taxes references, needed to find
                            // an existing link for this tax.
                            var items = db.LoadSelect<Item>();
                            foreach (var item in items)
                            {
                                // An item with no loaded links gets an empty list only so that the
                                // lookup below works; that list itself is never saved.
                                if (item.Taxes == null) item.Taxes = new List<ItemTax>();
                                // Each item holds at most one ItemTax per TaxId: it is inserted if
                                // absent, otherwise its name, type and rate are overwritten from
                                // the tax.
                                var itemTax = item.Taxes.FirstOrDefault(t => t.TaxId == tax.TaxId);
                                // For example, if item 7 already links taxes 3 and 5 and tax 5 is
                                // applied, the tax-5 row is updated in place. Applying tax 9
                                // instead inserts a new row with ItemId 7 and TaxId 9.
                                if (itemTax == null)
                                {
                                    itemTax = new ItemTax
                                    {
                                        TaxId = tax.TaxId,
                                        ItemId = item.ItemId,
                                        Name = tax.Name,
                                        TaxType = tax.TaxType,
                                        Rate = tax.Rate
                                    };
                                    // Each row is written separately with no transaction, so a
                                    // failure midway leaves earlier items already changed.
                                    db.Insert(itemTax);
                                }
                                else
                                {
                                    itemTax.Name = tax.Name;
                                    itemTax.TaxType = tax.TaxType;
                                    itemTax.Rate = tax.Rate;
                                    // Update writes the existing row back by its key with the
                                    // copied fields, and the item's other tax links are left
                                    // untouched.
                                    db.Update(itemTax);
                                }
                            }
                        }
                        // The success toast appears only after every item has been processed
                        // without an exception.
                        App.ToastMessage(Language.SuccessfullySubmitted, MessageType.Success);
                    }
                    catch (Exception ex)
                    {
                        App.ToastMessage(ex.Message, MessageType.Error);
                        // Here the whole exception is logged, not just its message.
                        LogHelper.WriteLog(GetType(), ex);
                    }
                }));
            }
        }
    }
}

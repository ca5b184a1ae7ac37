/*
 * Backs a screen that creates or edits a supplier purchase. The constructor loads the supplier
 * choices, and LoadItem swaps in a stored purchase and its lines. Lines are added by entering an
 * item code and removed after a confirmation dialog. All changes stay on screen until Save. Save
 * then writes the purchase and its lines in one transaction. It moves each stock-tracked item's
 * quantity by the change in purchased quantity and deletes stored lines that are no longer on
 * screen.
 */
using Prism.Commands;
using Prism.Mvvm;
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using SymeVik.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using static SymeVik.Views.MessageWindow;
using ServiceStack.OrmLite;

namespace SymeVik.ViewModels
{
    public partial class PurchaseCreateViewModel : BindableBase
    {
        /// <summary>
        /// Lines added by code get no PurchaseItemId, so Save inserts them unless that id matches a
        /// stored line of this purchase.
        /// </summary>
        public ObservableCollection<PurchaseItemView> Items { get; set; }
        public string ItemCode { get; set; }
        public PurchaseItemView SelectedItem { get; set; }
        public Purchase Purchase { get; set; }
        /// <summary>
        /// Supplier contacts ordered by first name, always followed by an "Other" entry with
        /// ContactsId 0.
        /// </summary>
        public List<Contacts> Suppliers { get; private set; }
        public PurchaseCreateViewModel()
        {
            Purchase = new Purchase();
            Items = new ObservableCollection<PurchaseItemView>();
            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    var q = db.From<Contacts>().Where(c => c.ContactsType == ContactsType.Supplier).OrderBy(c => c.FirstName);
                    Suppliers = db.Select(q);
                }
            }
            catch (Exception ex)
            {
                // On failure the list becomes empty rather than null, so the "Other" entry below
                // can still be added.
                LogHelper.WriteLog(this.GetType(), ex.Message);
                this.Suppliers = new List<Contacts>();
            }
            // Save falls back to the name "Other" when no contact matches SupplierId.
            Suppliers.Add(new Contacts { FirstName = Language.Other, ContactsId = 0 });
        }

        private DelegateCommand<object> _ItemCodeOnEnterCommand;
        public DelegateCommand<object> ItemCodeOnEnterCommand =>
            _ItemCodeOnEnterCommand ?? (_ItemCodeOnEnterCommand = new DelegateCommand<object>(x =>
            {
                // An empty code does nothing and opens no connection.
                if (string.IsNullOrEmpty(ItemCode))
                    return;
                using (IDbConnection db = App.dbFactory.Open())
                {
                    // Single gives null when no item has this code. Nothing is added then, and the
                    // typed code stays in the box.
                    Item item = db.Single<Item>(p => p.Code == ItemCode);
                    if (item != null)
                    {
                        AppendItem(item);
                        // ItemCode is a plain auto-property, so clearing the box needs the
                        // explicit notification.
                        ItemCode = "";
                        RaisePropertyChanged("ItemCode");
                    }
                }
            }));
        private DelegateCommand<object> _ItemSelectedCommand;
        public DelegateCommand<object> ItemSelectedCommand =>
            _ItemSelectedCommand ?? (_ItemSelectedCommand = new DelegateCommand<object>(x =>
            {
                // Only re-raises the change for SelectedItem, whose setter does not notify
                // bindings itself.
                RaisePropertyChanged("SelectedItem");
            }));
        private DelegateCommand<object> _CreateItemCommand;
        public DelegateCommand<object> CreateItemCommand =>
            _CreateItemCommand ?? (_CreateItemCommand = new DelegateCommand<object>(x =>
            {
                App.LoadPage(new ItemCreate(0, false), Language.Sales);
            }));

        void AppendItem(Item product)
        {
            // Lines merge by Code: entering the same code twice gives one line with quantity 2
            // rather than two lines.
            PurchaseItemView itemAdded = Items.FirstOrDefault(p => p.Code == product.Code);
            if (itemAdded != null)
                itemAdded.Quantity += 1;
            else
            {
                // PurchaseId is 0 for an unsaved purchase. Save overwrites it with the real id
                // when writing the line.
                Items.Add(new PurchaseItemView
                {
                    PurchaseId = Purchase.PurchaseId,
                    ItemId = product.ItemId,
                    CategoryId = product.CategoryId,
                    Code = product.Code,
                    Name = product.Name,
                    Price = product.CostPrice,
                    Discount = 0,
                    Quantity = 1
                });
            }
        }
        private DelegateCommand<object> _SelectItemCommand;
        public DelegateCommand<object> SelectItemCommand =>
            _SelectItemCommand ?? (_SelectItemCommand = new DelegateCommand<object>(SelectItems));
        private DelegateCommand<object> _DeleteCommand;
        public DelegateCommand<object> DeleteCommand =>
            _DeleteCommand ?? (_DeleteCommand = new DelegateCommand<object>(x =>
            {
                try
                {
                    MessageWindow messageWindow = new MessageWindow(Language.AreYouSureToDeleteIt, Language.Question, Language.Yes, Language.No, MessageIcon.Question);
                    messageWindow.ShowDialog();
                    // Left is the "Yes" answer. Any other result cancels the delete.
                    if (messageWindow.WindowResultButton != MessageWindow.WindowResult.Left)
                        return;
                    // Only the screen list changes here. On the next Save the stored row is
                    // deleted and its quantity taken back out of stock. A wrong argument type is
                    // caught and shown as a toast.
                    var item = (PurchaseItemView)x;
                    Items.Remove(item);
                }
                catch (Exception ex)
                {
                    App.ToastMessage(ex.Message, MessageType.Error);
                }
            }));
        private DelegateCommand<object> _SaveCommand;
        public DelegateCommand<object> SaveCommand =>
            _SaveCommand ?? (_SaveCommand = new DelegateCommand<object>(x =>
            {
                // A failed save rolls back; the id goes back too, or the next save would update a
                // purchase that was never stored.
                int purchaseId = Purchase.PurchaseId;
                try
                {
                    DateTime now = DateTime.Now;
                    using (IDbConnection db = App.dbFactory.Open())
                    {
                        // The supplier's first name is copied into Purchase.Supplier on both
                        // insert and update.
                        var supplier = db.SingleById<Contacts>(Purchase.SupplierId);
                        if (supplier == null)
                            supplier = new Contacts { FirstName = Language.Other };
                        using (IDbTransaction transaction = db.OpenTransaction())
                        {
                            #region Purchase
                            // Id 0 marks a purchase never stored. Insert with selectIdentity
                            // returns the new key, which the lines below use as their PurchaseId.
                            if (Purchase.PurchaseId == 0)
                            {
                                Purchase.StoreId = App.loginInfo.StoreId;
                                Purchase.Supplier = supplier.FirstName;
                                Purchase.CreateDate = now;
                                Purchase.UpdateDate = now;
                                Purchase.CreateBy = App.loginInfo.Username;
                                Purchase.PurchaseId = Convert.ToInt32(db.Insert(Purchase, true));
                            }
                            else
                            {
                                Purchase.Supplier = supplier.FirstName;
                                Purchase.UpdateDate = now;
                                db.Update(Purchase);
                            }
                            #endregion
                            #region Purchase Item
                            // Stored lines are read once, before any writes. They decide both
                            // which screen lines are updates and which stored lines get deleted.
                            var existingItem = db.Select<PurchaseItem>(f => f.PurchaseId == Purchase.PurchaseId);
                            var existingItemIds = existingItem.Select(f => f.PurchaseItemId);

                            var currentItemIds = new List<int>();
                            foreach (var item in Items)
                            {
                                // Lines with zero or negative quantity are not written. If they
                                // were stored before, they stay out of currentItemIds and are
                                // deleted below.
                                if (item.Quantity <= 0)
                                    continue;

                                // newQuantity is the stock change. A new line adds its full
                                // quantity. A stored line adds the difference: stored 5, now 8
                                // gives +3; now 2 gives −3.
                                double newQuantity = item.Quantity;

                                PurchaseItem newItem = null;
                                bool exists = existingItemIds.Contains(item.PurchaseItemId);
                                if (exists)
                                {
                                    // The row is read again. If it no longer exists, it falls
                                    // through to the insert path.
                                    newItem = db.Single<PurchaseItem>(t => t.PurchaseItemId == item.PurchaseItemId);
                                }
                                if (newItem == null)
                                {
                                    exists = false;
                                    newItem = new PurchaseItem();
                                }
                                else
                                {
                                    newQuantity = newQuantity - newItem.Quantity;
                                }

                                newItem.CategoryId = item.CategoryId;
                                newItem.ItemId = item.ItemId;
                                newItem.Name = item.Name;
                                newItem.Code = item.Code;
                                newItem.PurchaseId = Purchase.PurchaseId;
                                newItem.Date = Purchase.Date;
                                newItem.Price = item.Price;
                                newItem.Quantity = item.Quantity;
                                newItem.Subtotal = item.Subtotal;
                                newItem.Discount = item.Discount;

                                newItem.StoreId = App.loginInfo.StoreId;
                                // CreateDate is set to now on every save, updated lines included.
                                newItem.CreateDate = now;
                                if (exists)
                                {
                                    db.Update(newItem);
                                    // Only updated ids are collected. Newly inserted ids were
                                    // never in existingItemIds, so the Except below does not need
                                    // them.
                                    currentItemIds.Add(newItem.PurchaseItemId);
                                }
                                else
                                {
                                    newItem.PurchaseItemId = Convert.ToInt32(db.Insert(newItem, true));
                                }
                                //update item
                                db.UpdateAdd<Item>(() => new Item { Quantity = newQuantity }, t => t.ItemId == item.ItemId && t.StockTracking == true);
                            }
                            #endregion
                            #region Purchase Item to be deleted
                            // Stored ids minus kept ids: stored 11, 12, 13 with 11 and 13 still
                            // saved leaves 12 to delete.
                            var itemNeedToBeDeleted = existingItemIds.Except(currentItemIds).ToList();
                            foreach (int id in itemNeedToBeDeleted)
                            {
                                var item = existingItem.FirstOrDefault(e => e.PurchaseItemId == id);
                                if (item != null)
                                {
                                    // The line's stored quantity is taken back out of stock before
                                    // the row is deleted.
                                    db.UpdateAdd<Item>(() => new Item { Quantity = -item.Quantity }, t => t.ItemId == item.ItemId && t.StockTracking == true);
                                    db.DeleteById<PurchaseItem>(id);
                                }
                            }
                            #endregion
                            // An exception before this point disposes the transaction uncommitted,
                            // which rolls back the purchase, line and stock changes together.
                            transaction.Commit();
                        }
                    }

                    App.ToastMessage(Language.SuccessfullySubmitted, MessageType.Success);
                    // The page is left only after a successful commit. On failure the user stays
                    // on the form with their edits.
                    App.LoadPage(new PurchaseList(), Language.Purchase);
                }
                catch (Exception ex)
                {
                    Purchase.PurchaseId = purchaseId;
                    App.ToastMessage(ex.Message, MessageType.Error);
                    LogHelper.WriteLog(GetType(), ex);
                }
            }));
        /// <summary>
        /// Replaces Purchase and Items with new objects rather than filling the existing ones. An
        /// unknown id gives a blank purchase with no lines.
        /// </summary>
        internal void LoadItem(int id)
        {
            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    Purchase = db.SingleById<Purchase>(id);
                    if (Purchase == null)
                    {
                        Purchase = new Purchase();
                        Items = new ObservableCollection<PurchaseItemView>();
                    }
                    else
                    {
                        // Lines keep their stored PurchaseItemId, so a later Save updates them
                        // instead of inserting duplicates.
                        IEnumerable<PurchaseItemView> q = db.Select<PurchaseItem>(p => p.PurchaseId == Purchase.PurchaseId)
                                                            .Select(p => new PurchaseItemView
                                                            {
                                                                PurchaseId = id,
                                                                PurchaseItemId = p.PurchaseItemId,
                                                                ItemId = p.ItemId,
                                                                CategoryId = p.CategoryId,
                                                                Code = p.Code,
                                                                Name = p.Name,
                                                                Price = p.Price,
                                                                Discount = p.Discount,
                                                                Quantity = p.Quantity
                                                            });
                        Items = new ObservableCollection<PurchaseItemView>(q);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only shown, and whatever Purchase and Items hold at that moment stay
                // in place.
                App.ToastMessage(ex.Message, MessageType.Error);
            }
            // Both properties are plain auto-properties, so bindings see the replaced objects only
            // through these calls. They run even after a failure.
            RaisePropertyChanged("Purchase");
            RaisePropertyChanged("Items");
        }
    }
}

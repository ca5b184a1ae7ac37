/*
 * Builds a return against an already paid order. An invoice number loads that order and its items
 * for the logged-in store. An item code or name then adds a return line drawn from those items,
 * and the plus, minus and delete commands adjust lines, each change recomputing the return's
 * totals in ResetOrderTotal. Saving stores the return, updates the source order, prints the chosen
 * receipts and opens the return list. LoadItem reopens a saved return with its lines and source
 * order, and a return with an id is not saved again.
 */
namespace SymeVik.ViewModels
{
    using SymeVik.Helper;
    using SymeVik.Languages;
    using SymeVik.Model;
    using SymeVik.Views;
    using Prism.Commands;
    using Prism.Mvvm;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using ServiceStack.OrmLite;
    using Store = SymeVik.Model.Store;

    public class ReturnCreateViewModel : BindableBase
    {
        DelegateCommand<Object> _InvoiceNoOnEnterCommand, _ItemCodeOnEnterCommand;
        DelegateCommand<Object> _QuantityPlusCommand, _QuantityDecCommand, _DeleteCommand;
        DelegateCommand<Object> _PrintCommand, _SaveCommand;

        public ObservableCollection<OrderItemView> Items { get; set; }
        public String InvoiceNo { get; set; }
        public String Keywords { get; set; }

        public Order PaidOrder { get; set; }
        /// <summary>
        /// Items of the loaded paid order; item search draws from it, and ResetOrderTotal looks up
        /// each line's taxes here by OrderItemId.
        /// </summary>
        List<OrderItem> PaidOrderItems { get; set; }

        public OrderReturn ReturnOrder { get; set; }
        public PrintingType PrintingType { get; set; }

        public ReturnCreateViewModel()
        {
            this.PaidOrder = new Order();
            this.PaidOrderItems = new List<OrderItem>();
            this.ReturnOrder = new OrderReturn();
            this.Items = new ObservableCollection<OrderItemView>();
            this.PrintingType = new PrintingType();
        }

        #region COMMANDS
        public DelegateCommand<Object> InvoiceNoOnEnterCommand => _InvoiceNoOnEnterCommand ?? (_InvoiceNoOnEnterCommand = new DelegateCommand<Object>((x) =>
        {
            if (String.IsNullOrEmpty(InvoiceNo)) { return; }
            // LoadOrder reports its own errors as a toast, so PaidOrder is announced even when the
            // lookup failed and the previous order stays.
            LoadOrder(InvoiceNo);
            RaisePropertyChanged("PaidOrder");
        }));

        public DelegateCommand<Object> ItemCodeOnEnterCommand => _ItemCodeOnEnterCommand ?? (_ItemCodeOnEnterCommand = new DelegateCommand<Object>((x) =>
        {
            if (String.IsNullOrEmpty(Keywords)) { return; }
            try
            {
                // A line matches on exact code or on a case-insensitive part of its name, within
                // the current paid order; the first match in load order wins.
                var item = PaidOrderItems.Where(p => (p.Code == Keywords || p.Name.IndexOf(Keywords, StringComparison.OrdinalIgnoreCase) > -1) && p.OrderId == this.PaidOrder.OrderId).FirstOrDefault();
                // Throwing routes the message to the toast in the catch below; Keywords is cleared
                // only when a line was added.
                if (item == null) { throw new Exception(Language.TheItemDoesNotExist); }

                AppendItem(item);
                Keywords = "";
                RaisePropertyChanged("Keywords");
            }
            catch (Exception exc)
            {
                App.ToastMessage(exc.Message, MessageType.Error);
            }
        }));

        public DelegateCommand<Object> QuantityPlusCommand => _QuantityPlusCommand ?? (_QuantityPlusCommand = new DelegateCommand<object>((x) =>
        {
            var item = (OrderItemView)x;
            // MaxQuantity is the quantity on the paid line, or on the saved return line after
            // LoadItem, so a line at quantity 3 with maximum 3 stays at 3.
            if (item != null && item.Quantity + 1 <= item.MaxQuantity)
            {
                item.Quantity += 1;
                this.ResetOrderTotal(this.Items);
            }
        }));

        public DelegateCommand<Object> QuantityDecCommand => _QuantityDecCommand ?? (_QuantityDecCommand = new DelegateCommand<object>((x) =>
        {
            var item = (OrderItemView)x;
            // Quantity may drop to zero; the line stays in Items until DeleteCommand removes it.
            if (item != null && item.Quantity - 1 >= 0)
            {
                item.Quantity -= 1;
                this.ResetOrderTotal(this.Items);
            }
        }));

        public DelegateCommand<Object> DeleteCommand => _DeleteCommand ?? (_DeleteCommand = new DelegateCommand<object>((x) =>
        {
            var item = (OrderItemView)x;
            if (item != null)
            {
                this.Items.Remove(item);
                this.ResetOrderTotal(this.Items);
            }
        }));

        public DelegateCommand<Object> PrintCommand => _PrintCommand ?? (_PrintCommand = new DelegateCommand<Object>((x) =>
        {
            try
            {
                if (this.PrintingType.CustomerReceipt || this.PrintingType.StoreReceipt)
                {
                    OrderHelper.PrintReturnReceipt(this.ReturnOrder, this.Items.ToList(), this.PrintingType, true);
                }
            }
            catch (Exception exc)
            {
                App.ToastMessage(exc.Message, MessageType.Error);
            }
        }));

        public DelegateCommand<Object> SaveCommand => _SaveCommand ?? (_SaveCommand = new DelegateCommand<object>((x) =>
        {
            // A return that already has an id, such as one opened through LoadItem, makes Save do
            // nothing and the page stays open.
            if (this.ReturnOrder.OrderReturnId > 0) { return; }

            // Invoice and customer are copied from the paid order; with no order loaded they come
            // from the empty Order made in the constructor.
            this.ReturnOrder.InvoiceNo = this.PaidOrder.InvoiceNo;
            this.ReturnOrder.CustomerId = this.PaidOrder.CustomerId;
            this.ReturnOrder.Customer = this.PaidOrder.Customer;
            try
            {
                var liItems = this.Items.ToList();
                // An empty return exits before the navigation below, so the page stays.
                if (!liItems.Any()) { return; }
                if (OrderHelper.SaveReturnOrder(this.ReturnOrder, liItems))
                {
                    // The source order is updated and receipts printed only when SaveReturnOrder
                    // reports success.
                    OrderHelper.UpdateOrder(this.PaidOrder.OrderId);
                    if (this.PrintingType.CustomerReceipt || this.PrintingType.StoreReceipt)
                    {
                        OrderHelper.PrintReturnReceipt(this.ReturnOrder, liItems, this.PrintingType, false);
                    }
                }
            }
            catch (Exception exc)
            {
                App.ToastMessage(exc.Message, MessageType.Error);
            }

            // Navigation also runs after a false result or a caught exception, once the toast is
            // shown.
            App.LoadPage(new ReturnList(), Language.Return);
        }));
        #endregion
        void AppendItem(OrderItem item)
        {
            // A paid line with no quantity left cannot be returned; the caller's catch shows this
            // message.
            if (item.Quantity <= 0) { throw new Exception(Language.ThereAreNotEnoughItemInTheCurrentOrder); }

            var orderItem = this.Items.FirstOrDefault(p => p.ItemId == item.ItemId);
            if (orderItem != null)
            {
                // A repeat scan adds one up to the maximum; at the maximum the line is left
                // unchanged but totals are still recomputed.
                if (orderItem.Quantity + 1 <= orderItem.MaxQuantity)
                {
                    orderItem.Quantity += 1;
                }
            }
            else
            {
                // A new line starts at the full paid quantity, not at 1: a line paid as 5 enters
                // with quantity 5 and maximum 5, so scanning it again changes nothing.
                orderItem = new OrderItemView
                {
                    OrderItemId = item.OrderItemId,
                    ItemId = item.ItemId,
                    CategoryId = item.CategoryId,
                    Name = item.Name,
                    Code = item.Code,
                    Quantity = item.Quantity,
                    MaxQuantity = item.Quantity,
                    CostPrice = item.CostPrice,
                    RetailPrice = item.RetailPrice,
                    Discount = item.Discount,
                    OrderId = item.OrderId
                };
                this.Items.Add(orderItem);
            }
            ResetOrderTotal(this.Items);
        }

        void ResetOrderTotal(ObservableCollection<OrderItemView> items)
        {
            // Totals are rebuilt from scratch on every change, so these three accumulators start
            // at zero.
            this.ReturnOrder.Discount = decimal.Zero;
            this.ReturnOrder.Profit = decimal.Zero;
            this.ReturnOrder.Tax = decimal.Zero;
            foreach (var item in items)
            {
                var orderItem = PaidOrderItems.FirstOrDefault(i => i.OrderItemId == item.OrderItemId);
                // A line without a matching paid item or tax list adds no profit, discount or tax,
                // though its subtotal still counts in the sum below.
                if (orderItem == null || orderItem.Taxes == null) { continue; }

                // Profit is the line subtotal minus unit cost times quantity: subtotal 20, cost 6
                // and quantity 2 give 8.
                this.ReturnOrder.Profit += item.Subtotal - item.CostPrice * (decimal)item.Quantity;
                this.ReturnOrder.Discount += item.Discount * (decimal)item.Quantity;
                foreach (var t in orderItem.Taxes.Where(t => t.OrderItemId == item.OrderItemId))
                {
                    if (t.TaxType == TaxType.Fixed)
                    {
                        // A fixed tax is charged per unit: rate 0.5 on quantity 2 adds 1.
                        this.ReturnOrder.Tax += (decimal)(t.Rate * item.Quantity);
                    }
                    else
                    {
                        // Any other tax type is a percentage of the line subtotal: rate 10 on
                        // subtotal 20 adds 2.
                        this.ReturnOrder.Tax += (decimal)t.Rate / 100 * item.Subtotal;
                    }
                }
            }
            this.ReturnOrder.Subtotal = items.Sum(o => o.Subtotal);
            // Total adds tax to the subtotal; the accumulated discount is not subtracted here.
            this.ReturnOrder.Total = this.ReturnOrder.Subtotal + this.ReturnOrder.Tax;
            RaisePropertyChanged("ReturnOrder");
        }

        void LoadOrder(String invoiceNo)
        {
            try
            {
                // The lookup uses the value returned by Common.GetInvoice, not the raw text, and
                // only matches orders of the logged-in store.
                invoiceNo = Common.GetInvoice(invoiceNo);
                using (var dbConn = App.dbFactory.Open())
                {
                    var paidOrder = dbConn.Single<Order>(c => c.InvoiceNo == invoiceNo && c.StoreId == App.loginInfo.StoreId);
                    // On a missing order, PaidOrder and PaidOrderItems keep their previous
                    // contents, so PaidOrder is never null.
                    if (paidOrder == null) { throw new Exception(Language.TheOrderDoesNotExists); }

                    this.PaidOrder = paidOrder;
                    // Store holds the store's name, or null when no store row has that id.
                    this.PaidOrder.Store = dbConn.SingleById < Store>(this.PaidOrder.StoreId)?.Name;
                    // LoadSelect, unlike Select, also loads the items' reference properties.
                    this.PaidOrderItems = dbConn.LoadSelect<OrderItem>(c => c.OrderId == this.PaidOrder.OrderId);
                }
            }
            catch (Exception exc)
            {
                App.ToastMessage(exc.Message, MessageType.Error);
            }
        }
        internal void LoadItem(int id = 0)
        {
            try
            {
                using (var dbConn = App.dbFactory.Open())
                {
                    // With the default id 0 or an unknown id, a fresh return replaces the current
                    // one and the method returns inside the try, so none of the notifications at
                    // its end are raised.
                    this.ReturnOrder = dbConn.SingleById<OrderReturn>(id);
                    if (this.ReturnOrder == null)
                    {
                        this.ReturnOrder = new OrderReturn();
                        return;
                    }
                    else
                    {
                        this.ReturnOrder.Store = dbConn.SingleById<Store>(this.ReturnOrder.StoreId)?.Name;
                        // Saved return lines become editable lines whose maximum is the saved
                        // quantity, so the plus command cannot raise them beyond it.
                        var items = dbConn.Select<OrderReturnItem>(o => o.OrderReturnId == id).Select(o => new OrderItemView
                        {
                            OrderItemId = o.OrderItemId,
                            ItemId = o.ItemId,
                            CategoryId = o.CategoryId,
                            Name = o.Name,
                            Code = o.Code,
                            Quantity = o.Quantity,
                            MaxQuantity = o.Quantity,
                            CostPrice = o.CostPrice,
                            RetailPrice = o.RetailPrice,
                            Discount = o.Discount,
                            OrderId = o.OrderId
                        });
                        this.Items = new ObservableCollection<OrderItemView>(items);
                    }
                }
                this.InvoiceNo = ReturnOrder.InvoiceNo;
                // Reloading the source order refills PaidOrderItems for later recalculation; the
                // stored totals are not recomputed here.
                this.LoadOrder(ReturnOrder.InvoiceNo);
            }
            catch (Exception exc)
            {
                App.ToastMessage(exc.Message, MessageType.Error);
            }
            RaisePropertyChanged("InvoiceNo");
            RaisePropertyChanged("PaidOrder");
            RaisePropertyChanged("ReturnOrder");
            RaisePropertyChanged("Items");
        }
    }
}

using ServiceStack.OrmLite;
using SymeVik.Languages;
using SymeVik.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;

namespace SymeVik.Helper
{
    /// <summary>
    /// Saves sales and returns with their lines, taxes and stock changes, recalculates saved
    /// orders, and prints their receipts on the terminal's receipt printer.
    /// Stock rule: a saved order, held or completed, holds its quantities off the stock of items
    /// with StockTracking; saving it again first gives back what it held, cancelling gives it all
    /// back (SalesDetailsViewModel), and a return gives back what is returned.
    /// </summary>
    public static class OrderHelper
    {
        static readonly Random _random = new Random();

        /// <summary>
        /// A new invoice number from the clock, year to millisecond: 4 March 2021 10:15:30.123
        /// gives "210304101530123". Fifteen digits fit Order.InvoiceNo and print as a CODE39
        /// barcode on the receipt.
        /// </summary>
        public static string GenerateInvoiceNo()
        {
            return DateTime.Now.ToString("yyMMddHHmmssfff");
        }

        /// <summary>
        /// A new item code: the clock to the second followed by `length` random digits, so
        /// GenerateCode(3) gives 15 digits such as "210304101530407", which fit the 15 characters
        /// of PurchaseItem.Code. The random tail keeps codes made in the same second (an import)
        /// apart.
        /// </summary>
        public static string GenerateCode(int length)
        {
            var code = DateTime.Now.ToString("yyMMddHHmmss");
            lock (_random)
            {
                for (int i = 0; i < length; i++)
                {
                    code += _random.Next(0, 10).ToString();
                }
            }
            return code;
        }

        /// <summary>
        /// Saves the order with its lines in one transaction and returns true; the order keeps
        /// its new OrderId. The totals, NetSales, Profit and the order taxes are worked out again
        /// from the lines (see CalculateOrder). A new order gets the signed-in store, user and
        /// creation date; every save stamps Date with now. An order that was saved before has its
        /// old lines and taxes replaced, and the stock its old lines held is given back first
        /// (not when it was cancelled, since cancelling already gave it back). Each line then
        /// takes its quantity off a tracked item and adds one to the item's OrderTotal, the rank
        /// of the register's Top list. A completed order left with a balance gets its first
        /// DuePayment row (what was paid and what is due), so the due list can take the rest.
        /// No line throws NoItemHasBeenSelected.
        /// </summary>
        public static bool SaveOrder(Order order, List<OrderItemView> items, OrderStatus status, int customerId)
        {
            if (items == null || !items.Any())
                throw new Exception(Language.NoItemHasBeenSelected);

            using (IDbConnection db = App.dbFactory.Open())
            {
                using (IDbTransaction trans = db.OpenTransaction())
                {
                    if (order.OrderId > 0)
                    {
                        var saved = db.SingleById<Order>(order.OrderId);
                        foreach (var old in db.Select<OrderItem>(o => o.OrderId == order.OrderId))
                        {
                            if (saved != null && saved.OrderStatus != OrderStatus.Cancelled)
                            {
                                db.UpdateAdd(() => new Item { Quantity = old.Quantity }, i => i.ItemId == old.ItemId && i.StockTracking == true);
                            }
                            db.UpdateAdd(() => new Item { OrderTotal = -1 }, i => i.ItemId == old.ItemId);
                            db.Delete<OrderItemTax>(t => t.OrderItemId == old.OrderItemId);
                        }
                        db.Delete<OrderItem>(o => o.OrderId == order.OrderId);
                        db.Delete<OrderTax>(t => t.OrderId == order.OrderId);

                        // The row was deleted meanwhile (sales report), so it is stored anew.
                        if (saved == null) order.OrderId = 0;
                    }

                    var customer = customerId > 0 ? db.SingleById<Contacts>(customerId) : null;
                    order.OrderStatus = status;
                    order.CustomerId = customerId;
                    order.Customer = customer?.Name.Trim();
                    order.Date = DateTime.Now;
                    if (order.CreateDate == null) order.CreateDate = order.Date;
                    if (string.IsNullOrEmpty(order.CreateBy)) order.CreateBy = App.loginInfo.Username;
                    if (order.StoreId == 0) order.StoreId = App.loginInfo.StoreId;

                    var orderItems = items.Select((item, index) => ToOrderItem(item, index, order)).ToList();
                    CalculateOrder(db, order, orderItems);

                    if (order.OrderId == 0)
                    {
                        order.OrderId = Convert.ToInt32(db.Insert(order, true));
                    }
                    else
                    {
                        db.Update(order);
                    }

                    foreach (var orderItem in orderItems)
                    {
                        orderItem.OrderId = order.OrderId;
                        orderItem.OrderItemId = Convert.ToInt32(db.Insert(orderItem, true));
                        foreach (var tax in orderItem.Taxes)
                        {
                            tax.OrderItemId = orderItem.OrderItemId;
                            db.Insert(tax);
                        }

                        db.UpdateAdd(() => new Item { Quantity = -orderItem.Quantity }, i => i.ItemId == orderItem.ItemId && i.StockTracking == true);
                        db.UpdateAdd(() => new Item { OrderTotal = 1 }, i => i.ItemId == orderItem.ItemId);
                    }

                    foreach (var tax in order.Taxes)
                    {
                        tax.OrderId = order.OrderId;
                        db.Insert(tax);
                    }

                    if (status == OrderStatus.Completed && order.DueAmount > 0 && db.Count<DuePayment>(d => d.OrderId == order.OrderId) == 0)
                    {
                        var now = DateTime.Now;
                        db.Insert(new DuePayment
                        {
                            InvoiceNo = order.InvoiceNo,
                            OrderId = order.OrderId,
                            ContactsId = order.CustomerId,
                            Contacts = order.Customer,
                            TotalAmount = order.Total,
                            ReceiveAmount = order.PaidAmount,
                            DueAmount = order.DueAmount,
                            Payby = order.Payby,
                            ReceiveDate = now,
                            CreateDate = now,
                            CreateBy = App.loginInfo.Username,
                            StoreId = order.StoreId
                        });
                    }

                    trans.Commit();
                }
            }
            return true;
        }

        /// <summary>
        /// Recalculates a saved order from its stored lines (after a return has lowered them, or
        /// from the sales details' Recalculate button): line subtotals, order totals, NetSales,
        /// Profit, due/change and the order tax rows. False when the order does not exist.
        /// </summary>
        public static bool UpdateOrder(int orderId)
        {
            using (IDbConnection db = App.dbFactory.Open())
            {
                var order = db.LoadSingleById<Order>(orderId);
                if (order == null)
                    return false;

                var orderItems = db.LoadSelect<OrderItem>(o => o.OrderId == orderId);
                using (IDbTransaction trans = db.OpenTransaction())
                {
                    CalculateOrder(db, order, orderItems);
                    foreach (var orderItem in orderItems)
                    {
                        db.Update(orderItem);
                    }

                    db.Delete<OrderTax>(t => t.OrderId == orderId);
                    foreach (var tax in order.Taxes)
                    {
                        tax.OrderId = orderId;
                        db.Insert(tax);
                    }
                    db.Update(order);

                    trans.Commit();
                }
            }
            return true;
        }

        /// <summary>
        /// Saves a return and its lines in one transaction and returns true; the return keeps its
        /// new OrderReturnId. Its totals are the ones the return screen worked out. Lines with
        /// quantity 0 return nothing and are not stored. Each returned quantity goes back onto a
        /// tracked item's stock and comes off the sold line of the paid order, which UpdateOrder
        /// then recalculates; so a line cannot be returned twice. The refund is paid back the way
        /// the order was paid unless Payby is already set. A saved return cannot be saved again
        /// (TheSavedReturnOrderCannotBeModified); a return of nothing throws NoItemHasBeenSelected.
        /// </summary>
        public static bool SaveReturnOrder(OrderReturn returnOrder, List<OrderItemView> items)
        {
            if (returnOrder.OrderReturnId > 0)
                throw new Exception(Language.TheSavedReturnOrderCannotBeModified);

            var lines = items == null ? new List<OrderItemView>() : items.Where(i => i.Quantity > 0).ToList();
            if (!lines.Any())
                throw new Exception(Language.NoItemHasBeenSelected);

            using (IDbConnection db = App.dbFactory.Open())
            {
                using (IDbTransaction trans = db.OpenTransaction())
                {
                    if (string.IsNullOrEmpty(returnOrder.Payby))
                        returnOrder.Payby = db.SingleById<Order>(lines[0].OrderId)?.Payby;
                    returnOrder.Date = DateTime.Now;
                    returnOrder.CreateBy = App.loginInfo.Username;
                    returnOrder.StoreId = App.loginInfo.StoreId;
                    returnOrder.OrderReturnId = Convert.ToInt32(db.Insert(returnOrder, true));

                    foreach (var line in lines)
                    {
                        db.Insert(new OrderReturnItem
                        {
                            OrderReturnId = returnOrder.OrderReturnId,
                            OrderId = line.OrderId,
                            OrderItemId = line.OrderItemId,
                            ItemId = line.ItemId,
                            CategoryId = line.CategoryId,
                            Name = line.Name,
                            Code = line.Code,
                            Quantity = line.Quantity,
                            CostPrice = line.CostPrice,
                            RetailPrice = line.RetailPrice,
                            Discount = line.Discount
                        });

                        db.UpdateAdd(() => new Item { Quantity = line.Quantity }, i => i.ItemId == line.ItemId && i.StockTracking == true);

                        var sold = db.SingleById<OrderItem>(line.OrderItemId);
                        if (sold != null)
                        {
                            sold.Quantity -= line.Quantity;
                            sold.Subtotal = (sold.RetailPrice - sold.Discount) * (decimal)sold.Quantity;
                            db.Update(sold);
                        }
                    }

                    trans.Commit();
                }
            }
            return true;
        }

        /// <summary>
        /// Prints the sale receipt of the lines on the register; openDrawer also kicks the cash
        /// drawer when the printer has one. The lines may not be saved yet (a bill printed before
        /// payment, or a held order changed since), so the order's tax rows, which the receipt
        /// lists, are worked out from them as SaveOrder does.
        /// </summary>
        public static void PrintReceipt(Order order, List<OrderItemView> items, PrintingType printingType, bool openDrawer)
        {
            var orderItems = items.Select((item, index) => ToOrderItem(item, index, order)).ToList();
            using (IDbConnection db = App.dbFactory.Open())
            {
                CalculateOrder(db, order, orderItems);
            }
            PrintOrderReceipt(order, orderItems, printingType, openDrawer);
        }

        /// <summary>
        /// Reprints the sale receipt of a saved order; the drawer stays shut.
        /// </summary>
        public static void PrintReceipt(Order order, List<OrderItem> items, PrintingType printingType)
        {
            PrintOrderReceipt(order, items, printingType, false);
        }

        /// <summary>
        /// Prints the return receipt of the returned lines (quantity 0 lines are left off).
        /// </summary>
        public static void PrintReturnReceipt(OrderReturn returnOrder, List<OrderItemView> items, PrintingType printingType, bool openDrawer)
        {
            var returnItems = items.Where(i => i.Quantity > 0).Select((item, index) => new OrderItem
            {
                OrderId = item.OrderId,
                ItemId = item.ItemId,
                CategoryId = item.CategoryId,
                Name = item.Name,
                Code = item.Code,
                Unit = item.Unit,
                Quantity = item.Quantity,
                RetailPrice = item.RetailPrice,
                CostPrice = item.CostPrice,
                Discount = item.Discount,
                Subtotal = item.Subtotal,
                Date = returnOrder.Date,
                Sort = index
            }).ToList();

            Store store;
            ReceiptPrinter printer;
            Contacts customer = null;
            using (IDbConnection db = App.dbFactory.Open())
            {
                printer = GetReceiptPrinter(db);
                store = GetStore(db, returnOrder.StoreId);
                if (returnOrder.CustomerId > 0)
                    customer = db.SingleById<Contacts>(returnOrder.CustomerId);
            }

            Print(store, p => p.PrintReturnReceipt(printingType, store, returnOrder, returnItems, printer, customer, openDrawer && printer.ConnectCashDrawer));
        }

        /// <summary>
        /// Fetches the printer, the store with its enabled taxes (their numbers are printed), the
        /// order taxes when the order has none in memory, and the customer, then prints.
        /// </summary>
        static void PrintOrderReceipt(Order order, List<OrderItem> items, PrintingType printingType, bool openDrawer)
        {
            Store store;
            ReceiptPrinter printer;
            Contacts customer = null;
            using (IDbConnection db = App.dbFactory.Open())
            {
                printer = GetReceiptPrinter(db);
                store = GetStore(db, order.StoreId);
                if ((order.Taxes == null || !order.Taxes.Any()) && order.OrderId > 0)
                    order.Taxes = db.Select<OrderTax>(t => t.OrderId == order.OrderId);
                if (order.CustomerId > 0)
                    customer = db.SingleById<Contacts>(order.CustomerId);
            }

            Print(store, p => p.PrintOrderReceipt(printingType, store, order, items, printer, customer, openDrawer && printer.ConnectCashDrawer));
        }

        /// <summary>
        /// The receipt printer of this terminal (App.loginInfo.TerminalId → Terminal.PrinterId),
        /// as MainWindow's drawer button finds it.
        /// </summary>
        static ReceiptPrinter GetReceiptPrinter(IDbConnection db)
        {
            Terminal terminal = db.SingleById<Terminal>(App.loginInfo.TerminalId);
            if (terminal == null)
                throw new Exception(Language.TerminalDeviceNeedToSetUpFirst);

            ReceiptPrinter printer = db.SingleById<ReceiptPrinter>(terminal.PrinterId);
            if (printer == null)
                throw new Exception(Language.TerminalPrinterNeedToSetUpFirst);
            return printer;
        }

        /// <summary>
        /// The order's store (the signed-in store for an order not saved yet) with its enabled
        /// taxes.
        /// </summary>
        static Store GetStore(IDbConnection db, int storeId)
        {
            Store store = db.SingleById<Store>(storeId > 0 ? storeId : App.loginInfo.StoreId);
            store.Taxes = db.Select<Tax>(t => t.StoreId == store.StoreId && t.Enable == true);
            return store;
        }

        /// <summary>
        /// Prints in the store's culture (receipt texts, currency and dates). TerminalData sets
        /// that culture on the calling thread, so the screen's culture is put back afterwards.
        /// </summary>
        static void Print(Store store, Action<TerminalPrinting> print)
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            var uiCulture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                print(new TerminalPrinting(string.IsNullOrEmpty(store.CurrentCulture) ? App.CurrentCulture : store.CurrentCulture));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }

        /// <summary>
        /// A screen line as an order line at position `sort`, with its taxes.
        /// </summary>
        static OrderItem ToOrderItem(OrderItemView item, int sort, Order order)
        {
            return new OrderItem
            {
                OrderId = order.OrderId,
                ItemId = item.ItemId,
                CategoryId = item.CategoryId,
                Name = item.Name,
                Code = item.Code,
                Size = item.Size,
                Color = item.Color,
                Brand = item.Brand,
                Unit = item.Unit,
                Description = item.Description,
                Quantity = item.Quantity,
                RetailPrice = item.RetailPrice,
                CostPrice = item.CostPrice,
                Discount = item.Discount,
                Subtotal = item.Subtotal,
                Date = order.Date,
                Sort = sort,
                Taxes = item.Taxes == null ? new List<OrderItemTax>() : item.Taxes.Select(t => new OrderItemTax
                {
                    Name = t.Name,
                    TaxType = t.TaxType,
                    Rate = t.Rate
                }).ToList()
            };
        }

        /// <summary>
        /// Works the order's figures out from its lines, with the screens' rules:
        /// line Subtotal = (RetailPrice - Discount) × Quantity; Discount = Σ Discount × Quantity;
        /// a Fixed tax adds Rate × Quantity, any other tax Rate % of the line subtotal, summed into
        /// Tax and into the order tax row of the same name (rows the order already lists, such as
        /// every store tax on an invoice, stay with their amount rebuilt);
        /// Total = Subtotal + Tax + ShippingFee; DueAmount or ChangeAmount from PaidAmount.
        /// Profit per line follows the line's category: Regular = Subtotal - CostPrice × Quantity,
        /// Percent = ProfitValue % of Subtotal, Fixed = ProfitValue × Quantity. NetSales counts a
        /// line's Subtotal, or only its profit when the category uses gross profit as net sales.
        /// </summary>
        static void CalculateOrder(IDbConnection db, Order order, List<OrderItem> items)
        {
            var categories = new Dictionary<int, Category>();
            order.Discount = 0m;
            order.Tax = 0m;
            order.Profit = 0m;
            order.NetSales = 0m;
            order.Taxes = (order.Taxes ?? new List<OrderTax>()).Select(t => new OrderTax { Name = t.Name }).ToList();

            foreach (var item in items)
            {
                var quantity = (decimal)item.Quantity;
                item.Subtotal = (item.RetailPrice - item.Discount) * quantity;
                order.Discount += item.Discount * quantity;

                foreach (var tax in item.Taxes ?? new List<OrderItemTax>())
                {
                    var amount = tax.TaxType == TaxType.Fixed ? (decimal)tax.Rate * quantity : (decimal)tax.Rate / 100 * item.Subtotal;
                    order.Tax += amount;
                    var orderTax = order.Taxes.FirstOrDefault(t => t.Name == tax.Name);
                    if (orderTax == null)
                    {
                        order.Taxes.Add(new OrderTax { Name = tax.Name, Amount = amount });
                    }
                    else
                    {
                        orderTax.Amount += amount;
                    }
                }

                Category category;
                if (!categories.TryGetValue(item.CategoryId, out category))
                {
                    category = item.CategoryId > 0 ? db.SingleById<Category>(item.CategoryId) : null;
                    categories.Add(item.CategoryId, category);
                }

                decimal profit;
                if (category != null && category.ProfitType == ProfitType.Percent)
                    profit = item.Subtotal * (decimal)category.ProfitValue / 100;
                else if (category != null && category.ProfitType == ProfitType.Fixed)
                    profit = (decimal)category.ProfitValue * quantity;
                else
                    profit = item.Subtotal - item.CostPrice * quantity;

                order.Profit += profit;
                order.NetSales += category != null && category.ProfitAsNetSales ? profit : item.Subtotal;
            }

            order.Subtotal = items.Sum(i => i.Subtotal);
            order.Total = order.Subtotal + order.Tax + order.ShippingFee;

            var balance = order.Total - order.PaidAmount;
            order.DueAmount = balance > 0m ? balance : 0m;
            order.ChangeAmount = balance > 0m ? 0m : -balance;
        }
    }
}

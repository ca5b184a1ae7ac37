/*
 * Runs a point-of-sale register screen: it builds an order from scanned codes, search suggestions,
 * product tiles or free-form lines, keeps its totals current and saves it as pended or completed.
 * Every change to the line collection goes through ResetOrderTotal, which recomputes discount,
 * tax, total, due and change on the shared Order and then publishes the order and its lines to the
 * customer screen. Product tiles come from two queries: LoadTop for the best sellers and
 * LoadProducts for a category, one page at a time. Editing commands check CanEdit, which stays
 * true only while the current Order's status is below Completed.
 */
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using SymeVik.Providers;
using SymeVik.Views;
using Prism.Commands;
using Prism.Mvvm;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Speech.Synthesis;
using System.Windows;

namespace SymeVik.ViewModels {
    public partial class SalesRegisterViewModel : BindableBase
    {
        /// <summary>
        /// Number of product tiles per page in LoadProducts; it sets both the skip offset and the
        /// page count.
        /// </summary>
        readonly int _pageSize = 30;
        /// <summary>
        /// Set only by LoadProducts from the filtered row count, and used as the upper bound by
        /// NextPageCommand.
        /// </summary>
        private int _totalPages;

        public ObservableCollection<OrderItemView> Items { get; set; }
        public List<Category> Categories { get; set; }
        public ObservableCollection<Item> Products { get; set; }
        public string ItemCode { get; set; }
        public int ProductWidth { get; set; }
        public PrintingType PrintingType { get; set; }
        public bool IsPayment { get; set; }
        public string Keywords { get; set; }
        public ItemSuggestionProvider ItemSuggestionProvider { get; set; }
        public ItemSuggestion ItemSuggestion { get; set; }

        public CustomerSuggestionProvider CustomerSuggestionProvider { get; set; }
        public CustomerSuggestion CustomerSuggestion { get; set; }

        public int Page { get; set; } = 1;
        /// <summary>
        /// Shown as page over total, for example "2 / 3". Page has no change notification of its
        /// own, so LoadProducts raises this property instead.
        /// </summary>
        public string CurrentPage => $"{Page} / {_totalPages}";
        public Order Order { get; set; }
        public OrderItemView SelectedItem { get; set; }
        public Item SelectedProduct { get; set; }
        public DiscountType DiscountType { get; set; }
        public Category SelectedCategory { get; set; }
        /// <summary>
        /// Derived from Order on every read; the setter ignores any value it is given.
        /// </summary>
        public bool CanEdit
        {
            get { return Order != null && Order.OrderStatus < OrderStatus.Completed; }
            set { }
        }

        /// <summary>
        /// The order of steps matters: Categories and the printing flags are loaded first, Order
        /// must exist before LoadItems reads its OrderId, and Products must exist before LoadTop
        /// clears and fills it.
        /// </summary>
        public SalesRegisterViewModel()
        {
            try
            {
                using (var connection = App.dbFactory.Open())
                {
                    // Loads only this store's categories, ordered by their Sort value.
                    Categories = connection.Select<Category>(c => c.StoreId == App.loginInfo.StoreId)
                        .OrderBy(c => c.Sort).ToList();

                    // If one printer is enabled, both receipt kinds are switched on; with none,
                    // both are off.
                    var receiptPrinter = connection.Single<ReceiptPrinter>(p => p.Enabled == true);

                    PrintingType = new PrintingType { CustomerReceipt = receiptPrinter != null, StoreReceipt = receiptPrinter != null };
                }
            }
            catch
            {
                // If the database fails, the screen still opens with no categories and default
                // printing flags.
                Categories = new List<Category>();
                PrintingType = new PrintingType();
            }

            // Adds a pseudo-category with id 0 at the front even after a failure. LoadProducts
            // adds no category filter for id 0, so choosing it lists every product in the store.
            Categories.Insert(0, new Category() { CategoryId = 0, Name = Language.Top });
            Order = new Order() { InvoiceNo = OrderHelper.GenerateInvoiceNo() };
            Items = new ObservableCollection<OrderItemView>();
            Products = new ObservableCollection<Item>();

            LoadItems(Order.OrderId);
            IsPayment = false;
            DiscountType = DiscountType.Percent;
            ProductWidth = 240;

            LoadTop();
        }

        DelegateCommand<object> _ItemCodeOnEnterCommand;
        /// <summary>
        /// Handles Enter in the code box. The lookup matches the code exactly and takes the first
        /// item found, loading its references with it so the item's taxes can be copied.
        /// </summary>
        public DelegateCommand<object> ItemCodeOnEnterCommand => _ItemCodeOnEnterCommand ??
            (_ItemCodeOnEnterCommand = new DelegateCommand<object>((x) =>
            {
                try
                {
                    // Does nothing on a locked order or an empty box; the finally block below
                    // still clears the box.
                    if (!CanEdit || string.IsNullOrEmpty(ItemCode)) return;
                    using (var connection = App.dbFactory.Open())
                    {
                        var entity = connection.LoadSelect<Item>(p => p.Code == ItemCode).FirstOrDefault();
                        if (entity == null) return;
                        AppendItem(entity);
                    }
                }
                catch { }
                finally
                {
                    // Runs on a match, no match or an error alike, so the next scan always starts
                    // from an empty box.
                    ItemCode = "";
                    RaisePropertyChanged("ItemCode");
                }
            }));

        DelegateCommand<object> _SearchCommand;
        /// <summary>
        /// Adds the item chosen in the search suggestion box. A suggestion that no longer exists in
        /// the database is ignored.
        /// </summary>
        public DelegateCommand<object> SearchCommand => _SearchCommand ??
            (_SearchCommand = new DelegateCommand<object>((x) =>
            {
                App.DoEvents();
                if (ItemSuggestion == null) return;
                try
                {
                    using (var connection = App.dbFactory.Open())
                    {
                        // Loads the full item by the suggestion's id so its stock and taxes are
                        // present for AppendItem.
                        var item = connection.LoadSingleById<Item>(ItemSuggestion.Id);
                        if (item != null)
                        {
                            AppendItem(item);
                            // Clears the box after AppendItem returns, even when AppendItem
                            // refused an out-of-stock item.
                            ItemSuggestion = null;
                            RaisePropertyChanged("ItemSuggestion");
                        }
                    }
                }
                catch { }
            }));

        DelegateCommand<object> _NewCommand;
        /// <summary>
        /// Starts a blank order without saving the current one.
        /// </summary>
        public DelegateCommand<object> NewCommand => _NewCommand ??
            (_NewCommand = new DelegateCommand<object>((x) =>
            {
                Items.Clear();
                // The new Order can change CanEdit, so both properties are raised.
                Order = new Order();
                Order.InvoiceNo = OrderHelper.GenerateInvoiceNo();
                RaisePropertyChanged("Order");
                RaisePropertyChanged("CanEdit");

                // Sends the empty order to the customer screen.
                DisplayCustomerScreen(Order, Items.ToList());
            }));

        DelegateCommand<object> _AddCustomerCommand;
        public DelegateCommand<object> AddCustomerCommand => _AddCustomerCommand ??
            (_AddCustomerCommand = new DelegateCommand<object>((x) =>
            {
                // Opens the contact form with id 0 for the customer contact type.
                App.LoadPage(new ContactsCreate(0, ContactsType.Customer), Language.Contacts);
            }));

        DelegateCommand<object> _PaymentCommand;
        /// <summary>
        /// Switches the view into payment mode and reads the total aloud.
        /// </summary>
        public DelegateCommand<object> PaymentCommand => _PaymentCommand ??
            (_PaymentCommand = new DelegateCommand<object>((x) =>
            {
                IsPayment = true;
                RaisePropertyChanged("IsPayment");
                try
                {
                    // Speech errors are swallowed, so payment mode still opens when no audio
                    // device is present.
                    SpeechSynthesizer synthesizer = new SpeechSynthesizer();
                    // Negative rates on the .NET speech synthesizer speak more slowly than the
                    // default rate of 0.
                    synthesizer.Rate = -2;
                    synthesizer.SetOutputToDefaultAudioDevice();
                    // SpeakAsync returns at once, so the UI does not wait for the speech to
                    // finish. The total is formatted as currency for the current culture.
                    synthesizer.SpeakAsync(Order.Total.ToString("C"));
                }
                catch { }
            }));

        DelegateCommand<object> _SuspendCommand;
        /// <summary>
        /// Saves the order with the Pended status so it can be reopened later through LoadOrder.
        /// </summary>
        public DelegateCommand<object> SuspendCommand => _SuspendCommand ??
            (_SuspendCommand = new DelegateCommand<object>((x) =>
            {
                // A customer id of 0 is passed when no customer was picked.
                int customerId = this.CustomerSuggestion == null ? 0 : CustomerSuggestion.Id;
                try
                {
                    // Only a true result clears the lines and starts a new invoice. A false result
                    // or an exception leaves the current order in place.
                    if (OrderHelper.SaveOrder(this.Order, Items.ToList(), OrderStatus.Pended, customerId))
                    {
                        Items.Clear();
                        // The new Order is announced by the RaisePropertyChanged call below, which
                        // runs after success or failure alike.
                        Order = new Order() { InvoiceNo = OrderHelper.GenerateInvoiceNo() };
                        App.ToastMessage(Language.SuccessfullySubmitted, MessageType.Success);
                    }
                }
                catch (Exception ex)
                {
                    App.ToastMessage(ex.Message, MessageType.Error);
                    LogHelper.WriteLog(GetType(), ex);
                }
                App.DoEvents();
                RaisePropertyChanged("Order");

                DisplayCustomerScreen(Order, Items.ToList());
            }));

        DelegateCommand<object> _CompleteCommand;
        /// <summary>
        /// Saves the order as Completed, prints it if enabled, refreshes the best sellers and
        /// starts a new invoice.
        /// </summary>
        public DelegateCommand<object> CompleteCommand => _CompleteCommand ??
            (_CompleteCommand = new DelegateCommand<object>((x) =>
            {
                int customerId = this.CustomerSuggestion == null ? 0 : CustomerSuggestion.Id;
                try
                {
                    // Printing happens inside this success branch and before Items.Clear, because
                    // it reads the current Order and lines.
                    if (OrderHelper.SaveOrder(Order, Items.ToList(), OrderStatus.Completed, customerId))
                    {
                        if (PrintingType.CustomerReceipt || PrintingType.StoreReceipt)
                        {
                            // Passes true here, while PrintCommand passes false.
                            OrderHelper.PrintReceipt(Order, Items.ToList(), PrintingType, true);
                        }

                        // LoadTop also resets SelectedCategory to the first entry, which is why
                        // Products and SelectedCategory are raised further down.
                        LoadTop();

                        Items.Clear();
                        Order = new Order() { InvoiceNo = OrderHelper.GenerateInvoiceNo() };
                        App.ToastMessage(Language.SuccessfullySubmitted, MessageType.Success);
                    }
                }
                catch (Exception ex)
                {
                    App.ToastMessage(ex.Message, MessageType.Error);
                    LogHelper.WriteLog(GetType(), ex);
                }
                App.DoEvents();

                // Payment mode is left whether or not the save worked.
                IsPayment = false;
                RaisePropertyChanged("IsPayment");
                RaisePropertyChanged("Order");
                RaisePropertyChanged("Products");
                RaisePropertyChanged("SelectedCategory");

                DisplayCustomerScreen(Order, Items.ToList());
            }));

        DelegateCommand<object> _PrintCommand;

        /// <summary>
        /// Prints the current order again, with no save. Errors are shown as a toast but not
        /// logged.
        /// </summary>
        public DelegateCommand<object> PrintCommand => _PrintCommand ??
            (_PrintCommand = new DelegateCommand<object>((x) =>
            {
                if (PrintingType.StoreReceipt || PrintingType.CustomerReceipt)
                {
                    try
                    {
                        OrderHelper.PrintReceipt(Order, Items.ToList(), PrintingType, false);
                    }
                    catch (Exception ex)
                    {
                        App.ToastMessage(ex.Message, MessageType.Error);
                    }
                }
            }));

        DelegateCommand<object> _BackCommand;
        /// <summary>
        /// Returns from payment mode to editing without changing the order.
        /// </summary>
        public DelegateCommand<object> BackCommand => _BackCommand ??
            (_BackCommand = new DelegateCommand<object>((x) =>
            {
                IsPayment = false;
                RaisePropertyChanged("IsPayment");
            }));

        DelegateCommand<object> _CategorySelectedCommand;
        /// <summary>
        /// With no selection, a new Category is used; its default id of 0 lists every product.
        /// </summary>
        public DelegateCommand<object> CategorySelectedCommand => _CategorySelectedCommand ??
            (_CategorySelectedCommand = new DelegateCommand<object>((x) =>
            {
                var category = SelectedCategory == null ? new Category() : SelectedCategory;
                // A new category always starts on its first page.
                Page = 1;
                LoadProducts(category.CategoryId, Page);
            }));

        DelegateCommand<object> _NextPageCommand;
        /// <summary>
        /// Stops at the last page. If the filter has no products, _totalPages is 0 and the check
        /// also stops.
        /// </summary>
        public DelegateCommand<object> NextPageCommand => _NextPageCommand ??
            (_NextPageCommand = new DelegateCommand<object>((x) =>
            {
                if (Page >= _totalPages) return;
                Page = Page + 1;
                var category = SelectedCategory == null ? new Category() : SelectedCategory;
                LoadProducts(category.CategoryId, Page);
            }));

        DelegateCommand<object> _PrevPageCommand;
        /// <summary>
        /// Stops at page 1.
        /// </summary>
        public DelegateCommand<object> PrevPageCommand => _PrevPageCommand ??
            (_PrevPageCommand = new DelegateCommand<object>((x) =>
            {
                if (Page <= 1) return;
                Page = Page - 1;
                var category = SelectedCategory == null ? new Category() : SelectedCategory;
                LoadProducts(category.CategoryId, Page);
            }));

        DelegateCommand<object> _ProductSelectCommand;
        /// <summary>
        /// Adds a product tile to the order.
        /// </summary>
        public DelegateCommand<object> ProductSelectCommand => _ProductSelectCommand ??
            (_ProductSelectCommand = new DelegateCommand<object>((x) =>
            {
                if (!CanEdit) return;
                // The parameter must be an Item or null. A null passes the cast and is then
                // ignored.
                var product = (Item)x;
                if (product != null)
                {
                    AppendItem(product);
                }
            }));

        DelegateCommand<object> _QuantityPlusCommand;
        /// <summary>
        /// Adds one unit to a line, up to the stock limit stored in MaxQuantity.
        /// </summary>
        public DelegateCommand<object> QuantityPlusCommand => _QuantityPlusCommand ??
            (_QuantityPlusCommand = new DelegateCommand<object>((x) =>
            {
                var item = (OrderItemView)x;
                if (item != null)
                {
                    var quantity = item.Quantity + 1;
                    // For example, with MaxQuantity 5 and Quantity 5, the new value 6 is rejected
                    // with an out-of-stock toast and nothing changes.
                    if (quantity > item.MaxQuantity)
                    {
                        App.ToastMessage(Language.TheItemCurrentlyOutOfStock, MessageType.Error);
                        return;
                    }

                    item.Quantity = quantity;
                    ResetOrderTotal(Items);
                }
            }));

        DelegateCommand<object> _QuantityDecCommand;
        /// <summary>
        /// Takes one unit off a line, down to 0. A line at 0 stays in the list until it is deleted.
        /// </summary>
        public DelegateCommand<object> QuantityDecCommand => _QuantityDecCommand ??
            (_QuantityDecCommand = new DelegateCommand<object>((x) =>
            {
                var item = (OrderItemView)x;
                if (item != null && item.Quantity > 0)
                {
                    item.Quantity -= 1;
                    ResetOrderTotal(Items);
                }
            }));

        DelegateCommand<object> _DeleteCommand;
        /// <summary>
        /// Removes a line and recomputes the totals.
        /// </summary>
        public DelegateCommand<object> DeleteCommand => _DeleteCommand ??
            (_DeleteCommand = new DelegateCommand<object>((x) =>
            {
                var item = (OrderItemView)x;
                if (item != null)
                {
                    // The selection is cleared first so it never points at a removed line.
                    if (SelectedItem == item)
                    {
                        SelectedItem = null;
                    }
                    Items.Remove(item);
                    ResetOrderTotal(Items);
                }
            }));

        DelegateCommand<object> _AmountChangedCommand;
        /// <summary>
        /// Recomputes due and change after the paid amount is edited, using the total as it stands.
        /// For example, total 45 and paid 50 give amount -5, so change is 5 and due is 0.
        /// </summary>
        public DelegateCommand<object> AmountChangedCommand => _AmountChangedCommand ??
            (_AmountChangedCommand = new DelegateCommand<object>((x) =>
            {
                var amount = Order.Total - Order.PaidAmount;
                // An exact payment takes the else branch, which sets both due and change to 0.
                if (Order.Total - Order.PaidAmount < 0m)
                {
                    Order.ChangeAmount = Math.Abs(amount);
                    Order.DueAmount = 0m;
                }
                else
                {
                    Order.ChangeAmount = 0m;
                    Order.DueAmount = Math.Abs(amount);
                }
                RaisePropertyChanged("Order");

                DisplayCustomerScreen(Order, Items.ToList());
            }));

        /// <summary>
        /// Adds a free-form line that has no stock item behind it. A blank code gets a code from
        /// OrderHelper.GenerateCode, and a blank name falls back to the category name.
        /// </summary>
        public void AddOtherItem(string code, string name, int categoryId, string categoryName, decimal amount, List<Tax> taxes)
        {
            // MaxQuantity is set very high so QuantityPlusCommand never blocks this line. Cost
            // equals retail because only one amount is given, and a null tax list becomes an empty
            // one.
            var item = new OrderItemView
            {
                Code = string.IsNullOrWhiteSpace(code) ? OrderHelper.GenerateCode(3) : code,
                OrderItemId = Items.Count + 1,
                ItemId = 0,
                CategoryId = categoryId,
                Name = string.IsNullOrWhiteSpace(name) ? categoryName : name,
                MaxQuantity = 999999,
                Quantity = 1,
                RetailPrice = amount,
                CostPrice = amount,
                Discount = 0,
                OrderId = Order.OrderId,
                Taxes = taxes != null ? taxes.Select(t => new ItemTax() { ItemId = 0, Name = t.Name, TaxType = t.TaxType, Rate = t.Rate }).ToList() : new List<ItemTax>()
            };
            // The new line takes the next position number through Items.Count + 1.
            Items.Add(item);

            RaisePropertyChanged("Items");
            ResetOrderTotal(Items);
        }

        /// <summary>
        /// Rebuilds every order figure from the lines, so the result does not depend on earlier
        /// edits. Discount and tax are first reset to 0 and then summed again.
        /// </summary>
        public void ResetOrderTotal(ObservableCollection<OrderItemView> items)
        {
            Order.Discount = 0m;
            Order.Tax = 0m;
            foreach (var o in items)
            {
                // Discount is stored per unit, so a line with discount 2 and quantity 3 adds 6.
                var quantity = (decimal)o.Quantity;
                Order.Discount += o.Discount * quantity;
                if (o.Taxes != null && o.Taxes.Any())
                {
                    foreach (var t in o.Taxes)
                    {
                        // A fixed tax is charged per unit: rate 2 with quantity 3 adds 6.
                        if (t.TaxType == TaxType.Fixed)
                        {
                            Order.Tax += (decimal)t.Rate * quantity;
                        }
                        else
                        {
                            // A percentage tax is taken from the line subtotal: rate 10 on a
                            // subtotal of 50 adds 5.
                            Order.Tax += (decimal)t.Rate / 100 * o.Subtotal;
                        }
                    }
                }
            }
            // The total is the sum of line subtotals plus tax plus shipping fee. The summed
            // Discount is not subtracted at this step.
            Order.Subtotal = items.Sum(o => o.Subtotal);
            Order.Total = Order.Subtotal + Order.Tax + Order.ShippingFee;

            // A positive amount is still owed. Zero or less means the payment covers the total,
            // and any excess becomes change.
            var amount = Order.Total - Order.PaidAmount;
            if (amount > 0m)
            {
                Order.DueAmount = amount;
                Order.ChangeAmount = 0m;
            }
            else
            {
                Order.DueAmount = 0m;
                Order.ChangeAmount = Math.Abs(amount);
            }
            RaisePropertyChanged("Order");

            DisplayCustomerScreen(Order, Items.ToList());
        }

        /// <summary>
        /// Each call creates a fresh provider and raises the property so the bound search box picks
        /// it up.
        /// </summary>
        internal void LoadItemSuggestionProvider()
        {
            ItemSuggestionProvider = new ItemSuggestionProvider();
            RaisePropertyChanged("ItemSuggestionProvider");
        }

        /// <summary>
        /// Same pattern as the item provider, for the customer search box.
        /// </summary>
        internal void LoadCustomerSuggestionProvider()
        {
            CustomerSuggestionProvider = new CustomerSuggestionProvider();
            RaisePropertyChanged("CustomerSuggestionProvider");
        }

        /// <summary>
        /// Replaces Products with one page of items, ordered by OrderTotal with the highest first.
        /// </summary>
        public void LoadProducts(int categoryId = 0, int page = 1)
        {
            try
            {
                using (var connection = App.dbFactory.Open())
                {
                    // Always limited to the logged-in store. A category id of 0 or less adds no
                    // further filter.
                    var q = connection.From<Item>().Where(c => c.StoreId == App.loginInfo.StoreId);

                    if (categoryId > 0) q.And(c => c.CategoryId == categoryId);
                    // For example, page 3 skips (3 - 1) * 30 = 60 rows.
                    var skip = (page - 1) * _pageSize;
                    // Counted before Skip and Take are applied, so the count covers the whole
                    // filtered set.
                    var count = connection.Count(q);
                    // For example, 61 items give Ceiling(61 / 30.0) = 3 pages, and 0 items give 0.
                    _totalPages = (int)Math.Ceiling((double)count / _pageSize);

                    q.OrderByDescending(m => m.OrderTotal).Skip(skip).Take(_pageSize);
                    var items = connection.LoadSelect(q);
                    // A new collection instance is assigned here, so the notification below is
                    // needed for the view to show it.
                    Products = new ObservableCollection<Item>(items);
                }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }
            // Raised after a failure too. In that case the old Products stay on screen, and the
            // page label can show the page number that was requested.
            RaisePropertyChanged("Products");
            RaisePropertyChanged("CurrentPage");
        }

        /// <summary>
        /// Adds one unit of a stock item to the order, merging it with an existing line that has
        /// the same ItemId.
        /// </summary>
        private void AppendItem(Item product)
        {
            // Items with no stock left are refused before the lines are touched.
            if (product.Quantity <= 0)
            {
                App.ToastMessage(Language.TheItemCurrentlyOutOfStock, MessageType.Error);
                return;
            }

            // A product already on the order gets one more unit instead of a second line.
            var orderItem = Items.FirstOrDefault(p => p.ItemId == product.ItemId);
            if (orderItem != null)
            {
                var quantity = orderItem.Quantity + 1;
                // If the extra unit would exceed the stored limit, the method returns without a
                // message, without recomputing and without refreshing MaxQuantity.
                if (quantity > orderItem.MaxQuantity)
                {
                    return;
                }
                orderItem.Quantity = quantity;
            }
            else
            {
                // A new line copies the product's details and price. Taxes are copied into new
                // ItemTax objects that carry the product's ItemId.
                orderItem = new OrderItemView
                {
                    OrderItemId = Items.Count + 1,
                    ItemId = product.ItemId,
                    CategoryId = product.CategoryId,
                    Name = product.Name,
                    Code = product.Code,
                    Size = product.Size,
                    Color = product.Color,
                    Brand = product.Brand,
                    Unit = product.Unit,
                    Description = product.Description,
                    Quantity = 1,
                    RetailPrice = product.RetailPrice,
                    CostPrice = product.CostPrice,
                    Discount = product.Discount,
                    OrderId = Order.OrderId,
                    Taxes = (product.Taxes != null && product.Taxes.Any()) ? product.Taxes.Select(t => new ItemTax() { ItemId = product.ItemId, Name = t.Name, TaxType = t.TaxType, Rate = t.Rate }).ToList() : new List<ItemTax>()

                };

                Items.Add(orderItem);
            }
            // The stock limit is refreshed from the product each time, for new and merged lines
            // alike.
            orderItem.MaxQuantity = product.Quantity;

            ResetOrderTotal(Items);
        }

        /// <summary>
        /// Opens a saved order by id and replaces the lines with its stored lines. CanEdit then
        /// follows the loaded order's status.
        /// </summary>
        internal void LoadOrder(int id)
        {
            try
            {
                using (var connection = App.dbFactory.Open())
                {
                    // An unknown id gives a blank Order with no invoice number. In that case the
                    // current lines are not replaced.
                    Order = connection.SingleById<Order>(id);
                    if (Order == null)
                    {
                        Order = new Order();
                    }
                    else
                    {
                        // Loads the order's lines with their references, including the stored
                        // taxes used below.
                        var orderItems = connection.LoadSelect<OrderItem>(o => o.OrderId == id);

                        // The stock limit of each line comes from GetMaxQuantity, not from the
                        // saved line.
                        var items = orderItems.Select(o => new OrderItemView
                        {
                            OrderItemId = o.OrderItemId,
                            CategoryId = o.CategoryId,
                            ItemId = o.ItemId,
                            Name = o.Name,
                            Code = o.Code,
                            Size = o.Size,
                            Color = o.Color,
                            Brand = o.Brand,
                            Unit = o.Unit,
                            Description = o.Description,
                            Quantity = o.Quantity,
                            MaxQuantity = GetMaxQuantity(connection, o),
                            RetailPrice = o.RetailPrice,
                            CostPrice = o.CostPrice,
                            Discount = o.Discount,
                            OrderId = Order.OrderId,
                            Taxes = (o.Taxes != null && o.Taxes.Any()) ? o.Taxes.Select(t => new ItemTax() { ItemId = o.ItemId, Name = t.Name, TaxType = t.TaxType, Rate = t.Rate }).ToList() : new List<ItemTax>()
                        }).ToList();

                        // The existing collection is cleared and refilled rather than replaced, so
                        // bindings stay attached to the same Items instance.
                        Items.Clear();
                        Items.AddRange(items);

                    }

                    // Runs for blank orders too. If no contact matches, CustomerSuggestion keeps
                    // its previous value.
                    var contacts = connection.SingleById<Contacts>(Order.CustomerId);
                    if (contacts != null)
                    {
                        CustomerSuggestion = new CustomerSuggestion() { Id = contacts.ContactsId, Name = contacts.FirstName };
                    }
                }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }
            RaisePropertyChanged("Order");
            RaisePropertyChanged("CustomerSuggestion");
            RaisePropertyChanged("CanEdit");

            DisplayCustomerScreen(Order, Items.ToList());
        }

        /// <summary>
        /// Fills the tiles with this store's 50 best-selling items by OrderTotal. It does not page
        /// and leaves _totalPages as it was.
        /// </summary>
        private void LoadTop()
        {
            try
            {
                using (var connection = App.dbFactory.Open())
                {
                    // The query has no category filter, which matches the pseudo-category chosen
                    // at the end of this method.
                    var q = connection.From<Item>()
                      .Where(c => c.StoreId == App.loginInfo.StoreId)
                      .OrderByDescending(c => c.OrderTotal).Take(50);

                    var items = connection.LoadSelect(q);
                    // The existing collection is refilled in place, so the constructor can call
                    // this before any binding exists.
                    Products.Clear();
                    Products.AddRange(items);
                }
            }
            catch
            {
                // On failure the tile area is simply left empty.
                Products.Clear();
            }

            // Selects the first category, which is the pseudo-category inserted in the
            // constructor. This setter raises no notification of its own.
            if (Categories != null)
                SelectedCategory = Categories.FirstOrDefault();
        }

        /// <summary>
        /// Does nothing unless the app setting says a customer screen is present.
        /// </summary>
        public void DisplayCustomerScreen(Order order, List<OrderItemView> list)
        {
            // The order and the line list go out as two separate messages. Callers pass
            // Items.ToList(), a new list that still holds the same line objects.
            if (App.AppSetting.HasCustomerScreen)
            {
                App.messageBus.Publish(order);
                App.messageBus.Publish(list);
            }
        }
    }
}

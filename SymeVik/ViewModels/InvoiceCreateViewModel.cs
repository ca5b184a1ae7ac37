/*
 * Backs an invoice editing screen. The constructor loads the store and its enabled taxes, and
 * LoadInvoice then fills Order, Invoice, Items and Customer, either from stored rows that match an
 * invoice number or as a new blank order. Commands bound to the view add lines by search or as
 * blank rows, edit a line's taxes through a popup, and remove lines. Each change that affects
 * money calls ResetOrderTotal, which rebuilds the order's discount, profit, tax breakdown and
 * totals from Items. SaveCommand and ArchiveCommand pass the order to OrderHelper.SaveOrder and,
 * when that returns true, write the invoice and go back to the menu. LoadInvoice must run before
 * any command that reads Order, Invoice, Items or Customer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Prism.Commands;
using Prism.Mvvm;
using ServiceStack.OrmLite;
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using SymeVik.Providers;
using SymeVik.UserControls;


namespace SymeVik.ViewModels
{
    public class InvoiceCreateViewModel : BindableBase
    {
        public Store Store { get; set; }
        public Model.Order Order { get; set; }
        public Model.Invoice Invoice { get; set; }
        public Contacts Customer { get; set; }
        public ObservableCollection<OrderItemView> Items { get; set; }
        public ObservableCollection<TaxView> Taxes { get; set; }
        public CustomerSuggestionProvider CustomerSuggestionProvider { get; set; }
        public CustomerSuggestion CustomerSuggestion { get; set; }
        public ItemSuggestionProvider ItemSuggestionProvider { get; set; }
        public ItemSuggestion ItemSuggestion { get; set; }
        /// <summary>
        /// Line used by the inline editor and the tax popup; it is a plain property that raises no
        /// change notice, so the commands that set it raise "SelectedItem" themselves when the view
        /// must refresh.
        /// </summary>
        public OrderItemView SelectedItem { get; set; }
        /// <summary>
        /// Computed once in the constructor from the store's taxes and not recomputed afterwards.
        /// </summary>
        public string TaxNo { get; set; }
        public bool _isEdit;
        public bool IsEdit {
            get {
                return _isEdit;
            }
            set {
                SetProperty(ref _isEdit, value);
            }
        } 
        public bool _taxPopup;
        public bool TaxPopup
        {
            get
            {
                return _taxPopup;
            }
            set
            {
                SetProperty(ref _taxPopup, value);
            }
        }

        /// <summary>
        /// Left offset is fixed at 10 and the top comes from Top; the view only sees a new value
        /// when "EditMargin" is raised, which MouseDoubleCommand does after it moves Top.
        /// </summary>
        public Thickness EditMargin
        {
            get
            {
                return new Thickness(10, Top, 0, 0);
            }
        }
        public double Top { get; set; } = 34;
        /// <summary>
        /// Uses App.loginInfo.StoreId for both lookups, so a login must already be set; every
        /// enabled tax starts with Checked true.
        /// </summary>
        public InvoiceCreateViewModel()
        {
            try
            {
                using (var db = App.dbFactory.Open())
                {
                    Store = db.SingleById<Store>(App.loginInfo.StoreId);

                    var taxes = db.Select<Tax>(t => t.StoreId == App.loginInfo.StoreId && t.Enable == true).Select(t => new TaxView()
                    {
                        TaxId = t.TaxId,
                        Checked = true,
                        Name = t.Name,
                        Number = t.Number,
                        Rate = t.Rate,
                        TaxType = t.TaxType
                    });
                    Taxes = new ObservableCollection<TaxView>(taxes);
                }
            }
            catch(Exception ex)
            {
                // Fallbacks keep Store and Taxes non-null so that GetTaxNo and the logo conversion
                // after the catch still run when the database call fails.
                Store = new Store();
                Taxes = new ObservableCollection<TaxView>();
                App.ToastMessage(ex.Message, MessageType.Error);
            }
          
            TaxNo = GetTaxNo(Taxes);
            // Store.Logo holds Base64 text; it is turned into a bitmap the view can bind to.
            Store.LogoSource = Common.Base64ToBitmapImage(Store.Logo);
        }

        private DelegateCommand<Object> _SearchCustomerCommand;
        /// <summary>
        /// Needs a picked suggestion; typed text with no suggestion does nothing, and Invoice must
        /// already exist from LoadInvoice, since its Customer field is written here.
        /// </summary>
        public DelegateCommand<Object> SearchCustomerCommand =>
           _SearchCustomerCommand ?? (_SearchCustomerCommand = new DelegateCommand<Object>((x) =>
           {
                App.DoEvents();
                if (CustomerSuggestion == null)
               {
                   return;
               }
               try
               {
                   using (var db = App.dbFactory.Open())
                   {
                       Customer = db.SingleById<Contacts>(CustomerSuggestion.Id);
                       // The invoice shows the company name when there is one and otherwise the
                       // contact's name.
                       Invoice.Customer = string.IsNullOrEmpty(Customer.Company) ? Customer.Name : Customer.Company;
                       RaisePropertyChanged("Customer");
                       RaisePropertyChanged("Invoice");
                   }
               }
               catch
               {

               }
           }));

        private DelegateCommand<Object> _AddItemCommand;
        public DelegateCommand<Object> AddItemCommand =>
         _AddItemCommand ?? (_AddItemCommand = new DelegateCommand<Object>((x) =>
         {
             // Adds a blank line with quantity 1 and zero price and discount, ready for inline
             // editing; totals are not recomputed here.
             var item = new OrderItemView { Name = "", Quantity = 1, RetailPrice = 0.00M, Discount = 0.00M };
             Items.Add(item);
         }));

        private DelegateCommand<Object> _SelectionChangedCommand;
        public DelegateCommand<Object> SelectionChangedCommand =>
        _SelectionChangedCommand ?? (_SelectionChangedCommand = new DelegateCommand<Object>((x) =>
        {
            // Any change of row selection closes the inline editor, so it never stays over a row
            // other than the one it was opened for.
            if (IsEdit)
                IsEdit = false;
        }));

        private DelegateCommand<Object> _MouseDoubleCommand;
        public DelegateCommand<Object> MouseDoubleCommand =>
        _MouseDoubleCommand ?? (_MouseDoubleCommand = new DelegateCommand<Object>((x) =>
        {
            if (SelectedItem != null)
            {
                // Places the editor over the double-clicked row: 42 for the first row plus 34 per
                // row, so the row at index 2 gets Top 42 + 2 * 34 = 110.
                Top = 42 + Items.IndexOf(SelectedItem) * 34;
                IsEdit = true;
                RaisePropertyChanged("EditMargin");
                RaisePropertyChanged("SelectedItem");
            }
        }));

        private DelegateCommand<Object> _DeleteItemCommand;
        public DelegateCommand<Object> DeleteItemCommand =>
         _DeleteItemCommand ?? (_DeleteItemCommand = new DelegateCommand<Object>((x) =>
         {
             var item = (OrderItemView)x;
             // The cast throws for a parameter of another type; a null parameter is cast and then
             // ignored here.
             if (item != null)
             {
                 // Clears the selection first so the editor and tax popup do not keep pointing at
                 // a row that is no longer in Items.
                 if (SelectedItem == item)
                     SelectedItem = null;
                 Items.Remove(item);

                 ResetOrderTotal();
             }
         }));

        private DelegateCommand<Object> _ArchiveCommand;
        public DelegateCommand<Object> ArchiveCommand =>
        _ArchiveCommand ?? (_ArchiveCommand = new DelegateCommand<Object>((x) =>
        {
            try
            {
                // Only an invoice that has been stored (nonzero id) and is not yet archived may be
                // archived; the thrown message goes to the catch below as a toast and a log entry.
                if (Invoice.InvoiceId == 0 || Invoice.InvoiceStatus == InvoiceStatus.Archived)
                {
                    throw new Exception(Language.CanNotArchiveTheInvoice);
                }

                using (var db = App.dbFactory.Open())
                {
                    // The order is saved as Completed first, and the invoice row is only updated
                    // when that save reports success.
                    if (OrderHelper.SaveOrder(Order, Items.ToList(), OrderStatus.Completed, Customer.ContactsId))
                    {
                        // The invoice is stored as Archived, so it cannot be archived again.
                        Invoice.InvoiceStatus = InvoiceStatus.Archived;
                        db.Update(Invoice);
                        App.LoadPage(null, "Menu");
                    }
                }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
                LogHelper.WriteLog(GetType(), ex);
            }
        }));

        private DelegateCommand<Object> _TaxEditCommand;
        public DelegateCommand<Object> TaxEditCommand =>
        _TaxEditCommand ?? (_TaxEditCommand = new DelegateCommand<Object>((x) =>
        {
            // Opens the tax popup for the given row, making it the SelectedItem that
            // TaxUpdateCommand later writes to.
            var selctItem = (OrderItemView)x;
            if (selctItem == null)
                return;
            SelectedItem = selctItem;
            if (SelectedItem.Taxes == null)
                SelectedItem.Taxes = new List<ItemTax>();
            foreach (var tax in Taxes)
            {
                // Store taxes are matched to the line's taxes by name, not by id, so each checkbox
                // shows whether the line carries a tax with that name.
                var itemTax = SelectedItem.Taxes.FirstOrDefault(t => t.Name == tax.Name);
                tax.Checked = itemTax != null;
            }
            RaisePropertyChanged("Taxes");
            TaxPopup = true;
        }));

        private DelegateCommand<Object> _TaxPopupCloseCommand;
        public DelegateCommand<Object> TaxPopupCloseCommand =>
        _TaxPopupCloseCommand ?? (_TaxPopupCloseCommand = new DelegateCommand<Object>((x) =>
        {
            TaxPopup = false;
            RaisePropertyChanged("TaxPopup");
        }));

        private DelegateCommand<Object> _TaxUpdateCommand;
        public DelegateCommand<Object> TaxUpdateCommand =>
        _TaxUpdateCommand ?? (_TaxUpdateCommand = new DelegateCommand<Object>((x) =>
        {
            if (SelectedItem == null)
                return;
            // The line's tax list is replaced as a whole with the checked store taxes, so
            // unchecking a box removes that tax from the line.
            SelectedItem.Taxes = new List<ItemTax>();
            var taxes = Taxes.Where(t => t.Checked);
            foreach (var tax in taxes)
            {
                SelectedItem.Taxes.Add(new ItemTax
                {
                    Name = tax.Name,
                    Rate = tax.Rate,
                    TaxId = tax.TaxId,
                    TaxType = tax.TaxType
                });
            }
            TaxPopup = false;
            // Line taxes feed the tax total, so the order is recomputed after the change.
            ResetOrderTotal();
        }));

        private DelegateCommand<Object> _SearchItemCommand;
        public DelegateCommand<Object> SearchItemCommand =>
        _SearchItemCommand ?? (_SearchItemCommand = new DelegateCommand<Object>((x) =>
        {
                App.DoEvents();
                // The parameter must be the AutoCompleteTextBox itself; its editor text is the
                // free name used when no stored item is found.
                var txt = x as AutoCompleteTextBox;
            if (txt == null || txt.Editor == null)
                return;

            var itemName = txt.Editor.Text;
            // Nothing happens unless there is typed text or a picked suggestion.
            if (string.IsNullOrEmpty(itemName) && ItemSuggestion == null)
                return;

            // With no suggestion the id stays 0, and the lookup below is expected to find no row,
            // so the typed text becomes a new item.
            int id = 0;
            if (ItemSuggestion != null)
            {
                id = ItemSuggestion.Id;
            }

            try
            {
                using (var db = App.dbFactory.Open())
                {
                    // LoadSingleById also loads the item's referenced rows, which is how
                    // itemModel.Taxes is filled for an existing item.
                    var itemModel = db.LoadSingleById<Model.Item>(id);
                    if (itemModel == null)
                    {
                        // A new catalog item is created from the typed name with quantity 1, a
                        // generated code and no stock tracking.
                        itemModel = new Model.Item();
                        itemModel.Quantity = 1;
                        itemModel.Name = itemName;
                        itemModel.Code = OrderHelper.GenerateCode(3);
                        itemModel.StockTracking = false;
                        // A new item gets every store tax, whether or not its checkbox in Taxes is
                        // currently checked.
                        itemModel.Taxes = Taxes != null && Taxes.Any()?
                                                Taxes.Select(t => new ItemTax
                                                {
                                                    TaxId = t.TaxId,
                                                    Name = t.Name,
                                                    TaxType = t.TaxType,
                                                    Rate = t.Rate
                                                }).ToList() : new List<ItemTax>();
                        // Insert with selectIdentity returns the new key; ItemId is needed before
                        // the tax rows below can point at the item.
                        itemModel.ItemId = Convert.ToInt32(db.Insert(itemModel,true));
                        foreach (var t in itemModel.Taxes)
                        {
                            db.Insert(new ItemTax
                            {
                                ItemId = itemModel.ItemId,
                                Name = t.Name,
                                Rate = t.Rate,
                                TaxId = t.TaxId,
                                TaxType = t.TaxType
                            });
                        }
                    }
                    else
                    {
                        // An existing stock-tracked item with zero or negative stock is refused.
                        if (itemModel.StockTracking && itemModel.Quantity <= 0)
                        {
                            throw new Exception(Language.DoNotHaveEnoughItemInStock);
                        }
                    }
                    var item = new OrderItemView
                    {
                        Quantity = 1,
                        ItemId = itemModel.ItemId,
                        CategoryId = itemModel.CategoryId,
                        Name = itemModel.Name,
                        Code = itemModel.Code,
                        RetailPrice = itemModel.RetailPrice,
                        MaxQuantity = itemModel.StockTracking ? itemModel.Quantity : 999999999,  
                        CostPrice = itemModel.CostPrice,
                        Discount = itemModel.Discount,
                        OrderId = Order.OrderId,
                        Taxes = (itemModel.Taxes != null && itemModel.Taxes.Any()) ? 
                                    itemModel.Taxes.Select(t => new ItemTax {
                                        TaxId = t.TaxId,
                                        Name = t.Name,
                                        TaxType = t.TaxType,
                                        Rate = t.Rate
                                    }).ToList() : new List<ItemTax>()
                    };
                    Items.Add(item);
                    ResetOrderTotal();

                    // The search box is cleared only after the line was added; on an error the
                    // typed text stays for another try.
                    txt.Editor.Text = "";
                }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
                LogHelper.WriteLog(GetType(), ex);
            }

            // The suggestion is cleared on every path, so the next search does not reuse the
            // previous pick.
            ItemSuggestion = null;
            RaisePropertyChanged("ItemSuggestion");
        }));

        private DelegateCommand<Object> _SaveCommand;
        public DelegateCommand<Object> SaveCommand =>
        _SaveCommand ?? (_SaveCommand = new DelegateCommand<Object>((x) =>
        {
            try
            {
                // The order is saved as Pended; the invoice fields are only copied and written
                // when that save reports success.
                if (OrderHelper.SaveOrder(Order, Items.ToList(), OrderStatus.Pended, Customer.ContactsId))
                {
                    // Invoice totals are copied from the order as ResetOrderTotal last left them,
                    // so they match the lines shown.
                    Invoice.OrderId = Order.OrderId;
                    Invoice.InvoiceNo = Order.InvoiceNo;
                    Invoice.Customer = string.IsNullOrEmpty(Customer.Company) ? Customer.Name : Customer.Company;
                    Invoice.CustomerId = Customer.ContactsId;
                    Invoice.Discount = Order.Discount;
                    Invoice.Payby = Order.Payby;
                    Invoice.Subtotal = Order.Subtotal;
                    Invoice.Tax = Order.Tax;
                    Invoice.PaidAmount = Order.PaidAmount;
                    Invoice.Total = Order.Total;
                    Invoice.InvoiceStatus = InvoiceStatus.Paid;
                    Invoice.CreateBy = App.loginInfo.Username;
                    Invoice.StoreId = App.loginInfo.StoreId;

                    try
                    {
                        using (var db = App.dbFactory.Open())
                        {
                            // An id of 0 means the invoice was never stored: it is inserted and
                            // gets its new key, otherwise the existing row is updated.
                            if (Invoice.InvoiceId == 0)
                            {
                                Invoice.InvoiceId = Convert.ToInt32(db.Insert(Invoice, true));
                            }
                            else
                            {
                                db.Update(Invoice);
                            }
                           
                            foreach (var item in Items)
                            {
                                // Each line's price and discount are written back to its catalog
                                // item, matched by ItemId, so prices edited on the invoice become
                                // the item's stored prices.
                                db.UpdateOnly(
                                    new Model.Item
                                    {
                                        RetailPrice = item.RetailPrice,
                                        Discount= item.Discount
                                    },
                                    i => new { i.RetailPrice, i.Discount },
                                    i => i.ItemId == item.ItemId);
                            }
                        }

                        // The success message and the navigation to the menu run only once the
                        // invoice has been saved.
                        App.ToastMessage(Language.SuccessfullySubmitted,
                                   MessageType.Success);
                        App.LoadPage(null, "Menu");
                    }
                    catch(Exception ex)
                    {
                        // A failure here shows a toast and keeps the page open, even though the
                        // order save above has already succeeded.
                        App.ToastMessage(ex.Message, MessageType.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
                LogHelper.WriteLog(GetType(), ex);
            }
        }));

        /// <summary>
        /// Rebuilds every order figure from Items and the line taxes, so it must run after any
        /// change to lines, quantities, prices or line taxes.
        /// </summary>
        public void ResetOrderTotal()
        {
            Order.Discount = 0.00M;
            Order.Profit = 0.00M;
            Order.Tax = 0.00M;

            // Starts the breakdown with one entry per store tax name, so store taxes are listed
            // even when no line carries them; taxes whose names are not in this list are appended
            // below.
            Order.Taxes = Taxes.Select(o => new OrderTax {Name = o.Name}).ToList();

            foreach (var item in Items)
            {
                // Discount is per unit: a line with discount 2 and quantity 3 adds 6.
                Order.Discount += item.Discount * (decimal)item.Quantity;
                Order.Profit += item.Subtotal - item.CostPrice * (decimal)item.Quantity;

                if (item.Taxes != null && item.Taxes.Any())
                {
                    foreach (var tax in item.Taxes)
                    {
                        // A fixed tax is the rate per unit and any other type is a percentage of
                        // the line subtotal: quantity 2 with fixed rate 1.5 gives 3, and a 10 rate
                        // on a subtotal of 50 gives 5.
                        var orderTaxAmount = tax.TaxType == TaxType.Fixed ? (decimal)(tax.Rate * item.Quantity) :
                                            (decimal)tax.Rate / 100 * item.Subtotal;
                        Order.Tax += orderTaxAmount;
                        // Amounts are summed by tax name, so the same tax on several lines adds up
                        // into one entry.
                        var orderTax = Order.Taxes.FirstOrDefault(t => t.Name == tax.Name);
                        if (orderTax == null)
                        {
                           orderTax = new OrderTax { Name = tax.Name, Amount = orderTaxAmount };
                            Order.Taxes.Add(orderTax);
                        }
                        else
                        {
                            orderTax.Amount += orderTaxAmount;
                        }
                    }
                }
            }

            // The subtotal is the sum of the line subtotals, and the total adds the tax to it.
            Order.Subtotal = Items.Sum(o => o.Subtotal);

            Order.Total = Order.Subtotal + Order.Tax;
            // The whole total is treated as paid, so nothing is left due.
            Order.PaidAmount = Order.Total;
            Order.DueAmount = 0.00M;
            RaisePropertyChanged("Order");
        }

        /// <summary>
        /// Replacing the provider and raising its name makes the bound autocomplete box pick up the
        /// new instance.
        /// </summary>
        internal void LoadCustomerSuggestionProvider()
        {
            CustomerSuggestionProvider = new CustomerSuggestionProvider();
            RaisePropertyChanged("CustomerSuggestionProvider");
        }

        internal void LoadItemSuggestionProvider()
        {
            ItemSuggestionProvider = new ItemSuggestionProvider();
            RaisePropertyChanged("ItemSuggestionProvider");
        }

        /// <summary>
        /// With an invoice number, the order and invoice are looked up by that number on their own,
        /// so either may be missing while the other is found; without one, Order keeps whatever it
        /// already held.
        /// </summary>
        internal void LoadInvoice(string invoiceNo = null)
        {
            var now = DateTime.Now;
            try
            {
                using (var db = App.dbFactory.Open())
                {
                    if (!string.IsNullOrEmpty(invoiceNo))
                    {
                        Order = db.Single<Model.Order>(i => i.InvoiceNo == invoiceNo);
                        Invoice = db.Single<Model.Invoice>(i => i.InvoiceNo == invoiceNo);
                    }

                    // A missing order becomes a new empty order dated now, with a zeroed tax
                    // breakdown for each store tax name.
                    if (Order == null)
                    {
                        Order = new Model.Order { CreateDate = now };
                        Order.Taxes =Taxes.Select(o => new OrderTax { Name = o.Name }).ToList();
                        Items = new ObservableCollection<OrderItemView>();
                    }
                    else
                    {
                        // Stored lines are loaded with their references, sorted by Sort, and
                        // turned into editable views; the line taxes come from the stored line,
                        // not from the current catalog item.
                        var items = db.LoadSelect<OrderItem>(o=>o.OrderId == Order.OrderId).OrderBy(o=>o.Sort).Select(o=> new OrderItemView
                        {
                            OrderItemId = o.OrderItemId,
                            CategoryId = o.CategoryId,
                            ItemId = o.ItemId,
                            Name = o.Name,
                            Code = o.Code,
                            Quantity = o.Quantity,
                            RetailPrice = o.RetailPrice,
                            CostPrice = o.CostPrice,
                            Discount = o.Discount,
                            OrderId = Order.OrderId,
                            Taxes = (o.Taxes != null && o.Taxes.Any()) ?
                                    o.Taxes.Select(t => new ItemTax
                                    {
                                        ItemId = o.ItemId,
                                        Name = t.Name,
                                        TaxType = t.TaxType,
                                        Rate = t.Rate
                                    }).ToList() : new List<ItemTax>()
                        });

                        // For a stored order, the tax breakdown comes from the saved OrderTax rows
                        // instead of being recomputed.
                        Order.Taxes = db.Select<OrderTax>(i => i.OrderId == Order.OrderId);
                        Items = new ObservableCollection<OrderItemView>(items);
                        // The order's customer is loaded only for a stored order; when none is
                        // found, the guest contact below is used.
                        Customer = db.SingleById<Contacts>(Order.CustomerId);
                    }

                    if(Invoice == null)
                    {
                        Invoice = new Model.Invoice { CreateDate = now };
                    }

                    if (Customer == null)
                    {
                        Customer = new Contacts { FirstName = "Guest" };
                    }                    

                    if (string.IsNullOrEmpty(Order.InvoiceNo))
                    {
                        // A fresh invoice number is generated whenever the order has none, which
                        // covers every new order.
                        Order.InvoiceNo = OrderHelper.GenerateInvoiceNo();
                    }

                    // An invoice that already has a customer name keeps it; otherwise it gets the
                    // company name or, failing that, the contact's name.
                    if (string.IsNullOrEmpty(Invoice.Customer))
                    {
                        Invoice.Customer = string.IsNullOrEmpty(Customer.Company) ? Customer.Name : Customer.Company;
                    }
                }
            }
            catch (Exception ex)
            {
                // After an error, the properties are still raised below, so the view shows
                // whatever had been loaded up to that point.
                App.ToastMessage(ex.Message, MessageType.Error);
            }

            RaisePropertyChanged("Order");
            RaisePropertyChanged("Invoice");
            RaisePropertyChanged("Items");
            RaisePropertyChanged("Customer");
        }

        /// <summary>
        /// Joins "Name: Number" for each tax with a non-blank number, separated by " | "; for
        /// example, taxes with numbers 12 and 34 and a third with none give "A: 12 | B: 34", and an
        /// empty or null list gives "".
        /// </summary>
        string GetTaxNo(ObservableCollection<TaxView> taxes)
        {
            string taxNo = "";
            if (taxes == null || !taxes.Any())
            {
                return taxNo;
            }
            var list = new List<string>();
            foreach (var tax in taxes)
            {
                if (!string.IsNullOrWhiteSpace(tax.Number))
                {
                    list.Add(tax.Name + ": " + tax.Number);
                }

            }

            return String.Join(" | ", list);
        }
    }
}

/*
 * The view model loads one archived invoice for display and stores it once. The constructor reads
 * the logged-in store and its enabled taxes, then builds the tax-number line and the logo image.
 * LoadInvoice(invoiceNo) fills Order, Invoice, Items and Customer by invoice number and raises
 * change notifications for them. SaveInvoice copies the loaded order's totals and customer into a
 * new Invoice row, so it needs LoadInvoice to have run first, since Invoice is only set there.
 * Database errors inside the try blocks become error toasts rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Prism.Mvvm;
using ServiceStack.OrmLite;
using SymeVik.Model;
using SymeVik.Helper;

namespace SymeVik.ViewModels
{
    public class ArchivedInvoiceViewModel : BindableBase
    {
        public Store Store { get; set; }
        public Order Order { get; set; }
        public Invoice Invoice { get; set; }
        public Contacts Customer { get; set; }
        public List<OrderItem> Items { get; set; }
        public List<Tax> Taxes { get; set; }
        /// <summary>
        /// Tax name and number pairs joined by " | ". It is built once in the constructor from the
        /// store's enabled taxes.
        /// </summary>
        public string TaxNo { get; set; }

        public ArchivedInvoiceViewModel()
        {
            // Order, Items and Customer start as empty objects so bindings have something to read
            // before an invoice loads.
            Order = new Order();
            Items = new List<OrderItem>();
            Customer = new Contacts();
            try
            {
                using (var dbConn = App.dbFactory.Open())
                {
                    Store = dbConn.SingleById<Store>(App.loginInfo.StoreId);
                    Taxes = dbConn.Select<Tax>(t => t.StoreId == App.loginInfo.StoreId && t.Enable == true);
                }
            }
            catch(Exception ex)
            {
                // Fallbacks keep Store and Taxes non-null for the two steps that follow the catch.
                Store = new Store();
                Taxes = new List<Tax>();
                App.ToastMessage(ex.Message, MessageType.Error);
            }
            
            TaxNo = GetTaxNo(Taxes);
            // The stored Base64 Logo string is decoded into the image the view binds to.
            Store.LogoSource = Common.Base64ToBitmapImage(Store.Logo);
        }

        /// <summary>
        /// There are three outcomes. With no order for the number, it sets a blank order, no items
        /// and a fresh Invoice dated now, and returns early. With an order but no invoice row, the
        /// fresh Invoice is used, but items, taxes and customer still load. With both, the stored
        /// invoice is shown.
        /// </summary>
        internal void LoadInvoice(string invoiceNo)
        {
            try
            {
                using (var dbConn = App.dbFactory.Open())
                {
                    Order = dbConn.Single<Order>(i => i.InvoiceNo == invoiceNo);
                    if (Order == null)
                    {
                        Order = new Order();
                        Items = new List<OrderItem>();
                        Invoice = new Invoice()
                        {
                            InvoiceNo = invoiceNo,
                            CreateDate = DateTime.Now
                        };
                        return;
                    }

                    Invoice = dbConn.Single<Invoice>(i => i.InvoiceNo == invoiceNo);
                    if (Invoice == null)
                    {
                        Invoice = new Invoice()
                        {
                            InvoiceNo = invoiceNo,
                            CreateDate = DateTime.Now
                        };
                    }

                    // LoadSelect also fills each item's referenced data, which plain Select would
                    // leave empty.
                    Items = dbConn.LoadSelect<OrderItem>(o => o.OrderId == Order.OrderId);
                    Order.Taxes = dbConn.Select<OrderTax>(t => t.OrderId == Order.OrderId);

                    // A missing contact is replaced by a "Guest" placeholder, so the name lookup
                    // below never reads a null Customer.
                    Customer = dbConn.SingleById<Contacts>(Order.CustomerId);
                    if (Customer == null)
                    {
                        Customer = new Contacts()
                        {
                            FirstName = "Guest"
                        };
                    }
                    // A customer name already stored on the invoice is kept. An empty one is
                    // filled with the company name if present, otherwise the person's name.
                    if (string.IsNullOrEmpty(Invoice.Customer))
                    {
                        Invoice.Customer = string.IsNullOrEmpty(Customer.Company) ? Customer.Name : Customer.Company;
                    }
                }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }
            RaisePropertyChanged("Order");
            RaisePropertyChanged("Invoice");
            RaisePropertyChanged("Items");
            RaisePropertyChanged("Customer");
        }

        internal void SaveInvoice()
        {
            // Only an invoice never stored is written, and only for a stored order; one with an
            // id is left unchanged, so saving repeatedly adds no duplicates.
            if (Order.OrderId > 0 && Invoice.InvoiceId == 0)
            {
                Invoice.OrderId = Order.OrderId;
                // The same company-before-name rule as in LoadInvoice. Here it overwrites whatever
                // Invoice.Customer held.
                Invoice.Customer = string.IsNullOrEmpty(Customer.Company) ? Customer.Name : Customer.Company;
                Invoice.CustomerId = Customer.ContactsId;
                Invoice.Discount = Order.Discount;
                Invoice.Payby = Order.Payby;
                Invoice.Subtotal = Order.Subtotal;
                Invoice.Tax = Order.Tax;
                Invoice.PaidAmount = Order.PaidAmount;
                Invoice.Total = Order.Total;
                Invoice.InvoiceStatus = InvoiceStatus.Archived;
                Invoice.CreateBy = App.loginInfo.Username;
                Invoice.StoreId = App.loginInfo.StoreId;

                try
                {
                    using (var dbConn = App.dbFactory.Open())
                    {
                        // Insert with selectIdentity returns the generated key. If the insert
                        // throws, InvoiceId stays 0 and a later call tries again.
                        Invoice.InvoiceId = Convert.ToInt32(dbConn.Insert(Invoice, selectIdentity: true));
                    }
                }
                catch (Exception ex)
                {
                    App.ToastMessage(ex.Message, MessageType.Error);
                }
            }
        }

        /// <summary>
        /// Taxes without a number are skipped, and a null or empty list gives "". For example, GST
        /// with number 123 and PST with a blank number give "GST: 123".
        /// </summary>
        private string GetTaxNo(List<Tax> taxes)
        {
            string taxno = "";
            if (taxes == null || !taxes.Any()) return taxno;

            var taxnos = new List<string>();
            foreach (var t in taxes)
            {
                if (!string.IsNullOrWhiteSpace(t.Number))
                {
                    taxnos.Add(t.Name + ": " + t.Number);
                }
            }
            return string.Join(" | ", taxnos);
        }
    }
}

/*
 * Backs a quick-sale window in which one amount is entered, a category is picked by radio button
 * and taxes are ticked, producing an order with a single line item. Load must run first, and
 * SetCategoryPanel supplies the panel of category buttons. After that, Amount's setter recomputes
 * the totals and rebuilds the shared item, which is republished to the customer screen.
 * CompleteOrder saves the order with that one item as completed and then clears the customer
 * display.
 */
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using Prism.Mvvm;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Controls;

namespace SymeVik.ViewModels
{
    public class QuickCheckWindowViewModel : BindableBase
    {
        decimal _amount;
        /// <summary>
        /// Setting Amount recalculates at once, so Load must already have filled Categories and
        /// Order.
        /// </summary>
        public decimal Amount
        {
            get
            {
                return _amount;
            }
            set
            {
                _amount = value;
                CalculateTotalAmount();
            }
        }

        /// <summary>
        /// The single line item is reused and overwritten on each recalculation; itemList wraps it
        /// for publishing and saving.
        /// </summary>
        OrderItemView item;
        List<OrderItemView> itemList;
        Panel categoryPanel;

        public List<Tax> Taxes { get; set; }
        public List<Category> Categories { get; set; }
        public Order Order { get; set; }

        public QuickCheckWindowViewModel()
        {
        }

        public void Load()
        {
            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    Categories = db.Select<Category>(c => c.StoreId == App.loginInfo.StoreId && c.IsEnabled == true);
                    Taxes = db.Select<Tax>(t => t.Enable == true);
                }
            }
            catch
            {
                Categories = new List<Category>();
                Taxes = new List<Tax>();
                // The window cannot be built without categories; the caller shows and logs the error.
                throw;
            }
            RaisePropertyChanged("Categories");
            RaisePropertyChanged("Taxes");

            Order = new Order()
            {
                InvoiceNo = OrderHelper.GenerateInvoiceNo()
            };

            item = new OrderItemView()
            {
                Code = OrderHelper.GenerateCode(3),
                OrderItemId = 1,
                ItemId = 0,
                CategoryId = Categories[0].CategoryId,
                Name = Categories[0].Name,
                Quantity = 1,
                OrderId = Order.OrderId,
            };

            itemList = new List<OrderItemView>() { item };

            DisplayCustomerScreen(Order, itemList);

            RaisePropertyChanged("Order");
        }

        public void SetCategoryPanel(Panel panel)
        {
            this.categoryPanel = panel;
        }

        public void CalculateTotalAmount()
        {
            // The position of the checked radio button is used directly as an index into
            // Categories, so the panel's children must follow the order of the category list.
            int index = getSelectedCategoryIndex();

            // A negative category forces the amount below zero whatever sign was typed: 25 becomes
            // -25, and -25 stays -25.
            decimal amount = Categories[index].NegativeNumber ? -Math.Abs(Amount) : Amount;

            Order.Tax = 0;
            if (Taxes != null)
            {
                foreach (var t in Taxes.Where(t => t.Checked))
                {
                    // A fixed tax adds its rate as an amount, and any other tax is a percentage of
                    // the signed amount; a 10 percent tax plus a fixed 2 on an amount of 50 gives
                    // 5 + 2 = 7 tax and a total of 57.
                    if (t.TaxType == TaxType.Fixed)
                    {
                        Order.Tax += (decimal)t.Rate;
                    }
                    else
                    {
                        Order.Tax += (decimal)t.Rate / 100m * amount;
                    }
                }
            }

            Order.Subtotal = amount;
            Order.Total = Order.Subtotal + Order.Tax;

            // The order counts as paid in full, with no change due.
            Order.PaidAmount = Order.Total;
            RaisePropertyChanged("Order");
            RefreshItem();
        }

        public void CompleteOrder()
        {
            CalculateTotalAmount();

            App.DoEvents();

            // The list is rebuilt so the saved order carries exactly the one item, even if
            // ClearCustomerScreen emptied it earlier.
            itemList.Clear();
            itemList.Add(item);

            OrderHelper.SaveOrder(Order, itemList, OrderStatus.Completed, 0);

            ClearCustomerScreen();
            App.DoEvents();
        }

        public void RefreshItem()
        {
            int index = getSelectedCategoryIndex();

            item.CategoryId = Categories[index].CategoryId;
            item.Name = Categories[index].Name;
            item.Quantity = 1;
            item.RetailPrice = Categories[index].NegativeNumber ? -Math.Abs(Amount) : Amount;
            item.CostPrice = Categories[index].NegativeNumber ? -Math.Abs(Amount) : Amount;
            item.Discount = 0;
            // Only the checked taxes are copied onto the item; with none loaded, the item gets an
            // empty tax list.
            item.Taxes = Taxes != null ? Taxes.Where(t => t.Checked).Select(t => new ItemTax()
            {
                ItemId = 0,
                Name = t.Name,
                TaxType = t.TaxType,
                Rate = t.Rate
            }).ToList() : new List<ItemTax>();

            itemList.Clear();
            itemList.Add(item);

            DisplayCustomerScreen(Order, itemList);
        }

        /// <summary>
        /// Publishing to the customer screen happens only while this is true and the app setting
        /// enables a customer screen.
        /// </summary>
        public bool IsCartEmpty;

        public void ClearCustomerScreen()
        {
            itemList.Clear();
            if (IsCartEmpty)
            {
                DisplayCustomerScreen(Order, itemList);
            }
        }

        public void DisplayCustomerScreen(Order order, List<OrderItemView> list)
        {
            if (IsCartEmpty && App.AppSetting.HasCustomerScreen)
            {
                // The order and the item list go out as two separate messages, told apart by their
                // types.
                App.messageBus.Publish(order);
                App.messageBus.Publish(list);
            }
        }

        private int getSelectedCategoryIndex()
        {
            if (categoryPanel != null)
            {
                // The index counts every child, radio button or not; if nothing is checked or
                // there is no panel, the first category is used.
                for (int i = 0; i < categoryPanel.Children.Count; i++)
                {
                    if (categoryPanel.Children[i] is RadioButton)
                    {
                        if (((RadioButton)categoryPanel.Children[i]).IsChecked == true)
                        {
                            return i;
                        }
                    }
                }

                return 0;
            }
            else
            {
                return 0;
            }
        }
    }
}

/*
 * Holds what a customer-facing display shows: the store loaded at construction, the current order
 * and its items, and three font sizes derived from one base size. Callers push new state through
 * SetOrder and SetItems, and call ResetFontSize after changing DisplayMedium, because its setter
 * raises no change notice.
 */
using SymeVik.Model;
using Prism.Mvvm;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;

namespace SymeVik.ViewModels
{
    public class CustomerDisplayViewModel : BindableBase
    {
        public Store Store { get; set; }
        public Order Order { get; set; }

        public int DisplayMedium { get; set; }
        /// <summary>
        /// Both sizes scale the base size: with the default of 18 they come to 27 and 13.5.
        /// </summary>
        public double DisplayLarge { get { return DisplayMedium * 1.5; } }
        public double DisplaySmall { get { return DisplayMedium * 0.75; } }

        public ObservableCollection<OrderItemView> Items { get; set; }
        public OrderItemView LastItem { get; set; }

        public CustomerDisplayViewModel()
        {
            Order = new Order()
            {
                Customer = "Guest",
            };

            Items = new ObservableCollection<OrderItemView>();
            LastItem = new OrderItemView();
            DisplayMedium = 18;

            try
            {
                // If opening the database or the lookup fails, Store becomes an empty instance so
                // bindings still have an object, and the error is shown as a toast.
                using (IDbConnection db = App.dbFactory.Open())
                {
                    Store = db.SingleById<Store>(App.loginInfo.StoreId);
                }
            }
            catch (Exception ex)
            {
                Store = new Store();
                App.ToastMessage(ex.Message, MessageType.Error);
            }
        }

        public void SetOrder(Order order)
        {
            Order = order;
            // A null customer name gets the same default the constructor uses.
            Order.Customer = Order.Customer ?? "Guest";
            RaisePropertyChanged("Order");
        }

        public void SetItems(List<OrderItemView> items)
        {
            Items.Clear();

            // An empty list clears the items but leaves the previous LastItem in place.
            if (items.Count == 0) return;

            Items.AddRange(items);
            LastItem = items.Last();
            RaisePropertyChanged("LastItem");
        }

        internal void ResetFontSize()
        {
            RaisePropertyChanged("DisplayMedium");
            RaisePropertyChanged("DisplayLarge");
            RaisePropertyChanged("DisplaySmall");
        }
    }
}

/*
 * The view model records a payment received against an order's outstanding due amount. The
 * constructor prepares an empty DuePayment dated now with "Cash" as the method, a blank Order and
 * the list of customer contacts. LoadOrder(orderId) reads the order and previews the remaining
 * due. SaveCommand fills the payment from the order, then inserts it and updates the order's due,
 * paid and change amounts in one transaction, and clears CanEdit on success. LoadOrder must run
 * before saving, since the save takes its ids and amounts from Order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SymeVik.Model;
using Prism.Commands;
using Prism.Mvvm;
using ServiceStack.OrmLite;
using SymeVik.Helper;
using SymeVik.Languages;

namespace SymeVik.ViewModels
{
    public class DueUpdateViewModel : BindableBase
    {
        public DuePayment Due { get; set; }
        public Order Order { get; set; }
        public List<Contacts> Customers { get; set; }
        /// <summary>
        /// This stays true until one save succeeds.
        /// </summary>
        public bool CanEdit { get; set; }

        #region event Handler

        
        private DelegateCommand<object> _SaveCommand;

        public DelegateCommand<object> SaveCommand
        {
            get
            {
                return _SaveCommand ?? (_SaveCommand = new DelegateCommand<object>(
                        x =>
                        {
                            // Put back when the save fails, so a retry starts from the stored amounts.
                            decimal dueAmount = Order.DueAmount, paidAmount = Order.PaidAmount, changeAmount = Order.ChangeAmount;
                            try
                            {
                                DateTime now = DateTime.Now;
                                Due.OrderId = Order.OrderId;
                                Due.InvoiceNo = Order.InvoiceNo;
                                Due.CreateBy = App.loginInfo.Username;
                                // TotalAmount records the due before this payment. With a due of
                                // 100 and 40 received, TotalAmount is 100 and DueAmount is 60.
                                Due.TotalAmount = Order.DueAmount;
                                Due.DueAmount = Order.DueAmount - Due.ReceiveAmount;
                                Due.CreateDate = now;
                                Due.Contacts = Order.Customer;
                                Due.ContactsId = Order.CustomerId;
                                Due.StoreId = App.loginInfo.StoreId;

                                using (var dbConn = App.dbFactory.Open())
                                {
                                    using (var dbTrans = dbConn.OpenTransaction())
                                    {
                                        // The insert and the order update share the transaction.
                                        // If either throws before Commit, disposing the
                                        // transaction rolls both back.
                                        dbConn.Insert(Due, selectIdentity: true);

                                        Order.DueAmount = Order.DueAmount - Due.ReceiveAmount;
                                        Order.PaidAmount = Order.PaidAmount + Due.ReceiveAmount;
                                        // ChangeAmount is set only on overpayment. With a total of
                                        // 100, 80 already paid and 40 received, paid becomes 120
                                        // and change becomes 20. Otherwise the previous change
                                        // value stays.
                                        if (Order.PaidAmount - Order.Total > 0)
                                        {
                                            Order.ChangeAmount = Order.PaidAmount - Order.Total;
                                        }
                                        dbConn.Update(Order);

                                        dbTrans.Commit();
                                    }
                                }
                                // CanEdit is cleared only after the commit, so a failed save
                                // leaves the form editable.
                                CanEdit = false;
                                RaisePropertyChanged("CanEdit");
                                App.ToastMessage(Language.SuccessfullySubmitted, MessageType.Success);
                            }
                            catch (Exception ex)
                            {
                                Order.DueAmount = dueAmount;
                                Order.PaidAmount = paidAmount;
                                Order.ChangeAmount = changeAmount;
                                App.ToastMessage(ex.Message, MessageType.Error);
                                LogHelper.WriteLog(GetType(), ex.Message);
                            }
                        }));
            }
        }

        #endregion

        public DueUpdateViewModel()
        {
            Due = new DuePayment()
            {
                ReceiveDate = DateTime.Now,
                Payby = "Cash"
            };
            Order = new Order();
            CanEdit = true;

            try
            {
                using (var dbConn = App.dbFactory.Open())
                {
                    // Only contacts of type Customer are listed. On failure the list is empty
                    // rather than null.
                    Customers = dbConn.Select<Contacts>(c => c.ContactsType == ContactsType.Customer);
                }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
                Customers = new List<Contacts>();
            }
        }

        internal void LoadOrder(int orderId)
        {
            try
            {
                using (var dbConn = App.dbFactory.Open())
                {
                    // For a missing order, a blank Order is set before throwing, so the catch
                    // shows the "does not exist" toast and the notifications below still fire.
                    Order = dbConn.SingleById<Order>(orderId);
                    if (Order == null)
                    {
                        Order = new Order();
                        throw new Exception(Language.TheOrderYouEnteredDoesNotExist);
                    }
                    // This previews the remaining due for the amount entered so far. With nothing
                    // received it equals the order's due.
                    Due.DueAmount = Order.DueAmount - Due.ReceiveAmount;
                }
            }
            catch (Exception ex) { App.ToastMessage(ex.Message, MessageType.Error); }

            RaisePropertyChanged("Due");
            RaisePropertyChanged("Order");
        }
    }
}

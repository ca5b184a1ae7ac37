/*
 * Lists due payment records thirty to a page, newest id first, limited to a creation-date window
 * and optionally to one order id. The search, next and previous commands adjust Page and reload
 * through LoadItems, which replaces Items and the page count. Edit opens the due update page for
 * the row's order. Delete removes the selected row from the database and from the list.
 */
using SymeVik.Helper;
using SymeVik.Model;
using SymeVik.Languages;
using SymeVik.Views;
using Prism.Commands;
using Prism.Mvvm;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using DuePayment = SymeVik.Model.DuePayment;

namespace SymeVik.ViewModels
{
    public class DuePaymentViewModel : BindableBase
    {
        public ObservableCollection<DuePayment> Items { get; set; }
        public int OrderId { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Recomputed on every LoadItems call. NextPageCommand uses it as the upper limit for Page.
        /// </summary>
        int _totalPages;
        public string CurrentPage { get { return string.Format("{0} / {1}", Page, _totalPages); } }
        public DuePayment SelectedItem { get; set; }
        public int Page { get; set; } = 1;

        public DuePaymentViewModel()
        {
            // Order id 0 and page one select every order's records within the window given by the
            // current StartDate and EndDate values.
            LoadItems(StartDate, EndDate, 0, 1);
        }

        #region Button commands

        DelegateCommand<object> _SearchCommand;
        public DelegateCommand<object> SearchCommand
        {
            get
            {
                return _SearchCommand ?? (_SearchCommand = new DelegateCommand<object>(x =>
                {
                    // Resets to page one so that a narrower search never lands past its last page.
                    Page = 1;
                    LoadItems(StartDate, EndDate, OrderId, Page);
                }));
            }
        }

        DelegateCommand<object> _NextPageCommand;
        public DelegateCommand<object> NextPageCommand
        {
            get
            {
                return _NextPageCommand ?? (_NextPageCommand = new DelegateCommand<object>(x =>
                {
                    // This guard keeps Page within 1.._totalPages. With 45 matches _totalPages is
                    // 2, so Next works only from page 1.
                    if (Page >= _totalPages)
                        return;

                    Page++;
                    LoadItems(StartDate, EndDate, OrderId, Page);
                }));
            }
        }

        DelegateCommand<object> _PrevPageCommand;
        public DelegateCommand<object> PrevPageCommand
        {
            get
            {
                return _PrevPageCommand ?? (_PrevPageCommand = new DelegateCommand<object>(x =>
                {
                    if (Page <= 1)
                        return;

                    Page--;
                    LoadItems(StartDate, EndDate, OrderId, Page);
                }));
            }
        }

        DelegateCommand<object> _EditCommand;
        public DelegateCommand<object> EditCommand
        {
            get
            {
                return _EditCommand ?? (_EditCommand = new DelegateCommand<object>(x =>
                {
                    // The parameter is the clicked row. A null parameter is ignored.
                    DuePayment item = (DuePayment)x;
                    if (item == null)
					{
						return;
					}

					// The update page is opened by the row's OrderId, not by its DuePaymentId.
					App.LoadPage(new DueUpdate(item.OrderId), Language.Sales);
                }));
            }
        }

        DelegateCommand<object> _DeleteCommand;
        public DelegateCommand<object> DeleteCommand
        {
            get
            {
                return _DeleteCommand ?? (_DeleteCommand = new DelegateCommand<object>(x =>
                {
                    if (SelectedItem == null)
						return;

                    // The row leaves Items only after the database delete has returned.
                    using (IDbConnection db = App.dbFactory.Open())
                    {
                        db.Delete<DuePayment>(v => v.DuePaymentId == SelectedItem.DuePaymentId);
                        Items.Remove(SelectedItem);
                    }

					SelectedItem = null;
                }));
            }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Builds the filtered query, counts every match for the page total, then fetches one page
        /// ordered by DuePaymentId descending and replaces Items.
        /// </summary>
        internal void LoadItems(DateTime startDate, DateTime endDate, int orderId = 0, int page = 1)
        {
            int size = 30; // Number of records / page
            // For page 2, skip is 30, so rows 31 to 60 of the ordered result are returned.
            int skip = (page - 1) * size;

			DateTime from = startDate.Date;
			// The exclusive bound at the midnight after endDate keeps the whole end day in range.
			DateTime to = endDate.AddDays(1).Date;

            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    SqlExpression<DuePayment> query = db.From<DuePayment>()
                                                       .Where(w => w.CreateDate >= from && w.CreateDate < to);
                    if (orderId > 0)
                    {
                        // Only a positive order id narrows the query; 0 means all orders.
                        query.And(v => v.OrderId == orderId);
                    }

                    long totalItems = db.Count(query);
                    // Divides in double and then applies Math.Ceiling: 31 matches give 2 pages,
                    // and 0 matches give 0.
                    _totalPages = (int)Math.Ceiling((double)totalItems / size);

                    query = query.OrderByDescending(m => m.DuePaymentId)
                                 .Skip(skip)
                                 .Take(size);

                    List<DuePayment> items = db.Select(query);
                    Items = new ObservableCollection<DuePayment>(items);
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, with no message to the user, and Items keeps what it
                // held before.
                LogHelper.WriteLog(GetType(), ex);
            }

            // Items and CurrentPage are auto-properties, so their change has to be announced by
            // name here, even after an error.
            RaisePropertyChanged("Items");
            RaisePropertyChanged("CurrentPage");
        }
        #endregion
    }
}

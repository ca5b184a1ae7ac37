/*
 * Shows customer credit records thirty to a page, newest id first, filtered by a creation-date
 * window and optionally by order id. The constructor sets a seven-day window ending now and loads
 * page one. The search and paging commands change Page and call LoadItems again with the current
 * filters, which rebuilds Items and recomputes the page count that NextPageCommand checks.
 * Properties are plain auto-properties, so LoadItems raises change notifications for Items and
 * CurrentPage by name.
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

namespace SymeVik.ViewModels
{
    public class CustomerCreditListViewModel : BindableBase
    {
        public ObservableCollection<CustomerCredit> Items { get; set; }
        public int OrderId { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Set only by LoadItems. It is zero when nothing matches, which makes CurrentPage read "1
        /// / 0" and stops NextPageCommand from advancing.
        /// </summary>
        int _totalPages;
        public string CurrentPage { get { return string.Format("{0} / {1}", Page, _totalPages); } }
        public CustomerCredit SelectedItem { get; set; }
        public int Page { get; set; } = 1;

        public CustomerCreditListViewModel()
        {
            DateTime toDay = DateTime.Now;
            EndDate = toDay;
            StartDate = toDay.AddDays(-7);

            // Order id 0 means no order filter, because LoadItems adds that condition only for
            // positive ids.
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
                    // Searching always restarts at page one, since the new filters may give fewer
                    // pages than the current Page.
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
                    // With 61 matches _totalPages is 3, so from page 3 the command does nothing.
                    // With no matches it is 0, and even page 1 stays put.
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
                    // The row comes in as the command parameter rather than through SelectedItem,
                    // and a null parameter is ignored.
                    CustomerCredit item = (CustomerCredit)x;
                    if (item == null)
					{
						return;
					}

					App.LoadPage(new CustomerCreditCreate(item.CustomerCreditId), Language.Contacts);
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

					try
					{
                        using (IDbConnection db = App.dbFactory.Open())
                        {
                            // Deletes by the selected row's id. Items changes only after the
                            // database call returns, so on failure the row stays listed and the
                            // error is shown as a toast.
                            db.Delete<CustomerCredit>(v => v.CustomerCreditId == SelectedItem.CustomerCreditId);
                            Items.Remove(SelectedItem);
                        }
					}
					catch (Exception ex)
					{
						App.ToastMessage(ex.Message, MessageType.Error);
					}

					SelectedItem = null;
                }));
            }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Builds the date-range query, counts every match for the page total, then fetches one
        /// page ordered by id descending and replaces Items.
        /// </summary>
        internal void LoadItems(DateTime startDate, DateTime endDate, int orderId = 0, int page = 1)
        {
            int size = 30; // Number of records / page
            // Page 3 skips (3 - 1) * 30 = 60 rows.
            int skip = (page - 1) * size;

			DateTime from = startDate.Date;
			// The upper bound is the midnight after endDate and is compared with <, so every time
			// on the end day is included; the time of day of startDate is dropped.
			DateTime to = endDate.AddDays(1).Date;

            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    SqlExpression<CustomerCredit> query = db.From<CustomerCredit>()
                                                       .Where(w => w.CreateDate >= from && w.CreateDate < to);
                    if (orderId > 0)
                    {
                        query.And(v => v.OrderId == orderId);
                    }

                    // Counted before Skip and Take are added, so the total covers every filtered
                    // row, not just this page.
                    long totalItems = db.Count(query);
                    // Rounds up so a partial last page counts: 61 rows at 30 per page gives 3.
                    _totalPages = (int)Math.Ceiling((double)totalItems / size);

                    query = query.OrderByDescending(m => m.CustomerCreditId)
                                 .Skip(skip)
                                 .Take(size);

                    List<CustomerCredit> items = db.Select(query);
                    Items = new ObservableCollection<CustomerCredit>(items);
                }
            }
            catch (Exception ex)
            {
                // On failure the error is only logged. Items keeps its previous content, while
                // _totalPages may already be updated if the count succeeded.
                LogHelper.WriteLog(GetType(), ex);
            }

            RaisePropertyChanged("Items");
            RaisePropertyChanged("CurrentPage");
        }
        #endregion
    }
}

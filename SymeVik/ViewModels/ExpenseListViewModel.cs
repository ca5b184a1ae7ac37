/*
 * Lists expenses thirty to a page, with filters for date range, creator, category and
 * reference-number text. The constructor loads the store's employees and dictionary entries for
 * the filter pickers, puts an "All" entry with id 0 in front of each list, and shows the last year
 * of expenses. The search and paging commands reload through LoadItems with the current filter
 * properties. LoadItems fills each row's Category name from the in-memory Categories list, so that
 * list must be loaded before any query. Edit opens the create page for an existing id, and Delete
 * removes the selected expense.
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

namespace SymeVik.ViewModels
{
    public class ExpenseListViewModel : BindableBase
    {
        #region Fields

        public ObservableCollection<Expense> Items { get; set; }
		public List<Employee> Users { get; set; }
		public List<Dictionary> Categories { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Username { get; set; }
		/// <summary>
		/// Holds a DictionaryId. The value 0, used by the "All" entry, means no category filter.
		/// </summary>
		public int Category { get; set; }
        public string Keywords { get; set; }

        int _totalPages;
        public string CurrentPage { get { return string.Format("{0} / {1}", Page, _totalPages); } }
        public Expense SelectedItem { get; set; }
        public int Page { get; set; } = 1;

        #endregion
        #region Constructors

        public ExpenseListViewModel()
        {
			DateTime toDay = DateTime.Now;
			EndDate = toDay;
			// The default window runs from one year back up to now.
			StartDate = toDay.AddYears(-1);

            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
					Users = db.Select<Employee>(c => c.StoreId == App.loginInfo.StoreId);
					// Entries of every dictionary type for the store are loaded, sorted by name.
					Categories = db.Select <Dictionary>(c => c.StoreId == App.loginInfo.StoreId)
								       .OrderBy(c => c.Name)
									   .ToList();                    
                }
            }
            catch 
			{
				// Empty lists on failure keep the "All" inserts below and the name lookup in
				// LoadItems working.
				Users = new List<Employee>();
				Categories = new List<Dictionary>();
			}

			// Id 0 matches no stored row and is what LoadItems treats as no category filter.
			Users.Insert(0, new Employee() { FirstName = Language.All, EmployeeId = 0 });
			Categories.Insert(0, new Dictionary() { Name = Language.All, DictionaryId = 0 });

            // On the first load Category is 0 and Username is unset, so neither filter applies.
            LoadItems(Category, Username, StartDate, EndDate, "", 1);
        }

        #endregion
        #region Button commands

        DelegateCommand<object> _SearchCommand;
        public DelegateCommand<object> SearchCommand
        {
            get
            {
                return _SearchCommand ?? (_SearchCommand = new DelegateCommand<object>(x =>
                {
                    // Goes back to page one, because the new filters may give fewer pages.
                    Page = 1;
                    LoadItems(Category, Username, StartDate, EndDate, Keywords, Page);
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
                    // With 95 matches there are 4 pages, so Next stops at page 4. With no matches
                    // it never advances.
                    if (Page >= _totalPages)
                        return;

                    Page++;
                    LoadItems(Category, Username, StartDate, EndDate, Keywords, Page);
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
                    LoadItems(Category, Username, StartDate, EndDate, Keywords, Page);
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
                    Expense item = (Expense)x;
                    if (item == null)
					{
						return;
					}

					// ExpenseCreate receives the id so that its view model can load the existing
					// record instead of starting a new one.
					App.LoadPage(new ExpenseCreate(item.ExpenseId), Language.Expense);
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
                            // Removal from Items waits for the database delete. A failure shows a
                            // toast and leaves the list unchanged.
                            db.Delete<Expense>(v => v.ExpenseId == SelectedItem.ExpenseId);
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
        /// Each filter is added with And only when it is set, so an empty username, category 0 and
        /// blank keywords all widen the result.
        /// </summary>
        internal void LoadItems(int category, string username, DateTime startDate, DateTime endDate, string keywords = "", int page = 1)
        {
            int size = 30; // Number of records / page
            int skip = (page - 1) * size;

			DateTime from = startDate.Date;
			// The midnight after endDate is an exclusive limit, so the whole end day counts.
			DateTime to = endDate.AddDays(1).Date;

            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    SqlExpression<Expense> query = db.From<Expense>()
                                                     .Where(w => w.CreateDate >= from && w.CreateDate < to);

					if (!String.IsNullOrWhiteSpace(username))
					{
                    	query.And(v => v.CreateBy == username);
					}

					if (category > 0)
					{
						query.And(v => v.CategoryId == category);
					}

                    if (!String.IsNullOrWhiteSpace(keywords))
					{
                    	// Contains becomes a substring match on ReferenceNo in the generated SQL.
                    	query.And(v => v.ReferenceNo.Contains(keywords));
					}

                    long totalItems = db.Count(query);
                    // The count runs on the filtered query before paging: 30 matches give exactly
                    // 1 page, and 31 give 2.
                    _totalPages = (int)Math.Ceiling((double)totalItems / size);

                    query = query.OrderByDescending(m => m.ExpenseId)
                                 .Skip(skip)
                                 .Take(size);

                    List<Expense> items = db.Select(query);

					foreach (Expense item in items)
					{
						// Names come from the Categories loaded in the constructor. An id not in
						// that list leaves Category null.
						item.Category = Categories.FirstOrDefault(d => d.DictionaryId == item.CategoryId)?.Name;
					}

                    Items = new ObservableCollection<Expense>(items);
                }
            }
            catch (Exception ex)
            {
                // The error is shown and logged, and the previous page stays shown.
                App.ToastMessage(ex.Message, MessageType.Error);
                LogHelper.WriteLog(GetType(), ex);
            }

            // Raised even after an error, so CurrentPage shows any page count that was recomputed.
            RaisePropertyChanged("Items");
            RaisePropertyChanged("CurrentPage");
        }
        #endregion
    }
}

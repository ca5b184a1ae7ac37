/*
 * Lists contacts one page at a time, filtered by creation date range, keywords and contact type.
 * The constructor sets a one-year date window and loads the store's employees, with an "All" entry
 * first. The search and paging commands change Page and call LoadItems. LoadItems counts the
 * filtered rows to set _totalPages, then fetches one page and replaces Items. Edit opens the
 * create view for a contact. Delete removes the selected contact from the database and from the
 * list.
 */
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using SymeVik.Views;
using Prism.Commands;
using Prism.Mvvm;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SymeVik.ViewModels
{
    public class ContactsListViewModel : BindableBase
    {
        /// <summary>
        /// Set by LoadItems from the filtered row count. It is 0 until the first load, so
        /// CurrentPage shows "1 / 0" and NextPageCommand does nothing.
        /// </summary>
        private int _totalPages;

        private DelegateCommand<object> _SearchCommand;
        private DelegateCommand<object> _NextPageCommand;
        private DelegateCommand<object> _PrevPageCommand;
        private DelegateCommand<object> _EditCommand;
        private DelegateCommand<object> _DeleteCommand;

        public ObservableCollection<Contacts> Items
        {
            get;
            set;
        }

        public List<Employee> Users { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public ContactsType ContactsType
        {
            get;
            set;
        }

        public string Keywords { get; set; }

        /// <summary>
        /// Read-only text such as "2 / 5". It has no notice of its own, so LoadItems raises one for
        /// it.
        /// </summary>
        public string CurrentPage { get { return string.Format("{0} / {1}", Page, _totalPages); } }

        public Contacts SelectedItem { get; set; }

        public int Page { get; set; } = 1;

        public ContactsListViewModel()
        {

            EndDate = DateTime.Now;
            // By default the window runs from exactly one year ago up to now. LoadItems widens the
            // end to cover the whole end day.
            StartDate = EndDate.AddYears(-1);

            try
            {
                using (var db = App.dbFactory.Open())
                {
                    Users = db.Select<Employee>(c => c.StoreId == App.loginInfo.StoreId);
                }
            }
            catch
            {
                // If the load fails, the list is empty, so the "All" entry below is still added
                // and the list is never null.
                Users = new List<Employee>();
            }
            // The "All" entry uses id 0 and is always at index 0.
            Users.Insert(0, new Employee() { FirstName = Language.All, EmployeeId = 0 });
        }

        public DelegateCommand<object> SearchCommand
        {
            get
            {
                return _SearchCommand ?? (_SearchCommand = new DelegateCommand<object>(x =>
                {
                    // The filters may have changed the total, so a search always starts again at
                    // page 1.
                    Page = 1;
                    LoadItems(StartDate, EndDate, Keywords, ContactsType, Page);
                }));
            }
        }

        public DelegateCommand<object> NextPageCommand
        {
            get
            {
                return _NextPageCommand ?? (_NextPageCommand = new DelegateCommand<object>(x =>
                {

                    // Stops at the last page. With 3 pages, Page 3 stays at 3.
                    if (Page >= _totalPages)
                    {
                        return;
                    }

                    Page++;
                    LoadItems(StartDate, EndDate, Keywords, ContactsType, Page);
                }));
            }
        }

        public DelegateCommand<object> PrevPageCommand
        {
            get
            {
                return _PrevPageCommand ?? (_PrevPageCommand = new DelegateCommand<object>(x =>
                {
                    if (Page <= 1)
                    {
                        return;
                    }

                    Page--;
                    LoadItems(StartDate, EndDate, Keywords, ContactsType, Page);
                }));
            }
        }

        public DelegateCommand<object> EditCommand
        {
            get
            {
                return _EditCommand ?? (_EditCommand = new DelegateCommand<object>(x =>
                {
                    // The row's contact comes in as the command parameter. A null parameter does
                    // nothing.
                    var item = (Contacts)x;
                    if (item == null)
                    {
                        return;
                    }

                    App.LoadPage(new ContactsCreate(item.ContactsId,ContactsType.Customer), Language.Contacts);
                }));
            }
        }

        public DelegateCommand<object> DeleteCommand
        {
            get
            {
                return _DeleteCommand ?? (_DeleteCommand = new DelegateCommand<object>(x =>
                {
                    // Works on SelectedItem, not on the parameter. Items must already be loaded
                    // for the Remove below.
                    if (SelectedItem == null)
                    {
                        return;
                    }

                    using (var db = App.dbFactory.Open())
                    {
                        // Deletes by id in the database, then removes the same object from the
                        // bound collection, so the view updates without a reload. The totals and
                        // page count are left as they are.
                        db.Delete<Contacts>(v => v.ContactsId == SelectedItem.ContactsId);
                        Items.Remove(SelectedItem);
                    }

                    SelectedItem = null;
                }));
            }
        }

        internal void LoadItems(DateTime startDate, DateTime endDate, string keywords ="",ContactsType contactsType = ContactsType.All, int page = 1)
        {
            int pageSize = 30;
            // For page 3 with 30 per page, the first 60 rows are skipped.
            var skip = (page - 1) * pageSize;
            var startDateTime = startDate.Date;
            // The end is moved to midnight at the start of the next day, and the query uses "<". A
            // range that ends on day D therefore includes every row created on D.
            var endDateTime = endDate.AddDays(1).Date;
            try
            {
                using (var db = App.dbFactory.Open())
                {
                    var q = db.From<Contacts>().Where(w => w.CreateDate >= startDateTime && w.CreateDate < endDateTime);

                    if (!string.IsNullOrWhiteSpace(keywords))
                    {
                        // A row matches if the keyword appears in any of the five text fields.
                        // This filter is added on top of the date filter.
                        q.And(v => v.FirstName.Contains(keywords) || v.LastName.Contains(keywords) || 
                           v.Company.Contains(keywords) || v.EmailAddress.Contains(keywords) || v.Phone.Contains(keywords));
                    }

                    // The type filter is added only for values above All. All itself means no type
                    // filter.
                    if(contactsType > ContactsType.All)
                    {
                        q.And(c => c.ContactsType == contactsType);
                    }

                    

                    // Counted before Skip and Take, so the total covers all filtered rows. For
                    // example, 61 rows give ceil(61/30) = 3 pages.
                    var count = db.Count(q);
                    _totalPages = (int)Math.Ceiling((double)count / (double)pageSize);

                    // Newest ids first, so a page always holds the same rows for the same filter.
                    q = q.OrderByDescending(m => m.ContactsId).Skip(skip).Take(pageSize);

                    var items = db.Select<Contacts>(q);

                    this.Items = new ObservableCollection<Contacts>(items);
                }
            }
            catch (Exception ex)
            {
                // A failure is only logged. Items keeps its old contents, and the notices below
                // still fire.
                LogHelper.WriteLog(this.GetType(), ex);
            }

            // Items and CurrentPage have no change notice of their own, so both are raised here
            // after every load.
            RaisePropertyChanged("Items");
            RaisePropertyChanged("CurrentPage");
        }
    }
}

/*
 * Loads employee rows into a bindable list, optionally filtered by a keyword, and lets the view
 * open the selected employee for editing or delete it. LoadItems runs at construction and again on
 * each keyword change. It builds a new collection each time and raises the Items change itself,
 * since none of the properties notify on their own. Avatar paths that point to no existing file
 * are swapped for the default avatar of a new Employee.
 */
namespace SymeVik.ViewModels
{
    using SymeVik.Helper;
    using SymeVik.Languages;
    using SymeVik.Model;
    using SymeVik.Views;
    using Prism.Commands;
    using Prism.Mvvm;
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using ServiceStack.OrmLite;

    public class EmployeeListViewModel : BindableBase
    {
        DelegateCommand<Object> _KeywordsChangedCommand;
        DelegateCommand<Object> _ItemSelectCommand, _EditCommand, _DeleteCommand;

        public ObservableCollection<Employee> Items { get; set; }
        public String Keywords { get; set; }
        public Employee SelectedItem { get; set; }

        public EmployeeListViewModel()
        {
            LoadItems();
        }

        #region COMMANDS
        /// <summary>
        /// The command parameter is ignored; the filter is whatever Keywords holds when the command
        /// runs.
        /// </summary>
        public DelegateCommand<Object> KeywordsChangedCommand => _KeywordsChangedCommand ?? (_KeywordsChangedCommand = new DelegateCommand<object>((x) =>
        {
            LoadItems(Keywords);
        }));

        /// <summary>
        /// Selecting a row does the same as EditCommand: it opens the employee page for the
        /// selected id, and does nothing with no selection.
        /// </summary>
        public DelegateCommand<Object> ItemSelectCommand => _ItemSelectCommand ?? (_ItemSelectCommand = new DelegateCommand<Object>((x) =>
        {
            if (this.SelectedItem != null)
            {
                App.LoadPage(new EmployeeCreate(this.SelectedItem.EmployeeId), Language.Employee);
            }
        }));

        public DelegateCommand<Object> EditCommand => _EditCommand ?? (_EditCommand = new DelegateCommand<object>((x) =>
        {
            if (this.SelectedItem != null)
            {
                App.LoadPage(new EmployeeCreate(this.SelectedItem.EmployeeId), Language.Employee);
            }
        }));

        public DelegateCommand<Object> DeleteCommand => _DeleteCommand ?? (_DeleteCommand = new DelegateCommand<Object>((x) =>
        {
            if (this.SelectedItem == null) { return; }

            try
            {
                // The list entry is removed only after the database delete returns without
                // throwing; on an exception the row stays listed and the message is shown as a
                // toast.
                using (var dbConn = App.dbFactory.Open())
                {
                    dbConn.Delete<Employee>(v => v.EmployeeId == this.SelectedItem.EmployeeId);
                    this.Items.Remove(this.SelectedItem);
                }
            }
            catch (Exception exc)
            {
                App.ToastMessage(exc.Message, MessageType.Error);
            }
            // The selection is cleared in every case past the null check, without a change
            // notification.
            this.SelectedItem = null;
        }));
        #endregion
        internal void LoadItems(String keywords = "")
        {
            try
            {
                using (var dbConn = App.dbFactory.Open())
                {
                    // An empty Where() lets And append the keyword filter. Blank or whitespace
                    // keywords leave it out, so every employee is returned, ordered by id.
                    var q = dbConn.From<Employee>().Where();
                    if (!string.IsNullOrWhiteSpace(keywords))
                    {
                        q.And(v => v.FirstName.Contains(keywords) || v.LastName.Contains(keywords) ||
                        v.EmailAddress.Contains(keywords) || v.Phone.Contains(keywords));
                    }
                    q = q.OrderBy(m => m.EmployeeId);

                    var items = dbConn.Select(q);
                    String noAvatar = new Employee().Avatar;
                    foreach (var item in items)
                    {
                        // File.Exists is false for null or empty paths too, so those also get the
                        // default avatar.
                        if (!File.Exists(item.Avatar))
                        {
                            item.Avatar = noAvatar;
                        }
                    }

                    this.Items = new ObservableCollection<Employee>(items);
                }
            }
            catch (Exception exc)
            {
                // On failure Items keeps its previous list (null on the first call), yet the Items
                // change is still raised below.
                LogHelper.WriteLog(GetType(), exc);
            }
            RaisePropertyChanged("Items");
        }
    }
}

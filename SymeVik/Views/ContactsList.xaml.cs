/*
 * Lists contacts through its view model, which loads with its own filter state when the page
 * loads. Printing bypasses the view model. It queries the database with the on-page date pickers
 * and keyword box, copies mainDataGrid with every matching row and no paging, and prints that copy
 * with header and footer templates from the page resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ServiceStack.OrmLite;
using SymeVik.Model;
using SymeVik.Helper;
using SymeVik.Languages;
using System.Data;
using SymeVik.ViewModels;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for ContactsList.xaml
    /// </summary>
    public partial class ContactsList : Page
    {
        ContactsListViewModel _vm;
        public ContactsList()
        {
            InitializeComponent();
            _vm = this.DataContext as ContactsListViewModel;
        }
        private void BtnAddNew_Click(object sender, RoutedEventArgs e)
        {
            App.LoadPage(new ContactsCreate(), SymeVik.Languages.Language.Contacts);
        }

        private void BtnCreditRewards_Click(object sender, RoutedEventArgs e)
        {
            App.LoadPage(new CustomerCreditList(), SymeVik.Languages.Language.Customer);
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            WpfPrinting wpfPrinting = new WpfPrinting();
            DateTime startDateValue, endDateValue;

            // Dates cover whole days: the start is taken at midnight, and the end is exclusive at
            // midnight the next day. Picking the same day for both selects exactly that day. An
            // empty picker falls back to today.
            startDateValue = (startDate.SelectedDate ?? DateTime.Now).Date;
            endDateValue = (endDate.SelectedDate ?? DateTime.Now).AddDays(1).Date;


            List<Contacts> lsContacts = new List<Contacts>();
            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    var q = db.From<Contacts>()
                        .Where(w => w.CreateDate >= startDateValue && w.CreateDate < endDateValue);

                    // A non-blank keyword adds an OR match on first name, email or phone, which is
                    // ANDed with the date range.
                    if (!string.IsNullOrWhiteSpace(keywords.Text))
                    {
                        q.And(v => v.FirstName.Contains(keywords.Text)
                           || v.EmailAddress.Contains(keywords.Text)
                           || v.Phone.Contains(keywords.Text)
                            );
                    }

                    lsContacts = db.Select(q);
                }

                // The printed grid is a copy filled with all queried rows, not the page currently
                // shown.
                DataGrid dataGrid = wpfPrinting.GetDataGridWithOutPagination(mainDataGrid, lsContacts);
                wpfPrinting.PrintDataGrid(dataGrid, this.DataContext, (DataTemplate)FindResource("headerDataTemplate"), (DataTemplate)FindResource("footerDataTemplate"), 2, "PrintDataGridStyle", DataGridPrintStyleType.SystemStyle, DataGridPrintWidthType.Auto, true);
            }
            catch (Exception ex)
            {
                // Database and printing errors both end up here as an error toast.
                App.ToastMessage(ex.Message, MessageType.Error);
            }
        }

        private void MainDataGrid_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            //To avoid the mouse wheel event being handled twice we mark as complete here.
            e.Handled = true;
        }

        private void mainDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;
            if (dataGrid != null)
            {
                // Forces layout of the loaded grid, then pumps pending UI work.
                dataGrid.UpdateLayout();
                App.DoEvents();
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Reloads using the view model's current dates, keywords, type and page, so the list
            // keeps its filter state.
            _vm.LoadItems(_vm.StartDate, _vm.EndDate, _vm.Keywords, _vm.ContactsType, _vm.Page);
        }
    }
}

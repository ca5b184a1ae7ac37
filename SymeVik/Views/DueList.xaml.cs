/*
 * Code-behind for the page that lists due payments. On load it has the view model fill the
 * on-screen list from the view model's own date range, keywords and page number. The print button
 * does not use that list: it queries the database again for every matching due of the logged-in
 * store, newest id first, and prints them with the page's header and footer templates. Both paths
 * read their filters from the same view model, which comes from the XAML DataContext.
 */
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using SymeVik.ViewModels;
using ServiceStack.OrmLite;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SymeVik.Views {
    public partial class DueList : Page {
        private readonly DueListViewModel _vm;

        public DueList() {
            InitializeComponent();
            // The XAML must set a DueListViewModel as DataContext, because the as cast yields null
            // otherwise and both loading and printing use _vm.
            _vm = DataContext as DueListViewModel;
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e) {

            WpfPrinting wpfPrinting = new WpfPrinting();
            ObservableCollection<Model.DuePayment> items;

            using (IDbConnection db = App.dbFactory.Open()) {
                // Only dues of the logged-in store are printed.
                var mySqlExpression = db.From<Model.DuePayment>()
                    .Where(o => o.StoreId == App.loginInfo.StoreId
                    && o.CreateDate >= _vm.StartDate
                    && o.CreateDate < _vm.EndDate.AddDays(1).Date);

                // With no keywords every due in the range is printed.
                if (!string.IsNullOrWhiteSpace(_vm.Keywords))
                    mySqlExpression.And(v => v.InvoiceNo.Contains(_vm.Keywords));

                // Sorting by descending id puts the most recently created dues first.
                mySqlExpression = mySqlExpression.OrderByDescending(m => m.DuePaymentId);
                // The connection closes when the using block ends, so the rows are copied into a
                // collection first.
                items = new ObservableCollection<Model.DuePayment>(db.Select(mySqlExpression));
            }

            // All matching rows are printed, not just the page on screen.
            var dataGrid = wpfPrinting.GetDataGridWithOutPagination(reportDataGrid, items, null);

            wpfPrinting.PrintDataGrid(dataGrid,
                     new ReportTemplate {
                         Date = DateTime.Now,
                     },
                     FindResource("headerDataTemplate") as DataTemplate,
                     FindResource("footerDataTemplate") as DataTemplate,
                     2,
                     "PrintDataGridStyle",
                     DataGridPrintStyleType.SystemStyle,
                     DataGridPrintWidthType.Auto);
        }

        private void DataGrid_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e) {
            // Marking the event handled stops the window from bouncing when touch panning reaches
            // the end of the grid.
            e.Handled = true;
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e) {
            if (sender is DataGrid) {
                (sender as DataGrid).UpdateLayout();
                App.DoEvents();
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e) {
            // Loaded can fire again when the page is shown again, so the list reloads with the
            // current filters and page each time.
            _vm.LoadItems(_vm.StartDate, _vm.EndDate, _vm.Keywords, _vm.Page);
        }
    }
}

/*
 * Code-behind for the expense list page. The view model holds the filters (date range, user,
 * category, keywords) and the category dictionary. Both export and print query the Expense table
 * directly through App.dbFactory, using those filters, and fill in each row's category name from
 * the view model's categories. Export writes an XLSX file through DatasToExcelHelper. Print builds
 * an unpaginated copy of the report grid and sends it to WpfPrinting.
 */
using SymeVik.Helper;
using SymeVik.Model;
using SymeVik.ViewModels;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SymeVik.Languages;
using Microsoft.Win32;

namespace SymeVik.Views {
    public partial class ExpenseList : Page {
        private readonly ExpenseListViewModel _vm;

        public ExpenseList() {
            InitializeComponent();
            _vm = DataContext as ExpenseListViewModel;
        }

        private void btnCreate_Click(object sender, RoutedEventArgs e) {
            // Opens the creation page with no id, so it starts empty.
            App.LoadPage(new ExpenseCreate(), "Menu");
        }

        private void DataGrid_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e) {
            e.Handled = true;
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e) {
            if (sender is DataGrid) {
                (sender as DataGrid).UpdateLayout();
                App.DoEvents();
            }
        }
        private void Page_Loaded(object sender, RoutedEventArgs e) {
            // Loads the list using the dates, keywords and page number the view model currently
            // holds.
            _vm.LoadItems(0, null, _vm.StartDate, _vm.EndDate,
                _vm.Keywords, _vm.Page);
        }

        private void ExportExcelButton_Click(object sender, RoutedEventArgs e) {
            SaveFileDialog saveFileDialog = new SaveFileDialog {
                Filter = "XLSX files|*.xlsx"
            };

            // ShowDialog returns a nullable bool. Only a true result, meaning a file was chosen,
            // goes on to export.
            bool? result = saveFileDialog.ShowDialog();

            if (result != true) {
                return;
            }

            try {

                using (IDbConnection db = App.dbFactory.Open()) {
                    DateTime startDate = _vm.StartDate.Date;
                    // The end bound is midnight after EndDate and is exclusive, so an EndDate at
                    // any time of day still includes every expense created on that day.
                    DateTime endDate = _vm.EndDate.AddDays(1).Date;

                    SqlExpression<Expense> mySqlExpression = db.From<Expense>()
                        .Where(w => w.CreateDate >= startDate && w.CreateDate < endDate);

                    // Each optional filter is ANDed in only when set: a non-blank user, a positive
                    // category id, and keywords matched as a substring of ReferenceNo.
                    if (!string.IsNullOrWhiteSpace(_vm.Username))
                        mySqlExpression.And(v => v.CreateBy == _vm.Username);

                    if (_vm.Category > 0)
                        mySqlExpression.And(v => v.CategoryId == _vm.Category);

                    if (!string.IsNullOrWhiteSpace(_vm.Keywords))
                        mySqlExpression.And(v => v.ReferenceNo.Contains(_vm.Keywords));

                    // Highest ExpenseId first.
                    mySqlExpression = mySqlExpression.OrderByDescending(m => m.ExpenseId);
                    var items = db.Select(mySqlExpression);

                    foreach (var item in items) {
                        // Copies in the category's display name. A CategoryId that is not in the
                        // dictionary leaves Category null.
                        item.Category = _vm.Categories.FirstOrDefault(d => d.DictionaryId == item.CategoryId)?.Name;
                    }

                    // These three lists are parallel. Position i pairs a property name with its
                    // column header and width, so all three must keep the same order and length.
                    var properties = new List<string>() { "CreateDate", "Category", "Amount", "Note", "CreateBy" };
                    var headers = new List<string>() { "Date", "Category", "Amount", "Note", "Posted By" };
                    var columnWidths = new List<uint>() { 40, 60, 25, 80, 15 };

                    // Writes the file to the path chosen in the dialog.
                    DatasToExcelHelper.ExportDatasToExcelAsFile(items, properties, headers, columnWidths, saveFileDialog.FileName);

                    App.ToastMessage(Languages.Language.FileSavedSuccessfully, MessageType.Success);
                }

            } catch (Exception ex) {
                // Any failure while querying or writing is shown to the user as an error toast.
                App.ToastMessage(ex.Message, MessageType.Error);
            }
        }

        private void Print_Click(object sender, RoutedEventArgs e) {
            try {
                var wpfPrinting = new WpfPrinting();
                // Print repeats export's query and category lookup, so both use the same rows for
                // the same filters.
                List<Expense> items = null;

                using (IDbConnection db = App.dbFactory.Open()) {
                    DateTime startDate = _vm.StartDate.Date;
                    DateTime endDate = _vm.EndDate.AddDays(1).Date;

                    var mySqlExpression = db.From<Expense>()
                        .Where(w => w.CreateDate >= startDate && w.CreateDate < endDate);

                    if (!string.IsNullOrWhiteSpace(_vm.Username))
                        mySqlExpression.And(v => v.CreateBy == _vm.Username);

                    if (_vm.Category > 0)
                        mySqlExpression.And(v => v.CategoryId == _vm.Category);

                    if (!string.IsNullOrWhiteSpace(_vm.Keywords))
                        mySqlExpression.And(v => v.ReferenceNo.Contains(_vm.Keywords));

                    mySqlExpression = mySqlExpression.OrderByDescending(m => m.ExpenseId);
                    items = db.Select(mySqlExpression);

                    foreach (var item in items) {
                        item.Category = _vm.Categories.FirstOrDefault(d => d.DictionaryId == item.CategoryId)?.Name;
                    }
                }

                // Builds a grid from the report template holding every item, not just the page on
                // screen.
                var dataGrid = wpfPrinting.GetDataGridWithOutPagination(reportDataGrid, items, null);

                // Header and footer templates come from the page's resources. The remaining
                // arguments set the print style name, the style type and automatic column widths.
                wpfPrinting.PrintDataGrid(dataGrid,
                         DataContext,
                         FindResource("headerDataTemplate") as DataTemplate,
                         FindResource("footerDataTemplate") as DataTemplate,
                         2,
                         "PrintDataGridStyle",
                         DataGridPrintStyleType.SystemStyle,
                         DataGridPrintWidthType.Auto);
            } catch (Exception ex) {
                // Print errors are written to the log and no message is shown to the user.
                LogHelper.WriteLog(GetType(), ex);
            }
        }
    }
}

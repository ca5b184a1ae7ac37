/*
 * Work sheet page whose print button queries WorkRecords again with the date range and username
 * filter held by the view model. It prints them in a copy of the grid without pagination, two
 * copies, using header and footer templates from the page resources. On load the page asks the
 * view model for the current page of items under those same filters. Touch panning past a grid's
 * edge is absorbed.
 */
using SymeVik.Helper;
using SymeVik.Model;
using SymeVik.ViewModels;
using ServiceStack.OrmLite;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System;
using System.Linq;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for WorkSheet.xaml
    /// </summary>
    public partial class WorkSheet : Page
    {
        private WorkSheetViewModel _vm;
        public WorkSheet()
        {
            InitializeComponent();
            this._vm = this.DataContext as WorkSheetViewModel;
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            var printHelper = new WpfPrinting();

            ObservableCollection<WorkRecord> workRecords;
            using (var db = App.dbFactory.Open())
            {
                // Both days are included, as in the list: a range of 1 Jan to 3 Jan prints records
                // from 1 Jan 00:00 up to, not including, 4 Jan 00:00.
                var ev = db.From<WorkRecord>()
                        .Where(w => w.InDate >= _vm.StartDate.Date && w.InDate < _vm.EndDate.AddDays(1).Date);

                // A blank or whitespace-only username means no user filter, so records of all
                // users are printed.
                if (!string.IsNullOrWhiteSpace(_vm.Username))
                {
                    ev.And(u => u.Username == _vm.Username);
                }

                var count = db.Count(ev);
                // Records print newest id first, by descending WorkRecordId.
                ev = ev.OrderByDescending(m => m.WorkRecordId);
                workRecords = new ObservableCollection<WorkRecord>(db.Select(ev));
            }

            // Every fetched record is passed in, not only the page the view model is currently
            // showing.
            var dataGrid = printHelper.GetDataGridWithOutPagination(reportDataGrid, workRecords);
            printHelper.PrintDataGrid(dataGrid, new ReportTemplate
            {
                Date = DateTime.Now,
            },
            headerTemplate: (DataTemplate)this.FindResource("headerDataTemplate"),
            footerTemplate: (DataTemplate)this.FindResource("footerDataTemplate"),
            copies: 2);
        }

        private void DataGrid_ManipulationBoundaryFeedback(object sender, System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var dataGrid = sender as DataGrid;

            if (dataGrid != null)
            {
                // Forcing layout and pumping the dispatcher makes the grid render its rows as soon
                // as it loads.
                dataGrid.UpdateLayout();
                App.DoEvents();
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            _vm.LoadItems(_vm.StartDate, _vm.EndDate, _vm.Username, _vm.Page);
        }
    }
}

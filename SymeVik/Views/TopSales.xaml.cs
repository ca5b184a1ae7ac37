/*
 * Shows top-selling items through its view model, and prints them by filling a print grid built
 * from the on-screen item grid with freshly queried data.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SymeVik.Helper;
using SymeVik.Model;
using SymeVik.Report;
using SymeVik.ViewModels;

namespace SymeVik.Views
{
    /// <summary>
/// Display top selling items or sales reports with print support
/// </summary>
public partial class TopSales : Page
    {
        private readonly TopSalesViewModel _vm;
        public TopSales()
        {
            InitializeComponent();
            
            _vm = DataContext as TopSalesViewModel;
        }

        /// <summary>
/// Print the top selling items report
/// </summary>
private void btnPrint_Click(object sender, RoutedEventArgs e)
        {

            // The print data is queried again with the view model's current StartDate, EndDate and
            // CategoryId, and 50 as the last argument, rather than copied from the grid on screen.
            var data = _vm.GetSalesTopsByItem(_vm.StartDate, _vm.EndDate, _vm.CategoryId, 50);

            var wpfPrinting = new WpfPrinting();
            var dg = wpfPrinting.GetDataGridWithOutPagination(itemReportDataGrid, data);
            // No header, sort or cell-style lists are passed here, and the print style type is
            // SystemStyle.
            wpfPrinting.PrintDataGrid(dg, DataContext, FindResource("headerDataTemplate") as DataTemplate, FindResource("footerDataTemplate") as DataTemplate,
                2, "PrintDataGridStyle", DataGridPrintStyleType.SystemStyle, DataGridPrintWidthType.Auto, true);
        }

        private void DataGrid_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Handling the event stops the window bounce when a touch pan reaches the grid's
            // scroll limit.
            e.Handled = true;
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var dg = sender as DataGrid;
            if (dg != null)
            {
                // Forces a measure and arrange pass on the loaded grid, then calls App.DoEvents.
                dg.UpdateLayout();
                App.DoEvents();
            }
        }
    }
}

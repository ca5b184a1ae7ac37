/*
 * Backs the invoice list page. It reads its view model from the DataContext and runs the invoice
 * search again on each Loaded event, using the filter values the view model already holds. It also
 * prints the listed rows between header and footer templates and opens an empty invoice form for a
 * new invoice.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.UserControls;
using SymeVik.ViewModels;

// ReSharper disable once CheckNamespace
namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for InvoiceList.xaml
    /// </summary>
    public partial class InvoiceList
    {
        private InvoiceListViewModel _vm;

        public InvoiceList()
        {
            InitializeComponent();
            _vm = DataContext as InvoiceListViewModel;
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // The listed invoices under a header with the search's dates.
            var wpfPrinting = new WpfPrinting();
            // Builds an unpaged grid from the list grid and all of _vm.Items, so the printout is
            // not limited to the rows on screen.
            var dataGrid = wpfPrinting.GetDataGridWithOutPagination(listDataGrid, _vm.Items, null);
            wpfPrinting.PrintDataGrid(dataGrid, _vm,
                FindResource("headerDataTemplate") as DataTemplate,
                FindResource("footerDataTemplate") as DataTemplate);
        }

        private void InvoiceTextBox_BehindTextClick(object sender, RoutedEventArgs e)
        {
            // Clears the invoice number search text.
            invoiceTextBox.Text = "";
        }

        private void DataGrid_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var grid = sender as DataGrid;
            if (grid == null) return;
            grid.UpdateLayout();
            App.DoEvents();
        }

        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            App.LoadPage(new InvoiceCreate(), Languages.Language.Invoice);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs the search again with whatever dates, invoice number, creator and page the view
            // model still holds, so coming back to the page repeats the last search.
            _vm.LoadInvoice(_vm.StartDate, _vm.EndDate, _vm.InvoiceNo, _vm.CreateBy, _vm.Page);
        }

    }

}

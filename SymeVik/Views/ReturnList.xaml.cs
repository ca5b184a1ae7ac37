/*
 * Backs the returns list page in the same way as the invoice list. It takes its view model from
 * the DataContext and runs the return search again on each Loaded event, using the filters the
 * view model already holds. The return button opens a new return form.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SymeVik.Languages;
using SymeVik.ViewModels;

// ReSharper disable once CheckNamespace
namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for ReturnList.xaml
    /// </summary>
    public partial class ReturnList
    {
        private ReturnListViewModel _vm;

        public ReturnList()
        {
            InitializeComponent();
            _vm = DataContext as ReturnListViewModel;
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


        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            App.LoadPage(new ReturnCreate(0),Languages.Language.Return);
        }


        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var grid = sender as DataGrid;
            if (grid == null) return;
            // Forces a layout pass so the rows have their sizes once the grid has loaded.
            grid.UpdateLayout();
            App.DoEvents();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Unlike the invoice list, the search takes no creator filter, only dates, invoice
            // number and page.
            _vm.LoadReturn(_vm.StartDate, _vm.EndDate, _vm.InvoiceNo, _vm.Page);
        }

    }
}

/*
 * Code-behind for the purchase list page. Each time the page loads, it reloads purchases from the
 * view model's date range, keywords and page. It also opens the purchase entry page and settles
 * grid layout and touch feedback.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SymeVik.Languages;
using SymeVik.ViewModels;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for PurchaseList.xaml
    /// </summary>
    public partial class PurchaseList
    {
        PurchaseListViewModel _vm;
        public PurchaseList()
        {
            InitializeComponent();
            _vm = this.DataContext as PurchaseListViewModel;
        }

        private void btnPrintReport_Click(object sender, RoutedEventArgs e)
        {
           
        }

        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            // A new PurchaseCreate gets its default id of 0, so no existing purchase is loaded.
            App.LoadPage(new PurchaseCreate(), Languages.Language.Purchase);
        }

        private void DataGrid_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            if (dataGrid != null)
            {
                dataGrid.UpdateLayout();
                App.DoEvents();
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The view model's own filter values are passed back in, so each load reuses the state
            // it already holds.
            _vm.LoadItems(_vm.StartDate, _vm.EndDate, _vm.Keywords, _vm.Page);
        }
    }
}

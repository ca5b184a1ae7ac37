/*
 * Code-behind for a WPF page that lists due payments. It takes its view model from the XAML
 * DataContext, triggers the first load when the page has loaded, and settles the grid's layout
 * during loading.
 */
using SymeVik.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SymeVik.Views {
    /// <summary>
    /// Interaction logic for DuePayment.xaml
    /// </summary>
    public partial class DuePayment : Page {
        private readonly DuePaymentViewModel _vm;

        public DuePayment() {
            InitializeComponent();
            // This has to follow InitializeComponent, which is where the DataContext is assigned.
            _vm = DataContext as DuePaymentViewModel;
        }

        private void DataGrid_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e) {
            e.Handled = true;
        }


        private void btnPrint_Click(object sender, RoutedEventArgs e) {

        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e) {
            if (sender is DataGrid) {
                (sender as DataGrid).UpdateLayout();
                // Lets queued dispatcher work run so the grid has finished its layout before
                // loading goes on.
                App.DoEvents();
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e) {
            // Loads items using the view model's current filters and page number.
            _vm.LoadItems(_vm.StartDate, _vm.EndDate, _vm.OrderId, _vm.Page);
        }
    }
}

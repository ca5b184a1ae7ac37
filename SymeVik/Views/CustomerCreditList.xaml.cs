/*
 * Code-behind for a WPF page that lists customer credits. It takes its view model from the
 * DataContext that the XAML sets, asks it to load items once the page has loaded, and opens the
 * credit-creation page through App.LoadPage.
 */
using SymeVik.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SymeVik.Views {
    /// <summary>
    /// Interaction logic for CustomerCreditList.xaml
    /// </summary>
    public partial class CustomerCreditList : Page {
        private readonly CustomerCreditListViewModel _vm;

        public CustomerCreditList() {
            InitializeComponent();
            // The view model is read from the DataContext that InitializeComponent sets up, so
            // this line has to come after that call.
            _vm = DataContext as CustomerCreditListViewModel;
        }

        private void btnAddCredit_Click(object sender, RoutedEventArgs e) {
            App.LoadPage(new CustomerCreditCreate(), Languages.Language.CustomerCredit);
        }

        private void DataGrid_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e) {
            // Marking the feedback handled stops a touch pan past the grid's edge from dragging
            // the whole window.
            e.Handled = true;
        }


        private void DataGrid_Loaded(object sender, RoutedEventArgs e) {
            if (sender is DataGrid) {
                (sender as DataGrid).UpdateLayout();
                App.DoEvents();
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e) {
            // Loads items using the date range, order id and page number that the view model
            // currently holds.
            _vm.LoadItems(_vm.StartDate, _vm.EndDate, _vm.OrderId, _vm.Page);
        }
    }
}

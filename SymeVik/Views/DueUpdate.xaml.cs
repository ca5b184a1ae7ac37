/*
 * Code-behind for a page that records a payment against an order's due amount. It can preload an
 * order through its view model. Whenever the received amount is entered, it works out the
 * remaining due and the change directly in the page's text fields.
 */
using SymeVik.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SymeVik.Views {

    public partial class DueUpdate : Page {
        private readonly DueUpdateViewModel _vm;

        public DueUpdate(int orderId = 0) {
            InitializeComponent();
            _vm = DataContext as DueUpdateViewModel;

            // The default orderId of 0 leaves the form blank. Only a positive id loads that order.
            if (orderId > 0) {
                _vm.LoadOrder(orderId);
            }
        }

        //prevent ScrollViewer bubbling up events
        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e) {
            e.Handled = true;
        }

        private void btnList_Click(object sender, RoutedEventArgs e) {
            App.LoadPage(new DueList(), Languages.Language.Due);
        }

        private void txtDueReceiveAmount_InputComplated(object sender, RoutedEventArgs e) {
            try {
                var orderDueAmount = Convert.ToDouble(txtOrderDueAmount.Content);

                // The due amount minus the amount received. For example, a due of 500 with 650
                // received gives -150, so the change is 150. With 300 received, the due is 200 and
                // the change stays 0.
                var due = orderDueAmount - Convert.ToDouble(txtDueReceiveAmount.Text);

                txtDueDueAmount.Text = due.ToString();

                // A negative due means the customer overpaid, and its magnitude is the change to
                // hand back.
                var change = -due;

                if (change > 0)
                    txtDueChangeAmount.Text = change.ToString();
                else
                    txtDueChangeAmount.Text = "0";
            } catch {

            }
        }
    }
}

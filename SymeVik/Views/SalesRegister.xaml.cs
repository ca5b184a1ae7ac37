using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SymeVik.Helper;
using SymeVik.Model;
using SymeVik.ViewModels;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for SalesRegister.xaml
    /// </summary>
    public partial class SalesRegister : Page
    {
        private readonly SalesRegisterViewModel _vm;

        /// <summary>
        /// An orderId of 0 starts a new sale; any other id reloads that saved order.
        /// </summary>
        public SalesRegister(int orderId)
        {
            InitializeComponent();

            _vm = DataContext as SalesRegisterViewModel;
            // Each payment starts the keypad from 0, not from the last sale's amount.
            _vm.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "IsPayment" && _vm.IsPayment) paidAmountTextBox.ClearInputText(true);
            };
            if (orderId > 0)
            {
                _vm.LoadOrder(orderId);
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            _vm.LoadItemSuggestionProvider();
            _vm.LoadCustomerSuggestionProvider();
            itemCodeTextBox.Focus();
        }

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void CategoryListBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only a release over a category counts (not over the scroll bar). The press has
            // already selected it, so the command reads the new one.
            if (ItemsControl.ContainerFromElement(categoryListBox, e.OriginalSource as DependencyObject) == null) return;
            ((ICommand)_vm.CategorySelectedCommand).Execute(null);
        }

        private void ProductListBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Each tap on a product adds one unit, also a second tap on the selected product.
            if (ItemsControl.ContainerFromElement(productListBox, e.OriginalSource as DependencyObject) == null) return;
            if (_vm.SelectedProduct != null)
            {
                ((ICommand)_vm.ProductSelectCommand).Execute(_vm.SelectedProduct);
            }
        }

        private void PaidAmountTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            ApplyPaidAmount();
        }

        private void PaidAmountTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ApplyPaidAmount();
            }
        }

        /// <summary>
        /// Writes the typed amount into Order.PaidAmount and splits the balance into change or due.
        /// </summary>
        private void ApplyPaidAmount()
        {
            paidAmountTextBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            ((ICommand)_vm.AmountChangedCommand).Execute(null);
        }

        /// <summary>
        /// An open-amount sale: OK in the window completes it on its own, "Add to cart" puts the
        /// amount in the cart as a line of the chosen category.
        /// </summary>
        private void QuickCheck_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The window needs at least one enabled category; without one it cannot be built.
                var window = new QuickCheckWindow(_vm.Items.Count == 0) { Owner = Window.GetWindow(this) };
                window.ShowDialog();

                if (window.isAppenedToCart && window.category != null)
                {
                    _vm.AddOtherItem(null, null, window.category.CategoryId, window.category.Name, window.amount, window.taxes);
                }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
                LogHelper.WriteLog(GetType(), ex);
            }
        }

        /// <summary>
        /// A miscellaneous line with its own code, name, category, price and taxes.
        /// </summary>
        private void QuickCreateItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var window = new QuickCreateItemWindow { Owner = Window.GetWindow(this) };
                window.ShowDialog();

                // Closed with OK and a category picked (closing the window otherwise adds nothing).
                if (!window.isCanceled && window.category != null)
                {
                    _vm.AddOtherItem(window.code, window.name, window.category.CategoryId, window.category.Name, window.amount, window.taxes);
                }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
                LogHelper.WriteLog(GetType(), ex);
            }
        }
    }
}

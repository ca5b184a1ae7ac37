/*
 * Runs a quick-sale dialog: the user picks a category from radio buttons built on load, with
 * amount and taxes held by the view model, then either completes the order at once or returns the
 * selection to the caller for its cart. The view model is told whether the cart is empty and
 * loaded in the constructor. After closing, isAppenedToCart tells the caller whether category,
 * amount and taxes were filled; when the cart was empty the customer screen is cleared on every
 * close.
 */
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using SymeVik.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for QuickCheckWindow.xaml
    /// </summary>
    public partial class QuickCheckWindow : Window
    {
        readonly QuickCheckWindowViewModel _vm;

        public Category category;
        public decimal amount;
        public List<Tax> taxes;
        /// <summary>
        /// True only after AppendButton_Click succeeds; completing or cancelling leaves it false.
        /// </summary>
        public bool isAppenedToCart;

        public QuickCheckWindow(bool isCartEmpty)
        {
            InitializeComponent();

            isAppenedToCart = false;

            _vm = this.DataContext as QuickCheckWindowViewModel;
            _vm.IsCartEmpty = isCartEmpty;
            _vm.Load();
        }

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (_vm.Categories != null)
            {
                Style style = (Style)this.FindResource("RadioSquaredButtonStyle");
                foreach (var item in _vm.Categories)
                {
                    // Buttons are added in the same order as _vm.Categories, which
                    // AppendButton_Click relies on to map a child index to a category.
                    RadioButton rd = new RadioButton
                    {
                        Content = item.Name,
                        Margin = new Thickness(0, 0, 8, 8),
                        MinWidth = 40,
                        Style = style
                    };
                    rd.Checked += RadioButton_Checked;
                    categoryPanel.Children.Add(rd);
                }
            }
            if (categoryPanel.Children.Count > 0 && categoryPanel.Children[0] is RadioButton rdChecked)
            {
                // Checking the first button raises RadioButton_Checked, so the total is calculated
                // once before the panel is passed to the view model.
                rdChecked.IsChecked = true;
            }
            _vm.SetCategoryPanel(categoryPanel);
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            _vm.CalculateTotalAmount();
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _vm.CalculateTotalAmount();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            isAppenedToCart = false;
            Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If completing throws, the window stays open after the error toast and log entry.
                _vm.CompleteOrder();

                App.ToastMessage(Languages.Language.SuccessfullySubmitted, MessageType.Success);

                isAppenedToCart = false;
                Close();
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);

                LogHelper.WriteLog(this.GetType(), ex);
            }
        }

        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_vm.IsCartEmpty)
                _vm.ClearCustomerScreen();
        }

        private void AppendButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Child index i is matched to _vm.Categories[i]; if no button is checked, category
                // keeps its previous value, null at first.
                for (int i = 0; i < categoryPanel.Children.Count; i++)
                {
                    if (categoryPanel.Children[i] is RadioButton radio)
                    {
                        if (radio.IsChecked == true)
                        {
                            category = _vm.Categories[i];
                            break;
                        }
                    }
                }
                // A category flagged NegativeNumber forces the amount below zero whatever its
                // sign, e.g. 12.50 or -12.50 both give -12.50; otherwise the amount is used as
                // entered.
                amount = category != null && category.NegativeNumber ? -Math.Abs(_vm.Amount) : _vm.Amount;
                // Only taxes the user checked are returned.
                taxes = _vm.Taxes.Where(t => t.Checked).ToList();

                isAppenedToCart = true;
                Close();
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);

                LogHelper.WriteLog(this.GetType(), ex);
            }
        }
    }
}

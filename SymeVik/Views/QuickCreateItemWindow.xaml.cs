/*
 * Dialog for creating an item quickly. It offers a radio button for each category loaded by the
 * view model. On OK it copies the chosen category, amount, code, name and checked taxes into
 * public fields. The caller reads those fields after the window closes, checking isCanceled first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SymeVik.Languages;
using SymeVik.Model;
using SymeVik.ViewModels;

namespace SymeVik.Views
{
    /// <summary>
    ///     Interaction logic for QuickCreateItemWindow.xaml
    /// </summary>
    public partial class QuickCreateItemWindow
    {
        /// <summary>
        /// These fields are only filled by OkButton_Click. They hold their defaults after Cancel.
        /// </summary>
        public string code;
        public string name;
        public Category category;
        public decimal amount;
        public List<Tax> taxes;

        /// <summary>
        /// Set true only by the Cancel button. Closing the window any other way leaves it false.
        /// </summary>
        public bool isCanceled;
        private readonly QuickCreateItemWindowViewModel _vm;

        public QuickCreateItemWindow()
        {
            InitializeComponent();
            isCanceled = false;
            _vm = DataContext as QuickCreateItemWindowViewModel;
            _vm.Load();
        }

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (_vm.Categories != null)
            {
                Style s = (Style)FindResource("RadioSquaredButtonStyle");
                foreach (var cat in _vm.Categories)
                {
                    // The buttons are added in the same order as _vm.Categories, which
                    // OkButton_Click relies on to map index i back to a category.
                    categoryPanel.Children.Add(new RadioButton() { Content = cat.Name, Margin = new Thickness(0, 0, 8, 8), MinWidth = 40, Style = s });
                }
            }
            // The first category is preselected so OK normally has a selection. With no
            // categories, nothing is checked.
            var rb = categoryPanel.Children.Count > 0 ? categoryPanel.Children[0] as RadioButton : null;
            if (rb != null)
            {
                {
                    rb.IsChecked = true;
                }
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            isCanceled = true;
            Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            isCanceled = false;
            // Child index i matches _vm.Categories[i] because Window_Loaded adds one radio button
            // per category in order. If none is checked, category keeps its previous value.
            for (int i = 0; i < categoryPanel.Children.Count; i++)
            {
                var rb = categoryPanel.Children[i] as RadioButton;
                if (rb != null)
                {
                    if (rb.IsChecked == true)
                    {
                        category = _vm.Categories[i];
                        break;
                    }
                }
            }


            amount = _vm.Amount;
            code = _vm.Code;
            name = _vm.Name;
            // Only taxes the user checked are returned, as a new list.
            taxes = _vm.Taxes.Where(t => t.Checked).ToList();

            Close();
        }

        private void BarcodeTextBox_BehindTextClick(object sender, RoutedEventArgs e)
        {
            barcodeTextBox.Text = "";
        }
    }
}

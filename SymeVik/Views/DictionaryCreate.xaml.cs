using System;
using System.Windows;
using System.Windows.Controls;
using SymeVik.Helper;
using SymeVik.ViewModels;
using SymeVik.Languages;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for DictionaryCreate.xaml
    /// </summary>
    public partial class DictionaryCreate : Page
    {
        private DictionaryCreateViewModel _vm;

        public DictionaryCreate(int id = 0)
        {
            InitializeComponent();

            // The view model is fetched only for an existing id; for id 0 _vm stays null, so later
            // handlers must not rely on it in create mode.
            if (id > 0)
            {
                _vm = (DataContext as DictionaryCreateViewModel);
                _vm.LoadItem(id);
            }
        }

        private void btnList_Click(object sender, RoutedEventArgs e)
        {
            App.LoadPage(new DictionaryList(), SymeVik.Languages.Language.Category);
        }

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Fills the value from the trimmed, lower-cased name, e.g. " Red " becomes "red", but only
        /// when the value box is still empty; a typed value is kept.
        /// </summary>
        private void txtName_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtValue.Text)
                && !string.IsNullOrEmpty(txtName.Text)
                )
            {
                txtValue.Text = txtName.Text.Trim().ToLower();
            }
        }
    }
}

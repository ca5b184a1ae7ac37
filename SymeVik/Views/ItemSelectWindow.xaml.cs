/*
 * A dialog for choosing items. Apply copies every checked row of the view model's list into
 * SelectedItems and closes with a true result; Cancel closes with false and leaves the list empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SymeVik.Model;
using SymeVik.ViewModels;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for ItemSelectWindow.xaml
    /// </summary>
    public partial class ItemSelectWindow
    {
        private readonly ItemSelectWindowViewModel _vm;

        /// <summary>
        /// Filled only by Apply; callers read it after the dialog returns true.
        /// </summary>
        public List<ItemSelectView> SelectedItems { get; internal set; }

        public ItemSelectWindow()
        {
            InitializeComponent();
            _vm = DataContext as ItemSelectWindowViewModel;
            SelectedItems = new List<ItemSelectView>();
        }

        private void BtnApplyClick(object sender, RoutedEventArgs e)
        {
            // If the view model or its list is missing, Apply still returns true, with no items.
            if (_vm?.Items != null)
                SelectedItems.AddRange(_vm.Items.Where(i => i.IsSelected).ToList());

            DialogResult = true;
            Close();
        }

        private void DataGrid_ManipulationBoundaryFeedback(object sender, System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void BtnCancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}

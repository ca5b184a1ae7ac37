/*
 * Page that shows labels for one item when given a positive id. The constructor takes the view
 * model from the DataContext set in XAML and sets Total to 1, then Page_Loaded loads that item and
 * makes it the only entry in Ids.
 */
using SymeVik.UserControls;
using SymeVik.ViewModels;
using SymeVik.Helper;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using SymeVik.Model;
using System.Collections.Generic;
using System.Windows.Input;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for ItemLabel.xaml
    /// </summary>
    public partial class ItemLabel : Page
    {
        private ItemLabelViewModel _vm;
        private readonly int id;
        public ItemLabel(int id = 0)
        {
            InitializeComponent();

            _vm = this.DataContext as ItemLabelViewModel;

            if (id > 0)
            {
                this.id = id;
                _vm.Total = 1;
            }
        }

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the feedback handled stops the window from bouncing when touch panning
            // reaches the end of the scroll range.
            e.Handled = true;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (id > 0)
            {
                _vm.LoadItem(id);
                _vm.Ids = new List<int> { id };
            }
        }
    }
}

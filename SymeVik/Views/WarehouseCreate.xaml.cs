/*
 * This is the code-behind for the warehouse editing page. A positive id loads that record through
 * the WarehouseCreateViewModel taken from the DataContext. The list button opens the Store page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SymeVik.ViewModels;
using SymeVik.Languages;
using SymeVik.Model;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for WarehouseCreate.xaml
    /// </summary>
    public partial class WarehouseCreate : Page
    {
        WarehouseCreateViewModel _vm;

        public WarehouseCreate(int id = 0)
        {
            InitializeComponent();

            if (id > 0)
            {
                _vm = DataContext as WarehouseCreateViewModel;
                _vm.LoadItem(id);
            }
        }

        private void btnList_Click(object sender, RoutedEventArgs e)
        {
            App.LoadPage(new Store(), Languages.Language.Store);
        }

        /// <summary>
        /// Handling this event keeps touch panning at the scroll edge from moving the whole window.
        /// </summary>
        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }
    }
}

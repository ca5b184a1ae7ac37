/*
 * Code-behind for the item grid page. It takes its view model from DataContext and reloads items
 * from that model's filters each time the page loads. Buttons switch to the create or thumbnail
 * pages, or run a modal import that is followed by a reload.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SymeVik.Languages;
using SymeVik.ViewModels;
using System.Windows.Media.Effects;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for ItemList.xaml
    /// </summary>
    public partial class ItemList
    {
        ItemListViewModel _vm;
        public ItemList()
        {
            InitializeComponent();
            _vm = this.DataContext as ItemListViewModel;
        }
        
		private void DataGrid_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the event handled stops WPF's window boundary feedback when a touch pan
            // reaches the grid's scroll limit.
            e.Handled = true;
        }

        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            App.LoadPage(new ItemCreate(), Languages.Language.Setup);
        }

        private void btnThumb_Click(object sender, RoutedEventArgs e)
        {
            App.LoadPage(new ItemThumb(), Languages.Language.Setup);
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            if (dataGrid != null)
            {
                dataGrid.UpdateLayout();
                App.DoEvents();
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            _vm.LoadItems(_vm.Keywords, _vm.CategoryId, _vm.SupplierId, _vm.Page);
        }

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            ImportItemsWindow iw = new ImportItemsWindow();
            iw.ShowDialog();
            // ShowDialog blocks until the import window closes. The reload then uses empty
            // keywords, zero ids and page 1 rather than the current filters.
            _vm.LoadItems("", 0, 0, 1);
        }
    }
}

/*
 * Code-behind for the kitchen display page. When loaded, it forces a layout pass on its grid, and
 * it swallows touch boundary feedback from that grid.
 */
using System.Windows.Controls;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for KitchenDisplay.xaml
    /// </summary>
    public partial class KitchenDisplay
    {
        public KitchenDisplay()
        {
            InitializeComponent();
        }

        private void DataGrid_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            if (dataGrid != null)
            {
                // UpdateLayout lays the grid out synchronously before App.DoEvents is called.
                dataGrid.UpdateLayout();
                App.DoEvents();
            }
        }

        private void mainDataGrid_ManipulationBoundaryFeedback(object sender, System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }
    }
}

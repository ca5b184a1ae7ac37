using System.Windows;
using System.Windows.Controls;
using SymeVik.ViewModels;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for Profit.xaml
    /// </summary>
    public partial class Profit
    {
        
        public Profit()
        {
            InitializeComponent();
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
           
        }

        private void DataGrid_ManipulationBoundaryFeedback(object sender, System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
        {
            // Handling this keeps the window still when touch panning reaches the grid's edge.
            e.Handled = true;
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            if (dataGrid != null)
            {
                // Lays the grid out now rather than on the next layout pass.
                dataGrid.UpdateLayout();
                App.DoEvents();
            }
        }
    }
}

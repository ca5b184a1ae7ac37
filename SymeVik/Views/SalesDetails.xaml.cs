/*
 * Code-behind for a sales order detail page. A positive id loads that order into the view model.
 * Buttons return to the sales area or open and close a printing popup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SymeVik.Languages;
using SymeVik.ViewModels;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for SalesDetails.xaml
    /// </summary>
    public partial class SalesDetails
    {
        /// <summary>
        /// Assigned only in the constructor, and only when id is positive.
        /// </summary>
        readonly SalesDetailsViewModel _vm;
        public SalesDetails(int id = 0)
        {
            InitializeComponent();

            if (id > 0)
            {
                _vm =  this.DataContext as SalesDetailsViewModel;
                _vm.LoadOrder(id);
            }
        }

        private void DataGrid_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            // Null is passed in place of a new page, together with the Sales language value.
            App.LoadPage(null, Languages.Language.Sales);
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

        private void PrintClick(object sender, RoutedEventArgs e)
        {
            // Opening the popup is all this does; ClosePopClick closes it again.
            popPrinting.IsOpen = true;
        }

        private void ClosePopClick(object sender, RoutedEventArgs e)
        {
            popPrinting.IsOpen = false;
        }
    }
}

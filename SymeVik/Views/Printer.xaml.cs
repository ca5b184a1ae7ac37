/*
 * Shows receipt printers on tab 0 and label printers on tab 1. The constructor argument chooses
 * the opening tab, and the create button opens the create page matching the selected tab.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ServiceStack.OrmLite;
using SymeVik.Model;
using SymeVik.Languages;
using SymeVik.Helper;
using System.Drawing.Printing;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for Printer.xaml
    /// </summary>
    public partial class Printer : Page
    {
        public Printer(int index = 0)
        {
            InitializeComponent();
            mainTabControl.SelectedIndex = index;
        }

        /// <summary>
        /// Only indexes 0 and 1 are handled; any other selected tab makes the button do nothing.
        /// </summary>
        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            // Receipt
            if (mainTabControl.SelectedIndex == 0)
            {
                App.LoadPage(new ReceiptPrinterCreate(), SymeVik.Languages.Language.Printer);
            }

            // Label
            if (mainTabControl.SelectedIndex == 1)
            {
                App.LoadPage(new LabelPrinterCreate(), SymeVik.Languages.Language.Printer);
            }
        }

        private void DataGrid_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            //To avoid the mouse wheel event being handled twice we mark as complete here.
            e.Handled = true;
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;
            if (dataGrid != null)
            {
                // Forces the loaded grid's layout, then pumps pending UI work.
                dataGrid.UpdateLayout();
                App.DoEvents();
            }
        }
    }
}

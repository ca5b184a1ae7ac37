/*
 * Shows the store setup tabs, starting on the tab given to the constructor, and opens the create
 * page that matches the selected tab.
 */
using System.Windows.Controls;
using SymeVik.Model;

namespace SymeVik.Views
{
    /// <summary>
/// Store setup page with tabs for store, tax, warehouse and terminal
/// </summary>
public partial class Store : Page
    {
        public Store(int index = 0)
        {
            InitializeComponent();
            // index picks the tab shown first; when it is omitted, the first tab is shown.
            mainTabControl.SelectedIndex = index;
        }

        /// <summary>
/// Create new entity depending on selected tab (store, tax, warehouse, terminal)
/// </summary>
private void btnCreate_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Tab indexes map to create pages: 0 store, 1 tax, 2 warehouse, 3 terminal; any other
            // index opens nothing. Reordering the tabs in the XAML means updating these numbers.
            if (mainTabControl.SelectedIndex == 0)
            {
                App.LoadPage(new StoreCreate(), Languages.Language.Setup);
                return;
            }

            if (mainTabControl.SelectedIndex == 1)
            {
                App.LoadPage(new TaxCreate(), Languages.Language.Setup);
                return;
            }

            if (mainTabControl.SelectedIndex == 2)
            {
                App.LoadPage(new WarehouseCreate(), Languages.Language.Setup);
                return;
            }

            if (mainTabControl.SelectedIndex == 3)
            {
                App.LoadPage(new TerminalCreate(), Languages.Language.Setup);
            }
        }

        private void DataGrid_ManipulationBoundaryFeedback(object sender,
            System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
        {
            // Handling the event stops the window bounce when a touch pan reaches the grid's
            // scroll limit.
            e.Handled = true;
        }

        private void DataGrid_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            var dg = sender as DataGrid;
            if (dg != null)
            {
                // Forces a layout pass on the loaded grid before App.DoEvents is called.
                dg.UpdateLayout();
                App.DoEvents();
            }
        }
    }
}

/*
 * Lists dictionary entries through bindings set in XAML. The create button opens an empty
 * DictionaryCreate page under the Category title.
 */
using System.Windows;
using System.Windows.Controls;
using SymeVik.Languages;


namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for DictionaryList.xaml
    /// </summary>
    public partial class DictionaryList : Page
    {
        public DictionaryList()
        {
            InitializeComponent();

        }

        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            App.LoadPage(new DictionaryCreate(), SymeVik.Languages.Language.Category);
        }

        /// <summary>
        /// Handling the event keeps the window from bouncing when a touch scroll hits the grid's
        /// edge.
        /// </summary>
        private void DataGrid_ManipulationBoundaryFeedback(object sender, System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;
            if (dataGrid != null)
            {
                // Forces a layout pass once the grid is loaded, before App.DoEvents is called.
                dataGrid.UpdateLayout();
                App.DoEvents();

            }
        }
    }
}

/*
 * This is the code-behind for the store editing page. A positive id makes it ask its XAML-provided
 * view model to load that record; otherwise the view model is left as configured in XAML. The list
 * button navigates to the Store page.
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
    /// Interaction logic for StoreCreate.xaml
    /// </summary>
    public partial class StoreCreate : Page
    {

        StoreCreateViewModel _vm;
        public StoreCreate(int id = 0)
        {
            InitializeComponent();

            if (id > 0)
            {
                _vm = DataContext as StoreCreateViewModel;
                _vm.LoadItem(id);
            }
        }

        /// <summary>
        /// Handling this event stops the window from bouncing when touch panning reaches the scroll
        /// edge.
        /// </summary>
        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void btnList_Click(object sender, RoutedEventArgs e)
        {
            App.LoadPage(new Store(), Languages.Language.Store);
        }
    }
}

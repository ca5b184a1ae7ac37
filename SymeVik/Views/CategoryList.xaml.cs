/*
 * Lists categories. Its one button opens an empty CategoryCreate page. The grid's data comes from
 * the XAML bindings, and the handlers only navigate, stop touch bounce and force the grid's
 * layout.
 */
using System.Windows;
using System.Windows.Controls;
using LiteDB;
using SymeVik.Helper;
using SymeVik.Model;
using SymeVik.ViewModels;
using SymeVik.Languages;
using System.Windows.Input;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for CategoryList.xaml
    /// </summary>
    public partial class CategoryList : Page
    {
        public CategoryList()
        {
            InitializeComponent();
        }

        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            // With no argument, CategoryCreate gets id 0, so it opens in create mode rather than
            // edit mode.
            App.LoadPage(new CategoryCreate(), Languages.Language.Category);
        }

        private void DataGrid_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var dg = sender as DataGrid;
            if (dg != null)
            {
                // Forces a layout pass on the loaded grid and then calls App.DoEvents.
                dg.UpdateLayout();
                App.DoEvents();
            }
        }
    }
}

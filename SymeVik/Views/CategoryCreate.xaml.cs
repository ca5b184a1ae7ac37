/*
 * Creates or edits a category. A positive id loads that category into the view model taken from
 * the DataContext. The default id of zero leaves the form as the XAML set it up.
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
    /// Interaction logic for CategoryCreate.xaml
    /// </summary>
    public partial class CategoryCreate : Page
    {
        private CategoryCreateViewModel _vm;
        public CategoryCreate(int id = 0)
        {
            InitializeComponent();

            // The view model field is assigned only for an existing category. When creating a new
            // one it stays unassigned.
            if (id > 0)
            {
                _vm = DataContext as CategoryCreateViewModel;

                _vm.LoadItem(id);

            }
        }

        private void btnList_Click(object sender, RoutedEventArgs e)
        {
            // Returns to the category list page.
            App.LoadPage(new CategoryList(), Languages.Language.Category);
        }

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }
    }
}

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ServiceStack.OrmLite;
using SymeVik.Model;
using SymeVik.Languages;
using SymeVik.ViewModels;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for TaxCreate.xaml
    /// </summary>
    public partial class TaxCreate : Page
    {
        TaxCreateViewModel _vm;
        /// <summary>
        /// A positive id loads the tax for editing; otherwise the form starts empty.
        /// </summary>
        public TaxCreate(int id = 0)
        {
            InitializeComponent();
            if (id > 0)
            {
                _vm = this.DataContext as TaxCreateViewModel;
                _vm.LoadItem(id);
            }
        }

        private void btnList_Click(object sender, RoutedEventArgs e)
        {
            // Going back leads to the Store page, not a tax list.
            App.LoadPage(new Store(), SymeVik.Languages.Language.Store);
        }

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            //To avoid the mouse wheel event being handled twice we mark as complete here.
            e.Handled = true;
        }
    }
}

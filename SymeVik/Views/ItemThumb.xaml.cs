/*
 * Code-behind for the item thumbnail page. It holds the view model from DataContext, switches to
 * the list or create pages, and on each load refreshes the items and clears any selection.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SymeVik.Languages;
using SymeVik.ViewModels;
using System.Windows.Media.Effects;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for ItemThumb.xaml
    /// </summary>
    public partial class ItemThumb
    {
        ItemThumbViewModel _vm;
        public ItemThumb()
        {
            InitializeComponent();
            _vm = this.DataContext as ItemThumbViewModel;
        }

        private void bntList_Click(object sender, RoutedEventArgs e)
        {
            App.LoadPage(new ItemList(), Languages.Language.Setup);
        }

        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            App.LoadPage(new ItemCreate(), Languages.Language.Setup);
        }

        private void ListManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            _vm.LoadItems(_vm.CategoryId, _vm.Keywords, _vm.Page);
            // The view model's selection is cleared before UpdateUI runs. The list is then set to
            // -1, the Selector value for no selected item, so neither side keeps an earlier pick
            // after the reload.
            _vm.SelectedItem = null;
            _vm.UpdateUI();
            lstItem.SelectedIndex = -1;
        }
    }
}

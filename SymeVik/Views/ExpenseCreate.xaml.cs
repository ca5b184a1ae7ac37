/*
 * Code-behind for a page that creates an expense or loads an existing one. It shows a modal
 * full-size preview when the thumbnail is clicked, and links back to the expense list.
 */
using SymeVik.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SymeVik.Views {

    public partial class ExpenseCreate : Page {
        private readonly ExpenseCreateViewModel _vm;

        public ExpenseCreate(int id = 0) {
            InitializeComponent();

            // A positive id loads that expense through the view model taken from the DataContext.
            // The default of 0 starts an empty form.
            if (id > 0) {
                _vm = DataContext as ExpenseCreateViewModel;
                _vm.LoadItem(id);
            }
        }

        private void btnList_Click(object sender, RoutedEventArgs e) {
            App.LoadPage(new ExpenseList(), Languages.Language.Expense);
        }

        //prevent ScrollViewer bubbling up events
        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e) {
            e.Handled = true;
        }

        private void Image_PreviewMouseUp(object sender, MouseButtonEventArgs e) {
            // The preview opens modally only when the thumbnail has an image, so clicking an empty
            // thumbnail does nothing.
            if (imgThumb.Source != null) {
                PicturePreviewWindow preview = new PicturePreviewWindow(imgThumb.Source);
                preview.ShowDialog();
            };
        }
    }
}

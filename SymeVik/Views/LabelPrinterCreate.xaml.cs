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
    /// Interaction logic for LabelPrinterCreate.xaml
    /// </summary>
    public partial class LabelPrinterCreate : Page
    {
        LabelPrinterCreateViewModel _vm;
        /// <summary>
        /// An id of zero or less means a new printer; only a positive id loads an existing record.
        /// </summary>
        public LabelPrinterCreate(int id = 0)
        {
            InitializeComponent();
            if (id > 0)
            {
                // The view model is taken from the XAML DataContext, so it is assigned only when
                // editing.
                _vm = this.DataContext as LabelPrinterCreateViewModel;
                _vm.LoadItem(id);
            }
        }

        private void btnList_Click(object sender, RoutedEventArgs e)
        {
            App.LoadPage(new Printer(), Languages.Language.Printer);
        }

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            //To avoid the mouse wheel event being handled twice we mark as complete here.
            e.Handled = true;
        }
    }
}

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ServiceStack.OrmLite;
using SymeVik.Model;
using SymeVik.Languages;
using SymeVik.ViewModels;
using SymeVik.Helper;
using System.Windows.Interop;
using System.Printing;
using SUT.PrintEngine.Paginators;
using SUT.PrintEngine.Utils;
using System.Printing.Interop;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Drawing.Printing;



namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for ReceiptPrinterCreate.xaml
    /// </summary>
    public partial class ReceiptPrinterCreate : Page
    {
        ReceiptPrinterCreateViewModel _vm;
        /// <summary>
        /// An id of zero or less opens an empty form; a positive id loads that receipt printer for
        /// editing.
        /// </summary>
        public ReceiptPrinterCreate(int id = 0)
        {
            InitializeComponent();
            if (id > 0)
            {
                // The view model comes from the XAML DataContext and is kept only when an item is
                // loaded.
                _vm = this.DataContext as ReceiptPrinterCreateViewModel;
                _vm.LoadItem(id);
            }
        }
        private void btnList_Click(object sender, RoutedEventArgs e)
        {
            App.LoadPage(new Printer(), SymeVik.Languages.Language.Printer);
        }
        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            //To avoid the mouse wheel event being handled twice we mark as complete here.
            e.Handled = true;
        }

        private void ConnectType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The view model's command works out which connection fields the chosen type shows.
            var vm = this.DataContext as ReceiptPrinterCreateViewModel;
            if (vm != null) ((ICommand)vm.ChangedTypeCommand).Execute(null);
        }
    }
}

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SymeVik.ViewModels;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for ReturnCreate.xaml
    /// </summary>
    public partial class ReturnCreate : Page
    {
        private readonly ReturnCreateViewModel _vm;

        /// <summary>
        /// An id of 0 starts a new return; any other id opens that saved return.
        /// </summary>
        public ReturnCreate(int orderReturnId)
        {
            InitializeComponent();

            _vm = DataContext as ReturnCreateViewModel;
            if (orderReturnId > 0)
            {
                _vm.LoadItem(orderReturnId);
            }
        }

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            App.LoadPage(new ReturnList(), Languages.Language.Return);
        }
    }
}

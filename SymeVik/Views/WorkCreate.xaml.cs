using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SymeVik.ViewModels;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for WorkCreate.xaml
    /// </summary>
    public partial class WorkCreate : Page
    {
        WorkCreateViewModel _vm;
        public WorkCreate(int id)
        {
            InitializeComponent();

            _vm = this.DataContext as WorkCreateViewModel;
            // Id 0 is a new record.
            if (id > 0)
            {
                _vm.LoadItem(id);
            }
        }

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            App.LoadPage(null, Languages.Language.Employee);
        }

        private void TimePicker_LostFocus(object sender, RoutedEventArgs e)
        {
            // The hours follow the sign-in and sign-out times as soon as either is changed.
            _vm.ChangeHours();
        }
    }
}

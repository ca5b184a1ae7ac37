using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SymeVik.ViewModels;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for EmployeeList.xaml
    /// </summary>
    public partial class EmployeeList : Page
    {
        EmployeeListViewModel _vm;
        public EmployeeList()
        {
            InitializeComponent();
            _vm = this.DataContext as EmployeeListViewModel;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            App.LoadPage(new EmployeeCreate(0), Languages.Language.Employee);
        }

        private void Keywords_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The list is searched again on every change of the keywords.
            _vm.Keywords = ((TextBox)sender).Text;
            ((ICommand)_vm.KeywordsChangedCommand).Execute(null);
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ((ICommand)_vm.ItemSelectCommand).Execute(null);
        }

        private void DataGrid_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The page is kept while Add or Edit is open, so coming back lists the changes.
            _vm.LoadItems(_vm.Keywords);
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            if (dataGrid != null)
            {
                dataGrid.UpdateLayout();
                App.DoEvents();
            }
        }
    }
}

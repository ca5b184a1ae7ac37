/*
 * Takes its view model from the DataContext set in XAML. It asks the view model to load an
 * employee only for a positive id, and lets the employee's photo be replaced by a webcam capture.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SymeVik.ViewModels;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for EmployeeCreate.xaml
    /// </summary>
    public partial class EmployeeCreate : Page
    {
        EmployeeCreateViewModel _vm;
        public EmployeeCreate(int id)
        {
            InitializeComponent();

            _vm = this.DataContext as EmployeeCreateViewModel;
            // Id 0 is a new employee.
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

        private void btnCapture_Click(object sender, RoutedEventArgs e)
        {
            // Disabled while the capture window is open, so a second click cannot open another.
            btnCapture.IsEnabled = false;
            App.DoEvents();

            var webcam = new WebcamWindow("User");
            // The photo changes only when the window closes with success and gives a non-blank
            // path; otherwise the current one stays.
            if (webcam.ShowDialog() == true && !string.IsNullOrWhiteSpace(webcam.filePath))
            {
                _vm.UpdateImage(webcam.filePath);
            }

            // Enabled again once the dialog has closed, whatever its result.
            btnCapture.IsEnabled = true;
        }
    }
}

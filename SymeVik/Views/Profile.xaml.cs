/*
 * Code-behind for the profile page: the capture button opens a webcam window and passes the saved
 * photo's path to the view model taken from the XAML data context.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SymeVik.ViewModels;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for Profile.xaml
    /// </summary>
    public partial class Profile : Page
    {
        ProfileViewModel _vm;
        public Profile()
        {
            InitializeComponent();
            _vm = this.DataContext as ProfileViewModel;
        }

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking it handled stops the window from bouncing when touch scrolling reaches an
            // end.
            e.Handled = true;
        }

        private void btnCapture_Click(object sender, RoutedEventArgs e)
        {
            // Disabled while the capture window is open, so a second click cannot open another.
            btnCapture.IsEnabled = false;
            App.DoEvents();

            var webcam = new WebcamWindow("User");
            // Cancelling, or the window closing for lack of a camera, gives no true result, so the
            // image stays unchanged.
            if (webcam.ShowDialog() == true && !string.IsNullOrWhiteSpace(webcam.filePath))
            {
                _vm.UpdateImage(webcam.filePath);
            }

            btnCapture.IsEnabled = true;
        }
    }
}

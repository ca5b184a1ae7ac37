/*
 * Lets the user pick a secondary monitor, shows that monitor's usable size, and opens the customer
 * display window on it. The view model comes from the page's XAML DataContext. The display button
 * reads the chosen device name from that view model. The open window is kept in
 * App._customerDisplay, which is replaced on each click.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.ViewModels;
using Screen = System.Windows.Forms.Screen;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for CustomerScreenSetup.xaml
    /// </summary>
    public partial class CustomerScreenSetup : Page
    {
        private CustomerScreenSetupViewModel _vm;
        public CustomerScreenSetup()
        {
            InitializeComponent();
            _vm = (DataContext as CustomerScreenSetupViewModel);
        }

        /// <summary>
        /// Marking the event handled stops the window from bouncing when a touch pan reaches the
        /// end of the scroll range.
        /// </summary>
        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void btnDisplay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closing the previous window first means only one customer display is open, the
                // one held in App._customerDisplay.
                if (App._customerDisplay != null)
                {
                    App._customerDisplay.Close();
                }
                App._customerDisplay = new CustomerDisplay(App.messageBus, _vm.CustomerScreen);
                CustomerScreenHelper.DisplayCustomerScreen(App.Current.MainWindow, App._customerDisplay, _vm.CustomerScreen.DeviceName);
            }
            catch { }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string deviceName = (sender as ComboBox).SelectedItem as string;
            // SelectionChanged can fire while InitializeComponent is still running, before
            // txtDimension is assigned, so the null check is needed.
            if (!string.IsNullOrEmpty(deviceName) && txtDimension != null)
            {
                // Only non-primary screens match, so choosing the primary device's name clears the
                // size text.
                Screen secondScreen = Screen.AllScreens.FirstOrDefault(s => !s.Primary && s.DeviceName == deviceName);
                if (secondScreen != null)
                {
                    // WorkingArea leaves out taskbars, so the size can be smaller than the
                    // monitor's full resolution.
                    txtDimension.Text = $"{SymeVik.Languages.Language.ScreenSizePx}: {secondScreen.WorkingArea.Width} x {secondScreen.WorkingArea.Height}";
                }
                else
                {
                    txtDimension.Text = "";
                }
            }
        }
    }
}

/*
 * Hosts a settings window whose view model comes from the XAML DataContext and runs a connection
 * test on request. The constructor selects the tab to open and closes the window when the view
 * model raises ClosingRequest. The test handler shows a gray "connecting" state on the button,
 * runs the test, reports any error as a toast, and then restores the button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ServiceStack.OrmLite;
using SymeVik.Model;
using SymeVik.Languages;
using ServiceStack.DataAnnotations;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.IO.Ports;
using SymeVik.ViewModels;
using System.Drawing.Printing;


namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for AppSetup.xaml
    /// </summary>
    public partial class AppSetup : Window
    {
        private AppSetupViewModel _vm;
        public AppSetup(int tabIndex = 0)
        {
            InitializeComponent();
            // The DataContext is set in XAML; if it is not an AppSetupViewModel, _vm is null and
            // the next line throws.
            _vm = this.DataContext as AppSetupViewModel;
            _vm.TabSelected = tabIndex;
            _vm.ClosingRequest += (s, e) => this.Close();
        }
        private async void ConnectTestClick(object sender, RoutedEventArgs e)
        {
            // The label and brush are saved so the finally block can restore them whatever the
            // test does.
            string oldText = btnConnection.Content.ToString();
            Brush oldBackground = btnConnection.Background;
            btnConnection.Content = SymeVik.Languages.Language.Connecting;
            btnConnection.Background = Brushes.Gray;
            // DoEvents and the short delay let the gray label render before ConnectTest runs
            // synchronously on the UI thread.
            App.DoEvents();
            await Task.Delay(100);
            try
            {
                _vm.ConnectTest();
            }
            catch (Exception ex)
            {
                // Errors are shown as a toast so they don't escape this async void handler.
                App.ToastMessage(ex.Message, MessageType.Error);
            }
            finally
            {
                btnConnection.Content = oldText;
                btnConnection.Background = oldBackground;
                App.DoEvents();
            }
        }
    }
}

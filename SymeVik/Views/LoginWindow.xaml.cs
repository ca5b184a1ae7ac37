/*
 * Login window that checks versions on sign-in: if the stored app version differs from the running
 * one, it migrates the database first, then opens MainWindow when the view model's login succeeds.
 * The setup and activation buttons open AppSetup as modal dialogs with modes 0 and 2. Closing the
 * window also shuts down the application.
 */
using SymeVik.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System;
using ToastNotifications.Position;
using ServiceStack.OrmLite;
using ToastNotifications.Messages;
using log4net;
using Microsoft.Win32;
using System.Threading.Tasks;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        private LoginWindowViewModel _vm;

        public LoginWindow()
        {
            InitializeComponent();
            this._vm = this.DataContext as LoginWindowViewModel;
        }


        private void btnClose(object sender, RoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
            Application.Current.Shutdown();
        }

        private async void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled and relabelled for the whole attempt. The finally block
            // restores it and hides the update popup even if migration or login throws.
            btnLogin.IsEnabled = false;
            btnLogin.Content = Languages.Language.Loading;
            App.DoEvents();
            try
            {
                if (this._vm.AppSetting.CurrentVersion != App.CurrentVersion)
                {
                    popUpdate.IsOpen = true;
                    App.DoEvents();
                    // yield an update cycle to get display update
                    await Task.Delay(100);
                    await _vm.MigrateDatabase();
                }
                if (_vm.LoginCommand())
                {
                    // This window is not closed here. It is passed to MainWindow, and the new
                    // window replaces it as Application.Current.MainWindow.
                    var main = new MainWindow(this);
                    Application.Current.MainWindow = main;
                    main.Show();
                }
            }
            finally
            {
                popUpdate.IsOpen = false;
                btnLogin.IsEnabled = true;
                btnLogin.Content = Languages.Language.SignIn;
                App.DoEvents();
            }
        }

        private void btnSetup(object sender, RoutedEventArgs e)
        {
            var window = new AppSetup(0);
            window.ShowDialog();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            usernameBox.Focus();
        }

        private void btnActivate(object sender, RoutedEventArgs e)
        {
            var window = new AppSetup(2);
            window.ShowDialog();
        }
    }
}

/*
 * Backs a window that zips the whole app data folder into a timestamped archive in a chosen
 * folder. It then stores that folder and the backup time in the app settings. The load handler
 * shows the last saved folder and time, and the folder button fills the path from a folder picker.
 */
using SymeVik.Languages;
using System;
using System.IO;
using System.Windows;
using Ionic.Zip;
using Ookii.Dialogs.Wpf;
using SymeVik.Model;

namespace SymeVik.Views
{
    public partial class BackupWindow : Window
    {
        public BackupWindow()
        {
            InitializeComponent();
            progressBar.Visibility = Visibility.Collapsed;
        }

        private void btnSelectFolder_Click(object sender, RoutedEventArgs e)
        {
            var folderBrowserDlg = new VistaFolderBrowserDialog();
            if (folderBrowserDlg.ShowDialog(this) == true)
            {
                BackupFolderPath.Text = folderBrowserDlg.SelectedPath;
            }
        }

        private void btnBackup_Click(object sender, RoutedEventArgs e)
        {
            var backupFolder = BackupFolderPath.Text.Trim();
            // A blank or non-existent folder returns silently, with no message.
            if (string.IsNullOrEmpty(backupFolder) || !Directory.Exists(backupFolder))
            {
                return;
            }

            var filePath = Path.Combine(backupFolder, $"{App.SoftwareName}-{DateTime.Now.ToString("yyyyMMdd-HHmmss")}.zip");

            progressBar.Visibility = Visibility.Visible;
            btnBackup.IsEnabled = false;
            // DoEvents lets the progress bar and the disabled button render before the zip runs on
            // this thread.
            App.DoEvents();

            try
            {
                using (var zip = new ZipFile())
                {
                    zip.AddDirectory(App._appDataPath);
                    zip.Save(filePath);
                }
                App.AppSetting.BackupFolder = backupFolder;
                App.AppSetting.LastBackup = DateTime.Now;
                App.ToastMessage(SymeVik.Languages.Language.SuccessfullySubmitted, MessageType.Success);
                // Close runs before the finally block, which still resets the progress bar and the
                // button. After a failure the same reset lets the user try again.
                Close();
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }
            finally
            {
                progressBar.Visibility = Visibility.Collapsed;
                btnBackup.IsEnabled = true;
                App.DoEvents();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            BackupFolderPath.Text = App.AppSetting.BackupFolder;
            txtLastBackup.Text = $"Last backup: {App.AppSetting.LastBackup}";
        }
    }
}

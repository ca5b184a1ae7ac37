// Stand-in for the Ookii.Dialogs.Wpf package, which no registry serves: the folder picker that
// Views/BackupWindow.xaml.cs opens, handed on to the WinForms FolderBrowserDialog.
using System;
using System.Windows;
using System.Windows.Interop;

namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        /// <summary>The folder chosen; set when ShowDialog returns true.</summary>
        public string SelectedPath { get; private set; }

        /// <summary>
        /// Shows the dialog over the owner window; true when a folder was chosen.
        /// </summary>
        public bool? ShowDialog(Window owner)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                System.Windows.Forms.DialogResult result;
                IntPtr handle = owner != null ? new WindowInteropHelper(owner).Handle : IntPtr.Zero;
                if (handle != IntPtr.Zero)
                    result = dialog.ShowDialog(new OwnerHandle(handle));
                else
                    result = dialog.ShowDialog();

                if (result != System.Windows.Forms.DialogResult.OK)
                    return false;

                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }

        private sealed class OwnerHandle : System.Windows.Forms.IWin32Window
        {
            public OwnerHandle(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; }
        }
    }
}

/*
 * Shows one archived invoice, loaded by its number through the view model that the XAML sets as
 * the page's DataContext, and offers printing plus navigation to the due list or the menu.
 * Printing reads a XAML print template from the application resources and prints it against the
 * report panel's data context. SaveInvoice runs after every print attempt, whether it succeeds or
 * fails. The other handlers stop touch scroll bounce and force the grid's layout once it has
 * loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LiteDB;
using SymeVik.Helper;
using SymeVik.Model;
using SymeVik.ViewModels;
using ServiceStack.OrmLite;
using SymeVik.Languages;
using System.Windows.Input;
using System.IO;
using Ookii.Dialogs.Wpf;
using Ionic.Zip;
using Winforms = System.Windows.Forms;
using System.Windows.Media;
using System.Printing;
using System.Drawing.Printing;
using Image = System.Drawing.Image;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for ArchivedInvoice.xaml
    /// </summary>
    public partial class ArchivedInvoice : Page
    {
        ArchivedInvoiceViewModel _vm;
        public ArchivedInvoice(string InvoiceNo)
        {
            InitializeComponent();

            // The cast gives null if the DataContext is not an ArchivedInvoiceViewModel, so the
            // XAML must create that view model before the invoice is loaded.
            _vm = DataContext as ArchivedInvoiceViewModel;

            _vm.LoadInvoice(InvoiceNo);
        }

        private void btnDue_Click(object sender, RoutedEventArgs e)
        {
            App.LoadPage(new DueList(), Languages.Language.Sales);
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var streamInfo = Application.GetResourceStream(new Uri(@"pack://application:,,,/Resources/PrintTemplate/InvoiceDefault.xaml"));
                // Rewinds the resource stream so the whole template is read from its start.
                streamInfo.Stream.Position = 0;
                using (StreamReader reader = new StreamReader(streamInfo.Stream, System.Text.Encoding.UTF8))
                {
                    string _XamlContents = reader.ReadToEnd();
                    // The template is bound to reportPanel's data context, so the printout shows
                    // the same invoice data as the page.
                    _XamlContents.PrintXamlAsElement(reportPanel.DataContext);
                }
            }
            catch (Exception ex)
            {
                // A failure is shown to the user as a toast and logged, and is not rethrown.
                App.ToastMessage(ex.Message, MessageType.Error);
                LogHelper.WriteLog(GetType(), ex);

            }
            finally
            {
                // Because this sits in finally, every print click saves the invoice, even when
                // printing throws.
                _vm.SaveInvoice();
            }
        }

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            App.LoadPage(null, "Menu");
        }

        private void mainDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var dg = sender as DataGrid;
            if (dg != null)
            {
                // Forces a layout pass and then calls App.DoEvents, so the grid is measured as
                // soon as it loads.
                dg.UpdateLayout();
                App.DoEvents();
            }
        }
    }
}

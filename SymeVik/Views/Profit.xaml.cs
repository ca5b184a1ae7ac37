/*
 * Prints and exports a profit report page from the ProfitViewModel in its DataContext. Printing
 * builds a grid from dataGridMain and the model's Items, then prints it with header and footer
 * templates taken from the page resources. Exporting writes the same Items to an .xlsx file the
 * user picks. Errors in either path are shown as an error toast instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using SymeVik.Helper;
using SymeVik.Model;
using SymeVik.ViewModels;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for Profit.xaml
    /// </summary>
    public partial class Profit
    {
        
        /// <summary>
        /// Read from the DataContext set in XAML. If that is not a ProfitViewModel, this stays
        /// null, and both buttons then fail inside their try blocks and show an error toast.
        /// </summary>
        private readonly ProfitViewModel _vm;

        public Profit()
        {
            InitializeComponent();
            _vm = DataContext as ProfitViewModel;
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var wpfPrinting = new WpfPrinting();
                var grid = wpfPrinting.GetDataGridWithOutPagination(dataGridMain, _vm.Items, null);
                wpfPrinting.PrintDataGrid(grid, _vm, (DataTemplate)FindResource("headerDataTemplate"), (DataTemplate)FindResource("footerDataTemplate"));
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            var sfd = new SaveFileDialog { Filter = @"XLSX files|*.xlsx" };
            // ShowDialog returns a nullable bool, so both false and null (cancelled) stop here
            // before any file is written.
            if (sfd.ShowDialog() != true)
                return;

            try
            {
                // The three lists match by position. For example, InvoiceNo gets the first header
                // and width 20, and the other columns get width 15.
                var xmlNames = new List<string> { "InvoiceNo", "Subtotal", "NetSales", "Profit" };
                var headers = new List<string> { Languages.Language.Date, Languages.Language.Subtotal, Languages.Language.NetSales, Languages.Language.Profit };
                var columnWidths = new List<uint> { 20, 15, 15, 15 };
                DatasToExcelHelper.ExportDatasToExcelAsFile(_vm.Items, xmlNames, headers, columnWidths, sfd.FileName);
                App.ToastMessage(Languages.Language.FileSavedSuccessfully, MessageType.Success);
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }
        }

        private void DataGrid_ManipulationBoundaryFeedback(object sender, System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
        {
            // Handling this keeps the window still when touch panning reaches the grid's edge.
            e.Handled = true;
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            if (dataGrid != null)
            {
                // Lays the grid out now rather than on the next layout pass.
                dataGrid.UpdateLayout();
                App.DoEvents();
            }
        }
    }
}

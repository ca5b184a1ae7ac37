/*
 * Exports one order and one total row to an .xlsx file through DatasToExcelHelper, then reopens
 * the file with the Open XML SDK and checks cells by their reference. The culture is switched to
 * fr-FR around the export. The finally block restores the culture and deletes the temporary file
 * whether or not an assert fails.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using SymeVik.Helper;
using SymeVik.Model;
using Xunit;

namespace SymeVik.Tests
{
    public class ExcelExportTests
    {
        /// <summary>
        /// The sales report's export: orders, then its total rows, whose listed columns stay empty.
        /// Run in a decimal-comma culture, as a store's culture may be: numbers stay invariant.
        /// </summary>
        [Fact]
        public void SalesReportExportHoldsHeadersValuesAndTotalRows()
        {
            var orders = new List<Order>
            {
                new Order { InvoiceNo = "A1001", Customer = "Ann", CreateDate = new DateTime(2024, 3, 10, 9, 30, 0), OrderStatus = OrderStatus.Completed, Payby = "Cash", Subtotal = 9m, NetSales = 9m, Profit = 3.5m, Total = 9.45m },
                new Order { InvoiceNo = "Net sales", Subtotal = 9m, Profit = 3.5m, Total = 9m, Tag = RowTag.Total }
            };
            var columns = new List<string> { "InvoiceNo", "Customer", "CreateDate", "OrderStatus", "Payby", "CreateBy", "Subtotal", "NetSales", "Profit", "Total" };
            var headers = new List<string> { "Invoice No", "Customer", "Date", "Status", "Pay by", "Cashier", "Subtotal", "NetSales", "Profit", "Total" };
            // Columns left blank on rows tagged RowTag.Total.
            var cleared = new List<string> { "OrderStatus", "Payby", "Subtotal", "NetSales", "Profit" };
            var file = Path.Combine(Path.GetTempPath(), "symevik-test-" + Guid.NewGuid().ToString("N") + ".xlsx");
            var culture = CultureInfo.CurrentCulture;
            // fr-FR writes decimals with a comma, so the "3.5" and "9.45" checks below show that
            // the export formats numbers invariantly rather than by the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
            try
            {
                DatasToExcelHelper.ExportDatasToExcelAsFile(orders, columns, headers, cleared, new List<uint> { 20, 40, 30, 20, 20, 20, 15, 15, 15, 15 }, file);

                using (var document = SpreadsheetDocument.Open(file, false))
                {
                    var sheet = document.WorkbookPart.Workbook.Sheets.Elements<Sheet>().Single();
                    // Maps each cell reference such as "J3" to its data type and text, so a cell
                    // the export skipped simply has no key.
                    var cells = ((WorksheetPart)document.WorkbookPart.GetPartById(sheet.Id)).Worksheet.Descendants<Cell>()
                        .ToDictionary(c => c.CellReference.Value, c => (c.DataType?.Value, c.CellValue.Text));

                    Assert.Equal(headers, "ABCDEFGHIJ".Select(c => cells[c + "1"].Text));
                    Assert.Equal((CellValues.String, "A1001"), cells["A2"]);
                    // The expected text is formatted while fr-FR is current, so the date must be
                    // written as a string in the running culture.
                    Assert.Equal((CellValues.String, new DateTime(2024, 3, 10, 9, 30, 0).ToString()), cells["C2"]);
                    Assert.Equal((CellValues.String, "Completed"), cells["D2"]);
                    Assert.Equal((CellValues.Number, "3.5"), cells["I2"]);
                    Assert.Equal((CellValues.Number, "9.45"), cells["J2"]);
                    // CreateBy is never set, so no cell is written for it rather than an empty
                    // one.
                    Assert.False(cells.ContainsKey("F2"));
                    // On the total row only InvoiceNo (A3) and Total (J3) get cells; every other
                    // column, cleared or unset, is left out.
                    Assert.Equal(new[] { "A3", "J3" }, cells.Keys.Where(k => k.EndsWith("3")));
                    // 9m is written as "9", with no trailing decimals.
                    Assert.Equal((CellValues.Number, "9"), cells["J3"]);
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                File.Delete(file);
            }
        }
    }
}

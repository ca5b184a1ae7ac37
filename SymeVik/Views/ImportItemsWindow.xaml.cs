/*
 * Imports items into the current store from a CSV file the user picks. The importer reads the file
 * row by row and inserts or updates each item by its code. A row whose code is "CAT" switches the
 * category that later rows are filed under, and creates that category if needed. Each row's result
 * or error goes into rtResult. A failure that stops the whole import is shown as a toast.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.Configuration.Attributes;
using Microsoft.Win32;
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using ServiceStack.OrmLite;
using System;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for ImportItemsWindow.xaml
    /// </summary>
    public partial class ImportItemsWindow : Window
    {
        /// <summary>
        /// The columns are mapped by position, not by header text. For example, the fifth column
        /// (index 4) is always read as Discount, whatever its header says.
        /// </summary>
        public class ImportItem
        {
            [Index(0)]
            public string Code { get; set; }
            [Index(1)]
            public string Name { get; set; }
            [Index(2)]
            public decimal? CostPrice { get; set; }
            [Index(3)]
            public decimal? RetailPrice { get; set; }
            [Index(4)]
            public decimal? Discount { get; set; }
            [Index(5)]
            public double? Quantity { get; set; }
            [Index(6)]
            public string Description { get; set; }
        }

        private int _categoryId;

        public ImportItemsWindow()
        {
            InitializeComponent();
            Title = SymeVik.Languages.Language.ImportItems;
        }

        private void BtnImportClick(object sender, RoutedEventArgs e)
        {
            // The trimmed path is written back to the box so later reads and File.Exists use the
            // same string.
            selectedFile.Text = selectedFile.Text.Trim();
            if (!File.Exists(selectedFile.Text))
            {
                App.ToastMessage(SymeVik.Languages.Language.TheSelectedFileDoesNotExist, MessageType.Error);
                return;
            }

            // The buttons stay disabled for the whole import, and the finally block turns them
            // back on even after an error.
            btnImport.IsEnabled = false;
            btnSelectFile.IsEnabled = false;
            try
            {
                using (var textReader = new StreamReader(selectedFile.Text))
                {
                    using (var csv = new CsvReader(textReader, CultureInfo.InvariantCulture))
                    {
                        // The first line is read as a header and skipped. InvariantCulture means
                        // decimals must use a dot, as in "1.50".
                        csv.Configuration.HasHeaderRecord = true;
                        csv.Configuration.TrimOptions = TrimOptions.Trim;

                        // GetRecords reads lazily, so each row is parsed as the foreach advances.
                        // A field that fails to convert throws outside the per-row try, which ends
                        // the import at the outer catch.
                        var records = csv.GetRecords<ImportItem>();
                        using (IDbConnection cn = App.dbFactory.Open())
                        {
                            Category defaultCategory = cn.Select<Category>(c => c.StoreId == App.loginInfo.StoreId)
                                .OrderByDescending(c => c.Sort)
                                .FirstOrDefault();
                            
                            // New categories are placed after the existing ones in steps of 10.
                            // For example, if the highest Sort is 30, the first new category gets
                            // 40 and the next gets 50. With no categories, the first gets 10.
                            int sort = defaultCategory == null ? 10 : defaultCategory.Sort + 10;

                            // This is the starting category for rows that come before any CAT row.
                            // The code treats a null result as no match.
                            Category category = cn.Single<Category>(c => c.CategoryId == _categoryId && c.StoreId == App.loginInfo.StoreId);
                            int count = 0;
                            foreach (var record in records)
                            {
                                // The count goes up for every record, CAT rows included, so "Line
                                // n" counts data rows after the header.
                                count++;
                                try
                                {
                                    if (string.IsNullOrEmpty(record.Name))
                                    {
                                        // This is thrown so the per-row catch logs the message and
                                        // the loop goes on to the next row.
                                        throw new Exception($"Line {count} is empty.");
                                    }

                                    if (!string.IsNullOrEmpty(record.Code) && record.Code.Trim().ToUpper() == "CAT")
                                    {
                                        // After this, category points to the named category, which
                                        // is found or created, for all following rows until the
                                        // next CAT row.
                                        category = cn.Single<Category>(c => c.Name == record.Name && c.StoreId == App.loginInfo.StoreId);
                                        if (category == null)
                                        {
                                            category = new Category()
                                            {
                                                Description = record.Name,
                                                Name = record.Name,
                                                IsEnabled = true,
                                                Sort = sort,
                                                StoreId = App.loginInfo.StoreId
                                            };
                                            // Insert with selectIdentity true returns the new
                                            // identity, which later items use as their CategoryId.
                                            category.CategoryId = Convert.ToInt32(cn.Insert(category, true));
                                            sort += 10;
                                        }
                                        continue;
                                    }

                                    // Looking up by code makes a re-import update the existing
                                    // item instead of adding a duplicate. A row without a code
                                    // matches on an empty code and may pick up such an item.
                                    Item item = cn.Single<Item>(c => c.Code == record.Code && c.StoreId == App.loginInfo.StoreId);
                                    if (item == null)
                                    {
                                        item = new Item();
                                    }

                                    // Missing prices and discount become 0, and a missing quantity
                                    // becomes 1.
                                    item.Code = string.IsNullOrEmpty(record.Code) ? OrderHelper.GenerateCode(3) : record.Code;
                                    item.Name = record.Name;
                                    item.CostPrice = Convert.ToDecimal(record.CostPrice ?? 0);
                                    item.RetailPrice = Convert.ToDecimal(record.RetailPrice ?? 0);
                                    item.Discount = Convert.ToDecimal(record.Discount ?? 0);
                                    item.Quantity = Convert.ToDouble(record.Quantity ?? 1);
                                    item.Description = record.Description ?? "";
                                    item.StoreId = App.loginInfo.StoreId;

                                    // The name is cut to 100 characters and the description to
                                    // 255, whatever the file holds.
                                    if (item.Name.Length>100)
                                    {
                                        item.Name = item.Name.Substring(0, 100);
                                    }

                                    if (item.Description.Length > 255)
                                    {
                                        item.Description = item.Description.Substring(0, 255);
                                    }

                                    // When there is no current category, CategoryId is left
                                    // unchanged, so an existing item keeps its category.
                                    if (category != null)
                                    {
                                        item.CategoryId = category.CategoryId;
                                    }

                                    // Save inserts the item when it is new and updates it when it
                                    // was found.
                                    cn.Save(item);

                                    rtResult.AppendText($"Line {count} imported.\r\n");
                                }
                                catch (Exception ex1)
                                {
                                    rtResult.AppendText($"{ex1.Message}\r\n");
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }
            finally
            {
                btnImport.IsEnabled = true;
                btnSelectFile.IsEnabled = true;
            }
        }

        private void BtnSelectFile(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog { Multiselect = false };
            dlg.Filter = "CSV file|*.csv";
            bool? result = dlg.ShowDialog();
            if (result != true)
            {
                return;
            }

            selectedFile.Text = dlg.FileName;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Builds the sample-file address from the configured home page. UseShellExecute makes
            // the shell open it, normally in the default browser.
            var uri = $"{App.AppSetting.HomePage}download/item_import_sample.csv";
            ProcessStartInfo info = new ProcessStartInfo
            {
                FileName = uri,
                UseShellExecute = true,
            };
            Process.Start(info);
        }
    }
}

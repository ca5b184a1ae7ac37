/*
 * Builds printable FixedDocuments from WPF content and opens them in the PrintWindow preview.
 * PrintDataGrid splits a DataGrid's items into A4 pages. For each page it asks StyleDataGrid for a
 * fresh, restyled grid and places header and footer templates and a page number around it.
 * PrintPage serializes a Page to XAML, reloads it and scales it onto one landscape sheet. Sizes
 * come from the millimetre fields through GetPaperSize, and layout uses the fixed PageMargin and
 * RowHeight values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Printing;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Windows.Threading;
using SymeVik.Model;
using SymeVik.Views;
using Brushes = System.Windows.Media.Brushes;
using Label = System.Windows.Controls.Label;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using Size = System.Windows.Size;

namespace SymeVik.Helper
{
    public class WpfPrinting
    {
        /// <summary>
        /// ISO A-series paper dimensions in millimetres, width then height; the parameterless
        /// GetPaperSize reads only the A4 pair.
        /// </summary>
        public double A1Width = 594;

        public double A1Height = 841;

        public double A2Width = 420;

        public double A2Height = 594;

        public double A3Width = 297;

        public double A3Height = 420;

        public double A4Width = 210;
        public double A4Height = 297;

        public double A5Width = 148;

        public double A5Height = 210;

        public double A6Width = 105;

        public double A6Height = 148;

        /// <summary>
        /// Margin in device-independent pixels left on each side of a printed DataGrid page.
        /// </summary>
        private readonly int PageMargin = 30;

        /// <summary>
        /// Height in DIP assumed for one grid row when working out how many rows fit on a page.
        /// </summary>
        private readonly int RowHeight = 34;

        /// <summary>
        ///     获得标准纸张尺寸
        /// </summary>
        /// <param name="name">纸张名称</param>
        /// <returns>返回纸张可打印区域的宽和高</returns>
        public Size GetPaperSize(PageMediaSizeName name)
        {
            // Sets the requested media size on a new dialog's print ticket and returns the
            // printable area that the dialog then reports, in DIP.
            var pDialog = new PrintDialog();
            var pageMediaSize = new PageMediaSize(name); //建立指定规格的PageMediaSize 
            pDialog.PrintTicket.PageMediaSize = pageMediaSize;
            return new Size(pDialog.PrintableAreaWidth, pDialog.PrintableAreaHeight);
        }

        /// <summary>
        ///     根据WPF为A4纸的设计获得纸的实际尺寸
        /// </summary>
        /// <returns>返回单位为WPF设备无关像素</returns>
        public Size GetPaperSize()
        {
            // Same conversion as the A4 helper in Extensions: about 37.8 DIP per cm, so A4 gives
            // 793 × 1122 after truncation.
            var pixelsPerCentimeter = 96 / 2.54;
            var width = (int) (A4Width * pixelsPerCentimeter / 10);
            var height = (int) (A4Height * pixelsPerCentimeter / 10);
            return new Size(width, height);
        }

        /// <summary>
        ///     获得样式与需打印的DataGrid相同的DataGrid
        /// </summary>
        /// <param name="grid">需打印的DataGrid</param>
        /// <param name="page">DataGrid所在的页面,主要用于获得需打印的样式</param>
        /// <returns>返回一个复制的DataGrid,但无打印的样式</returns>
        public DataGrid GetDataGridWithOutPagination(DataGrid grid, IEnumerable itemsSource,
            List<string> headerNames = null, List<bool> columnVisibilities = null, List<CellStyles> cellStyles = null, Page page = null)
        {
            // The new grid has no row headers and no generated columns; it gets only the columns
            // copied below.
            var dataGrid = new DataGrid
            {
                RowHeaderWidth = 0, //设置行头为0
                AutoGenerateColumns = false, //不自动生成列
                HeadersVisibility = DataGridHeadersVisibility.All
            };
            // Only text and template columns are copied and others are skipped. i still counts
            // source columns, so headerNames, columnVisibilities and cellStyles are matched by
            // source position.
            for (var i = 0; i < grid.Columns.Count; i++)
            {
                DataGridColumn column = null;
                if (grid.Columns[i] is DataGridTextColumn) //若是文本列
                {
                    column = new DataGridTextColumn
                    {
                        Header = grid.Columns[i].Header,
                        CellStyle = grid.Columns[i].CellStyle,
                        HeaderStyle = grid.Columns[i].HeaderStyle,
                        Width = grid.Columns[i].Width,
                        Binding = ((DataGridTextColumn) grid.Columns[i]).Binding
                    };
                }
                else if (grid.Columns[i] is DataGridTemplateColumn) //若是模板列
                {
                    column = new DataGridTemplateColumn
                    {
                        Header = grid.Columns[i].Header,
                        CellStyle = grid.Columns[i].CellStyle,
                        HeaderStyle = grid.Columns[i].HeaderStyle,
                        Width = grid.Columns[i].Width,
                        CellTemplateSelector = ((DataGridTemplateColumn) grid.Columns[i]).CellTemplateSelector
                    };
                }

                if (column != null)
                {
                    // Any failure here is swallowed, such as a list shorter than the column count
                    // or a null page at FindResource. The column is still added with whatever was
                    // set before the failure.
                    try
                    {
                        if (columnVisibilities != null)
                            column.Visibility = columnVisibilities[i]
                                ? Visibility.Visible
                                : Visibility.Collapsed;
                        if (headerNames != null)
                            column.Header = headerNames[i];
                        if (cellStyles != null)
                        {
                            // Each option picks a named style from the page's resources, replacing
                            // the cell style copied from the source column.
                            switch (cellStyles[i])
                            {
                                case CellStyles.BoldStyle:
                                    column.CellStyle =
                                        (Style) page.FindResource("PrintDataGridCellBoldStyle");
                                    break;
                                case CellStyles.NoneStyle:
                                    column.CellStyle =
                                        (Style) page.FindResource("PrintDataGridCellNoneStyle");
                                    break;
                                case CellStyles.RightStyle:
                                    column.CellStyle =
                                        (Style) page.FindResource("PrintDataGridCellRightStyle");
                                    break;
                                case CellStyles.BoldAndRightStyle:
                                    column.CellStyle =
                                        (Style) page.FindResource("PrintDataGridCellBoldAndRightStyle");
                                    break;
                            }

                            column.CellStyle = (Style) page.FindResource(cellStyles[i]);
                        }
                    }
                    catch
                    {
                    }

                    dataGrid.Columns.Add(column);
                }
            }

            // Items are bound after all columns exist, and UpdateLayout forces a layout pass
            // before the grid is returned.
            dataGrid.ItemsSource = itemsSource;
            dataGrid.UpdateLayout(); //刷新

            return dataGrid;
        }

        /// <summary>
        ///     根据打印机状态返回状态信息
        /// </summary>
        /// <param name="statue">PrintQueueStatus枚举</param>
        /// <returns>返回的状态信息</returns>
        public string GetPrinterStatusInfo(PrintQueueStatus statue)
        {
            string message;
            // PrintQueueStatus is a flags enum, but only exact single values are matched; None and
            // any combination of flags fall through to "Ready".
            switch (statue)
            {
                case PrintQueueStatus.Busy:
                    message = "Busy";
                    break;
                case PrintQueueStatus.DoorOpen:
                    message = "Door Open";
                    break;
                case PrintQueueStatus.Error:
                    message = "Error";
                    break;
                case PrintQueueStatus.Initializing:
                    message = "Initializing";
                    break;
                case PrintQueueStatus.IOActive:
                    message = "Exchanging Data";
                    break;
                case PrintQueueStatus.ManualFeed:
                    message = "Need Manual Feed";
                    break;
                case PrintQueueStatus.NoToner:
                    message = "No Toner";
                    break;
                case PrintQueueStatus.Offline:
                    message = "Offline";
                    break;
                case PrintQueueStatus.OutOfMemory:
                    message = "Out Of Memory";
                    break;
                case PrintQueueStatus.OutputBinFull:
                    message = "Output Bin Full";
                    break;
                case PrintQueueStatus.PagePunt:
                    message = "Page Punt";
                    break;
                case PrintQueueStatus.PaperJam:
                    message = "Paper Jam";
                    break;
                case PrintQueueStatus.PaperOut:
                    message = "Paper Out";
                    break;
                case PrintQueueStatus.PaperProblem:
                    message = "Paper Error";
                    break;
                case PrintQueueStatus.Paused:
                    message = "Paused";
                    break;
                case PrintQueueStatus.PendingDeletion:
                    message = "Deleting Job";
                    break;
                case PrintQueueStatus.PowerSave:
                    message = "Power Save";
                    break;
                case PrintQueueStatus.Printing:
                    message = "Printing";
                    break;
                case PrintQueueStatus.Processing:
                    message = "Processing";
                    break;
                case PrintQueueStatus.ServerUnknown:
                    message = "Server Unknown";
                    break;
                case PrintQueueStatus.TonerLow:
                    message = "Toner Low";
                    break;
                case PrintQueueStatus.UserIntervention:
                    message = "Need User Intervention";
                    break;
                case PrintQueueStatus.Waiting:
                    message = "Waiting";
                    break;
                case PrintQueueStatus.WarmingUp:
                    message = "Warming Up";
                    break;
                default:
                    message = "Ready";
                    break;
            }

            return message;
        }

        /// <summary>
        ///     文档模板(打印DataGrid)
        /// </summary>
        /// <param name="grid">需打印的DataGrid对象</param>
        /// <param name="dataContext">DataGrid在打印报表中对于在打印报表模板对应的数据访问</param>
        /// <param name="headerTemplate">打印报表的表头模板</param>
        /// <param name="footerTemplate">打印报表的表尾模板</param>
        /// <param name="headerRowCount">打印报表的表头行数</param>
        /// <param name="dateGridStyleName">打印的DataGrid的样式名(需要在资源字典中)默认的是PrintDataGridStyle</param>
        /// <param name="styleType">打印的DataGrid的样式类型</param>
        /// <param name="widthType">打印的DataGrid的宽度类型</param>
        /// <param name="headerOnFirstPage">是否在第一页打印表头</param>
        public void PrintDataGrid(DataGrid grid, object dataContext,
            DataTemplate headerTemplate, DataTemplate footerTemplate,
            int headerRowCount = 2,
            string dateGridStyleName = "PrintDataGridStyle",
            DataGridPrintStyleType styleType = DataGridPrintStyleType.SystemStyle,
            DataGridPrintWidthType widthType = DataGridPrintWidthType.Auto, bool headerOnFirstPage = true, int copies = 1)
        {
            // Paper here is always A4, 793 × 1122 DIP, which makes dataGridWidthRatio 793 / 210 ≈
            // 3.78 DIP per millimetre.
            var size = GetPaperSize();

            //表示表格列宽度与纸张宽度的比例
            var dataGridWidthRatio = size.Width / A4Width;
            var document = new FixedDocument();
            document.DocumentPaginator.PageSize = size;

            //页面可用区域宽度
            var pageWidthWithMargin = size.Width - PageMargin * 2;

            //页面可用区域高度
            var pageHeightWithMargin = size.Height - PageMargin * 2;

            //表头区域高度
            var headerHeight = RowHeight * headerRowCount + dataGridWidthRatio * 10;
            // On A4 the usable area is 733 × 1062 DIP, and two header rows give headerHeight = 68
            // + 10 × 3.78 ≈ 105.8. index is the 1-based page number and currentRecordIndex is the
            // first item not yet placed.
            var index = 1;
            var currentRecordIndex = 0;
            var newPage = new FixedPage {Width = size.Width, Height = size.Height};
            while (currentRecordIndex < grid.Items.Count)
            {
                int countInEachPage;
                // Pages that carry the header reserve the header rows plus two more: the first
                // page when headerOnFirstPage is true, every page when it is false. Example with
                // two header rows: (1062 − 4 × 34) / 34 = 27.2, so 27 items; pages without the
                // header take (1062 − 68) / 34 = 29.
                if ((headerOnFirstPage && index == 1) || !headerOnFirstPage)
                    countInEachPage =
                        (int) ((pageHeightWithMargin - (headerRowCount + 2) * RowHeight) / RowHeight);
                else
                    countInEachPage = (int) ((pageHeightWithMargin - 2 * RowHeight) / RowHeight);

                // Each pass after the first needs its own FixedPage, since each one goes into its
                // own PageContent.
                if (index > 1)
                    newPage = new FixedPage {Width = size.Width, Height = size.Height};

                //造出样式与打印样式相同的DataGrid
                var dataGrid = StyleDataGrid(grid, pageWidthWithMargin,
                    dateGridStyleName, styleType, widthType);

                //ItemSource要从grid中取
                for (var i = currentRecordIndex;
                    i < grid.Items.Count && i < countInEachPage + currentRecordIndex;
                    i++)
                    dataGrid.Items.Add(grid.Items[i]);

                // The loop above fills the new grid directly with up to countInEachPage items from
                // the source grid's Items, starting at currentRecordIndex. With a footer template
                // the index then moves on by the number of items placed: 27 items from index 0
                // move it to 27.
                currentRecordIndex += dataGrid.Items.Count - 1;

                if (footerTemplate != null)
                    currentRecordIndex += 1; //若需要表尾则需要预留一行

                FrameworkElement header = null;
                // The header element is loaded from the template for each page that shows it,
                // since one element can have only one parent. Both branches place it at the
                // top-left margin with the page's usable width and the shared data context.
                if (headerOnFirstPage && index == 1) //表头在第一页
                {
                    header = headerTemplate.LoadContent() as FrameworkElement;
                    header.Width = pageWidthWithMargin;
                    header.DataContext = dataContext; //设置数据访问
                    FixedPage.SetTop(header, PageMargin);
                    FixedPage.SetLeft(header, PageMargin);
                }
                else if (!headerOnFirstPage) //表头在所有页面上
                {
                    header = headerTemplate.LoadContent() as FrameworkElement;
                    header.Width = pageWidthWithMargin;
                    header.DataContext = dataContext; //设置数据访问
                    FixedPage.SetTop(header, PageMargin);
                    FixedPage.SetLeft(header, PageMargin);
                }

                // footerTemplate is used without a null check, so a footer template must be
                // supplied. The footer's top is at pageHeightWithMargin (1062 on A4), 60 DIP above
                // the bottom edge.
                var footer = footerTemplate.LoadContent() as FrameworkElement;
                footer.Width = pageWidthWithMargin;
                footer.DataContext = dataContext; //设置数据访问
                FixedPage.SetTop(footer, pageHeightWithMargin);
                FixedPage.SetLeft(footer, PageMargin);

                //页码的TextBlock
                var pageIndex = new TextBlock
                {
                    TextAlignment = TextAlignment.Right,
                    Width = pageWidthWithMargin,
                    Text = "Page " + index
                };
                // The page number has the same top and width as the footer and is right-aligned,
                // so it prints over the right end of the footer line.
                FixedPage.SetTop(pageIndex, pageHeightWithMargin);
                FixedPage.SetLeft(pageIndex, PageMargin);

                // The grid starts at headerHeight, which leaves room for the header rows plus a 1
                // cm gap. After a first-page-only header it is reset to the top margin.
                FixedPage.SetTop(dataGrid, headerHeight);
                FixedPage.SetLeft(dataGrid, PageMargin);

                if (header != null)
                    newPage.Children.Add(header);
                newPage.Children.Add(dataGrid);
                newPage.Children.Add(footer);
                newPage.Children.Add(pageIndex);

                // The page is measured, arranged and laid out at full paper size before it joins
                // the document, so the grid and templates already have their sizes.
                newPage.Measure(size);
                newPage.Arrange(new Rect(new Point(), size));
                newPage.UpdateLayout();
                App.DoEvents();

                // A FixedDocument takes its pages through PageContent, and AddChild makes the
                // FixedPage that content's child.
                var pageContent = new PageContent();
                ((IAddChild) pageContent).AddChild(newPage);
                document.Pages.Add(pageContent);

                // When the header belongs to the first page only, later pages place the grid at
                // PageMargin instead of below a header.
                if (headerOnFirstPage && index == 1) headerHeight = PageMargin;
                index++;
            }

            // The preview opens with `copies` as its number of copies.
            var dialog = new PrintWindow(document);
            dialog.copiesNumberPicker.Text = copies.ToString();
            dialog.ShowDialog();
        }

        /// <summary>
        ///     造出用于打印的DataGrid
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="pageWidthWithMargin"></param>
        /// <param name="styleType"></param>
        /// <param name="widthType"></param>
        /// <returns></returns>
        private DataGrid StyleDataGrid(DataGrid grid, double pageWidthWithMargin, string dateGridStyleName,
            DataGridPrintStyleType styleType,
            DataGridPrintWidthType widthType)
        {
            // One grid is built per printed page, fixed to the usable width and styled by the
            // application-level resource named in dateGridStyleName.
            var dataGrid = new DataGrid
            {
                Width = pageWidthWithMargin,
                RowHeaderWidth = 0, //设置行头为0
                AutoGenerateColumns = false, //不自动生成列
                HeadersVisibility = DataGridHeadersVisibility.All,
                Style = (Style) Application.Current.Resources[dateGridStyleName]
            };

            // Only visible columns are copied, and template columns without a CellTemplateSelector
            // are dropped, because the copy relies on that selector alone.
            foreach (var column in grid.Columns)
                if (column.Visibility == Visibility.Visible)
                {
                    //对于模板列,若其CellTemplateSelector为null,则不加入
                    if (!(column is DataGridTemplateColumn) ||
                        (column as DataGridTemplateColumn).CellTemplateSelector != null)
                    {
                        //计算标题的实际宽度
                        var headerFormattedText = new FormattedText(
                            column.Header.ToString(),
                            CultureInfo.CurrentUICulture,
                            FlowDirection.LeftToRight,
                            new Typeface(new FontFamily("Microsoft YaHei UI"), FontStyles.Normal,
                                FontWeights.Bold, FontStretches.Normal),
                            14, Brushes.Black);
                        // The header text is measured in bold 14-DIP type so that, in Auto mode,
                        // MinWidth is that width plus 4 DIP. A visible column with a null Header
                        // throws at ToString.
                        var headerFormattedSize = new Size(headerFormattedText.Width, headerFormattedText.Height);

                        if (column is DataGridTextColumn)
                        {
                            var newColumn = new DataGridTextColumn
                            {
                                Header = column.Header,
                                Binding = ((DataGridTextColumn) column).Binding
                            };
                            // Auto mode sizes the column to its content but keeps a star width
                            // from the source column.
                            if (widthType == DataGridPrintWidthType.Auto)
                            {
                                //打印的宽度的类型是自动设置,则自动适应表格
                                newColumn.MinWidth = headerFormattedSize.Width + 4;
                                newColumn.Width = DataGridLength.Auto;
                                if (column.Width.IsStar)
                                    newColumn.Width = column.Width;
                            }
                            else if (widthType == DataGridPrintWidthType.Ratio)
                            {
                                double totalWidth;
                                // Ratio mode keeps each column's share of the source grid, using
                                // ActualWidth after layout has run and otherwise the declared
                                // Width. Example: a 200-wide column in a 1000-wide grid gets 0.2 ×
                                // 733 ≈ 146.6 DIP on A4.
                                if (grid.ActualWidth != 0)
                                    totalWidth = grid.ActualWidth;
                                else
                                    totalWidth = grid.Width;

                                double currentWidth;
                                if (column.ActualWidth != 0)
                                    currentWidth = column.ActualWidth;
                                else
                                    currentWidth = column.Width.Value; //获得类中的暂态数据
                                newColumn.Width = currentWidth / totalWidth * pageWidthWithMargin;
                            }

                            //设置列样式
                            if (styleType == DataGridPrintStyleType.AllUserStyle)
                            {
                                // AllUserStyle copies both cell and header styles, CellUserStyle
                                // only the cell style and HeaderUserStyle only the header style.
                                // SystemStyle copies neither, so the grid's print style decides.
                                newColumn.CellStyle = column.CellStyle;
                                newColumn.HeaderStyle = column.HeaderStyle;
                            }
                            else if (styleType == DataGridPrintStyleType.CellUserStyle)
                            {
                                newColumn.CellStyle = column.CellStyle;
                            }
                            else if (styleType == DataGridPrintStyleType.HeaderUserStyle)
                            {
                                newColumn.HeaderStyle = column.HeaderStyle;
                            }

                            dataGrid.Columns.Add(newColumn);
                        }
                        else if (column is DataGridTemplateColumn)
                        {
                            // Template columns are rebuilt from their CellTemplateSelector alone;
                            // sizing and styling follow the same rules as text columns.
                            var newColumn = new DataGridTemplateColumn
                            {
                                Header = column.Header,
                                CellTemplateSelector = ((DataGridTemplateColumn) column).CellTemplateSelector
                            }; //对于模板列直接赋值模板选择器CellTemplateSelector ，通用的没有模板提供的就需要做响应的特殊处理了
                            if (widthType == DataGridPrintWidthType.Auto)
                            {
                                //打印的宽度的类型是自动设置,则自动适应表格 
                                newColumn.MinWidth = headerFormattedSize.Width + 4;
                                newColumn.Width = DataGridLength.Auto;
                                if (column.Width.IsStar)
                                    newColumn.Width = column.Width;
                            }
                            else if (widthType == DataGridPrintWidthType.Ratio)
                            {
                                double totalWidth;
                                if (grid.ActualWidth != 0)
                                    totalWidth = grid.ActualWidth;
                                else
                                    totalWidth = grid.Width;

                                double currentWidth;
                                if (column.ActualWidth != 0)
                                    currentWidth = column.ActualWidth;
                                else
                                    currentWidth = column.Width.Value; //获得类中的暂态数据
                                newColumn.Width = currentWidth / totalWidth * pageWidthWithMargin;
                            }


                            //设置列样式
                            if (styleType == DataGridPrintStyleType.AllUserStyle)
                            {
                                newColumn.CellStyle = column.CellStyle;
                                newColumn.HeaderStyle = column.HeaderStyle;
                            }
                            else if (styleType == DataGridPrintStyleType.CellUserStyle)
                            {
                                newColumn.CellStyle = column.CellStyle;
                            }
                            else if (styleType == DataGridPrintStyleType.HeaderUserStyle)
                            {
                                newColumn.HeaderStyle = column.HeaderStyle;
                            }

                            dataGrid.Columns.Add(newColumn);
                        }
                    }
                }

            // A layout pass and App.DoEvents run before the empty grid is handed back for the
            // caller to fill.
            dataGrid.UpdateLayout();
            App.DoEvents();
            return dataGrid;
        }

        public void PrintPage(Page page)
        {
            // Up to three attempts are made. A failure on the first or second attempt retries,
            // while the third failure is logged by its message and ends the loop; success goes
            // straight to the break.
            for (int tries = 1; ; tries++)
            {
                try
                {
                    // Serializing the page and parsing it back gives a separate element tree to
                    // print.
                    var xamlString = XamlWriter.Save(page);
                    //有时会出现 Type 128被加载 异常
                    //原因是储存XAML时带有Name , 
                    if (xamlString.Contains("x:Name") || xamlString.Contains("Name"))
                    {
                        // Spaces become newlines so each attribute sits on its own line. Since .
                        // does not match a newline, the greedy ".*" then stops at the end of one
                        // attribute instead of running to a later quote. The newlines are turned
                        // back into spaces afterwards.
                        xamlString = xamlString.Replace(" ", "\n");
                        Regex r; // 定义一个Regex对象实例
                        r = new Regex("x:Name=\".*\"");
                        xamlString = r.Replace(xamlString, "");
                        r = new Regex("Name=\".*\"");
                        xamlString = r.Replace(xamlString, "");
                        xamlString = xamlString.Replace("\n", " ");
                    }

                    var newPage = XamlReader.Parse(xamlString) as Page;
                    App.GetChildren(newPage);

                    // The copy takes the live page's rendered size, which the scale factors below
                    // are also based on.
                    newPage.Width = page.ActualWidth;
                    newPage.Height = page.ActualHeight;

                    var document = new FixedDocument();
                    // Width and height are swapped to give a landscape A4 sheet of 1122 × 793 DIP.
                    document.DocumentPaginator.PageSize =
                        new Size(GetPaperSize().Height, GetPaperSize().Width);

                    var fixedPage = new FixedPage
                    {
                        Width = document.DocumentPaginator.PageSize.Width,
                        //补上下左右各 34像素的白边
                        Height = document.DocumentPaginator.PageSize.Height //这样打印的时候各边都能留下宽度为1cm的白边
                    };

                    // A Page can have only a Window or a Frame as its parent, so it is hosted in a
                    // Frame with the navigation UI hidden.
                    var frame = new Frame
                    {
                        NavigationUIVisibility = NavigationUIVisibility.Hidden,
                        Width = newPage.Width,
                        Height = newPage.Height,
                        ClipToBounds = false
                    };

                    // One uniform scale is chosen: fit to width if the scaled height fits within
                    // 793 − 68 = 725, otherwise fit to height. Example: a 1600 × 900 page gives
                    // scaleX = 1054 / 1600 ≈ 0.66 and a height of about 593, so width scaling is
                    // used.
                    var scaleX = (fixedPage.Width - 68) / page.ActualWidth;
                    var scaleY = (fixedPage.Height - 68) / page.ActualHeight;
                    if (page.ActualHeight * scaleX <= fixedPage.Height - 68)
                        frame.RenderTransform = new ScaleTransform(scaleX, scaleX);
                    else
                        frame.RenderTransform = new ScaleTransform(scaleY, scaleY);

                    // 34 DIP on each side matches the 68 subtracted in the scale factors.
                    FixedPage.SetLeft(frame, 34);
                    FixedPage.SetTop(frame, 34);

                    frame.Content = newPage;
                    fixedPage.Children.Add(frame);
                    document.Pages.Add(new PageContent {Child = fixedPage});

                    // The preview opens with landscape orientation already selected.
                    PrintFixedDocument(document, PageOrientation.Landscape);
                }
                catch (Exception ex)
                {
                    if (tries < 3) continue;
                    LogHelper.WriteLog(this.GetType(), ex.Message);
                }

                break;
            }
        }

        public DrawingVisual BuildGraphVisual(PageMediaSize pageSize, Visual visual)
        {
            var drawingVisual = new DrawingVisual();

            using (var dc = drawingVisual.RenderOpen())
            {
                // Width.Value and Height.Value need a PageMediaSize with both dimensions set;
                // without them, reading Value throws.
                var rect = new Rect
                {
                    X = 0,
                    Y = 0,
                    Width = pageSize.Width.Value,
                    Height = pageSize.Height.Value
                };
                // Stretch.None keeps the visual at its natural size inside the page rectangle
                // instead of scaling it to fill.
                var stretch = Stretch.None;
                var area = new VisualBrush(visual) {Stretch = stretch};
                dc.DrawRectangle(area, null, rect);
                dc.PushOpacityMask(Brushes.White);
            }

            return drawingVisual;
        }

        public void PrintFixedDocument(FixedDocument fixedDoc)
        {
            var dialog = new PrintWindow(fixedDoc);
            dialog.ShowDialog();
        }

        /// <summary>
        ///     打印指定文档
        /// </summary>
        /// <param name="fixedDoc"></param>
        /// <param name="paginator"></param>
        public void PrintFixedDocument(FixedDocument fixedDoc, DocumentPaginator paginator)
        {
            var dialog = new PrintWindow(fixedDoc, paginator);
            dialog.ShowDialog();
        }

        public void PrintFixedDocument(FixedDocument fixedDoc, PageOrientation orientation)
        {
            var dialog = new PrintWindow(fixedDoc);
            // Portrait selects the first orientation entry and Landscape the second; any other
            // orientation returns without showing the preview.
            if (orientation == PageOrientation.Portrait) dialog.orientationComboBox.SelectedIndex = 0;
            else if (orientation == PageOrientation.Landscape) dialog.orientationComboBox.SelectedIndex = 1;
            else return;
            dialog.ShowDialog();
        }
    }
}

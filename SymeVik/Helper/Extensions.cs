/*
 * Prints a XAML string as a vertically paged A4 document. The markup is parsed again for each
 * page, and each copy is shifted up and clipped so it shows the next slice. The finished
 * FixedDocument then opens in the PrintWindow preview. The page size comes from the static A4
 * fields, so changing them changes every later call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using SymeVik.Views;

namespace SymeVik.Helper
{
    public static class Extensions
    {
        public static double A4Width = 210;
        public static double A4Height = 297;

        /// <summary>
        ///     根据WPF为A4纸的设计获得纸的实际尺寸
        /// </summary>
        /// <returns>返回单位为WPF设备无关像素</returns>
        private static Size GetPaperSize()
        {
            // 96 DIP per inch over 2.54 cm is about 37.8 DIP per cm, so 210 mm (21 cm) gives
            // 793.7, truncated to 793, and 297 mm gives 1122.
            var pixelsPerCentimeter = 96 / 2.54;
            var width = (int) (A4Width * pixelsPerCentimeter / 10);
            var height = (int) (A4Height * pixelsPerCentimeter / 10);
            return new Size(width, height);
        }

        public static void PrintXamlAsElement(this string xaml, object dataContext = null,
            bool whiteBackground = false)
        {
            var document = new FixedDocument();
            document.DocumentPaginator.PageSize = GetPaperSize();
            // pageCount starts at 1 so the first page is always built; after that page is laid out
            // it is recomputed from the element's real height.
            for (int pageCount = 1, i = 0; i < pageCount; i++)
            {
                // A new element is parsed for each page because a WPF element can sit in only one
                // parent.
                var element = XamlReader.Parse(xaml) as FrameworkElement;
                element.DataContext = dataContext;

                var fixedPage = new FixedPage
                {
                    Width = document.DocumentPaginator.PageSize.Width,
                    //补上下左右各 34像素的白边
                    Height = document.DocumentPaginator.PageSize.Height, //这样打印的时候各边都能留下宽度为1cm的白边
                    Background = whiteBackground ? Brushes.White : Brushes.Transparent
                };

                element.Width = fixedPage.Width - 68;
                element.Height = double.NaN;

                // 68 is the 34-DIP margin taken on both sides. The clip window moves down one
                // printable height per page while the element moves up by the same amount, so page
                // i shows content from i*(h-68) to (i+1)*(h-68).
                element.Clip = new RectangleGeometry(new Rect(new Point(0, i * (fixedPage.Height - 68)),
                    new Size(fixedPage.Width - 68, fixedPage.Height - 68)));
                FixedPage.SetLeft(element, 34);
                FixedPage.SetTop(element, -(i * (fixedPage.Height - 68)) + 34);
                fixedPage.Children.Add(element);

                fixedPage.Measure(document.DocumentPaginator.PageSize);
                fixedPage.Arrange(new Rect(new Point(), document.DocumentPaginator.PageSize));

                document.Pages.Add(new PageContent {Child = fixedPage});

                fixedPage.UpdateLayout();
                App.DoEvents();
                // Example: with a page height of 1122 the printable height is 1054, so a 2500-DIP
                // element needs ceil(2.37) = 3 pages.
                pageCount = (int) Math.Ceiling(element.ActualHeight / (document.DocumentPaginator.PageSize.Height - 68));
            }

            PrintFixedDocument(document);
        }

        public static void PrintFixedDocument(FixedDocument fixedDoc)
        {
            var dialog = new PrintWindow(fixedDoc);
            dialog.ShowDialog();
        }
    }
}

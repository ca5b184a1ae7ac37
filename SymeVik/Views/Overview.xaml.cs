/*
 * Prints the charts grid by painting it onto a single fixed page, sized from WpfPrinting's paper
 * size, and handing that document back to WpfPrinting.
 */
using System.Windows.Controls;
using SymeVik.ViewModels;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using SymeVik.Helper;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for Overview.xaml
    /// </summary>
    public partial class Overview
    {
        public Overview()
        {
            InitializeComponent();
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // The page's charts as they stand, painted on one page inside 34-unit margins.
            var wpfPrinting = new WpfPrinting();
            Size paperSize = wpfPrinting.GetPaperSize();
            // Width and height each lose 68 units, 34 per side, so an 816 × 1056 paper gives a 748
            // × 988 rectangle. Uniform stretch keeps the charts' aspect ratio, and Top alignment
            // leaves any spare height below them.
            var copy = new Rectangle
            {
                Width = paperSize.Width - 68,
                Height = paperSize.Height - 68,
                Fill = new VisualBrush(chartsGrid) { Stretch = Stretch.Uniform, AlignmentY = AlignmentY.Top }
            };
            FixedPage.SetLeft(copy, 34);
            FixedPage.SetTop(copy, 34);
            var page = new FixedPage { Width = paperSize.Width, Height = paperSize.Height };
            page.Children.Add(copy);
            // The page belongs to no visual tree, so it is measured and arranged here to lay it
            // out before printing.
            page.Measure(paperSize);
            page.Arrange(new Rect(paperSize));

            var fixedDocument = new FixedDocument();
            fixedDocument.DocumentPaginator.PageSize = paperSize;
            fixedDocument.Pages.Add(new PageContent { Child = page });
            wpfPrinting.PrintFixedDocument(fixedDocument);
        }
    }
}

/*
 * Sizes a barcode layout grid to the paper size from WpfPrinting, prints it, and lets buttons pick
 * background colors. Printing moves printGrid out of its ScrollViewer onto a FixedPage with
 * 34-unit margins. It then prints the page together with a paginator built from the grid's visual,
 * detaches the grid, and puts it back at full paper size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using SymeVik.Helper;
using SUT.PrintEngine.Paginators;
using SymeVik.Languages;
using System.Printing;
using System.Drawing.Printing;
using Dsafa.WpfColorPicker;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;


namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for BarcodeMaker.xaml
    /// </summary>
    public partial class BarcodeMaker : Page
    {
        WpfPrinting wpfPrinting = new WpfPrinting();
        public BarcodeMaker()
        {
            InitializeComponent();
            Size paperSize = wpfPrinting.GetPaperSize();
            // On screen the grid fills the whole paper, with no margins.
            printGrid.Width = paperSize.Width;
            printGrid.Height = paperSize.Height;
            printGrid.DataContext = this.DataContext;
        }

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            //To avoid the mouse wheel event being handled twice we mark as complete here.
            e.Handled = true;
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            Size paperSize = wpfPrinting.GetPaperSize();
            Grid gridPrint = printGrid;
            // 68 is a 34-unit margin on each side; a width W becomes W-68, placed at left 34 and
            // top 34.
            gridPrint.Width = paperSize.Width - 68;
            gridPrint.Height = paperSize.Height - 68;
            // A WPF element can have only one parent, so the grid leaves the ScrollViewer before
            // joining the FixedPage.
            printScrollViewer.Content = null;

            FixedDocument fixedDocument = new FixedDocument();
            fixedDocument.DocumentPaginator.PageSize = paperSize;
            FixedPage page = new FixedPage { Width = paperSize.Width, Height = paperSize.Height };

            FixedPage.SetLeft(gridPrint, 34);
            FixedPage.SetTop(gridPrint, 34);
            page.Children.Add(gridPrint);
            // The page is never shown, so its layout is measured and arranged here before
            // printing.
            page.Measure(paperSize);
            page.Arrange(new Rect(new Point(), paperSize));
            page.UpdateLayout();
            PageContent pc = new PageContent();
            ((IAddChild)pc).AddChild(page);
            fixedDocument.Pages.Add(pc);


            // A second, paginated view of the same grid, with A4 page size and a 34-unit margin.
            VisualPaginator vp = new VisualPaginator(wpfPrinting.BuildGraphVisual(new PageMediaSize(paperSize.Width, paperSize.Height), gridPrint), wpfPrinting.GetPaperSize(PageMediaSizeName.ISOA4), new Thickness(0), new Thickness(34));
            vp.Initialize(isNoResize: false);


            wpfPrinting.PrintFixedDocument(fixedDocument, vp);
            (gridPrint.Parent as FixedPage).ClearValue(Page.ContentProperty);
            (gridPrint.Parent as FixedPage).Children.Clear();

            // After the grid is detached from the page, its full paper size is restored and it
            // goes back into the ScrollViewer.
            printGrid.Width = paperSize.Width;
            printGrid.Height = paperSize.Height;
            printScrollViewer.Content = gridPrint;
        }

        private void BtnGroundClick(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                // The button's current color seeds the dialog; the cast needs a SolidColorBrush
                // background.
                var dlg = new ColorPickerDialog(((SolidColorBrush)btn.Background).Color);
                bool? result = dlg.ShowDialog();
                // ShowDialog returns a nullable bool; only an explicit true applies the chosen
                // color.
                if (result.HasValue && result.Value)
                {
                    btn.Background = new SolidColorBrush(dlg.Color);
                }
            }
        }
    }
}

// Stand-in for the SUT.PrintEngine package, which no registry serves: the paginators that
// Views/BarcodeMaker.xaml.cs builds and Views/PrintWindow.xaml.cs rebuilds at another page size,
// written from those calls.
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using SUT.PrintEngine.Utils;

namespace SUT.PrintEngine.Paginators
{
    /// <summary>
    /// Cuts a DrawingVisual into pages of the print size. The printable area of a page is the page
    /// less pageMargins and less originalMargin. Initialize(false) scales the visual down, if it
    /// is wider than that area, to the area's width; Initialize(true) keeps its size and also cuts
    /// it into columns of pages. Pages run top to bottom, and left to right within a row of pages.
    /// </summary>
    public class VisualPaginator : DocumentPaginator
    {
        private readonly Thickness _pageMargins;
        private Size _pageSize;
        private bool _initialized;
        private bool _isNoResize;
        private Rect _bounds;
        private Rect _area;
        private double _scale;
        private int _columns;
        private int _rows;

        public VisualPaginator(DrawingVisual source, Size printSize, Thickness pageMargins, Thickness originalMargin)
        {
            DrawingVisual = source ?? throw new ArgumentNullException(nameof(source));
            _pageSize = printSize;
            _pageMargins = pageMargins;
            OriginalMargin = originalMargin;
        }

        /// <summary>The visual being paginated.</summary>
        public DrawingVisual DrawingVisual { get; }

        /// <summary>The margin kept on every page, inside pageMargins.</summary>
        public Thickness OriginalMargin { get; }

        /// <summary>
        /// Works out the pages. isNoResize keeps the visual at its own size.
        /// </summary>
        public void Initialize(bool isNoResize)
        {
            _isNoResize = isNoResize;

            _area = new Rect(
                _pageMargins.Left + OriginalMargin.Left,
                _pageMargins.Top + OriginalMargin.Top,
                _pageSize.Width - _pageMargins.Left - _pageMargins.Right - OriginalMargin.Left - OriginalMargin.Right,
                _pageSize.Height - _pageMargins.Top - _pageMargins.Bottom - OriginalMargin.Top - OriginalMargin.Bottom);
            if (_area.Width <= 0 || _area.Height <= 0)
                throw new InvalidOperationException("The margins leave no printable area on the page.");

            _bounds = VisualTreeHelper.GetDescendantBounds(DrawingVisual);
            _bounds.Union(VisualTreeHelper.GetContentBounds(DrawingVisual));

            if (_bounds.IsEmpty || _bounds.Width <= 0 || _bounds.Height <= 0)
            {
                // Nothing drawn: one blank page.
                _scale = 1;
                _columns = 1;
                _rows = 1;
            }
            else
            {
                _scale = isNoResize ? 1 : Math.Min(1, _area.Width / _bounds.Width);
                _columns = Pages(_bounds.Width * _scale, _area.Width);
                _rows = Pages(_bounds.Height * _scale, _area.Height);
            }

            _initialized = true;
        }

        public override bool IsPageCountValid => _initialized;

        public override int PageCount => _initialized ? _rows * _columns : 0;

        /// <summary>
        /// Setting another page size works the pages out again.
        /// </summary>
        public override Size PageSize
        {
            get { return _pageSize; }
            set
            {
                _pageSize = value;
                if (_initialized)
                    Initialize(_isNoResize);
            }
        }

        public override IDocumentPaginatorSource Source => null;

        public override DocumentPage GetPage(int pageNumber)
        {
            if (pageNumber < 0 || pageNumber >= PageCount)
                return DocumentPage.Missing;

            var page = new DrawingVisual();
            if (!_bounds.IsEmpty && _bounds.Width > 0 && _bounds.Height > 0)
            {
                int row = pageNumber / _columns;
                int column = pageNumber % _columns;

                // The part of the visual on this page, in the visual's own coordinates.
                double sliceWidth = _area.Width / _scale;
                double sliceHeight = _area.Height / _scale;
                var slice = new Rect(
                    _bounds.X + column * sliceWidth,
                    _bounds.Y + row * sliceHeight,
                    Math.Min(sliceWidth, _bounds.Right - (_bounds.X + column * sliceWidth)),
                    Math.Min(sliceHeight, _bounds.Bottom - (_bounds.Y + row * sliceHeight)));

                var target = new Rect(_area.X, _area.Y, slice.Width * _scale, slice.Height * _scale);
                var brush = new VisualBrush(DrawingVisual)
                {
                    ViewboxUnits = BrushMappingMode.Absolute,
                    Viewbox = slice,
                    ViewportUnits = BrushMappingMode.Absolute,
                    Viewport = target,
                    Stretch = Stretch.Fill
                };

                using (var dc = page.RenderOpen())
                {
                    dc.DrawRectangle(brush, null, target);
                }
            }

            var pageRect = new Rect(_pageSize);
            return new DocumentPage(page, _pageSize, pageRect, _area);
        }

        private static int Pages(double length, double pageLength)
        {
            // A sliver of rounding error does not make an extra page.
            return Math.Max(1, (int)Math.Ceiling(length / pageLength - 1e-6));
        }
    }

    /// <summary>
    /// A paginator of a printed data grid: its DrawingVisual cut into pages like VisualPaginator,
    /// carrying the table definition it was made with.
    /// </summary>
    public class DataGridPaginator : VisualPaginator
    {
        public DataGridPaginator(DrawingVisual source, Size printSize, Thickness pageMargins, PrintTableDefination printTableDefination)
            : base(source, printSize, pageMargins, new Thickness())
        {
            PrintTableDefination = printTableDefination;
        }

        public PrintTableDefination PrintTableDefination { get; }
    }

    /// <summary>
    /// A paginator of a printed data table: its DrawingVisual cut into pages like VisualPaginator,
    /// carrying the table definition it was made with.
    /// </summary>
    public class DataTablePaginator : VisualPaginator
    {
        public DataTablePaginator(DrawingVisual source, Size printSize, Thickness pageMargins, PrintTableDefination printTableDefination)
            : base(source, printSize, pageMargins, new Thickness())
        {
            PrintTableDefination = printTableDefination;
        }

        public PrintTableDefination PrintTableDefination { get; }
    }

    /// <summary>
    /// A paginator of printed items: its DrawingVisual cut into pages like VisualPaginator,
    /// carrying the table definition it was made with.
    /// </summary>
    public class ItemsPaginator : VisualPaginator
    {
        public ItemsPaginator(DrawingVisual source, Size printSize, Thickness pageMargins, PrintTableDefination printTableDefination)
            : base(source, printSize, pageMargins, new Thickness())
        {
            PrintTableDefination = printTableDefination;
        }

        public PrintTableDefination PrintTableDefination { get; }
    }
}

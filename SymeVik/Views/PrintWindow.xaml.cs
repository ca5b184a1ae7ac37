/*
 * Shows a print dialog with a live preview for either a FixedDocument or a paginator, and sends it
 * to a chosen printer. The constructor lists the print queues and fills the colour, size and media
 * type choices from the selected printer's capabilities. Once the window has loaded and rendered,
 * LoadDocument rebuilds the pages at the chosen size and orientation, and LoadPreview writes them
 * into an in-memory XPS package that the viewer displays. The isLoaded and _loading flags gate the
 * selection handlers so the preview is not rebuilt during setup or while a rebuild is already
 * running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Printing;
using SymeVik.Model;
using System.Windows.Input;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for PrintWindow.xaml
    /// </summary>
    public partial class PrintWindow : Window
    {
        /// <summary>
        /// Stays false until Window_Loaded, so selection changes raised while the constructor fills
        /// the combos do not rebuild the preview or reload settings.
        /// </summary>
        bool isLoaded = false;
        /// <summary>
        /// Each window gets a unique URI because PackageStore is keyed by URI, so two open print
        /// windows cannot overwrite each other's registered preview package.
        /// </summary>
        readonly Uri xpsUrl = new Uri("memorystream://" + Guid.NewGuid() + ".xps");
        /// <summary>
        /// This is the package behind the preview currently shown. It stays open while the viewer
        /// reads from it, and it is closed when replaced in LoadPreview or in Window_Closed.
        /// </summary>
        Package package;
        /// <summary>
        /// This starts as the caller's document. In the non-paginator path, LoadDocument replaces
        /// it with a rebuilt copy whose pages took over the original page elements.
        /// </summary>
        private FixedDocument _fixedDocument;
        /// <summary>
        /// When set, the preview and the print job use this paginator instead of _fixedDocument.
        /// LoadDocument swaps it for a new instance sized to the selected page.
        /// </summary>
        private DocumentPaginator _paginators;
        /// <summary>
        /// This is a re-entry guard. App.DoEvents inside LoadDocument can dispatch another
        /// selection change, which would otherwise start a second rebuild over half-moved pages.
        /// </summary>
        private bool _loading = false;
        readonly PrintServer _printServer;
        readonly PrintDialog _printDialog;
        public PrintWindow(FixedDocument fixedDocument)
        {
            InitializeComponent();

            Width = SystemParameters.PrimaryScreenWidth * 0.7;
            Height = SystemParameters.PrimaryScreenHeight * 0.7;

            _fixedDocument = fixedDocument;
            _printServer = new PrintServer();
            _printDialog = new PrintDialog();

            // The equipment load selects the default printer and fills its settings. The selection
            // events it raises are ignored here because isLoaded is still false.
            LoadPrinterEquipment();
            LoadPrinterSettings();
        }

        public PrintWindow(FixedDocument fixedDocument, DocumentPaginator paginators)
        {
            InitializeComponent();

            Width = SystemParameters.PrimaryScreenWidth * 0.7;
            Height = SystemParameters.PrimaryScreenHeight * 0.7;

            _fixedDocument = fixedDocument;
            _printServer = new PrintServer();
            _printDialog = new PrintDialog();
            _paginators = paginators;
            LoadPrinterEquipment();
            LoadPrinterSettings();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            isLoaded = true;
        }


        /// <summary>
        /// The first preview is built only after the content has rendered, so the loading overlay
        /// and the viewer template exist when LoadDocument runs.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            if (isLoaded == false)
                return;

            LoadDocument();
        }

        /// <summary>
        /// The colour, size and type combos are rebuilt from the selected queue's capabilities.
        /// Each list defaults to Color, ISO A4 and Plain when the printer offers them, otherwise to
        /// the first entry. An empty capability list gets a single fallback entry. Any failure,
        /// including a missing printer selection, is caught and shown as a toast.
        /// </summary>
        private void LoadPrinterSettings()
        {
            try
            {
                var printerselected = (equipmentComboBox.SelectedItem as ComboBoxItem).Content.ToString();
                var printqueue = _printServer.GetPrintQueue(printerselected);
                var printCapabilities = printqueue.GetPrintCapabilities();

                // When the driver reports no maximum, 99 is used as the copy limit.
                if (printCapabilities.MaxCopyCount.HasValue)
                    copiesNumberPicker.MaxValue = printCapabilities.MaxCopyCount.Value;
                else
                    copiesNumberPicker.MaxValue = 99;

                var defaultIndex = 0; // color

                //color
                colorComboBox.Items.Clear();
                foreach (var color in printCapabilities.OutputColorCapability)
                {
                    ComboBoxItem newItem = new ComboBoxItem
                    {
                        Content = color.ToString()
                    };
                    colorComboBox.Items.Add(newItem);

                    // If several entries matched, the last matching position would win. Otherwise
                    // the index stays 0, which selects the first entry.
                    if (color == OutputColor.Color)
                        defaultIndex = colorComboBox.Items.Count - 1;
                }

                // The printer reported no colour modes, so one Color entry is added. This keeps
                // SelectedItem non-null, which LoadDocument requires before it builds anything.
                if (!colorComboBox.HasItems)
                {
                    ComboBoxItem newItem = new ComboBoxItem
                    {
                        Content = OutputColor.Color.ToString()
                    };
                    colorComboBox.Items.Add(newItem);
                    defaultIndex = 0;
                }

                colorComboBox.SelectedIndex = defaultIndex;

                defaultIndex = 0; // size

                //size
                sizeComboBox.Items.Clear();
                foreach (var size in printCapabilities.PageMediaSizeCapability)
                {
                    // Sizes without a name are skipped because the combo shows names and
                    // LoadDocument finds the size again by name. Size positions therefore need not
                    // match the capability list.
                    if (size != null && size.PageMediaSizeName != null)
                    {
                        ComboBoxItem newItem = new ComboBoxItem()
                        {
                            Content = size.PageMediaSizeName.ToString()
                        };
                        sizeComboBox.Items.Add(newItem);

                        // set default value
                        if (size.PageMediaSizeName == PageMediaSizeName.ISOA4)
                            defaultIndex = sizeComboBox.Items.Count - 1;
                    }
                }

                if (!sizeComboBox.HasItems)
                {
                    ComboBoxItem newItem = new ComboBoxItem
                    {
                        Content = PageMediaSizeName.ISOA4.ToString()
                    };
                    sizeComboBox.Items.Add(newItem);
                    defaultIndex = 0;
                }

                sizeComboBox.SelectedIndex = defaultIndex;

                defaultIndex = 0;  // type

                //type
                typeComboBox.Items.Clear();
                // Types are added in capability order without skipping any. PrintDocument depends
                // on this when it indexes PageMediaTypeCapability by typeComboBox.SelectedIndex.
                foreach (var type in printCapabilities.PageMediaTypeCapability)
                {
                    ComboBoxItem newItem = new ComboBoxItem
                    {
                        Content = type.ToString()
                    };
                    typeComboBox.Items.Add(newItem);

                    if (type == PageMediaType.Plain)
                        defaultIndex = typeComboBox.Items.Count - 1;
                }

                if (!typeComboBox.HasItems)
                {
                    ComboBoxItem newItem = new ComboBoxItem
                    {
                        Content = PageMediaType.Plain.ToString()
                    };
                    typeComboBox.Items.Add(newItem);
                    defaultIndex = 0;
                }

                typeComboBox.SelectedIndex = defaultIndex;
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }
        }

        /// <summary>
        /// This fills the printer combo with every queue's full name and preselects the one whose
        /// name equals the local default queue, falling back to the first. It then loads that
        /// printer's settings.
        /// </summary>
        private void LoadPrinterEquipment()
        {
            try
            {
                int index = 0;
                equipmentComboBox.Items.Clear();
                if (_printServer.GetPrintQueues().Count() == 0)
                {
                    App.ToastMessage(Languages.Language.ThereIsNoPrinterSupport, MessageType.Error);
                    this.Close();
                }

                foreach (PrintQueue printQueue in _printServer.GetPrintQueues())
                {
                    ComboBoxItem newItem = new ComboBoxItem
                    {
                        Content = printQueue.FullName
                    };
                    equipmentComboBox.Items.Add(newItem);

                    // The default queue is compared by FullName because the combo stores only
                    // names. If no name matches, index stays 0.
                    if (LocalPrintServer.GetDefaultPrintQueue().FullName == printQueue.FullName)
                        index = equipmentComboBox.Items.Count - 1;
                }

                equipmentComboBox.SelectedIndex = index; // selected printer type

                LoadPrinterSettings();
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }
        }

        /// <summary>
        /// The preview is built on a new in-memory package, registered under xpsUrl, and the
        /// paginator is written into it as XPS. The viewer then points at the resulting sequence.
        /// </summary>
        private void LoadPreview(FixedDocument doc)
        {
            // The old registration is removed first, because registering a second package under
            // the same URI would be rejected.
            PackageStore.RemovePackage(xpsUrl);
            Package oldPackage = package;
            MemoryStream ms = new MemoryStream();
            package = Package.Open(ms, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            PackageStore.AddPackage(xpsUrl, package);

            // The XpsDocument wrapper is closed in finally, but the package stays open because the
            // viewer's FixedDocumentSequence still reads its parts.
            XpsDocument xpsDocument = new XpsDocument(package);
            try
            {
                xpsDocument.Uri = xpsUrl;
                XpsDocumentWriter xpsDocumentWriter =
                    XpsDocument.CreateXpsDocumentWriter(xpsDocument);

                if (_paginators == null)
                {
                    xpsDocumentWriter.Write(doc.DocumentPaginator);
                }
                else
                {
                    xpsDocumentWriter.Write(_paginators);
                }

               
                PreviewD.Document = xpsDocument.GetFixedDocumentSequence();
                // The previous package is closed only after the viewer has switched to the new
                // sequence, so the old pages stay readable until they are replaced.
                oldPackage?.Close();
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }
            finally
            {
                xpsDocument.Close();
            }
        }

        /// <summary>
        /// The preview is rebuilt for the current size, orientation and colour choices. A paginator
        /// is recreated at the new page size. A FixedDocument is copied into new pages of that size
        /// by moving its page elements.
        /// </summary>
        private void LoadDocument()
        {
            // The overlay is shown and DoEvents pumps the dispatcher so it paints before the slow
            // rebuild blocks the UI thread.
            loadingGrid.Visibility = Visibility.Visible;

            App.DoEvents();
            // Nothing is built until every settings combo has a selection, or while another
            // rebuild is running.
            if (_loading || sizeComboBox.SelectedItem == null || orientationComboBox.SelectedItem == null || colorComboBox.SelectedItem == null || typeComboBox.SelectedItem == null)
                return;

            _loading = true;

            try
            {
                var printerselected = (equipmentComboBox.SelectedItem as ComboBoxItem).Content.ToString();
                var printqueue = _printServer.GetPrintQueue(printerselected);
                var printCapabilities = printqueue.GetPrintCapabilities();

                // The selected size is found by its displayed name. A null selection is replaced
                // by an item containing a single space, which matches no size name, so that case
                // falls through to the A4 defaults.
                var pageSizeSelected = printCapabilities.PageMediaSizeCapability.FirstOrDefault(c => c.PageMediaSizeName.ToString() == (sizeComboBox.SelectedItem as ComboBoxItem ?? new ComboBoxItem { Content = " " }).Content.ToString());

                // A size built only from a name carries no dimensions, so the A4 name fallback can
                // still leave Width and Height null. The explicit 794 by 1123 size catches that.
                if (pageSizeSelected == null || pageSizeSelected.Height == null || pageSizeSelected.Width == null)
                    pageSizeSelected = new PageMediaSize(PageMediaSizeName.ISOA4); // default for A4
                if (pageSizeSelected == null || pageSizeSelected.Height == null || pageSizeSelected.Width == null)
                    pageSizeSelected = new PageMediaSize(794, 1123);// default for A4

                // Each known paginator type is rebuilt from the old instance's drawing visual and
                // table definition (or original margin), with the new size and zero margin.
                // Initialize(false) then lays out its pages. Any other paginator type is kept
                // unchanged.
                if (_paginators != null)
                {
                    if (_paginators is SUT.PrintEngine.Paginators.DataGridPaginator)
                    {
                        _paginators = new SUT.PrintEngine.Paginators.DataGridPaginator(
                            ((SUT.PrintEngine.Paginators.DataGridPaginator)_paginators).DrawingVisual,
                            new Size(pageSizeSelected.Width.Value, pageSizeSelected.Height.Value), new Thickness(),
                            ((SUT.PrintEngine.Paginators.DataGridPaginator)_paginators).PrintTableDefination);

                        ((SUT.PrintEngine.Paginators.DataGridPaginator)_paginators).Initialize(false);
                    }
                    else if (_paginators is SUT.PrintEngine.Paginators.DataTablePaginator)
                    {
                        _paginators = new SUT.PrintEngine.Paginators.DataTablePaginator(
                            ((SUT.PrintEngine.Paginators.DataTablePaginator)_paginators).DrawingVisual,
                            new Size(pageSizeSelected.Width.Value, pageSizeSelected.Height.Value), new Thickness(),
                            ((SUT.PrintEngine.Paginators.DataTablePaginator)_paginators).PrintTableDefination);

                        ((SUT.PrintEngine.Paginators.DataTablePaginator)_paginators).Initialize(false);
                    }
                    else if (_paginators is SUT.PrintEngine.Paginators.ItemsPaginator)
                    {
                        _paginators = new SUT.PrintEngine.Paginators.ItemsPaginator(
                            ((SUT.PrintEngine.Paginators.ItemsPaginator)_paginators).DrawingVisual,
                            new Size(pageSizeSelected.Width.Value, pageSizeSelected.Height.Value), new Thickness(),
                            ((SUT.PrintEngine.Paginators.ItemsPaginator)_paginators).PrintTableDefination);

                        ((SUT.PrintEngine.Paginators.ItemsPaginator)_paginators).Initialize(false);
                    }
                    else if (_paginators is SUT.PrintEngine.Paginators.VisualPaginator)
                    {
                        _paginators = new SUT.PrintEngine.Paginators.VisualPaginator(
                            ((SUT.PrintEngine.Paginators.VisualPaginator)_paginators).DrawingVisual,
                            new Size(pageSizeSelected.Width.Value, pageSizeSelected.Height.Value), new Thickness(),
                            ((SUT.PrintEngine.Paginators.VisualPaginator)_paginators).OriginalMargin);

                        ((SUT.PrintEngine.Paginators.VisualPaginator)_paginators).Initialize(false);
                    }
                }
                else
                {
                    FixedDocument newFix = new FixedDocument();
                    // Index 0 is treated as portrait and gives width by height. Any other index
                    // swaps them, so 794×1123 becomes 1123×794.
                    if (orientationComboBox.SelectedIndex == 0)
                        newFix.DocumentPaginator.PageSize = new Size(pageSizeSelected.Width.Value, pageSizeSelected.Height.Value);
                    else
                        newFix.DocumentPaginator.PageSize = new Size(pageSizeSelected.Height.Value, pageSizeSelected.Width.Value);

                    // Grayscale and Monochrome both put a grayscale shader on the viewer's scroll
                    // host. This only changes how the preview looks and does not change the
                    // document. Any other colour removes the effect.
                    if (colorComboBox.SelectedItem is ComboBoxItem)
                    {
                        if ((colorComboBox.SelectedItem as ComboBoxItem).Content.ToString() ==
                            OutputColor.Grayscale.ToString())
                        {

                            var scroll =
                                (ScrollViewer)PreviewD.Template.FindName("PART_ContentHost", PreviewD);
                            scroll.Effect = new SymeVik.Effect.GrayscaleEffect();

                        }
                        else if ((colorComboBox.SelectedItem as ComboBoxItem).Content.ToString() ==
                                 OutputColor.Monochrome.ToString())
                        {
                            var scroll =
                                (ScrollViewer)PreviewD.Template.FindName("PART_ContentHost", PreviewD);
                            scroll.Effect = new SymeVik.Effect.GrayscaleEffect();

                        }
                        else
                        {
                            var scroll =
                                (ScrollViewer)PreviewD.Template.FindName("PART_ContentHost", PreviewD);
                            scroll.Effect = null;
                        }
                    }

                    foreach (PageContent page in _fixedDocument.Pages)
                    {
                        FixedPage newP = new FixedPage
                        {
                            Width = newFix.DocumentPaginator.PageSize.Width,
                            Height = newFix.DocumentPaginator.PageSize.Height
                        };
                        // A UIElement can have only one visual parent, so each child is removed
                        // from the old page before it is added to the new one. Taking index 0
                        // until the page is empty moves every child in order.
                        while (page.Child.Children.Count > 0)
                        {
                            var uiElement = page.Child.Children[0];
                            page.Child.Children.Remove(uiElement);
                            newP.Children.Add(uiElement);
                            uiElement.UpdateLayout();
                            App.DoEvents();
                        }

                        newFix.Pages.Add(new PageContent { Child = newP });
                        App.DoEvents();
                    }

                    // The original pages are now empty, so the new document becomes the source for
                    // the next rebuild.
                    _fixedDocument = newFix;
                }

                LoadPreview(_fixedDocument);
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }
            finally
            {
                // The finally block always runs, so _loading is reset and the overlay is hidden
                // even when the rebuild fails, and later selections can still rebuild.
                PreviewD.FitToWidth();

                loadingGrid.Visibility = Visibility.Hidden;
                App.DoEvents();

                _loading = false;
            }
        }

        /// <summary>
        /// The dialog's print ticket is configured from the combos and the job is sent to the
        /// selected queue. Errors, including copy text that Int32.Parse cannot read, are shown as a
        /// toast instead of being thrown.
        /// </summary>
        private void PrintDocument()
        {
            if (equipmentComboBox.SelectedItem == null)
                return;

            try
            {
                PrintQueue printQueue = _printServer.GetPrintQueue((equipmentComboBox.SelectedItem as ComboBoxItem)?.Content.ToString());
                PrintTicket printTicket = _printDialog.PrintTicket;
                printTicket.CopyCount = Int32.Parse(copiesNumberPicker.Text);

                if (orientationComboBox.SelectedIndex == 0)
                    printTicket.PageOrientation = PageOrientation.Portrait;
                else
                    printTicket.PageOrientation = PageOrientation.Landscape;

                // Sizes are matched by name, because nameless sizes are left out of the combo and
                // a fallback entry may have been added, so positions need not line up.
                var pageMediaSize = printQueue.GetPrintCapabilities().PageMediaSizeCapability.FirstOrDefault(c => c != null && c.PageMediaSizeName.ToString() == (sizeComboBox.SelectedItem as ComboBoxItem)?.Content.ToString());
                if (pageMediaSize != null)
                    printTicket.PageMediaSize = pageMediaSize;

                // The type and colour positions line up with the capability lists because
                // LoadPrinterSettings adds them in the same order. When a list is empty, the combo
                // holds only a fallback entry, so the index is not used.
                if (printQueue.GetPrintCapabilities().PageMediaTypeCapability.Count > 0)
                    printTicket.PageMediaType = printQueue.GetPrintCapabilities().PageMediaTypeCapability[typeComboBox.SelectedIndex];

                if (printQueue.GetPrintCapabilities().OutputColorCapability.Count > 0)
                    printTicket.OutputColor = printQueue.GetPrintCapabilities().OutputColorCapability[colorComboBox.SelectedIndex];
                else
                    printTicket.OutputColor = OutputColor.Unknown;

                _printDialog.PrintQueue = printQueue;
                if (_paginators == null)
                {
                    IDocumentPaginatorSource idpSource = _fixedDocument;
                    // A new GUID is used as the job description.
                    _printDialog.PrintDocument(idpSource.DocumentPaginator, Guid.NewGuid().ToString());
                }
                else
                {
                    _printDialog.PrintDocument(_paginators, Guid.NewGuid().ToString());
                }

            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }
        }

        /// <summary>
        /// The buttons are disabled and DoEvents lets them repaint before the synchronous print
        /// call. The window then closes whether or not printing succeeded.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            cancelButton.IsEnabled = false;
            printButton.IsEnabled = false;

            App.DoEvents();

            PrintDocument();

            this.Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void EquipmentComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (equipmentComboBox.SelectedItem == null) return;
            if (isLoaded) LoadPrinterSettings();
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isLoaded)
                LoadDocument();
        }

        /// <summary>
        /// The package is unregistered and closed so the in-memory XPS data is released once the
        /// window is gone.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            PackageStore.RemovePackage(xpsUrl);

            // Package close here
            if (package != null)
                package.Close();
        }

        /// <summary>
        /// Marking the event handled suppresses the viewer's built-in context menu.
        /// </summary>
        private void PreviewD_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Handling boundary feedback stops the whole window from shifting when touch panning
        /// reaches the end of the preview.
        /// </summary>
        private void PART_ContentHost_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void PreviewD_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}

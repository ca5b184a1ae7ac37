/*
 * Backs the invoice editing page. It takes its view model from the DataContext, loads the
 * requested invoice into it and passes grid double-clicks and selection changes to the view
 * model's commands. Totals are worked out again after a cell edit, and again when the row-edit
 * popup hides, at which point its quantity is written back to the selected line. Rows are
 * reordered by dragging: pressing the sort handle removes the line under the pointer and shows a
 * floating copy, moving the mouse drags that copy, and releasing the button inserts the line at
 * the nearest row gap. Click-to-edit cells swap a text block for an editor, which collapses again
 * when it loses focus.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using SymeVik.UserControls;
using SymeVik.ViewModels;

// ReSharper disable once CheckNamespace
namespace SymeVik.Views
{
    /// <summary>
    /// Invoice Create Form
    /// </summary>
    public partial class InvoiceCreate
    {
        /// <summary>
        /// Read from the DataContext after InitializeComponent; only Page_Loaded checks it for null
        /// before use.
        /// </summary>
        private readonly InvoiceCreateViewModel _vm;
        /// <summary>
        /// Index of the row under the pointer when a drag starts, worked out with the same
        /// 42-plus-34-per-row arithmetic that places the floating row.
        /// </summary>
        private int _selectedIndex;
        /// <summary>
        /// The line being dragged; it is out of _vm.Items from mouse-down until it is inserted
        /// again on release.
        /// </summary>
        private OrderItemView _item;
        /// <summary>
        /// True from a drag's start until its release, so a button-up with no drag in progress
        /// leaves the list alone.
        /// </summary>
        private bool _dragAction;
        /// <summary>
        /// Gap between the floating row's top and the pointer at mouse-down, kept so the row does
        /// not jump under the cursor while it moves.
        /// </summary>
        private double _offsetY;

        public InvoiceCreate(string InvoiceNo = null)
        {
            // InitializeComponent runs first so the XAML, including any DataContext it declares,
            // is loaded before _vm is read.
            InitializeComponent();

            _vm = DataContext as InvoiceCreateViewModel;
            // A null number is passed through unchanged when the page is opened without one, as
            // the invoice list's add button does.
            _vm.LoadInvoice(InvoiceNo);
        }


        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The suggestion lists are loaded again on every Loaded event, not only the first.
            _vm?.LoadItemSuggestionProvider();
            _vm?.LoadCustomerSuggestionProvider();
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The template is an embedded resource read as UTF-8 text and handed, with
                // reportPanel's DataContext, to PrintXamlAsElement; any failure while loading or
                // printing is shown as an error toast and logged instead of being thrown.
                using (var XmlTemplete = Application.GetResourceStream(new Uri("pack://application:,,,/Resources/PrintTemplate/InvoiceDefault.xaml")).Stream)
                {
                    XmlTemplete.Position = 0;

                    new StreamReader(XmlTemplete, Encoding.UTF8).ReadToEnd().PrintXamlAsElement(reportPanel.DataContext, false);
                }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
                LogHelper.WriteLog(GetType(), ex);
            }
        }

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the feedback handled stops the window from being shifted when a touch pan
            // reaches the end of the scroll range.
            e.Handled = true;
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            App.LoadPage(null, "Menu");
        }

        #region Datagrid Events (GotFocus, LostFocus, Loaded, etc....)

        private void MainDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (mainDataGrid == null) return;
            // Forces a layout pass so the rows have their sizes once the grid has loaded.
            mainDataGrid.UpdateLayout();
            App.DoEvents();
        }

        /// <summary>
        /// The command runs with no parameter, so it gets nothing from the event about which row
        /// was clicked.
        /// </summary>
        private void MainDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ((ICommand)_vm.MouseDoubleCommand).Execute(null);
        }

        private void MainDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((ICommand)_vm.SelectionChangedCommand).Execute(null);
        }

        private void MainDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // The edited price, discount or quantity reaches the line only after this event, so
            // the totals are worked out again once it has.
            Dispatcher.BeginInvoke(new Action(() => _vm.ResetOrderTotal()));
        }

        /// <summary>
        /// A click on the display text shows the second child of the same Grid and focuses it, and
        /// EditBox_LostFocus collapses it again; each cell's Grid must therefore hold the text
        /// block first and the editor second.
        /// </summary>
        private void EditBox_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var txtBox = sender as TextBlock;
            if (txtBox == null) return;
            var others = (txtBox.Parent as Grid)?.Children[1] as UIElement;

            if (others == null) return;
            others.Visibility = Visibility.Visible;
            others.IsHitTestVisible = true;
            others.Focus();
        }

        private void EditBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var txtBox = sender as UIElement;
            if (txtBox == null) return;
            txtBox.Visibility = Visibility.Collapsed;
            txtBox.IsHitTestVisible = false;
        }

        /// <summary>
        /// The same swap for date cells, but nothing happens unless the second child is a
        /// TimePicker.
        /// </summary>
        private void DateBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var txtBox = sender as TextBlock;
            if (txtBox == null) return;
            var others = (txtBox.Parent as Grid)?.Children[1] as TimePicker;

            if (others == null) return;
            others.Visibility = Visibility.Visible;
            others.IsHitTestVisible = true;
            others.Focus();
        }

        private void DateBlock_LostFocus(object sender, RoutedEventArgs e)
        {
            var sdate = sender as TimePicker;
            // While the pointer is still over the picker, a focus change does not close it; it
            // collapses only when focus leaves with the mouse elsewhere.
            if (sdate == null || sdate.IsMouseOver) return;
            sdate.Visibility = Visibility.Collapsed;
            sdate.IsHitTestVisible = false;
        }
        #endregion

        private void BtnSort_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _item = null;
            var position = Mouse.GetPosition(mainDataGrid);
            // Maps the pointer to a row index. With Y at 100, (100 - 42 + 8) / 34 = 66 / 34 =
            // 1.94, which truncates to row 1. Because the cast truncates toward zero, Y between 0
            // and 34 also gives 0.
            _selectedIndex = (int)((position.Y - 42 + 8) / 34);
            if (_vm.Items.Count > _selectedIndex && _selectedIndex >= 0)
            {
                _item = _vm.Items[_selectedIndex];
            }

            if (_item == null)
                return;

            // Hiding an open row editor before the drag fires EditRowPopup_IsVisibleChanged, which
            // commits its quantity and recomputes the totals.
            if (editRowPopup.Visibility == Visibility.Visible)
                editRowPopup.Visibility = Visibility.Hidden;

            resortRowItemName.Text = _item.Name;
            resortRowQuantity.Text = _item.Quantity.ToString();
            resortRowPrice.Text = _item.RetailPrice.ToString("C");
            resortRowDiscount.Text = _item.Discount.ToString("C");
            resortPowSubtotal.Text = _item.Subtotal.ToString("C");

            // Lays the floating row over the row it stands for: index 1 gives a top margin of 42 +
            // 34 = 76.
            var newMargin = 42 + (_selectedIndex * 34);
            resortRowPopup.Margin = new Thickness(10, newMargin, 0, 0);

            // With the pointer at 100 and the margin at 76, the offset is 24.
            _offsetY = position.Y - newMargin;
            resortRowPopup.Visibility = Visibility.Visible;

            // The row leaves the collection for the whole drag; the floating row holds the mouse
            // capture, so its button-up handler puts it back wherever the button is released.
            _vm.Items.Remove(_item);
            _dragAction = true;
            resortRowPopup.CaptureMouse();
        }

        private void BtnSort_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_dragAction)
            {
                if (_item == null)
                {
                    return;
                }
                resortRowPopup.Visibility = Visibility.Hidden;
                int i;
                var position = Mouse.GetPosition(mainDataGrid);
                // Rounds to the nearest gap between rows: more than half a row (17) into a row
                // puts the line after that row. With Y at 130, 96 / 34 is 2 with 28 left over, so
                // i is 3.
                if ((position.Y - 42 + 8) % 34 > 17)
                {
                    i = (int)((position.Y - 42 + 8) / 34) + 1;
                }
                else
                {
                    i = (int)((position.Y - 42 + 8) / 34);
                }
                // A negative remainder is never above 17, and the cast truncates toward zero, so a
                // release just above the first row already gives 0; this clamp covers positions
                // farther up. The next clamp makes a release below the last row append the line.
                if (i < 0)
                {
                    i = 0;
                }
                if (i > _vm.Items.Count)
                {
                    i = _vm.Items.Count;
                }
                _vm.Items.Insert(i, _item);
                _dragAction = false;
                resortRowPopup.ReleaseMouseCapture();
            }
        }

        private void BtnSort_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves the floating row only while the button is down, keeping its top _offsetY above
            // the pointer.
            if(Mouse.LeftButton == MouseButtonState.Pressed)
            {
                var position = Mouse.GetPosition(mainDataGrid);
                resortRowPopup.Margin = new Thickness(8, position.Y - _offsetY, 0, 0);
            }
        }




        private void Page_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any press outside the open row editor clears the view model's IsEdit flag; the
            // preview stage sees the press before the clicked control handles it.
            if (editRowPopup.Visibility == Visibility.Visible && !editRowPopup.IsMouseOver)
                _vm.IsEdit = false;
        }

        private void EditRowPopup_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The event fires on both showing and hiding; only hiding copies the editor's number
            // into the selected line's quantity and recomputes the totals.
            if (editRowPopup.Visibility != Visibility.Visible)
            {
                _vm.SelectedItem.Quantity = (double)editRowQuantityTextBox.Number;
                _vm.ResetOrderTotal();
            }
        }

        private void AddCustomer_Click(object sender, RoutedEventArgs e)
        {
            // Opens the contact form in customer mode so a customer can be added.
            App.LoadPage(new ContactsCreate(0, ContactsType.Customer), Languages.Language.Contacts);
        }


        /// <summary>
        /// Scrolls the outer viewer instead of the grid: one wheel notch up gives a Delta of 120
        /// and moves the offset up by 120.
        /// </summary>
        private void MainDataGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e) => mainScrollViewer.ScrollToVerticalOffset(mainScrollViewer.VerticalOffset + -e.Delta);

    }
}

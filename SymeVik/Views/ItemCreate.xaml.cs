/*
 * Creates an item, or edits or duplicates an existing one: a positive id loads that item into the
 * DataContext view model, and the duplicate flag is passed along with it. The barcode box can be
 * cleared with its inline button and is checked against existing codes when it loses focus. The
 * capture button opens a webcam window and gives the captured file path to the view model.
 */
using System.Windows;
using System.Windows.Controls;
using LiteDB;
using SymeVik.Helper;
using SymeVik.Model;
using SymeVik.ViewModels;
using SymeVik.Languages;
using System.Windows.Input;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for ItemCreate.xaml
    /// </summary>
    public partial class ItemCreate : Page
    {
        private readonly ItemCreateViewModel _vm;
        public ItemCreate(int id = 0, bool duplicate = false)
        {
            InitializeComponent();

            _vm = DataContext as ItemCreateViewModel;

            if (id > 0)
            {
                _vm.LoadItem(id, duplicate);
            }
        }

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void BarcodeTextBox_BehindTextClick(object sender, RoutedEventArgs e)
        {
            barcodeTextBox.Text = "";
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void List_Click(object sender, RoutedEventArgs e)
        {
            App.LoadPage(null, "Menu");
        }

        private void barcodeTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Runs the code check every time the barcode box loses focus.
            _vm.CodehasExist();
        }

        private void btnCapture_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled while the webcam window is open, and App.DoEvents lets the
            // disabled state show before the modal window blocks.
            btnCapture.IsEnabled = false;
            App.DoEvents();

            var webcam = new WebcamWindow("Product");
            // The image is updated only when the window returns true with a non-blank path; the
            // button is re-enabled whether or not a photo was taken.
            if (webcam.ShowDialog() == true && !string.IsNullOrWhiteSpace(webcam.filePath))
            {
                _vm.UpdateImage(webcam.filePath);
            }

            btnCapture.IsEnabled = true;
        }
    }
}

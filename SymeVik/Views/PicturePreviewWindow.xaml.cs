using System.Windows;
using System.Windows.Media;

namespace SymeVik.Views
{
    /// <summary>
    /// Shows a picture at the size of the window, e.g. an expense attachment.
    /// </summary>
    public partial class PicturePreviewWindow : Window
    {
        public PicturePreviewWindow(ImageSource source)
        {
            InitializeComponent();
            previewImage.Source = source;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

/*
 * Shows the live feed of the first video input device and, on the button click, saves the current
 * frame as a JPEG in a caller-given folder under the app-data path. The saved path goes to
 * filePath and DialogResult becomes true; with no device an error message is shown and the window
 * closes.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using SymeVik.Languages;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for WebcamWindow.xaml
    /// </summary>
    public partial class WebcamWindow : Window
    {
        readonly string secondDirectory;
        public string filePath;

        public WebcamWindow(string secondDirectory)
        {
            InitializeComponent();
            this.secondDirectory = secondDirectory;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (WPFMediaKit.DirectShow.Controls.MultimediaUtil.VideoInputDevices.Any())
            {
                var device = WPFMediaKit.DirectShow.Controls.MultimediaUtil.VideoInputDevices.FirstOrDefault();
                webcamControl.VideoCaptureDevice = device;
                webcamControl.VideoCaptureSource = device.Name;
                webcamControl.Play();
            }
            else
            {
                MessageWindow message = new MessageWindow(Languages.Language.NoWebcamDevice, Languages.Language.Error, Languages.Language.OK, null, MessageWindow.MessageIcon.Error);
                message.ShowDialog();
                Close();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Renders the control at its laid-out size and 96 DPI, so pixel size equals its size
            // in device-independent units, e.g. 640.7 by 480 gives a 640 by 480 image, since the
            // casts drop fractions.
            var renderTargetBitmap = new RenderTargetBitmap(
                (int)webcamControl.ActualWidth,
                (int)webcamControl.ActualHeight,
                96d,
                96d,
                System.Windows.Media.PixelFormats.Default);
            renderTargetBitmap.Render(webcamControl);

            var jpegEncoder = new JpegBitmapEncoder();
            jpegEncoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));

            // A new GUID names each capture, so repeated captures never share a file; the target
            // folder must already exist, as FileStream does not create folders.
            filePath = Path.Combine(App._appDataPath, secondDirectory, Guid.NewGuid().ToString() + ".jpg");

            using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite))
            {
                jpegEncoder.Save(fs);
            }

            this.DialogResult = true;
            Close();
        }
    }
}

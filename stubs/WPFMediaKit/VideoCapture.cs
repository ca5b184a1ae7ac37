// Stand-in for the WPFMediaKit package, which no registry serves: the camera list and the
// capture element that Views/WebcamWindow.xaml(.cs) use. Camera capture needs a device driver
// interface this stand-in does not reach, so it lists no video input device, and WebcamWindow
// then tells the user that there is no webcam.
using System;
using System.Windows;
using System.Windows.Media;

namespace WPFMediaKit.DirectShow.Controls
{
    /// <summary>A video input device.</summary>
    public class DsDevice
    {
        internal DsDevice(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public static class MultimediaUtil
    {
        /// <summary>The video input devices found: none in this stand-in.</summary>
        public static DsDevice[] VideoInputDevices
        {
            get { return new DsDevice[0]; }
        }
    }

    /// <summary>
    /// The element that would show the video of VideoCaptureDevice, scaled by Stretch.
    /// </summary>
    public class VideoCaptureElement : FrameworkElement
    {
        public Stretch Stretch { get; set; }

        public DsDevice VideoCaptureDevice { get; set; }

        public string VideoCaptureSource { get; set; }

        /// <summary>
        /// Starts the video of VideoCaptureDevice. This stand-in captures no video and lists no
        /// device to play, so it reports that.
        /// </summary>
        public void Play()
        {
            throw new InvalidOperationException("No video input device is available to play.");
        }
    }
}

/*
 * Decodes an image held as a byte array into a BitmapImage for one-way WPF bindings, reading the
 * bytes fully while a memory stream over them is open.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace SymeVik.Converter
{
    /// <summary>
    ///     字节数组转换BitmapImage
    /// </summary>
    public class ByteArrayToBitmapImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var bytes = value as byte[];
            // Null or non-byte-array input yields null, which shows no image.
            if (bytes == null) return null;
            var image = new BitmapImage();
            using (var ms = new MemoryStream(bytes))
            {
                image.BeginInit();
                // Keeps the pixel format stored in the image data instead of letting WPF convert
                // it.
                image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                // OnLoad decodes the whole image during EndInit, so the image stays usable after
                // the using block disposes the stream.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = ms;
                image.EndInit();
            }

            return image;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only. A two-way binding through this converter throws.
            throw new NotImplementedException();
        }
    }
}

/*
 * Turns a bound Base64 string into a WPF image source, and works in one direction only, since
 * ConvertBack throws. Decoded bytes go to ByteToImage, which reads them through a memory stream
 * into a BitmapImage.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SymeVik.Converter
{
    public class Base64ToBitmapImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var base64 = value as string;
            // Null, non-string or empty input yields a 2×2 fully transparent bitmap: one bit per
            // pixel indexes a one-entry transparent palette, with a stride of one byte per row.
            if (string.IsNullOrEmpty(base64))
                return BitmapSource.Create(2, 2, 96, 96, PixelFormats.Indexed1,
                    new BitmapPalette(new[] {Colors.Transparent}), new byte[] {0, 0, 0, 0}, 1);
            try
            {
                return ByteToImage(System.Convert.FromBase64String(base64));
            }
            catch
            {
                // Invalid Base64 or bytes that cannot be decoded as an image give null instead of
                // an exception.
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private static ImageSource ByteToImage(byte[] imageData)
        {
            var biImg = new BitmapImage();
            var ms = new MemoryStream(imageData);
            biImg.BeginInit();
            biImg.StreamSource = ms;
            biImg.EndInit();

            return biImg;
        }
    }
}

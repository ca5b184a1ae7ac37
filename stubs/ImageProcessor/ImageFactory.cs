// Stand-in for the ImageProcessor package, which no registry serves: loads a picture, turns it
// upright, resizes, fills the background and saves it, on System.Drawing (GDI+), with the calls
// that Helper/ImageHelper.cs (ResizeImage, ResizeLogo) makes. Each step works on the picture left
// by the one before, in the order called.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using ImageProcessor.Imaging;
using ImageProcessor.Imaging.Formats;

namespace ImageProcessor
{
    public class ImageFactory : IDisposable
    {
        private const int ExifOrientation = 0x0112;

        private readonly bool _preserveExifData;
        private Bitmap _image;
        private PropertyItem[] _exif = new PropertyItem[0];
        private ImageFormat _loadedFormat;
        private ISupportedImageFormat _format;

        /// <summary>With preserveExifData false the saved picture carries no EXIF data.</summary>
        public ImageFactory(bool preserveExifData)
        {
            _preserveExifData = preserveExifData;
        }

        /// <summary>The picture is copied and the file let go at once; Save without Format keeps its format.</summary>
        public ImageFactory Load(string imagePath)
        {
            using (Image source = Image.FromFile(imagePath))
            {
                _loadedFormat = new ImageFormat(source.RawFormat.Guid);
                _exif = source.PropertyItems;
                Replace(Draw(source, source.Width, source.Height, 0, 0, source.Width, source.Height, null));
            }
            return this;
        }

        /// <summary>Turns and flips the picture as its EXIF orientation tag says, and marks it upright.</summary>
        public ImageFactory AutoRotate()
        {
            PropertyItem orientation = _exif.FirstOrDefault(p => p.Id == ExifOrientation);
            if (orientation == null || orientation.Value == null || orientation.Value.Length < 2)
            {
                return this;
            }
            // EXIF SHORT values come in little-endian order.
            int value = orientation.Value[0] | orientation.Value[1] << 8;
            RotateFlipType turn;
            switch (value)
            {
                case 2: turn = RotateFlipType.RotateNoneFlipX; break;
                case 3: turn = RotateFlipType.Rotate180FlipNone; break;
                case 4: turn = RotateFlipType.RotateNoneFlipY; break;
                case 5: turn = RotateFlipType.Rotate90FlipX; break;
                case 6: turn = RotateFlipType.Rotate90FlipNone; break;
                case 7: turn = RotateFlipType.Rotate270FlipX; break;
                case 8: turn = RotateFlipType.Rotate270FlipNone; break;
                default: return this;
            }
            _image.RotateFlip(turn);
            orientation.Value = new byte[] { 1, 0 };
            return this;
        }

        public ImageFactory Resize(ResizeLayer resizeLayer)
        {
            int targetWidth = resizeLayer.Size.Width;
            int targetHeight = resizeLayer.Size.Height;
            if (targetWidth <= 0 || targetHeight <= 0)
            {
                throw new ArgumentException("The size to resize to must be positive.", nameof(resizeLayer));
            }
            int width = _image.Width, height = _image.Height;
            double ratioX = (double)targetWidth / width;
            double ratioY = (double)targetHeight / height;
            double ratio = resizeLayer.ResizeMode == ResizeMode.Crop ? Math.Max(ratioX, ratioY) : Math.Min(ratioX, ratioY);
            if (resizeLayer.ResizeMode == ResizeMode.Min && ratio > 1)
            {
                ratio = 1;
            }
            int newWidth = Math.Max(1, (int)Math.Round(width * ratio));
            int newHeight = Math.Max(1, (int)Math.Round(height * ratio));
            if (resizeLayer.ResizeMode == ResizeMode.Crop)
            {
                // The scaled picture is laid so that its middle meets the middle of the target.
                int x = (targetWidth - newWidth) / 2;
                int y = (targetHeight - newHeight) / 2;
                Replace(Draw(_image, targetWidth, targetHeight, x, y, newWidth, newHeight, null));
            }
            else
            {
                Replace(Draw(_image, newWidth, newHeight, 0, 0, newWidth, newHeight, null));
            }
            return this;
        }

        /// <summary>Lays the picture on the colour, so transparent parts take it; the result has no alpha.</summary>
        public ImageFactory BackgroundColor(Color color)
        {
            Replace(Draw(_image, _image.Width, _image.Height, 0, 0, _image.Width, _image.Height, color));
            return this;
        }

        public ImageFactory Format(ISupportedImageFormat format)
        {
            _format = format;
            return this;
        }

        public ImageFactory Save(Stream stream)
        {
            if (_preserveExifData)
            {
                foreach (PropertyItem item in _exif)
                {
                    try
                    {
                        _image.SetPropertyItem(item);
                    }
                    catch (NotSupportedException)
                    {
                        // A tag the GDI+ build cannot store is left out; the others are kept.
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            }
            ImageFormat format = _format != null ? _format.ImageFormat : _loadedFormat;
            ImageCodecInfo codec = ImageCodecInfo.GetImageEncoders().FirstOrDefault(c => c.FormatID == format.Guid);
            if (codec == null)
            {
                // A picture loaded from a format GDI+ cannot write (such as an icon) is saved as PNG.
                codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Png.Guid);
            }
            if (codec.FormatID != ImageFormat.Jpeg.Guid)
            {
                _image.Save(stream, codec, null);
                return this;
            }
            using (EncoderParameters parameters = new EncoderParameters(1))
            {
                // A JPEG loaded and saved without Format keeps a quality of 90.
                long quality = Math.Max(1, Math.Min(100, _format != null ? _format.Quality : 90));
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, quality);
                _image.Save(stream, codec, parameters);
            }
            return this;
        }

        public void Dispose()
        {
            if (_image != null)
            {
                _image.Dispose();
                _image = null;
            }
        }

        private void Replace(Bitmap image)
        {
            if (_image != null)
            {
                _image.Dispose();
            }
            _image = image;
        }

        /// <summary>A new canvas of canvasWidth x canvasHeight with the source drawn at (x, y) in width x height.</summary>
        private static Bitmap Draw(Image source, int canvasWidth, int canvasHeight, int x, int y, int width, int height, Color? background)
        {
            Bitmap canvas = new Bitmap(canvasWidth, canvasHeight, background.HasValue ? PixelFormat.Format24bppRgb : PixelFormat.Format32bppArgb);
            try
            {
                canvas.SetResolution(96, 96);
                using (Graphics g = Graphics.FromImage(canvas))
                using (ImageAttributes attributes = new ImageAttributes())
                {
                    g.Clear(background ?? Color.Transparent);
                    g.CompositingQuality = CompositingQuality.HighQuality;
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    // Repeating the edge pixels outward stops a faint border from the interpolation.
                    attributes.SetWrapMode(WrapMode.TileFlipXY);
                    g.DrawImage(source, new Rectangle(x, y, width, height), 0, 0, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
                }
                return canvas;
            }
            catch
            {
                canvas.Dispose();
                throw;
            }
        }
    }
}

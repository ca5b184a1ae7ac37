// Stand-in for the ImageProcessor package, which no registry serves: the output formats that
// Helper/ImageHelper.cs picks with ImageFactory.Format.
using System.Drawing.Imaging;

namespace ImageProcessor.Imaging.Formats
{
    public interface ISupportedImageFormat
    {
        /// <summary>1-100; JPEG compresses by it, PNG is lossless and keeps every pixel.</summary>
        int Quality { get; set; }

        ImageFormat ImageFormat { get; }
    }

    public class PngFormat : ISupportedImageFormat
    {
        public int Quality { get; set; } = 90;

        public ImageFormat ImageFormat => ImageFormat.Png;
    }

    public class JpegFormat : ISupportedImageFormat
    {
        public int Quality { get; set; } = 90;

        public ImageFormat ImageFormat => ImageFormat.Jpeg;
    }
}

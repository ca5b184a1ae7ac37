// Stand-in for the ImageProcessor package, which no registry serves: the resize settings that
// Helper/ImageHelper.cs passes to ImageFactory.Resize.
using System.Drawing;

namespace ImageProcessor.Imaging
{
    /// <summary>
    /// Each keeps the proportions of the picture. Max scales it, up or down, until it fits inside
    /// the size; Min does the same but never enlarges it, so the result is the smaller of the
    /// picture and the fitted size; Crop scales it until it covers the size and then cuts its middle
    /// to exactly the size.
    /// </summary>
    public enum ResizeMode
    {
        Min,
        Max,
        Crop
    }

    public class ResizeLayer
    {
        public ResizeLayer(Size size, ResizeMode resizeMode)
        {
            Size = size;
            ResizeMode = resizeMode;
        }

        public Size Size { get; set; }

        public ResizeMode ResizeMode { get; set; }
    }
}

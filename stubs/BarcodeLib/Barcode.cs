// Stand-in for the BarcodeLib package, which no registry serves: draws a linear barcode into a
// System.Drawing picture, with the settings that ViewModels/BarcodeMakerViewModel.cs and
// Helper/ImageHelper.cs (GetBarcode) give it. ZXing.Net works out the bars; the layout (bar width,
// aspect ratio, alignment, label, rotate-flip) is drawn here with GDI+.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using ZXing;
using ZXing.Common;

namespace BarcodeLib
{
    public class Barcode
    {
        /// <summary>Where the bars sit when the picture is wider than them.</summary>
        public AlignmentPositions Alignment { get; set; }

        /// <summary>Pixels per narrowest bar; null fits the bars into the width given to Encode.</summary>
        public int? BarWidth { get; set; }

        /// <summary>Width divided by height of the picture; null keeps the height given to Encode.</summary>
        public double? AspectRatio { get; set; }

        public bool IncludeLabel { get; set; }

        public RotateFlipType RotateFlipType { get; set; }

        /// <summary>Text of the label; when empty the encoded data is shown.</summary>
        public string AlternateLabel { get; set; }

        public LabelPositions LabelPosition { get; set; }

        public Image Encode(TYPE type, string data, Color foreColor, Color backColor, int width, int height)
        {
            if (type == TYPE.UNSPECIFIED)
            {
                throw new ArgumentException("No barcode type is chosen.", nameof(type));
            }
            if (string.IsNullOrEmpty(data))
            {
                throw new ArgumentException("There is no data to encode.", nameof(data));
            }
            bool[] modules = Modules(type, data);

            int moduleWidth;
            int imageWidth;
            if (BarWidth.HasValue && BarWidth.Value > 0)
            {
                moduleWidth = BarWidth.Value;
                imageWidth = Math.Max(width, modules.Length * moduleWidth);
            }
            else
            {
                imageWidth = width;
                moduleWidth = width / modules.Length;
                if (moduleWidth < 1)
                {
                    throw new ArgumentException("The width of " + width + " pixels is too small for " + modules.Length + " bars.", nameof(width));
                }
            }
            int imageHeight = AspectRatio.HasValue && AspectRatio.Value > 0
                ? (int)Math.Round(imageWidth / AspectRatio.Value)
                : height;
            if (imageHeight < 1)
            {
                throw new ArgumentException("The height must be at least one pixel.", nameof(height));
            }

            Bitmap bitmap = new Bitmap(imageWidth, imageHeight, PixelFormat.Format32bppArgb);
            try
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                using (Brush fore = new SolidBrush(foreColor))
                {
                    g.Clear(backColor);

                    int barsTop = 0;
                    int barsHeight = imageHeight;
                    if (IncludeLabel)
                    {
                        string label = string.IsNullOrEmpty(AlternateLabel) ? data : AlternateLabel;
                        g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                        // The label font is worked out here from the picture's size, as a
                        // sans-serif face made smaller until the label fits; this stub has no
                        // LabelFont property, unlike BarcodeLib, which lets the caller set the
                        // label font through one.
                        using (Font font = LabelFont(g, label, imageWidth, imageHeight))
                        {
                            int labelHeight = (int)Math.Ceiling(font.GetHeight(g));
                            bool top = LabelPosition == LabelPositions.TOPCENTER || LabelPosition == LabelPositions.TOPLEFT || LabelPosition == LabelPositions.TOPRIGHT;
                            barsHeight = Math.Max(1, imageHeight - labelHeight);
                            barsTop = top ? imageHeight - barsHeight : 0;
                            StringFormat format = new StringFormat(StringFormatFlags.NoWrap);
                            format.Alignment = LabelPosition == LabelPositions.TOPLEFT || LabelPosition == LabelPositions.BOTTOMLEFT ? StringAlignment.Near
                                : LabelPosition == LabelPositions.TOPRIGHT || LabelPosition == LabelPositions.BOTTOMRIGHT ? StringAlignment.Far
                                : StringAlignment.Center;
                            format.LineAlignment = StringAlignment.Center;
                            RectangleF area = new RectangleF(0, top ? 0 : barsHeight, imageWidth, labelHeight);
                            g.DrawString(label, font, fore, area, format);
                        }
                    }

                    int barsWidth = modules.Length * moduleWidth;
                    int left = Alignment == AlignmentPositions.LEFT ? 0
                        : Alignment == AlignmentPositions.RIGHT ? imageWidth - barsWidth
                        : (imageWidth - barsWidth) / 2;
                    for (int i = 0; i < modules.Length; i++)
                    {
                        if (modules[i])
                        {
                            g.FillRectangle(fore, left + i * moduleWidth, barsTop, moduleWidth, barsHeight);
                        }
                    }
                }
                bitmap.RotateFlip(RotateFlipType);
                return bitmap;
            }
            catch
            {
                bitmap.Dispose();
                throw;
            }
        }

        /// <summary>The bars and spaces, one entry per module, without quiet zones.</summary>
        private static bool[] Modules(TYPE type, string data)
        {
            BarcodeFormat format;
            switch (type)
            {
                case TYPE.UPCA: format = BarcodeFormat.UPC_A; break;
                case TYPE.UPCE: format = BarcodeFormat.UPC_E; break;
                case TYPE.EAN13: format = BarcodeFormat.EAN_13; break;
                case TYPE.EAN8: format = BarcodeFormat.EAN_8; break;
                case TYPE.CODE39: format = BarcodeFormat.CODE_39; break;
                case TYPE.CODE93: format = BarcodeFormat.CODE_93; break;
                case TYPE.CODE128: format = BarcodeFormat.CODE_128; break;
                case TYPE.CODABAR: format = BarcodeFormat.CODABAR; break;
                case TYPE.ITF: format = BarcodeFormat.ITF; break;
                default: throw new ArgumentException("Unknown barcode type " + type + ".", nameof(type));
            }
            Dictionary<EncodeHintType, object> hints = new Dictionary<EncodeHintType, object>
            {
                { EncodeHintType.MARGIN, 0 }
            };
            BitMatrix matrix = new MultiFormatWriter().encode(data, format, 0, 1, hints);
            bool[] modules = new bool[matrix.Width];
            for (int x = 0; x < matrix.Width; x++)
            {
                modules[x] = matrix[x, 0];
            }
            return modules;
        }

        /// <summary>A sans-serif font about a sixth of the height, made smaller until the label fits the width.</summary>
        private static Font LabelFont(Graphics g, string label, int imageWidth, int imageHeight)
        {
            float size = Math.Max(6f, Math.Min(24f, imageHeight / 6f));
            while (true)
            {
                Font font = new Font(FontFamily.GenericSansSerif, size, FontStyle.Regular, GraphicsUnit.Pixel);
                if (size <= 6f || g.MeasureString(label, font).Width <= imageWidth)
                {
                    return font;
                }
                font.Dispose();
                size -= 1f;
            }
        }
    }
}

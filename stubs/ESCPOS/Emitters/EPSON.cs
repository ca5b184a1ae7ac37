// Stand-in for the ESCPOS receipt-printing package, which no registry serves: the Epson ESC/POS
// command emitter, with only the commands that Helper/TerminalPrinting.cs and TerminalData
// (Helper/LogHelper.cs) call. Text is sent as UTF-8.
using System;
using System.Collections.Generic;
using System.Text;
using StbImageSharp;

namespace ESCPOS.Emitters
{
    public class EPSON : ICommandEmitter
    {
        private const byte ESC = 0x1B;
        private const byte GS = 0x1D;
        private const byte LF = 0x0A;

        /// <summary>ESC @: clears the print buffer and resets the modes.</summary>
        public byte[] Initialize()
        {
            return new byte[] { ESC, 0x40 };
        }

        /// <summary>ESC = 1: selects the printer as the device that takes the data.</summary>
        public byte[] Enable()
        {
            return new byte[] { ESC, 0x3D, 0x01 };
        }

        /// <summary>GS a 15: the printer reports drawer, on-line, error and paper status by itself.</summary>
        public byte[] EnableAutomaticStatusBack()
        {
            return new byte[] { GS, 0x61, 0x0F };
        }

        /// <summary>ESC a 0.</summary>
        public byte[] LeftAlign()
        {
            return new byte[] { ESC, 0x61, 0x00 };
        }

        /// <summary>ESC a 1.</summary>
        public byte[] CenterAlign()
        {
            return new byte[] { ESC, 0x61, 0x01 };
        }

        /// <summary>ESC ! n: font, emphasis and underline at once; None returns to the plain font A.</summary>
        public byte[] SetStyles(PrintStyle style)
        {
            return new byte[] { ESC, 0x21, (byte)style };
        }

        public byte[] Print(string text)
        {
            return Encoding.UTF8.GetBytes(text ?? "");
        }

        public byte[] PrintLine()
        {
            return new byte[] { LF };
        }

        public byte[] PrintLine(string text)
        {
            byte[] t = Print(text);
            byte[] b = new byte[t.Length + 1];
            Buffer.BlockCopy(t, 0, b, 0, t.Length);
            b[t.Length] = LF;
            return b;
        }

        /// <summary>ESC d n: prints the buffer and feeds n lines.</summary>
        public byte[] FeedLines(int lines)
        {
            return new byte[] { ESC, 0x64, (byte)lines };
        }

        /// <summary>GS V 0.</summary>
        public byte[] FullCut()
        {
            return new byte[] { GS, 0x56, 0x00 };
        }

        /// <summary>GS V 65 n: feeds to the cutting position plus n lines, then cuts.</summary>
        public byte[] FullCutAfterFeed(int lines)
        {
            return new byte[] { GS, 0x56, 0x41, (byte)lines };
        }

        /// <summary>ESC p 0 25 250: a pulse on drawer pin 2, 50 ms on and 500 ms off.</summary>
        public byte[] OpenDrawer()
        {
            return new byte[] { ESC, 0x70, 0x00, 0x19, 0xFA };
        }

        /// <summary>GS h n.</summary>
        public byte[] SetBarcodeHeightInDots(int dots)
        {
            return new byte[] { GS, 0x68, (byte)dots };
        }

        /// <summary>GS H n.</summary>
        public byte[] SetBarLabelPosition(BarLabelPrintPosition position)
        {
            return new byte[] { GS, 0x48, (byte)position };
        }

        /// <summary>GS k m n d1...dn; no data gives no bytes.</summary>
        public byte[] PrintBarcode(BarcodeType type, string data)
        {
            byte[] d = Encoding.ASCII.GetBytes(data ?? "");
            if (d.Length == 0)
            {
                return new byte[0];
            }
            if (d.Length > 255)
            {
                throw new ArgumentException("Barcode data is longer than 255 characters.", nameof(data));
            }
            byte[] b = new byte[4 + d.Length];
            b[0] = GS;
            b[1] = 0x6B;
            b[2] = (byte)type;
            b[3] = (byte)d.Length;
            Buffer.BlockCopy(d, 0, b, 4, d.Length);
            return b;
        }

        /// <summary>
        /// GS v 0 0 xL xH yL yH d1...dk: the picture (PNG, BMP or any other format the decoder
        /// reads) as a one-bit raster at one dot per pixel. Transparent parts count as white, and a
        /// pixel darker than mid-grey prints black. An empty array gives no bytes.
        /// </summary>
        public byte[] PrintImage(byte[] image)
        {
            if (image == null || image.Length == 0)
            {
                return new byte[0];
            }
            ImageResult img = ImageResult.FromMemory(image, ColorComponents.RedGreenBlueAlpha);
            int width = img.Width, height = img.Height;
            int rowBytes = (width + 7) / 8;
            if (rowBytes > 0xFFFF || height > 0xFFFF)
            {
                throw new ArgumentException("The picture is too large for a raster command.", nameof(image));
            }
            List<byte> b = new List<byte>(8 + rowBytes * height)
            {
                GS, 0x76, 0x30, 0x00,
                (byte)(rowBytes & 0xFF), (byte)(rowBytes >> 8),
                (byte)(height & 0xFF), (byte)(height >> 8)
            };
            byte[] p = img.Data;
            for (int y = 0; y < height; y++)
            {
                for (int xb = 0; xb < rowBytes; xb++)
                {
                    byte bits = 0;
                    for (int bit = 0; bit < 8; bit++)
                    {
                        int x = xb * 8 + bit;
                        if (x >= width)
                        {
                            break;
                        }
                        int i = (y * width + x) * 4;
                        int a = p[i + 3];
                        // Luminance over a white background.
                        int lum = (p[i] * 299 + p[i + 1] * 587 + p[i + 2] * 114) / 1000;
                        lum = (lum * a + 255 * (255 - a)) / 255;
                        if (lum < 128)
                        {
                            bits |= (byte)(0x80 >> bit);
                        }
                    }
                    b.Add(bits);
                }
            }
            return b.ToArray();
        }
    }
}

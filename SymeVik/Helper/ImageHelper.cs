/*
 * Prepares images for the app: ResizeImage writes a downscaled, optionally centre-cropped copy
 * under a new GUID name, ResizeLogo returns a square logo as Base64 text, and GetBarcode renders a
 * barcode into a WPF BitmapImage. CreateItemPicture builds a placeholder picture from a name's
 * initials, taking a background from ColorsCode and drawing it through GenerateAvtarImage. The
 * methods share no state, and the ImageProcessor and barcode paths rethrow any failure as a plain
 * Exception carrying the original message.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using BarcodeLib;
using ImageProcessor;
using ImageProcessor.Imaging;
using ImageProcessor.Imaging.Formats;
using SymeVik.Model;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace SymeVik.Helper
{
    public static class ImageHelper
    {
        /// <summary>
        /// Used for upload image from sales dashboard.
        /// </summary>
        /// <param name="inputName">Full path of the image to resize.</param>
        /// <param name="outPath">Folder to save the small image into.</param>
        /// <param name="newWidth">Desired width after resize.</param>
        /// <param name="newHeight">Desired height after resize. Roportinally applied.</param>
        /// <param name="ext">Output extention of the resize image. .bmp, .jpg, .png</param>
        /// <param name="crop">If true then crop image in center of the image.</param>
        /// <param name="folder">False keeps the whole picture uncropped whatever crop says (ItemCreate: the full-size picture false, its square thumbnail true).</param>
        /// <returns></returns>
        internal static string ResizeImage(string inputName, string outPath, int newWidth=1024, int newHeight = 768, string ext = ".jpg", bool crop = true, bool folder = true)
        {
            // Caps the target box at 1024x768 whatever the caller asks, so a request of 2000x500
            // becomes 1024x500.
            newWidth = Math.Min(newWidth, 1024);
            newHeight = Math.Min(newHeight, 768);
            var originalImage = "";
            try
            {
                if (!File.Exists(inputName))
                {
                    throw new Exception("File does not exist.");
                }
                if (!Directory.Exists(outPath)) Directory.CreateDirectory(outPath);
                // A fresh GUID in "N" form (32 hex digits, no dashes) names each output, so
                // repeated uploads do not overwrite one another and FileMode.CreateNew does not
                // meet an existing file.
                var newFileName = Guid.NewGuid().ToString("N") + ext;
                var ouPutName = Path.Combine(outPath, newFileName);
                using (var writer = new FileStream(ouPutName, FileMode.CreateNew, FileAccess.ReadWrite))
                {
                    using (var factory = new ImageFactory(preserveExifData: false))
                    {
                        factory.Load(inputName);

                        // Runs before the resizes so any rotation happens before the size is
                        // fitted to the box.
                        factory.AutoRotate();
                        // After the clamp, a width of zero or less skips both resizes and the
                        // image is saved at its loaded size.
                        if (newWidth > 0)
                        {
                            var imageSize = new Size(newWidth,newHeight);
                            // The first pass keeps the aspect ratio against the target box. The
                            // second pass, taken only when crop and folder are both true, trims
                            // the result to exactly the box around its centre.
                            var layerProportional = new ResizeLayer(imageSize, ResizeMode.Min);
                            factory.Resize(layerProportional);
                            if (crop && folder)
                            {
                                // Resize again with those dimensions.
                                layerProportional = new ResizeLayer(imageSize, ResizeMode.Crop);
                                factory.Resize(layerProportional);
                            }
                        }

                        // The extension is compared exactly, so only ".png" and ".bmp" take their
                        // own branches. Any other value, ".PNG" included, is saved as JPEG at
                        // quality 80 on a white background.
                        if (ext == ".png")
                        {
                            factory.Format(new PngFormat { Quality = 80 })
                                .Save(writer);
                        }
                        else if (ext == ".bmp")
                        {
                            factory.BackgroundColor(Color.White).Save(writer);
                        }
                        else
                        {
                            factory.BackgroundColor(Color.White)
                                .Format(new JpegFormat { Quality = 80 })
                                .Save(writer);
                        }
                       
                        
                        originalImage = ouPutName;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the missing-file case above, reaches the caller as a new
                // Exception holding only the original message.
                throw new Exception(ex.Message);
              
            }
            return originalImage;
        }

        /// <summary>
        /// Used for resize logo for receipt head.
        /// </summary>
        /// <param name="inputName">Full path of the image to resize.</param>
        /// <param name="appDataPath">Base appdata path.</param>
        /// <param name="folder">Folder to save it into.</param>
        /// <param name="ext">Output extention of the resize image. .bmp, .jpg, .png</param>
        /// <param name="width">Width wanted to resize.</param>
        /// <returns></returns>
        internal static string ResizeLogo(string inputName, string appDataPath, string folder, string ext = ".jpg",int width=256)
        {
            var base64 = "";
            try
            {
                if (!File.Exists(inputName))
                {
                    throw new Exception("File does not exist.");
                }
                string outPath = Path.Combine(appDataPath, folder);
                if (!Directory.Exists(outPath)) Directory.CreateDirectory(outPath);

                // The logo is encoded into memory rather than a file, and its bytes become the
                // Base64 string the method returns.
                using (var writer = new MemoryStream())
                {
                    using (var factory = new ImageFactory(preserveExifData: false))
                    {
                        factory.Load(inputName);
                        var size = new Size(width, width);
                        // Fits the picture inside a width-by-width square keeping its proportions,
                        // so with the default 256 a 1024x512 source becomes 256x128 before the
                        // Crop pass trims to the square.
                        var layer = new ResizeLayer(size, ResizeMode.Max);
                        factory.Resize(layer);
                        layer = new ResizeLayer(size, ResizeMode.Crop);
                        // Resize again with those dimensions.
                        factory.Resize(layer);
                        // Uses the same exact extension match as ResizeImage, but JPEG and PNG are
                        // written at quality 100.
                        if (ext == ".png")
                        {
                            factory.Format(new PngFormat { Quality = 100 })
                                .Save(writer);
                        }
                        else if (ext == ".bmp")
                        {
                            factory.BackgroundColor(Color.White).Save(writer);
                        }
                        else
                        {
                            factory.BackgroundColor(Color.White)
                                .Format(new JpegFormat { Quality = 100 })
                                .Save(writer);
                        }
                        // ToArray copies the whole stream regardless of its position, so no rewind
                        // is needed after Save.
                        base64 = Convert.ToBase64String(writer.ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);

            }
            return base64;
        }

        /// <summary>
        /// Used in item printing.
        /// </summary>
        /// <param name="BarcodePrinting"></param>
        /// <returns></returns>
        public static BitmapImage  GetBarcode(BarcodePrinting BarcodePrinting)
        {
            Barcode barcode = new Barcode();
            // A blank or whitespace code yields null instead of an image, so callers must handle a
            // missing barcode.
            if (string.IsNullOrWhiteSpace(BarcodePrinting.Code))
            {
                return null;
            }
            var image = new BitmapImage();
            // Configure display properties
            barcode.Alignment = BarcodePrinting.BarcodeAlign;
            // A positive BarcodeWidth fixes the bar width; otherwise BarWidth is left null for
            // BarcodeLib to decide.
            if (BarcodePrinting.BarcodeWidth > 0)
            {
                barcode.BarWidth = BarcodePrinting.BarcodeWidth;
            }
            else
            {
                barcode.BarWidth = null;
            }
            if (BarcodePrinting.BarcodeWidth > 0)
            {
                barcode.AspectRatio = BarcodePrinting.AspectRatio;
            }
            else
            {
                barcode.AspectRatio = null;
            }

            barcode.IncludeLabel = BarcodePrinting.IncludeLabel;
            barcode.RotateFlipType = BarcodePrinting.RotateFlip;

            // The text shown with the bars falls back to the encoded code itself when no LabelText
            // is given.
            if (!string.IsNullOrEmpty(BarcodePrinting.LabelText))
            {
                barcode.AlternateLabel = BarcodePrinting.LabelText;
            }
            else
            {
                barcode.AlternateLabel = BarcodePrinting.Code;
            }
            barcode.LabelPosition = BarcodePrinting.LabelLocation;
            Image img = null;
            try
            {
                // Colours arrive as HTML strings such as "#FFFFFF". An unparsable one throws here
                // and surfaces through the catch below.
                Color backColor = ColorTranslator.FromHtml(BarcodePrinting.BackColor);
                Color foreColor = ColorTranslator.FromHtml(BarcodePrinting.ForeColor);

                // Generate bar code
                img = barcode.Encode(
                BarcodePrinting.EncodeType, BarcodePrinting.Code, foreColor, backColor, BarcodePrinting.Width,  BarcodePrinting.Height);

                using (MemoryStream memory = new MemoryStream())
                {
                    // The barcode is round-tripped as BMP bytes so the GDI+ Image can be handed to
                    // WPF's BitmapImage, after rewinding the stream to its first byte.
                    img.Save(memory, ImageFormat.Bmp);
                    memory.Seek(0, SeekOrigin.Begin);
                    image.BeginInit();
                    // OnLoad makes EndInit decode the whole stream at once, which lets the
                    // MemoryStream be disposed at the end of the using block while the BitmapImage
                    // stays usable.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = memory;
                    image.EndInit();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                // The GDI+ image is disposed on both the success and the failure path.
                if (img != null)
                  img.Dispose();
            }
            return image;
        }

        /// <summary>
        /// Builds a new list of 19 HTML colour strings on each call; CreateItemPicture indexes into
        /// it for avatar backgrounds.
        /// </summary>
        public static List<string> ColorsCode()
        {
            return new List<string>() { "#EEAD0E",  "#8bbf61",
                "#DC143C", "#CD6889",
                 "#8B8386", "#800080",
                "#9932CC",  "#009ACD",
                "#00CED1", "#03A89E",
                 "#00C78C", "#00CD66",
                   "#66CD00", "#EEB422",
                "#FF8C00",  "#EE4000",
                 "#388E8E",
               "#8E8E38", "#7171C6", };
        } 
        /// <summary>
        /// Draws text centred on a fixed 200x200 bitmap filled with backColor and saves it to
        /// filename. Any exception is swallowed, so a failed draw or save leaves no file and raises
        /// no error.
        /// </summary>
        public static void GenerateAvtarImage(string filename, string text, Font font, Color textColor, Color backColor)
        {
            try
            {
                //first, create a dummy bitmap just to get a graphics object
                Image img = new Bitmap(1, 1);
                Graphics drawing = Graphics.FromImage(img);

                //measure the string
                drawing.MeasureString(text, font);

                //free up the dummy image and old graphics object
                img.Dispose();
                drawing.Dispose();

                //create a new image of the right size
                img = new Bitmap(200, 200);

                drawing = Graphics.FromImage(img);


                //paint the background
                drawing.Clear(backColor);

                //create a brush for the text
                Brush textBrush = new SolidBrush(textColor);
                StringFormat sf = new StringFormat();
                sf.LineAlignment = StringAlignment.Center;
                sf.Alignment = StringAlignment.Center;

                // The layout rectangle starts 10 pixels down, so the centred text sits slightly
                // below the bitmap's middle.
                drawing.DrawString(text, font, textBrush, new Rectangle(0, 10, 199, 199), sf);

                drawing.Save();

                textBrush.Dispose();
                drawing.Dispose();

                img.Save(filename);
            }
            catch
            {
            }
        }

        public static string CreateItemPicture(string outPath,  string name)
        {
            string originalImage = null;
            try
            {
                // Null or empty names, and names with no words after splitting on spaces, return
                // null without drawing.
                if (string.IsNullOrEmpty(name))
                {
                    return originalImage;
                }
                var words = name.Split(new char[] { ' ' },
                    StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) return originalImage;

                // Initials are the first letters of the first two words, or the first two letters
                // of a single word: "green tea" gives "GT", "Lemon" gives "LE" and "x" gives "X".
                var initials = "";
                if (words.Length > 1)
                {
                    initials = words[0].Substring(0, 1) + words[1].Substring(0, 1);
                }
                else
                {
                    initials = words[0].Length > 1 ? words[0].Substring(0, 2) : words[0].Substring(0, 1);
                }
                initials = initials.ToUpper();
                Random rand = new Random();
                var n = rand.Next(0, ColorsCode().Count - 1);
                var background = ColorTranslator.FromHtml(ColorsCode()[n]);
                // Bold 56-point sans-serif text in white fills the 200x200 avatar.
                Font font = new Font(FontFamily.GenericSansSerif, 56, FontStyle.Bold);
                var foreColor = ColorTranslator.FromHtml("#FFF");

                // The path is assigned before drawing, and GenerateAvtarImage swallows its own
                // errors, so this path is returned even when no file was written. outPath must
                // already exist for the save to succeed.
                originalImage = Path.Combine(outPath, Guid.NewGuid().ToString("N") + ".jpg");
                GenerateAvtarImage(originalImage, initials, font, foreColor, background);
                font.Dispose();
            }
            catch
            {
            }
            return originalImage;
        }
    }
}

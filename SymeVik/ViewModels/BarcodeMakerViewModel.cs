/*
 * Builds a barcode preview image from the settings held in a BarcodePrinting object, which the
 * view binds to. The constructor starts those settings with UPC-A encoding. PreviewCommand copies
 * the settings onto one shared BarcodeLib encoder, encodes the code text with the parsed colours
 * and size, and turns the GDI+ bitmap into a WPF BitmapImage. Since BarcodeImage is an
 * auto-property, the command raises the change notice itself once it finishes, so the view
 * re-reads the image.
 */
using BarcodeLib;
using SymeVik.Languages;
using SymeVik.Model;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Media.Imaging;

namespace SymeVik.ViewModels
{
    public class BarcodeMakerViewModel : BindableBase
    {
        /// <summary>
        /// Created on first read of PreviewCommand and reused after that, so the view always binds
        /// to one command instance.
        /// </summary>
        private DelegateCommand<object> _PreviewCommand;

        public BarcodePrinting BarcodePrinting
        {
            get;
            set;
        }

        public BitmapImage BarcodeImage
        {
            get;
            set;
        }

        /// <summary>
        /// A single encoder is shared by every preview, so each run must set every option again, or
        /// a value from the last run carries over.
        /// </summary>
        Barcode barcode = new Barcode();

        public BarcodeMakerViewModel()
        {
            BarcodePrinting = new BarcodePrinting()
            {
                EncodeType = TYPE.UPCA
            };
        }

        public DelegateCommand<object> PreviewCommand
        {
            get
            {
                // The parameter x is not used. Every input comes from BarcodePrinting.
                return _PreviewCommand ?? (_PreviewCommand = new DelegateCommand<object>(x =>
                {
                    // Blank or whitespace-only code text ends the command before anything runs,
                    // including the change notice at the end, so the last image stays on screen.
                    if (string.IsNullOrWhiteSpace(BarcodePrinting.Code))
                    {
                        return;
                    }

                    barcode.Alignment = BarcodePrinting.BarcodeAlign;

                    try
                    {
                        // With UNSPECIFIED nothing is encoded, but the change notice below is
                        // still raised and the old image stays.
                        if (BarcodePrinting.EncodeType != TYPE.UNSPECIFIED)
                        {
                            try
                            {
                                // A width of zero or less sets null, which leaves the bar width to
                                // the library's own sizing.
                                if (BarcodePrinting.BarcodeWidth > 0)
                                {
                                    barcode.BarWidth = BarcodePrinting.BarcodeWidth;
                                }
                                else
                                {
                                    barcode.BarWidth = null;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Wraps the failure with a localized prefix. The outer catch shows
                                // it as a toast, and the encode step is skipped.
                                throw new Exception(Language.UnableToParseBarcodeWidth + " : " + ex.Message, ex);
                            }

                            try
                            {
                                if (BarcodePrinting.BarcodeWidth > 0)
                                {
                                    barcode.AspectRatio = BarcodePrinting.AspectRatio;
                                }
                                else
                                {
                                    barcode.AspectRatio = null;
                                }
                            }
                            catch (Exception ex)
                            {
                                throw new Exception(Language.UnableToParseAspectRatio + " : " + ex.Message, ex);
                            }

                            barcode.IncludeLabel = BarcodePrinting.IncludeLabel;
                            barcode.RotateFlipType = BarcodePrinting.RotateFlip;
                            // With no custom label text, the label shows the encoded code itself,
                            // so IncludeLabel always has text to print.
                            if (!string.IsNullOrEmpty(BarcodePrinting.LabelText))
                            {
                                barcode.AlternateLabel = BarcodePrinting.LabelText;
                            }
                           
                            else
                            {
                                barcode.AlternateLabel = BarcodePrinting.Code;
                            }
                            barcode.LabelPosition = BarcodePrinting.LabelLocation;

                            Image barcodeImage = null;

                            try
                            {
                                // FromHtml parses the colour strings, such as "#FFFFFF" or a named
                                // colour. If a string can't be parsed, the inner catch turns that
                                // into an error toast and nothing is encoded.
                                var backcolor = ColorTranslator.FromHtml(BarcodePrinting.BackColor);
                                var forecolor = ColorTranslator.FromHtml(BarcodePrinting.ForeColor);

                                barcodeImage = barcode.Encode(BarcodePrinting.EncodeType,
                                    BarcodePrinting.Code,
                                    forecolor,
                                    backcolor, BarcodePrinting.Width, BarcodePrinting.Height);



                                using (var stream = new System.IO.MemoryStream())
                                {
                                    // The bitmap is written as BMP into memory and rewound, so the
                                    // BitmapImage reads it from the start.
                                    barcodeImage.Save(stream, ImageFormat.Bmp);
                                    stream.Seek(0, System.IO.SeekOrigin.Begin);

                                    var image = new BitmapImage();
                                    image.BeginInit();
                                    // OnLoad makes EndInit read the whole stream at once. That
                                    // lets the using block dispose the stream straight after, and
                                    // the image still works.
                                    image.CacheOption = BitmapCacheOption.OnLoad;
                                    image.StreamSource = stream;
                                    image.EndInit();
                                    this.BarcodeImage = image;
                                }
                            }
                            catch (Exception ex)
                            {
                                App.ToastMessage(ex.Message, MessageType.Error);
                            }
                            finally
                            {
                                // The GDI+ bitmap is only needed until its pixels are copied into
                                // the BitmapImage. It is disposed whether encoding worked or
                                // failed.
                                if (barcodeImage != null)
                                {
                                    barcodeImage.Dispose();
                                }
                            }
                        }
                    }
                    catch (Exception ex)

                    {
                        App.ToastMessage(ex.Message, MessageType.Error);
                    }

                    // Raised after either branch, and also after a failure. The binding then
                    // re-reads BarcodeImage, which may still hold the image from before.
                    RaisePropertyChanged("BarcodeImage");
                }));
            }
        }
    }
}

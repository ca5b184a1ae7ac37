using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SymeVik.Helper
{
    /// <summary>
    /// Small conversions shared by the screens: the e-mail check, the clean-up of a typed invoice
    /// number, base64 pictures, label sizes and the quick cash amounts of the payment pad.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// True for a plain address such as "anna@shop.com". A display-name form such as
        /// "Anna &lt;anna@shop.com&gt;" is refused, because the address alone must equal the text.
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return false;
            try
            {
                var address = new MailAddress(email);
                return address.Address == email;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Turns a typed or scanned invoice number into the stored form. The receipt prints it as
        /// "#" + number and as a CODE39 barcode, so a leading "#", the "*" start and stop
        /// characters some scanners pass on, and surrounding spaces are dropped:
        /// " #210304101530123 " gives "210304101530123". Null gives "".
        /// </summary>
        public static string GetInvoice(string invoiceNo)
        {
            if (string.IsNullOrWhiteSpace(invoiceNo))
                return "";
            return invoiceNo.Trim().Trim('*').TrimStart('#').Trim();
        }

        /// <summary>
        /// Decodes a base64 picture (Store.Logo) into an image that is read at once and frozen.
        /// Empty or undecodable text gives null, so a bad logo shows nothing instead of failing
        /// the screen.
        /// </summary>
        public static ImageSource Base64ToBitmapImage(string base64)
        {
            if (string.IsNullOrEmpty(base64))
                return null;
            try
            {
                using (var ms = new MemoryStream(Convert.FromBase64String(base64)))
                {
                    var image = new BitmapImage();
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = ms;
                    image.EndInit();
                    image.Freeze();
                    return image;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Centimetres to pixels at the given dots per inch: 5 cm at 96 dpi is 188.98 px.
        /// </summary>
        public static double CentimeterToPixel(double centimeter, int resolution)
        {
            return centimeter / 2.54 * resolution;
        }

        /// <summary>
        /// The four whole amounts a customer is most likely to hand over for a total, in rising
        /// order: the total rounded up to the next multiple of each note of the 1-2-5 series
        /// (1, 2, 5, 10, 20, 50, 100, ...), without repeats. 12.34 gives 13, 14, 15, 20; 0 gives
        /// 1, 2, 5, 10.
        /// </summary>
        public static List<int> GetIntegerCash(double total)
        {
            var cash = new List<int>();
            int[] series = { 1, 2, 5 };
            for (long power = 1; cash.Count < 4; power *= 10)
            {
                foreach (var step in series)
                {
                    long note = step * power;
                    long amount = Math.Max(note, (long)Math.Ceiling(total / note) * note);
                    if (!cash.Contains((int)amount) && cash.Count < 4)
                    {
                        cash.Add((int)amount);
                    }
                }
            }
            return cash;
        }
    }
}

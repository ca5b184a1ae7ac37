/*
 * Prints labels by loading a XAML DataTemplate from the application resources, building an element
 * from it and binding a data object to it. The element is then sent to a named printer. Shipping
 * and order-item labels size themselves from the printer's label dimensions and resolution and may
 * add a CODE128 barcode image; item labels bind a caller-built LabelItem unchanged. All three hand
 * the element to PrintVisual, which lays it out and prints it on the given queue. A template is
 * found by a prefix plus a fixed suffix, for example "Default" plus "Item.xaml".
 */
using SymeVik.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace SymeVik.Helper
{
    public static class LabelPrinting
    {
        #region Shipping Label
        public static void PrintShippingLabel(LabelPrinter labelPrinter, string invoiceNo, Contacts customer)
        {
            // The resource name is the printer's Template prefix followed by "Shipping.xaml".
            Stream stream = Application.GetResourceStream(new Uri("pack://application:,,,/Resources/LabelTemplate/" + labelPrinter.Template + "Shipping.xaml")).Stream;
            if (stream == null)
            {
                throw new Exception("Can not load template.");
            }

            // The label sizes are divided by 10 to give centimeters, so they are held in
            // millimeters; a 50 mm width becomes 5 cm and is then converted to pixels at the
            // printer's Resolution.
            double width = Common.CentimeterToPixel(labelPrinter.LabelWidth / 10d, labelPrinter.Resolution);
            double height = Common.CentimeterToPixel(labelPrinter.LabelHeight / 10d, labelPrinter.Resolution);
            // The barcode is 20 pixels narrower than the label and a sixth of its height, never
            // under 10; a height of 120 gives 20, while 30 gives 5 and is raised to 10.
            int barWidth = (int)width - 20;
            int barHeight = (int)Math.Max(10, height / 6);

            using (var reader = new StreamReader(stream))
            {
                string xamlContent = reader.ReadToEnd();
                // The resource must have a DataTemplate at its root; LoadContent builds a new
                // element tree from it.
                var template = XamlReader.Parse(xamlContent) as DataTemplate;
                var contentControl = template.LoadContent() as FrameworkElement;
                try
                {
                    LabelShiping labelShiping = new LabelShiping
                    {
                        Width = width,
                        Height = height,
                        BarWidth = barWidth,
                        BarHeight = barHeight,
                        Name = customer.Name,
                        InvoiceNo = invoiceNo,
                        Company = customer.Company,
                        EmailAddress = customer.EmailAddress,
                        Phone = customer.Phone,
                        Address = customer.Address,
                        Apartment = customer.Apartment,
                        City = customer.City,
                        Province = customer.Province,
                        Country = customer.Country,
                        Postcode = customer.Postcode
                    };

                    // Only customers with a positive ContactsId get a barcode, and the id is
                    // zero-padded to six digits, so 42 is encoded as "000042".
                    if (customer.ContactsId > 0)
                    {
                        labelShiping.Barcode = ImageHelper.GetBarcode(new BarcodePrinting
                        {
                            Width = labelShiping.BarWidth,
                            Height = labelShiping.BarHeight,
                            Code = customer.ContactsId.ToString("D6"),
                            BarcodeAlign = BarcodeLib.AlignmentPositions.CENTER,
                            IncludeLabel = false,
                            EncodeType = BarcodeLib.TYPE.CODE128
                        });
                    }
                    contentControl.DataContext = labelShiping;
                    // The invoice number names the print job.
                    PrintVisual(labelPrinter.DeviceName, 1, contentControl, invoiceNo);


                }
                finally
                {
                    if (contentControl != null)
                    {
                        contentControl = null;
                    }
                }
            }
        }
        #endregion

        #region OrderItem Label
        public static void PrintOrderItemLabel(LabelPrinter labelPrinter, List<OrderItem> items)
        {
            Stream stream = Application.GetResourceStream(new Uri("pack://application:,,,/Resources/LabelTemplate/" + labelPrinter.Template + "OrderItem.xaml")).Stream;
            if (stream == null)
            {
                throw new Exception("Can not load template.");
            }

            // Sizing is the same as for the shipping label, taken from this printer's settings.
            double width = Common.CentimeterToPixel(labelPrinter.LabelWidth / 10d, labelPrinter.Resolution);
            double height = Common.CentimeterToPixel(labelPrinter.LabelHeight / 10d, labelPrinter.Resolution);
            int barWidth = (int)width - 20;
            int barHeight = (int)Math.Max(10, height / 6);

            using (var reader = new StreamReader(stream))
            {
                string xamlContent = reader.ReadToEnd();
                var template = XamlReader.Parse(xamlContent) as DataTemplate;

                // The template is parsed once, but a new element is built for each item, so each
                // item prints as its own job.
                foreach (var item in items)
                {
                    var contentControl = template.LoadContent() as FrameworkElement;
                    try
                    {
                        // A missing Unit shows as "ea" and a missing Date as the print time.
                        // SalePrice is RetailPrice less Discount, so 10.00 less 1.50 gives 8.50,
                        // while WasPrice keeps 10.00.
                        var labelItem = new LabelOrderItem
                        {
                            Width = width,
                            Height = height,
                            BarWidth = barWidth,
                            BarHeight = barHeight,
                            Name = item.Name,
                            Code = item.Code,
                            Unit = item.Unit ?? "ea",
                            CreateDate = item.Date ?? DateTime.Now,
                            WasPrice = item.RetailPrice,
                            SalePrice = item.RetailPrice - item.Discount,
                            Quantity = item.Quantity,
                            Subtotal = item.Subtotal
                        };

                        // Items without a code print with no barcode; when present, the item's
                        // code text is what gets encoded.
                        if (!string.IsNullOrWhiteSpace(item.Code))
                        {
                            labelItem.Barcode = ImageHelper.GetBarcode(new BarcodePrinting
                            {
                                Width = labelItem.BarWidth,
                                Height = labelItem.BarHeight,
                                Code = item.Code,
                                BarcodeAlign = BarcodeLib.AlignmentPositions.CENTER,
                                IncludeLabel = false,
                                EncodeType = BarcodeLib.TYPE.CODE128
                            });

                        }

                        contentControl.DataContext = labelItem;
                        PrintVisual(labelPrinter.DeviceName, 1, contentControl, item.Name);
                    }
                    finally
                    {
                        if (contentControl != null)
                        {
                            contentControl = null;
                        }
                    }
                }
            }
        }
        #endregion

        #region Item Label
        /// <summary>
        /// Width, height and barcode come from the caller's LabelItem rather than from printer
        /// settings; the default templateName loads "DefaultItem.xaml".
        /// </summary>
        public static void PrintItemLabel(string deviceName, LabelItem label, string templateName = "Default")
        {
            Stream stream = Application.GetResourceStream(new Uri("pack://application:,,,/Resources/LabelTemplate/" + templateName + "Item.xaml")).Stream;
            if (stream == null)
            {
                throw new Exception("Can not load template.");
            }

            using (var reader = new StreamReader(stream))
            {
                string xamlContent = reader.ReadToEnd();
                var template = XamlReader.Parse(xamlContent) as DataTemplate;
                var contentControl = template.LoadContent() as FrameworkElement;
                try
                {
                    contentControl.DataContext = label;
                    PrintVisual(deviceName, 1, contentControl, label.Name);
                }
                finally
                {
                    if (contentControl != null)
                    {
                        contentControl = null;
                    }
                }
            }
        }
        #endregion

        private static void PrintVisual(string printer, int copies, FrameworkElement element, string name)
        {
            // The dialog is never shown; its PrintQueue is set directly, so the job goes to the
            // named printer without any prompt.
            var pd = new PrintDialog();
            var localPrintServer = new LocalPrintServer();
            // The queue is looked up by the name stored for the label printer on the local print
            // server.
            var pq = localPrintServer.GetPrintQueue(printer);
            pd.PrintQueue = pq;
            // A template's content is never shown in a window, so it is laid out here; an element
            // that was never arranged prints blank.
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            element.Arrange(new Rect(element.DesiredSize));
            element.UpdateLayout();
            // The job is named "label_" followed by the given name, such as an invoice number or
            // an item name.
            pd.PrintVisual(element, "label_" + name);
            // The queue and the server are disposed only after the job has been handed to the
            // queue.
            pq.Dispose();
            localPrintServer.Dispose();
        }

    }
}

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Media.Imaging;

namespace SymeVik.Model
{
    #region Purchase Item View
    /// <summary>
    /// A line on the purchase screen (not a table). Discount is per unit, so Subtotal is
    /// (Price - Discount) * Quantity. Quantity, Price, Discount and Subtotal raise
    /// PropertyChanged, since the screen changes quantities in place.
    /// </summary>
    public class PurchaseItemView : INotifyPropertyChanged
    {
        private double _quantity;
        private decimal _price;
        private decimal _discount;

        public event PropertyChangedEventHandler PropertyChanged;

        public int PurchaseItemId { get; set; }
        public int PurchaseId { get; set; }
        public int ItemId { get; set; }
        public int CategoryId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }

        public double Quantity
        {
            get { return _quantity; }
            set
            {
                _quantity = value;
                OnPropertyChanged("Quantity");
                OnPropertyChanged("Subtotal");
            }
        }

        public decimal Price
        {
            get { return _price; }
            set
            {
                _price = value;
                OnPropertyChanged("Price");
                OnPropertyChanged("Subtotal");
            }
        }

        public decimal Discount
        {
            get { return _discount; }
            set
            {
                _discount = value;
                OnPropertyChanged("Discount");
                OnPropertyChanged("Subtotal");
            }
        }

        public decimal Subtotal
        {
            get { return (Price - Discount) * (decimal)Quantity; }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    #endregion

    #region Item Select View
    /// <summary>
    /// An item offered in ItemSelectWindow; IsSelected is the row's check box.
    /// </summary>
    public class ItemSelectView : INotifyPropertyChanged
    {
        private bool _isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public int ItemId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
            }
        }
    }
    #endregion

    #region Labels
    /// <summary>
    /// DataContext of the item label template ({name}Item.xaml). Width and Height are the label
    /// size in pixels, BarWidth and BarHeight the barcode size.
    /// </summary>
    public class LabelItem
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public int BarWidth { get; set; }
        public int BarHeight { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string Unit { get; set; }
        public decimal WasPrice { get; set; }
        public decimal SalePrice { get; set; }
        public BitmapImage Barcode { get; set; }
    }

    /// <summary>
    /// DataContext of the shipping label template ({Template}Shipping.xaml).
    /// </summary>
    public class LabelShiping
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public int BarWidth { get; set; }
        public int BarHeight { get; set; }
        public string InvoiceNo { get; set; }
        public string Name { get; set; }
        public string Company { get; set; }
        public string EmailAddress { get; set; }
        public string Phone { get; set; }
        public string Address { get; set; }
        public string Apartment { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        public string Country { get; set; }
        public string Postcode { get; set; }
        public BitmapImage Barcode { get; set; }
    }

    /// <summary>
    /// DataContext of the order item label template ({Template}OrderItem.xaml).
    /// </summary>
    public class LabelOrderItem
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public int BarWidth { get; set; }
        public int BarHeight { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string Unit { get; set; }
        public DateTime CreateDate { get; set; }
        public decimal WasPrice { get; set; }
        public decimal SalePrice { get; set; }
        public double Quantity { get; set; }
        public decimal Subtotal { get; set; }
        public BitmapImage Barcode { get; set; }
    }
    #endregion

    #region Barcode Printing
    /// <summary>
    /// Settings of one barcode image (BarcodeLib). BackColor and ForeColor are HTML colours; Width
    /// and Height are the image size in pixels; a BarcodeWidth of 0 lets the library fit the bars
    /// to Width, and AspectRatio is used only with a BarcodeWidth.
    /// </summary>
    public class BarcodePrinting
    {
        public string Code { get; set; }
        public BarcodeLib.TYPE EncodeType { get; set; }
        public BarcodeLib.AlignmentPositions BarcodeAlign { get; set; }
        public int BarcodeWidth { get; set; }
        public double? AspectRatio { get; set; }
        public bool IncludeLabel { get; set; }
        public string LabelText { get; set; }
        public BarcodeLib.LabelPositions LabelLocation { get; set; }
        public RotateFlipType RotateFlip { get; set; }
        public string BackColor { get; set; }
        public string ForeColor { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public BarcodePrinting()
        {
            // The label printing code sets only code, size, alignment and type, so the colours
            // must be usable as they are.
            BarcodeAlign = BarcodeLib.AlignmentPositions.CENTER;
            RotateFlip = RotateFlipType.RotateNoneFlipNone;
            BackColor = "#FFFFFF";
            ForeColor = "#000000";
            Width = 300;
            Height = 150;
        }
    }
    #endregion

    #region Report Template
    /// <summary>
    /// DataContext of the print header and footer templates.
    /// </summary>
    public class ReportTemplate
    {
        public DateTime Date { get; set; }
    }
    #endregion

    #region VmGroups
    /// <summary>
    /// A category id with the ids of its items.
    /// </summary>
    public class VmGroups<TKey, TValue>
    {
        public TKey CategoryId { get; set; }
        public TValue ProductIds { get; set; }

        public VmGroups(TKey categoryId, TValue productIds)
        {
            CategoryId = categoryId;
            ProductIds = productIds;
        }
    }
    #endregion

    #region Suggestions
    /// <summary>
    /// A contact offered by CustomerSuggestionProvider.
    /// </summary>
    public class CustomerSuggestion
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string EmailAddress { get; set; }
    }

    /// <summary>
    /// An item offered by ItemSuggestionProvider.
    /// </summary>
    public class ItemSuggestion
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }
    #endregion
}

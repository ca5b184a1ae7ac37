/*
 * Defines the OrmLite table rows of a sale and of its returns, plus the screen-side line and tax
 * objects. OrderItem rows point to their Order through OrderId, order-level OrderTax rows through
 * OrderTax.OrderId, and each line's OrderItemTax rows through OrderItemId. The [Reference] lists
 * are filled and written only by OrmLite's reference-aware calls, not by a plain select. A return
 * header groups OrderReturnItem rows, which point back to the sold order and line. OrderItemView
 * and TaxView are not tables; their setters raise PropertyChanged so bound screens refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ServiceStack.DataAnnotations;

namespace SymeVik.Model
{
    #region Order
    /// <summary>
    /// A sale; money columns are DECIMAL(10,2), like Invoice.
    /// </summary>
    public class Order
    {
        /// <summary>
        /// Zero on a new instance; the database assigns the value when the row is inserted.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int OrderId { get; set; }

        /// <summary>
        /// Column of at most 15 characters, indexed so orders can be found by invoice number
        /// without a full scan.
        /// </summary>
        [StringLength(15)]
        [Index]
        public string InvoiceNo { get; set; }

        /// <summary>
        /// Not nullable; the constructor fills it with the local time of creation.
        /// </summary>
        public DateTime Date { get; set; }

        [Default(typeof(int), "0")]
        public int CustomerId { get; set; }

        [StringLength(100)]
        [Default(typeof(string), "")]
        public string Customer { get; set; }

        [Default(typeof(OrderStatus), "0")]
        public OrderStatus OrderStatus { get; set; }

        /// <summary>
        /// All money columns below are declared DECIMAL(10,2): two decimal places, at most
        /// 99,999,999.99.
        /// </summary>
        [CustomField("DECIMAL(10,2)")]
        [Default(0)]
        public decimal Subtotal { get; set; }

        [CustomField("DECIMAL(10,2)")]
        [Default(0)]
        public decimal Discount { get; set; }

        [CustomField("DECIMAL(10,2)")]
        [Default(0)]
        public decimal Tax { get; set; }

        [CustomField("DECIMAL(10,2)")]
        [Default(0)]
        public decimal ShippingFee { get; set; }

        [CustomField("DECIMAL(10,2)")]
        [Default(0)]
        public decimal Total { get; set; }

        [CustomField("DECIMAL(10,2)")]
        [Default(0)]
        public decimal PaidAmount { get; set; }

        [CustomField("DECIMAL(10,2)")]
        [Default(0)]
        public decimal DueAmount { get; set; }

        [CustomField("DECIMAL(10,2)")]
        [Default(0)]
        public decimal ChangeAmount { get; set; }

        [CustomField("DECIMAL(10,2)")]
        [Default(0)]
        public decimal NetSales { get; set; }

        [CustomField("DECIMAL(10,2)")]
        [Default(0)]
        public decimal Profit { get; set; }

        [StringLength(20)]
        [Default(typeof(string), "")]
        public string Payby { get; set; }

        [StringLength(20)]
        [Default(typeof(string), "")]
        public string CreateBy { get; set; }

        /// <summary>
        /// Nullable with no default, so it stays null until code sets it.
        /// </summary>
        public DateTime? CreateDate { get; set; }

        /// <summary>
        /// Store 1 is the database default for inserts that leave the column out; a new instance
        /// starts at 0.
        /// </summary>
        [Default(typeof(int), "1")]
        public int StoreId { get; set; }

        /// <summary>
        /// Not a column: OrmLite neither saves nor loads it, so it holds a value only if code sets
        /// it.
        /// </summary>
        [Ignore]
        public string Store { get; set; }

        /// <summary>
        /// Kept in the OrderTax table and linked back through OrderTax.OrderId.
        /// </summary>
        [Reference]
        public List<OrderTax> Taxes { get; set; }

        /// <summary>
        /// Not stored; marks the summary rows of the reports.
        /// </summary>
        [Ignore]
        public RowTag Tag { get; set; }

        /// <summary>
        /// Sets the sale time and an empty tax list, so new orders can take taxes without a null
        /// check.
        /// </summary>
        public Order()
        {
            // Local time at construction, not at save; an order built and saved later keeps the
            // earlier time unless code overwrites Date.
            Date = DateTime.Now;
            Taxes = new List<OrderTax>();
        }
    }
    #endregion

    #region Order Item
    /// <summary>
    /// One sold line; OrderId ties it to its Order, and name, code, size, colour, brand and unit
    /// are held in its own columns.
    /// </summary>
    public class OrderItem
    {
        [PrimaryKey]
        [AutoIncrement]
        public int OrderItemId { get; set; }

        [Default(0)]
        public int OrderId { get; set; }

        [Default(0)]
        public int ItemId { get; set; }

        [Default(0)]
        public int CategoryId { get; set; }

        [StringLength(100)]
        [Default("")]
        public string Name { get; set; }

        [StringLength(30)]
        [Default("")]
        public string Code { get; set; }

        [StringLength(15)]
        [Default("")]
        public string Size { get; set; }

        [StringLength(15)]
        [Default("")]
        public string Color { get; set; }

        [StringLength(50)]
        [Default("")]
        public string Brand { get; set; }

        [StringLength(10)]
        [Default("")]
        public string Unit { get; set; }

        [StringLength(255)]
        [Default("")]
        public string Description { get; set; }

        /// <summary>
        /// A double, so fractional quantities such as 1.5 units can be stored.
        /// </summary>
        [Default(0)]
        public double Quantity { get; set; }

        [CustomField("DECIMAL(10,2)"), Default(0)]
        public decimal RetailPrice { get; set; }

        [CustomField("DECIMAL(10,2)"), Default(0)]
        public decimal CostPrice { get; set; }

        [CustomField("DECIMAL(10,2)"), Default(0)]
        public decimal Discount { get; set; }

        [CustomField("DECIMAL(10,2)"), Default(0)]
        public decimal Subtotal { get; set; }

        public DateTime? Date { get; set; }

        [Default(0)]
        public int Sort { get; set; }

        /// <summary>
        /// Kept in the OrderItemTax table and linked back through OrderItemTax.OrderItemId.
        /// </summary>
        [Reference]
        public List<OrderItemTax> Taxes { get; set; }

        /// <summary>
        /// Starts an empty tax list so lines can take taxes without a null check.
        /// </summary>
        public OrderItem()
        {
            Taxes = new List<OrderItemTax>();
        }
    }
    #endregion

    #region Order Item Tax
    /// <summary>
    /// A tax applied to one order line, found through OrderItemId, which OrderItem.Taxes uses as
    /// its reference key.
    /// </summary>
    public class OrderItemTax
    {
        [PrimaryKey]
        [AutoIncrement]
        public int OrderItemTaxId { get; set; }

        [Default(0)]
        public int OrderItemId { get; set; }

        /// <summary>
        /// Required makes the column NOT NULL, so inserting a null name fails.
        /// </summary>
        [StringLength(30)]
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// The default is the enum's value 1 for inserts that leave the column out, while a new
        /// instance holds the enum's value 0.
        /// </summary>
        [Default(typeof(TaxType), "1")]
        public TaxType TaxType { get; set; }

        [Default(0)]
        public double Rate { get; set; }
    }
    #endregion

    #region Order Tax
    /// <summary>
    /// An amount of one named tax on a whole order, found through OrderId, which Order.Taxes uses
    /// as its reference key.
    /// </summary>
    public class OrderTax
    {
        [PrimaryKey]
        [AutoIncrement]
        public int OrderTaxId { get; set; }

        [Default(0)]
        public int OrderId { get; set; }

        [StringLength(30)]
        [Required]
        public string Name { get; set; }

        [CustomField("DECIMAL(10,2)"), Default(0)]
        public decimal Amount { get; set; }
    }
    #endregion

    #region Order Return
    /// <summary>
    /// Header of a return; it has no OrderId, so the link to the original sale is carried by each
    /// OrderReturnItem.
    /// </summary>
    public class OrderReturn
    {
        [PrimaryKey]
        [AutoIncrement]
        public int OrderReturnId { get; set; }

        [StringLength(15)]
        [Index]
        public string InvoiceNo { get; set; }

        public DateTime? Date { get; set; }

        [Default(typeof(int), "0")]
        public int CustomerId { get; set; }

        [StringLength(100)]
        [Default(typeof(string), "")]
        public string Customer { get; set; }

        [CustomField("DECIMAL(10,2)"), Default(0)]
        public decimal Subtotal { get; set; }

        [CustomField("DECIMAL(10,2)"), Default(0)]
        public decimal Discount { get; set; }

        [CustomField("DECIMAL(10,2)"), Default(0)]
        public decimal Tax { get; set; }

        [CustomField("DECIMAL(10,2)"), Default(0)]
        public decimal Total { get; set; }

        [CustomField("DECIMAL(10,2)"), Default(0)]
        public decimal Profit { get; set; }

        [StringLength(20)]
        [Default(typeof(string), "")]
        public string Payby { get; set; }

        [StringLength(20)]
        [Default(typeof(string), "")]
        public string CreateBy { get; set; }

        [Default(typeof(int), "1")]
        public int StoreId { get; set; }

        [Ignore]
        public string Store { get; set; }
    }
    #endregion

    #region Order Return Item
    /// <summary>
    /// One returned line: OrderReturnId ties it to its return, and OrderId and OrderItemId point
    /// back to the sold order and line.
    /// </summary>
    public class OrderReturnItem
    {
        [PrimaryKey]
        [AutoIncrement]
        public int OrderReturnItemId { get; set; }

        [Default(0)]
        public int OrderReturnId { get; set; }

        [Default(0)]
        public int OrderId { get; set; }

        [Default(0)]
        public int OrderItemId { get; set; }

        [Default(0)]
        public int ItemId { get; set; }

        [Default(0)]
        public int CategoryId { get; set; }

        [StringLength(100)]
        [Default("")]
        public string Name { get; set; }

        [StringLength(30)]
        [Default("")]
        public string Code { get; set; }

        [Default(0)]
        public double Quantity { get; set; }

        [CustomField("DECIMAL(10,2)"), Default(0)]
        public decimal CostPrice { get; set; }

        [CustomField("DECIMAL(10,2)"), Default(0)]
        public decimal RetailPrice { get; set; }

        [CustomField("DECIMAL(10,2)"), Default(0)]
        public decimal Discount { get; set; }
    }
    #endregion

    #region Order Item View
    /// <summary>
    /// A line on the sales, invoice, return and customer screens (not a table). Discount is per
    /// unit, so Subtotal is (RetailPrice - Discount) * Quantity: 3 at 10.00 with 1.00 off gives
    /// 27.00. Quantity, prices and Subtotal raise PropertyChanged, since the screens change
    /// quantities in place.
    /// </summary>
    public class OrderItemView : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the three properties whose setters notify.
        /// </summary>
        private double _quantity;
        private decimal _retailPrice;
        private decimal _discount;

        public event PropertyChangedEventHandler PropertyChanged;

        public int OrderItemId { get; set; }
        public int OrderId { get; set; }
        public int ItemId { get; set; }
        public int CategoryId { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string Size { get; set; }
        public string Color { get; set; }
        public string Brand { get; set; }
        public string Unit { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Each set raises Quantity and Subtotal, even if the value is unchanged, because Subtotal
        /// has no field of its own and bound cells would otherwise show the old total.
        /// </summary>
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

        /// <summary>
        /// The most that may be sold or returned on this line.
        /// </summary>
        public double MaxQuantity { get; set; }

        /// <summary>
        /// Raises Subtotal too, for the same reason as Quantity.
        /// </summary>
        public decimal RetailPrice
        {
            get { return _retailPrice; }
            set
            {
                _retailPrice = value;
                OnPropertyChanged("RetailPrice");
                OnPropertyChanged("Subtotal");
            }
        }

        /// <summary>
        /// Plain property: changing it raises no event, so bound views do not refresh.
        /// </summary>
        public decimal CostPrice { get; set; }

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

        /// <summary>
        /// Computed on each read: 2.5 units at 4.00 with 0.50 off gives (4.00 - 0.50) * 2.5 = 8.75.
        /// Casting Quantity to decimal throws OverflowException for NaN, infinity or values outside
        /// decimal's range.
        /// </summary>
        public decimal Subtotal
        {
            get { return (RetailPrice - Discount) * (decimal)Quantity; }
        }

        /// <summary>
        /// No initializer, so it is null until code assigns a list.
        /// </summary>
        public List<ItemTax> Taxes { get; set; }

        /// <summary>
        /// The null-conditional call makes a change with no subscribers a no-op.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    #endregion

    #region Tax View
    /// <summary>
    /// A store tax offered for ticking on the invoice screen (not a table); Checked raises
    /// PropertyChanged because the code ticks it.
    /// </summary>
    public class TaxView : INotifyPropertyChanged
    {
        private bool _checked;

        public event PropertyChangedEventHandler PropertyChanged;

        public int TaxId { get; set; }
        public string Name { get; set; }
        public string Number { get; set; }
        public TaxType TaxType { get; set; }
        public double Rate { get; set; }

        /// <summary>
        /// Raises Checked on every set, so code that ticks a tax updates the bound check box.
        /// </summary>
        public bool Checked
        {
            get { return _checked; }
            set
            {
                _checked = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Checked"));
            }
        }
    }
    #endregion

    #region Printing Type
    /// <summary>
    /// Which receipts and labels to print; all off on a new instance.
    /// </summary>
    public class PrintingType
    {
        public bool StoreReceipt { get; set; }
        public bool CustomerReceipt { get; set; }
        public bool OrderItemLabel { get; set; }
        public bool ShippingLabel { get; set; }
    }
    #endregion
}

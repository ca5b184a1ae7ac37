/*
 * Defines the persisted entities of a point-of-sale store: items with their taxes and variations,
 * purchases and their lines, purchase returns, stores, taxes, warehouses, customer displays,
 * terminals, employees and software updates. Each class maps to a table through ServiceStack
 * OrmLite attributes. Primary keys auto-increment, and StringLength and DECIMAL(10,2) set column
 * sizes. Default sets column defaults, and Ignore marks members kept only in memory. Rows link to
 * one another by integer id fields such as ItemId, StoreId and TerminalId, and the two Reference
 * lists hold children whose ItemId or UpdateId matches the parent key. Constructors set in-memory
 * starting values, which can differ from the column defaults.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ServiceStack.DataAnnotations;
using System.Windows.Media;

namespace SymeVik.Model
{

    #region 13. Item

    /// <summary>
    /// Item Table
    /// including Product, Service and Digital content
    /// </summary>
    public class Item
    {
        /// <summary>
        /// The database assigns this key on insert, so a newly built Item holds 0 until OrmLite
        /// returns the generated id.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int ItemId { get; set; }

        /// <summary>
        /// Unique index: the database rejects a second item with the same Code, and the column
        /// holds at most 30 characters.
        /// </summary>
        [StringLength(30), Index(Unique = true)]
        public string Code { get; set; }
        
        [StringLength(100)]
        [Required]
        public string Name { get; set; }

        [StringLength(10)]
        [Index]
        public string Language { get; set; }

        [Default(0)]
        public int CategoryId { get; set; }

        /// <summary>
        /// Not a column: this text lives only on the object beside CategoryId, so it is not kept
        /// across a save and reload.
        /// </summary>
        [StringLength(100)]
        [Ignore]
        [Default("")]
        public string Category { get; set; }

        [Default(0)]
        public int SupplierId { get; set; }

        /// <summary>
        /// Also not stored; only SupplierId persists the link to a supplier.
        /// </summary>
        [StringLength(100)]
        [Ignore]
        public string Supplier { get; set; }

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

        /// <summary>
        /// The column default is 0, but the constructor sets 1, so an Item built in code starts
        /// with quantity 1.
        /// </summary>
        [Default(0)]
        public double Quantity { get; set; }

        /// <summary>
        /// giá vốn, giá cost
        /// </summary>
        [CustomField("DECIMAL(10,2)")]
        [Default(0)]
        public decimal CostPrice { get; set; }

        /// <summary>
        /// giá bán lẻ
        /// </summary>
        [CustomField("DECIMAL(10,2)"), Default(0)]
        public decimal RetailPrice { get; set; }

        /// <summary>
        /// get sale price by retail price - discount
        /// </summary>
        [Ignore]
        [Default(0)]
        public decimal SalePrice
        {
            // Computed on every read and never stored. Discount is subtracted as an amount, not a
            // percentage. For example, RetailPrice 12.00 and Discount 2.50 give 9.50, and a
            // Discount above RetailPrice yields a negative price.
            get { return RetailPrice - Discount; }
        }

        /// <summary>
        /// DECIMAL(10,2) allows eight digits before the point and two after, so 99999999.99 is the
        /// largest value; the same bound holds for the other DECIMAL(10,2) columns here.
        /// </summary>
        [CustomField("DECIMAL(10,2)")]
        [Default(0)]
        public decimal Discount { get; set; }

        /// <summary>
        /// Child rows whose ItemTax.ItemId equals this ItemId. OrmLite fills and saves the list
        /// only through its reference-aware load and save calls. The constructor starts it empty,
        /// so a new Item never has a null list.
        /// </summary>
        [Reference]
        public List<ItemTax> Taxes { get; set; }

        /// <summary>
        /// Not stored, and not derived from the Taxes list by any code here.
        /// </summary>
        [Ignore]
        public string Tax { get; set; }

        [StringLength(255)]
        [Default("")]
        public string Description { get; set; }

        [StringLength(250)]
        [Default("")]
        public string Thumb { get; set; }

        [StringLength(250)]
        [Default("")]
        public string ImageUrl { get; set; }

        /// <summary>
        /// This column has no Default attribute, but the constructor turns tracking on for items
        /// created in code.
        /// </summary>
        public bool StockTracking { get; set; }

        [Default(0)]
        public double LowStock { get; set; }

        /// <summary>
        /// Both the column default and the constructor give false, so the alert stays off until
        /// set.
        /// </summary>
        [Default(typeof(bool), "0")]
        public bool LowStockAlert { get; set; }

        /// <summary>
        /// StockStatus, AllowEdit and IsSelected are Ignore members, flags kept in memory and never
        /// written to the table.
        /// </summary>
        [Ignore]
        public StockStatus StockStatus { get; set; }

        [Ignore]
        public bool AllowEdit { get; set; }
        
        /// <summary>
        /// Phục vụ tăng thu nhập nhân viên
        /// </summary>
        [Default(0)]
        public int OrderTotal { get; set; }

        /// <summary>
        /// Đánh giá của khách hàng (1 -> 5) sao
        /// </summary>
        [Default(4)]
        public int Rating { get; set; }

        /// <summary>
        /// Điểm đánh giá
        /// </summary>
        [Default(4)]
        public int Score { get; set; }
        
        /// <summary>
        /// Hàng bán chạy
        /// </summary>
        [Default(typeof(bool), "0")]
        public bool HotSale { get; set; }

        [Ignore]
        public bool IsSelected { get; set; }

        [Default(1)]
        public int StoreId { get; set; }

        /// <summary>
        /// Gives a new object values the column defaults cannot: quantity 1, unit EA, an empty tax
        /// list, an empty thumbnail and stock tracking on.
        /// </summary>
        public Item()
        {
            Quantity = 1;
            Unit = "EA";
            Taxes = new List<ItemTax>();
            Thumb = "";
            StockTracking = true;
            LowStockAlert = false;
            HotSale = false;
        }

    }
    #endregion

    #region 14. Item Tax 
    /// <summary>
    /// One tax applied to one item. ItemId ties the row back to Item.Taxes, and TaxId points at a
    /// Tax row. Name, TaxType and Rate are stored on this row itself rather than read from that
    /// Tax.
    /// </summary>
    public class ItemTax
    {
        [PrimaryKey]
        [AutoIncrement]
        public int ItemTaxId { get; set; }

        [Default(0)]
        public int TaxId { get; set; }

        [Default(0)]
        public int ItemId { get; set; }
        
        [StringLength(30)]
        [Required]
        public string Name { get; set; }

        [Default(typeof(TaxType), "1")]
        public TaxType TaxType { get; set; }

        [Default(0)]
        public double Rate { get; set; }
    }
    #endregion

    #region 15. ItemVariation
    /// <summary>
    /// Sản phẩm theo cấp độ như: kg, hộp, 50g...
    /// Mở rộng thêm các cấp bán 
    /// </summary>
    public class ItemVariation
    {
        /// <summary>
        /// A sellable variant of an item, linked by ItemId and carrying its own Price. Its Code has
        /// a unique index separate from the one on Item.Code, so the two tables can hold the same
        /// code value.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int ItemVariationId { get; set; }
        [Default(0)]
        public int ItemId { get; set; }
        [StringLength(30), Index(Unique = true)]
        public string Code { get; set; }
        [StringLength(50)]
        [Required]
        public string Name { get; set; }
        [Default("")]
        public string UnitType { get; set; }
        [CustomField("DECIMAL(10,2)"), Default(0)]
        public decimal Price { get; set; }
    }
    #endregion

    #region 17. Purchase
    /// <summary>
    /// Header of a purchase invoice, whose lines are PurchaseItem rows with a matching PurchaseId.
    /// The amount fields are stored as given, and no member here derives Total or DueAmount from
    /// the others.
    /// </summary>
    public class Purchase
    {
        [PrimaryKey]
        [AutoIncrement]
        public int PurchaseId { get; set; }

        [StringLength(30)]
        [Index]
        public string InvoiceNo { get; set; }

        /// <summary>
        /// A DATE column keeps only the calendar day, so the time of day set by the constructor is
        /// not kept when saved.
        /// </summary>
        [CustomField("DATE")]
        public DateTime? Date { get; set; }

        /// <summary>
        /// Nhà cung cấp
        /// </summary>
        [Default(0)]
        public int SupplierId { get; set; }

        /// <summary>
        /// Unlike Item.Supplier, this name is a stored column, kept with the row alongside
        /// SupplierId.
        /// </summary>
        [StringLength(50)]
        [Default("")]
        public string Supplier { get; set; }

        [CustomField("DECIMAL(10,2)"), Default(0)]
        public decimal Subtotal { get; set; }

        [CustomField("DECIMAL(10,2)"), Default(0)]
        public decimal Discount { get; set; }

        [CustomField("DECIMAL(10,2)"), Default(0)]
        public decimal Tax { get; set; }

        [CustomField("DECIMAL(10,2)"), Default(0)]
        public decimal OtherFee { get; set; }

        [CustomField("DECIMAL(10,2)"), Default(0)]
        public decimal Total { get; set; }

        [CustomField("DECIMAL(10,2)"), Default(0)]
        public decimal PaidAmount { get; set; }

        [CustomField("DECIMAL(10,2)"), Default(0)]
        public decimal DueAmount { get; set; }

        [StringLength(20)]
        [Default("")]
        public string Payby { get; set; }

        [StringLength(250)]
        [Default("")]
        public string Comment { get; set; }

        

        /// <summary>
        /// These are non-nullable and the constructor does not set them, so a new Purchase holds
        /// DateTime.MinValue in both until they are assigned.
        /// </summary>
        public DateTime CreateDate { get; set; }
        public DateTime UpdateDate { get; set; }

        [StringLength(20)]
        [Default("")]
        public string CreateBy { get; set; }

        [Default(1)]
        public int StoreId { get; set; }

        [Default(0)]
        public int Status { get; set; }
        
        /// <summary>
        /// Stamps Date with the current local date and time when the object is built.
        /// </summary>
        public Purchase()
        {
            Date = DateTime.Now;
        }

    }
    #endregion

    #region 19. Purchase Item
    /// <summary>
    /// One line of a purchase: PurchaseId ties it to Purchase and ItemId to the bought Item.
    /// Subtotal is stored as given; nothing here computes it from Quantity, Price and Discount.
    /// </summary>
    public class PurchaseItem
    {
        [PrimaryKey]
        [AutoIncrement]
        public int PurchaseItemId { get; set; }

        [Default(0)]
        public int PurchaseId { get; set; }

        [Default(0)]
        public int CategoryId { get; set; }

        [Default(0)]
        public int ItemId { get; set; }

        [CustomField("DATE")]
        public DateTime? Date { get; set; }

        [StringLength(100)]
        [Default("")]
        public string Name { get; set; }

        [StringLength(15)]
        [Default("")]
        public string Code { get; set; }

        [Default(0)]
        public double Quantity { get; set; }

        [CustomField("DECIMAL(10,2)"), Default(0)]
        public decimal Price { get; set; }

        [CustomField("DECIMAL(10,2)"), Default(0)]
        public decimal Discount { get; set; }

        [CustomField("DECIMAL(10,2)"), Default(0)]
        public decimal Subtotal { get; set; }

        /// <summary>
        /// Nullable, unlike Purchase.CreateDate, so a line can be saved without a creation time.
        /// </summary>
        public DateTime? CreateDate { get; set; }

        [Default(0)]
        public int Status { get; set; }

        [Default(1)]
        public int StoreId { get; set; }
    }

    #endregion

    #region 20. Purchase Return
    /// <summary>
    /// A returned item recorded as a single row. It is identified by its own InvoiceNo and carries
    /// no PurchaseId link.
    /// </summary>
    public class PurchaseReturn
    {
        [PrimaryKey]
        [AutoIncrement]
        public int PurchaseReturnId { get; set; }

        [StringLength(15)]
        [Index]
        public string InvoiceNo { get; set; }

        /// <summary>
        /// The column default is 1 here, where the other id links in these models default to 0.
        /// </summary>
        [Default(1)]
        public int ItemId { get; set; }

        [StringLength(100)]
        [Default("")]
        public string Name { get; set; }

        /// <summary>
        /// Quantity is DECIMAL(10,2) here, while Item and PurchaseItem store quantity as double.
        /// </summary>
        [CustomField("DECIMAL(10,2)")]
        [Default(0)]
        public decimal Quantity { get; set; }

        [CustomField("DECIMAL(10,2)")]
        [Default(0)]
        public decimal RetailPrice { get; set; }

        [CustomField("DECIMAL(10,2)")]
        [Default(0)]
        public decimal Subtotal { get; set; }

        [CustomField("DECIMAL(10,2)")]
        [Default(0)]
        public decimal DiscountAmount { get; set; }

        [CustomField("DECIMAL(10,2)")]
        [Default(0)]
        public decimal TaxAmount { get; set; }

        [Default(0)]
        public int ContactsId { get; set; }

        [StringLength(20)]
        [Default("")]
        public string CreateBy { get; set; }

        [StringLength(250)]
        [Default("")]
        public string Comment { get; set; }

        public DateTime CeateDate { get; set; }

        [Default(1)]
        public int StoreId { get; set; }
    }

    #endregion

    #region 22. Store
    /// <summary>
    /// Settings for one store; rows in the other tables point to it through their StoreId.
    /// </summary>
    public class Store
    {
        [PrimaryKey]
        [AutoIncrement]
        public int StoreId { get; set; }

        [StringLength(100), Required]
        public string Name { get; set; }

        [StringLength(50), Default("")]
        public string Address { get; set; }

        [StringLength(20), Default("")]
        public string City { get; set; }

        [StringLength(20), Default("")]
        public string Province { get; set; }

        [StringLength(10), Default("")]
        public string PostalCode { get; set; }

        [StringLength(50), Default("")]
        public string Phone { get; set; }

        /// <summary>
        /// The MEDIUMTEXT columns hold each logo as text with no StringLength limit.
        /// </summary>
        [CustomField("MEDIUMTEXT"),  Default("")]
        public string Logo { get; set; }

        [CustomField("MEDIUMTEXT"), Default("")]
        public string ReceiptLogo { get; set; }
        
        /// <summary>
        /// A WPF image kept only in memory; Ignore keeps it out of the table.
        /// </summary>
        [Ignore]
        public ImageSource LogoSource { get; set; }

        [StringLength(50), Default("")]
        public string Email { get; set; }

        [StringLength(250), Default("")]
        public string WebSite { get; set; }

        [StringLength(4000), Default("")]
        public string FooterText { get; set; }

        /// <summary>
        /// Not stored; a store's Tax rows are linked through Tax.StoreId instead.
        /// </summary>
        [Ignore]
        public List<Tax> Taxes { get; set; }

        [StringLength(10)]
        public string CurrentCulture { get; set; }
        

        /// <summary>
        /// Gives a new store a name, the en-US culture and the same fixed logo string for both Logo
        /// and ReceiptLogo.
        /// </summary>
        public Store()
        {
            Name = "Store name";
            CurrentCulture = "en-US";
            Logo = "Qk06AAAAAAAAADYAAAAoAAAAAQAAAAEAAAABABgAAAAAAAQAAAAAAAAAAAAAAAAAAAAAAAAA////AA==";
            ReceiptLogo = "Qk06AAAAAAAAADYAAAAoAAAAAQAAAAEAAAABABgAAAAAAAQAAAAAAAAAAAAAAAAAAAAAAAAA////AA==";
        }
    }
    #endregion

    #region 23. Tax
    /// <summary>
    /// A tax defined for a store and linked by StoreId. The constructor makes new taxes
    /// percentage-based and enabled. Store and Checked exist only in memory.
    /// </summary>
    public class Tax
    {
        [PrimaryKey]
        [AutoIncrement]
        public int TaxId { get; set; }

        public int StoreId { get; set; }

        [Ignore]
        public string Store { get; set; }

        [Required]
        [StringLength(30)]
        public string Name { get; set; }

        [StringLength(50)]
        public string Number { get; set; }

        public TaxType TaxType { get; set; }

        public double Rate { get; set; }

        [Ignore]
        public bool Checked { get; set; }

        public bool Enable { get; set; }

        public Tax()
        {
            TaxType = TaxType.Percentage;
            Enable = true;
        }
    }
    #endregion

    #region 26. Warehouse
    /// <summary>
    /// A named warehouse location; no other class here holds a WarehouseId.
    /// </summary>
    public class Warehouse
    {
        [PrimaryKey]
        [AutoIncrement]
        public int WarehouseId { get; set; }

        [StringLength(100)]
        [Required]
        public string Name { get; set; }

        [StringLength(100)]
        public string Location { get; set; }
    }
    #endregion

    #region 33. Cutomer Screen

    /// <summary>
    /// Settings for a customer-facing display, tied to a terminal through TerminalId.
    /// </summary>
    public class CustomerScreen
    {
        [PrimaryKey]
        [AutoIncrement]
        public int CustomeScreenId { get; set; }

        public int TerminalId { get; set; }

        [StringLength(100)]
        [Required]
        public string Name { get; set; }

        [StringLength(50)]
        [Default("")]
        // Device name or unique string for auto connect
        [Required]
        public string DeviceName { get; set; }
        
        [Default(1)]
        public int DisplayType { get; set; }

        /// <summary>
        /// The column default is 20, but the constructor sets 18. Screens created in code start at
        /// 18, while 20 applies only where the database fills the column itself.
        /// </summary>
        [Default(20)]
        public int FontSize { get; set; }

        /// <summary>
        /// Three fixed picture slots rather than a list, each up to 255 characters.
        /// </summary>
        [StringLength(255)]
        [Default("")]
        public string OnSalePicture1 { get; set; }
        [StringLength(255)]
        [Default("")]
        public string OnSalePicture2 { get; set; }
        [StringLength(255)]
        [Default("")]
        public string OnSalePicture3 { get; set; }

        [Ignore]
        public bool Checked { get; set; }

        [Ignore]
        public string Store { get; set; }

        [Default(1)]
        public int StoreId { get; set; }
        
        public CustomerScreen()
        {
            Name = "Customer Display Monitor";
            TerminalId = 1;
            DisplayType = 1;
            FontSize = 18;
        }

    }
    #endregion

    #region 62. Terminal
    /// <summary>
    /// Point of Sale Terminal / Cashier / Checkout Station
    /// </summary>
    public class Terminal
    {
        /// <summary>
        /// A checkout station. Employees and customer screens point to it through their TerminalId,
        /// and PrinterId defaults to 0.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int TerminalId { get; set; }
        [StringLength(100), Required]
        public string Name { get; set; }

        [StringLength(100), Default("")]
        public string Location { get; set; }
        [StringLength(20), Default("")]
        public string Phone { get; set; }
        [StringLength(50), Default("")]
        public string Email { get; set; }
        [Default(0)]
        public int PrinterId { get; set; }

        [Ignore]
        public bool Checked { get; set; }
        
        [Ignore]
        public string Store { get; set; }

        [Default(1)]
        public int StoreId { get; set; }

        [StringLength(255), Default("")]
        public string FooterText { get; set; }
    }

    #endregion

    #region 63. Employee
    public class Employee
    {
        [PrimaryKey]
        [AutoIncrement]
        public int EmployeeId { get; set; }

        [StringLength(50), Required]
        public string FirstName { get; set; }

        [StringLength(50), Default("")]
        public string LastName { get; set; }

        /// <summary>
        /// Built on every read and never stored. FirstName "X" and LastName "Y" give "X Y", and a
        /// null LastName gives "X " with a trailing space.
        /// </summary>
        [Ignore]
        [StringLength(50)]
        public string Name
        {
            get
            {
                return (FirstName + " " + LastName);
            }
        }

        [StringLength(100), Default("")]
        public string Address { get; set; }

        /// <summary>
        /// Unique index, so each email address can belong to only one employee.
        /// </summary>
        [StringLength(50), Index(Unique = true), Default("")]
        public string EmailAddress { get; set; }

        [StringLength(30), Default("")]
        public string Phone { get; set; }
        
        public DateTime? Birthday { get; set; }

        /// <summary>
        /// Login name, required and unique across employees.
        /// </summary>
        [StringLength(20), Required]
        [Index(Unique = true)]
        public string Username { get; set; }

        [StringLength(32), Required]
        public string Password { get; set; }

        [Default(typeof(RoleType), "1")]
        public RoleType RoleType { get; set; }

        [Default(0)]
        public int TerminalId { get; set; }

        /// <summary>
        /// Display text only; TerminalId is the stored link.
        /// </summary>
        [Ignore]
        [Default("")]
        [StringLength(32)]
        public string Terminal { get; set; }

        [StringLength(20), Default("")]
        public string Position { get; set; }

        // Avatar (255)
        [StringLength(255), Default("")]
        public string Avatar { get; set; }
  
        [Default(1)]
        public int StoreId { get; set; }

        /// <summary>
        /// Unlike Terminal above, this name is stored as a column next to StoreId.
        /// </summary>
        [StringLength(50)]
        [Default("")]
        public string Store { get; set; }

        public DateTime? CreateDate { get; set; }
        public DateTime? UpdateDate { get; set; }

        /// <summary>
        /// New employees start in the Cashier role with a bundled default avatar resource path.
        /// </summary>
        public Employee()
        {
            RoleType = RoleType.Cashier;
            Avatar = "/WelnoZo;component/Resources/default-avatar.jpg";
        }
    }

    #endregion

    #region 72. Update
    /// <summary>
    /// A software release whose Items are UpdateItem rows with a matching UpdateId, held through
    /// the Reference list.
    /// </summary>
    public class Update
    {
        [AutoIncrement]
        [PrimaryKey]
        public int UpdateId { get; set; }

        /// <summary>
        /// E.g: Elletor For Restaurant 2016
        /// </summary>
        [StringLength(50), Default("")]
        public string SoftwareName { get; set; }

        /// <summary>
        /// E.g: Y2k16
        /// </summary>
        [StringLength(5), Default("")]
        public string ProductCode { get; set; }

        /// <summary>
        /// E.g: 1.0
        /// </summary>
        [Default(0)]
        public double CurrentVersion { get; set; }

        public DateTime? ReleaseDate { get; set; }
        
        [Reference]
        public List<UpdateItem> Items { get; set; }
        

    }

    /// <summary>
    /// One file that belongs to an Update through UpdateId.
    /// </summary>
    public class UpdateItem
    {
        [AutoIncrement]
        [PrimaryKey]
        public int UpdateItemId { get; set; }

        [Default(0)]
        public int UpdateId { get; set; }

        /// <summary>
        /// E.g: Elletor_4.0.0.1.exe
        /// </summary>
        [StringLength(255), Default("")]
        public string Filename { get; set; }

        /// <summary>
        /// E.g: BIN or DATA
        /// File download and update will be located sub directory with the same name
        /// </summary>
        [StringLength(50), Default("")]
        public string SubDir { get; set; }

        /// <summary>
        /// File size (unit: bytes)
        /// </summary>
        [Default(0)]
        public double Size { get; set; }
    }


    #endregion  
}

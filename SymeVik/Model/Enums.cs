using ServiceStack.DataAnnotations;

namespace SymeVik.Model {
    /// <summary>
    /// EnumAsInt stores the number itself in the database, so existing values must never be
    /// renumbered; the gaps between values are part of what is already stored.
    /// </summary>
    [EnumAsInt]
    public enum ItemStatus {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Mới đặt hàng
        /// </summary>
        Ordering = 1,
        /// <summary>
        /// Hoàn thành danh sách các món
        /// </summary>
        Pended = 2,
        /// <summary>
        /// Bếp xác nhận đã nhận order
        /// </summary>
        Accepted = 4,
        /// <summary>
        /// Đang chuyển sẽ phục vụ
        /// </summary>
        Delivering = 7,
        /// <summary>
        /// Chuyển tới trù
        /// </summary>
        Delivered = 8,
        /// <summary>
        /// Hoàn thành
        /// </summary>
        Completed = 9,
        /// <summary>
        /// từ chối phục vụ
        /// </summary>
        Cancelled = 21,
        /// <summary>
        /// trả lại
        /// </summary>
        Return = 22
    }

    /// <summary>
    /// Values are implicit, so inserting a member before Biller would shift the stored numbers of
    /// the members after it.
    /// </summary>
    [EnumAsInt]
    public enum ContactsType {
        All = 0,
        Customer,
        Supplier,
        Biller
    }

    [EnumAsInt]
    public enum StockStatus {
        Enough = 1,
        Low = 2,
        Out = 3
    }

    /// <summary>
    /// Implicit values: Percent is 0, Money is 1.
    /// </summary>
    [EnumAsInt]
    public enum DiscountType {
        Percent,
        Money
    }

    [EnumAsInt]
    public enum InvoiceStatus {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Dự thảo
        /// </summary>
        Draft = 1,
        /// <summary>
        /// đã thống nhận
        /// </summary>
        Accepted = 2,
        /// <summary>
        /// đang thanh toán
        /// </summary>
        Due = 6,
        /// <summary>
        /// đã thanh toán
        /// </summary>
        Paid = 8,
        /// <summary>
        /// đã hoàn thành lưu vào lịch sử
        /// </summary>
        Archived = 9,
        /// <summary>
        /// Same number as the other Cancelled members in this file.
        /// </summary>
        Cancelled = 21
    }

    /// <summary>
    /// orderstatus
    /// </summary>
    [EnumAsInt]
    public enum OrderStatus {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Mới đặt hàng
        /// </summary>
        Ordering = 1,
        /// <summary>
        /// Hoàn thành danh sách các món
        /// </summary>
        Pended = 2,
        /// <summary>
        /// Bếp xác nhận đã nhận order
        /// </summary>
        Accepted = 4,
        /// <summary>
        /// Đang chuyển sẽ phục vụ
        /// </summary>
        Delivering = 7,
        /// <summary>
        /// Chuyển tới trù
        /// </summary>
        Delivered = 8,
        /// <summary>
        /// Hoàn thành
        /// </summary>
        Completed = 9,
        /// <summary>
        /// từ chối phục vụ
        /// </summary>
        Cancelled = 21
    }

    /// <summary>
    /// This enum has no EnumAsInt attribute, unlike the others in this file.
    /// </summary>
    public enum DatabaseType {
        Unset = 0,
        SQLite,
        MySQL
    }

    [EnumAsInt]
    public enum DictionaryType {
        Size = 1,
        Color = 2,
        Brand = 3,
        Expense = 4
    }

    [EnumAsInt]
    public enum InputType {
        Percent,
        Money,
        Number
    }

    [EnumAsInt]
    public enum PaperWidth {
        /// <summary>
        /// The names begin with letters because an identifier cannot start with a digit.
        /// </summary>
        mm58 = 1, mm80 = 2
    }

    [EnumAsInt]
    public enum PrinterConnectType {
        Serial = 1,
        USB = 2,
        Ethernet = 3,
        WiFi = 4,
        Bluetooth = 5
    }

    [EnumAsInt]
    public enum MessageType {
        Error = 1,
        Success = 2,
        Information = 3,
        Warning = 4
    }

    [EnumAsInt]
    public enum RoleType {
        /// <summary>
        /// These numbers are stored, and they have gaps: 1, 4, 6, 8, 10.
        /// </summary>
        Waiter = 1,
        Cashier = 4, 
        Manager = 6,
        Admin = 8,
        Super = 10
    }

    [EnumAsInt]
    public enum Positon {
        TopLeft = 1,
        TopCenter = 2,
        TopRight = 3,
        CenterLeft = 4,
        Center = 5,
        CenterRight = 6,
        BottomCenter = 7,
        BottomLeft = 8,
        BottomRight = 9
    }

    [EnumAsInt]
    public enum Alignment {
        Center = 1,
        Left = 2,
        Right = 3
    }
    [EnumAsInt]
    public enum RowTag {
        /// <summary>
        /// OnlyLine is 9, which leaves 4 to 8 unused.
        /// </summary>
        Nomal = 0,
        Subtotal = 1,
        Tax = 2,
        Total = 3,
        OnlyLine = 9
    }
    [EnumAsInt]
    public enum ProfitType {
        Regular = 0,
        Percent = 1,
        Fixed = 2
    }
    [EnumAsInt]
    public enum TaxType {
        Fixed = 1,
        Percentage = 2,
    }
    [EnumAsInt]
    public enum CheckStatus {
        In = 1,
        Check = 2,
        Out = 3
    }
    [EnumAsInt]
    public enum PrinterLabelType {
        Item = 1,
        OrderItem = 2,
        Shipping = 3
    }
    [EnumAsInt]
    public enum DataGridPrintWidthType {
        /// <summary>
        /// Implicit values: Auto is 0, Ratio is 1.
        /// </summary>
        Auto,
        Ratio
    }
    [EnumAsInt]
    public enum DataGridPrintStyleType {
        SystemStyle,
        AllUserStyle,
        HeaderUserStyle,
        CellUserStyle
    }
}

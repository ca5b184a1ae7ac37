/*
 * Maps an invoice row with OrmLite attributes: a uniquely indexed invoice number, order and
 * customer links, a payment method, fixed-point money columns, a status, dates and store data. The
 * constructor stamps both dates with the current time, so the nullable dates are non-null on new
 * objects.
 */
using System;
using ServiceStack.DataAnnotations;

namespace SymeVik.Model
{
    public class Invoice
    {
        [PrimaryKey]
        [AutoIncrement]
        public int InvoiceId { get; set; }
        
        /// <summary>
        /// Unique index with no default, so inserting a duplicate number fails; the 15-character
        /// length matches InvoiceNo in DuePayment.
        /// </summary>
        [Index(true)]
        [StringLength(15)]
        public string InvoiceNo { get; set; }
        
        [Default(typeof(int), "0")]
        public int OrderId { get; set; }
        
        [Default(typeof(int), "0")]
        public int CustomerId { get; set; }
        
        [StringLength(100)]
        [Default(typeof (string), "")]
        public string Customer { get; set; }
        
        [StringLength(20)]
        [Default(typeof(string), "")]
        public string Payby { get; set; }

        [CustomField("DECIMAL(10,2)")]
        [Default(0)]
        public decimal Subtotal { get; set; }
        
        [CustomField("DECIMAL(10,2)")]
        [Default(0)]
        public decimal Discount { get; set; }

        [CustomField("DECIMAL(10,2)")]
        [Default(0)]
        public decimal Total { get; set; }
      
        [CustomField("DECIMAL(10,2)")]
        [Default(0)]
        public decimal Tax { get; set; }

        [CustomField("DECIMAL(10,2)")]
        [Default(0)]
        public decimal PaidAmount { get; set; }
       
        [Default(typeof(InvoiceStatus), "1")]
        public InvoiceStatus InvoiceStatus { get; set; }
        
        public DateTime? CreateDate { get; set; }

        public DateTime? PaymentDate { get; set; }
        
        [StringLength(20)]
        [Default(typeof(string), "")]
        public string CreateBy { get; set; }
        
        /// <summary>
        /// Not a column; StoreId is what gets stored, and this value is not read back from the row.
        /// </summary>
        [Ignore]
        public string Store { get; set; }
        
        [Default(typeof(int), "1")]
        public int StoreId { get; set; }

        public Invoice()
        {
            CreateDate = DateTime.Now;
            PaymentDate = DateTime.Now;
        }
    }
}

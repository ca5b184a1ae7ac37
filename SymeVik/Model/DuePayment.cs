/*
 * Maps a payment record tied to an invoice number, an order and a contact, with its amounts stored
 * as fixed-point columns. There is no constructor, so ReceiveDate starts null and CreateDate
 * starts at DateTime.MinValue until they are set.
 */
using System;
using ServiceStack.DataAnnotations;

namespace SymeVik.Model
{
    public class DuePayment
    {
        [PrimaryKey]
        [AutoIncrement]
        public int DuePaymentId { get; set; }
        
        [StringLength(15)]
        [Default(typeof(string), "")]
        public string InvoiceNo { get; set; }
        
        [Default(typeof(int), "0")]
        public int OrderId { get; set; }
        
        [Default(typeof(int), "0")]
        public int ContactsId { get; set; }
        
        [StringLength(50)]
        [Default(typeof (string), "")]
        public string Contacts { get; set; }

        public DateTime? ReceiveDate { get;set; }
        
        /// <summary>
        /// DECIMAL(10,2) keeps two decimal places and at most eight digits before the point, so
        /// values up to 99999999.99 fit.
        /// </summary>
        [CustomField("DECIMAL(10,2)")]
        [Default(0)]
        public decimal TotalAmount { get; set; }
        
        [CustomField("DECIMAL(10,2)")]
        [Default(0)]
        public decimal DueAmount { get; set; }
      
        /// <summary>
        /// Not a column: the value lives only in memory and is lost on a round trip through the
        /// database.
        /// </summary>
        [Ignore]
        public decimal ChangeAmount { get; set; }
        
        [CustomField("DECIMAL(10,2)")]
        [Default(0)]
        public decimal ReceiveAmount { get; set; }
      
        [StringLength(20)]
        [Default(typeof(string), "")]
        public string Payby { get; set; }
       
        [StringLength(20)]
        [Default(typeof(string), "")]
        public string CreateBy { get; set; }
        
        public DateTime CreateDate { get; set; }

        [Default(typeof(int), "1")]
        public int StoreId { get; set; }
    }
}

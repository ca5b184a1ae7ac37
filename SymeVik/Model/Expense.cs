/*
 * Maps an expense row with OrmLite attributes: a reference, a category link, a date, an amount,
 * attachment and file name strings, a note, and creator data.
 */
using System;
using ServiceStack.DataAnnotations;

namespace SymeVik.Model
{
    public class Expense
    {
        [PrimaryKey]
        [AutoIncrement]
        public int ExpenseId { get; set; }
        
        [StringLength(40)]
        [Default(typeof(string), "")]
        public string ReferenceNo { get; set; }
        
        [Default(typeof(int), "0")]
        public int CategoryId { get; set; }
        
        /// <summary>
        /// Ignored by OrmLite, so only CategoryId is stored, and a row read back leaves this
        /// property unset.
        /// </summary>
        [Ignore]
        [StringLength(50)]
        [Default(typeof (string), "")]
        public string Category { get; set; }

        /// <summary>
        /// The DATE column type keeps only the day, so any time of day on the value is not stored.
        /// </summary>
        [CustomField("DATE")]
        public DateTime? Date { get; set; }
        
        [CustomField("DECIMAL(10,2)")]
        [Default(0)]
        public decimal Amount { get; set; }
        
        [StringLength(255)]
        [Default(typeof(string), "")]
        public string Attachment { get; set; }

        [StringLength(50)]
        [Default(typeof(string), "")]
        public string FileName { get; set; }
        
        [StringLength(255)]
        [Default(typeof(string), "")]
        public string Note { get; set; }
        
        [StringLength(20)]
        [Default(typeof(string), "")]
        public string CreateBy { get; set; }
       
        public DateTime CreateDate { get; set; }

        [Default(typeof(int), "1")]
        public int StoreId { get; set; }
    }
}

/*
 * Maps a customer credit to an OrmLite table row; the key is assigned on insert, and the defaults
 * apply when an insert leaves a column out.
 */
using System;
using ServiceStack.DataAnnotations;

namespace SymeVik.Model
{
    /// <summary>
    /// A credit given to a customer, optionally against an order.
    /// </summary>
    public class CustomerCredit
    {
        [PrimaryKey]
        [AutoIncrement]
        public int CustomerCreditId { get; set; }

        [Default(0)]
        public int ContactsId { get; set; }

        [StringLength(100)]
        [Default("")]
        public string ContactsName { get; set; }

        [Default(0)]
        public int OrderId { get; set; }

        /// <summary>
        /// Two decimal places, at most 99,999,999.99.
        /// </summary>
        [CustomField("DECIMAL(10,2)"), Default(0)]
        public decimal Credit { get; set; }

        [StringLength(255)]
        [Default("")]
        public string Description { get; set; }

        public DateTime? CreateDate { get; set; }
    }
}

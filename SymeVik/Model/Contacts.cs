/*
 * Maps a contact row with OrmLite attributes: names, company, a uniquely indexed email, phone,
 * postal address fields, an order total, a contact type, a password, and create and update times.
 * The constructor fills the names, the type and both times, so a new object has non-null names and
 * the current time in each date until the caller changes them.
 */
using ServiceStack.DataAnnotations;
using System;

namespace SymeVik.Model
{
    public class Contacts
    {
        [PrimaryKey]
        [AutoIncrement]
        public int ContactsId { get; set; }

        [Required]
        [StringLength(20)]
        [Default(typeof (string), "")]
        public string FirstName { get; set; }

        [StringLength(20)]
        [Default(typeof (string), "")]
        public string LastName { get; set; }

        /// <summary>
        /// Not a column; it is built on each read by joining the two names with one space, so
        /// FirstName "Ann" with an empty LastName gives "Ann ".
        /// </summary>
        [Ignore]
        public string Name { get { return FirstName + " " + LastName; } }

        [StringLength(100)]
        [Default(typeof(string), "")]
        public string Company { get; set; }

        /// <summary>
        /// Unique index, so inserting two rows with the same address fails; the empty-string
        /// default also counts as a value, so two rows left at "" conflict as well.
        /// </summary>
        [Index(true)]
        [StringLength(50)]
        [Default(typeof(string), "")]
        public string EmailAddress { get; set; }

        [StringLength(20)]
        [Default(typeof(string), "")]
        public string Phone { get; set; }
        
        [StringLength(100)]
        [Default(typeof(string), "")]
        public string Address { get; set; }

        [StringLength(100)]
        [Default(typeof(string), "")]
        public string Apartment { get; set; }

        [StringLength(50)]
        [Default(typeof(string), "")]
        public string City { get; set; }

        [StringLength(50)]
        [Default(typeof(string), "")]
        public string Province { get; set; }

        [StringLength(20)]
        [Default(typeof(string), "")]
        public string Country { get; set; }

        [StringLength(20)]
        [Default(typeof(string), "")]
        public string Postcode { get; set; }

        [Default(typeof(int), "0")]
        public int OrderTotal { get; set; }

        [Default(typeof(ContactsType), "1")]
        public ContactsType ContactsType { get; set; }

        [StringLength(20)]
        [Default(typeof(string), "")]
        public string Password { get; set; }

        public DateTime? CreateDate { get; set; }

        public DateTime? UpdateDate { get; set; }

        [Default(typeof (int), "1")]
        public int StoreId { get; set; }

        public Contacts()
        {
            FirstName = "";
            LastName = "";
            ContactsType = ContactsType.Customer;
            CreateDate = DateTime.Now;
            UpdateDate = DateTime.Now;
        }
    }
}

using System;
using ServiceStack.DataAnnotations;

namespace SymeVik.Model
{
    /// <summary>
    /// One user's working day: sign-in and sign-out times and the hours between them. Records are
    /// looked up by Date and Username.
    /// </summary>
    public class WorkRecord
    {
        [PrimaryKey]
        [AutoIncrement]
        public int WorkRecordId { get; set; }

        [StringLength(20)]
        [Default("")]
        public string Username { get; set; }

        [CustomField("DATE")]
        public DateTime Date { get; set; }

        public DateTime? InDate { get; set; }

        public DateTime? OutDate { get; set; }

        [Default(0)]
        public float Hours { get; set; }

        [Default(1)]
        public int StoreId { get; set; }
    }
}

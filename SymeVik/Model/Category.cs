/*
 * Maps a category row through ServiceStack OrmLite attributes: an auto-increment key, a ParentId
 * that links rows to one another, name and sort fields, profit settings, and enable and store
 * flags. The constructor sets the enum and flag properties in C#, because the Default attributes
 * only supply column defaults for rows written without those columns.
 */
using ServiceStack.DataAnnotations;

namespace SymeVik.Model
{
    public class Category
    {
        [PrimaryKey]
        [AutoIncrement]
        public int CategoryId { get; set; }

        [Default(typeof (int), "0")]
        public int ParentId { get; set; }

        [Required]
        [StringLength(50)]
        public string Name { get; set; }

        [Default(typeof (int), "10")]
        public int Sort { get; set; }

        [StringLength(255)]
        [Description("Description")]
        [Default(typeof(string), "")]
        public string Description { get; set;}

        [Default(typeof(ProfitType), "0")]
        public ProfitType ProfitType { get; set; }

        [Default(typeof(double), "0")]
        public double ProfitValue { get; set; }

        [Description("Profit As Net Sales")]
        [Default(typeof(bool), "0")]
        public bool ProfitAsNetSales { get; set; }

        [Default(typeof(bool), "0")]
        public bool NegativeNumber { get; set; }

        [Default(typeof(bool), "1")]
        public bool IsEnabled { get; set; }

        [Default(typeof(int), "1")]
        public int StoreId { get; set; }

        /// <summary>
        /// New objects start enabled, with Regular profit and both profit flags off.
        /// </summary>
        public Category()
        {
            ProfitType = ProfitType.Regular;
            ProfitAsNetSales = false;
            NegativeNumber = false;
            IsEnabled = true;
        }
    }
}

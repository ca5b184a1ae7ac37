/*
 * Maps a generic name and value row with OrmLite attributes, grouped by DictionaryType and
 * optionally linked through ParentId, with sort, enable and store fields.
 */
using ServiceStack.DataAnnotations;

namespace SymeVik.Model
{
    public class Dictionary
    {
        [PrimaryKey]
        [AutoIncrement]
        public int DictionaryId { get; set; }

        [Default(typeof (int), "0")]
        public int ParentId { get; set; }

        [Default(typeof(DictionaryType), "1")]
        public DictionaryType DictionaryType { get; set; }

        [Required]
        [StringLength(50)]
        public string Name { get; set; }

        [Default(typeof (int), "10")]
        public int Sort { get; set; }

        [Required]
        [StringLength(100)]
        [Description("Value")]
        [Default(typeof(string), "")]
        public string Value { get; set; }

        [Default(typeof(bool), "1")]
        public bool IsEnabled { get; set; }

        [Default(typeof (int), "1")]
        public int StoreId { get; set; }

        /// <summary>
        /// New objects take the Size type in C#; the column default applies only to rows inserted
        /// without this column.
        /// </summary>
        public Dictionary()
        {
            DictionaryType = DictionaryType.Size;
        }
    }
}

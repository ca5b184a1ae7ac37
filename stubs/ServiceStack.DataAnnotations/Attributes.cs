// Stand-in for the ServiceStack.DataAnnotations package, which no registry serves: the attributes
// that the models in Model/*.cs and the enums of Retail.POS.Models put on their members. They only
// carry data; stubs/ServiceStack.OrmLite reads them to build tables and rows.
using System;

namespace ServiceStack.DataAnnotations
{
    /// <summary>The property is the table's primary key.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    /// <summary>The database numbers the column itself; inserts leave it out.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AutoIncrementAttribute : Attribute
    {
    }

    /// <summary>The column is NOT NULL.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RequiredAttribute : Attribute
    {
    }

    /// <summary>Length of a text column.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class StringLengthAttribute : Attribute
    {
        public StringLengthAttribute(int maximumLength)
        {
            MaximumLength = maximumLength;
        }

        public int MaximumLength { get; }
    }

    /// <summary>
    /// Column DEFAULT. The text form takes the value as written for the given type, e.g.
    /// (typeof(int), "10") or (typeof(string), "").
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DefaultAttribute : Attribute
    {
        public DefaultAttribute(int intValue)
            : this(typeof(int), intValue.ToString(System.Globalization.CultureInfo.InvariantCulture))
        {
        }

        public DefaultAttribute(string defaultValue)
            : this(typeof(string), defaultValue)
        {
        }

        public DefaultAttribute(Type defaultType, string defaultValue)
        {
            DefaultType = defaultType;
            DefaultValue = defaultValue;
        }

        public Type DefaultType { get; }

        public string DefaultValue { get; }
    }

    /// <summary>The property is not a column.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreAttribute : Attribute
    {
    }

    /// <summary>An index on the column, unique when asked.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IndexAttribute : Attribute
    {
        public IndexAttribute()
        {
        }

        public IndexAttribute(bool unique)
        {
            Unique = unique;
        }

        public bool Unique { get; set; }
    }

    /// <summary>The column's SQL type as written, e.g. "DECIMAL(10,2)".</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CustomFieldAttribute : Attribute
    {
        public CustomFieldAttribute(string sql)
        {
            Sql = sql;
        }

        public string Sql { get; }
    }

    /// <summary>
    /// A list of child rows kept in the child's own table and linked by the child's
    /// {Parent}Id column; not a column of this table.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ReferenceAttribute : Attribute
    {
    }

    /// <summary>A description of the column (metadata only).</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DescriptionAttribute : Attribute
    {
        public DescriptionAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }

    /// <summary>Values of this enum are stored as integers.</summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public class EnumAsIntAttribute : Attribute
    {
    }
}

// Stand-in for the ServiceStack.OrmLite package, which no registry serves: how a model class maps
// to a table, read from the ServiceStack.DataAnnotations attributes. The table is named after the
// class, each column after its property. Type.GetModelDefinition() is what
// Helper/DatabaseHelper.cs (CheckSchema) reads.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using ServiceStack.DataAnnotations;

namespace ServiceStack.OrmLite
{
    /// <summary>A model class as a table.</summary>
    public class ModelDefinition
    {
        private readonly Dictionary<string, FieldDefinition> fieldsByName;

        internal ModelDefinition(Type modelType)
        {
            ModelType = modelType;
            Name = modelType.Name;
            FieldDefinitions = new List<FieldDefinition>();
            References = new List<PropertyInfo>();

            foreach (var property in modelType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // [Ignore] is checked first: it may mark a property of a WPF type (Store.LogoSource),
                // whose signature cannot be read where WPF is absent (the tests on Linux).
                if (property.IsDefined(typeof(IgnoreAttribute), true) || property.GetIndexParameters().Length > 0
                    || property.GetGetMethod() == null)
                {
                    continue;
                }
                if (property.IsDefined(typeof(ReferenceAttribute), true))
                {
                    References.Add(property);
                    continue;
                }
                FieldDefinitions.Add(new FieldDefinition(property));
            }

            PrimaryKey = FieldDefinitions.FirstOrDefault(f => f.IsPrimaryKey)
                ?? FieldDefinitions.FirstOrDefault(f => f.FieldName == "Id")
                ?? FieldDefinitions.FirstOrDefault();
            if (PrimaryKey != null)
            {
                PrimaryKey.IsPrimaryKey = true;
            }
            fieldsByName = FieldDefinitions.ToDictionary(f => f.FieldName, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Always null: no model carries an alias, so each table is named after its class.
        /// </summary>
        public string Alias { get; }

        /// <summary>The stored properties ([Ignore] and [Reference] ones left out).</summary>
        public List<FieldDefinition> FieldDefinitions { get; }

        internal Type ModelType { get; }

        internal string Name { get; }

        internal FieldDefinition PrimaryKey { get; }

        /// <summary>[Reference] List&lt;Child&gt; properties, filled from Child.{Name}Id.</summary>
        internal List<PropertyInfo> References { get; }

        internal FieldDefinition GetField(string name)
        {
            FieldDefinition field;
            return fieldsByName.TryGetValue(name, out field) ? field : null;
        }
    }

    /// <summary>A stored property as a column.</summary>
    public class FieldDefinition
    {
        internal FieldDefinition(PropertyInfo property)
        {
            PropertyInfo = property;
            FieldName = property.Name;
            FieldType = property.PropertyType;
            ValueType = Nullable.GetUnderlyingType(FieldType) ?? FieldType;
            // Only strings, booleans, dates, decimals, doubles, floats, integers of the listed
            // sizes, bytes and enums pass here, and any other property type makes building the
            // definition throw unless it is marked [Ignore]. This stub differs from
            // ServiceStack.OrmLite, which also maps Guid and byte[] columns and stores complex
            // property types as serialized text.
            if (!IsStorable(ValueType))
            {
                throw new NotSupportedException(string.Format("{0}.{1}: a property of type {2} cannot be stored; mark it [Ignore].",
                    property.DeclaringType.Name, property.Name, FieldType.Name));
            }

            IsPrimaryKey = property.IsDefined(typeof(PrimaryKeyAttribute), true);
            AutoIncrement = property.IsDefined(typeof(AutoIncrementAttribute), true);
            IsRequired = property.IsDefined(typeof(RequiredAttribute), true);
            FieldLength = property.GetCustomAttribute<StringLengthAttribute>(true)?.MaximumLength;
            CustomFieldDefinition = property.GetCustomAttribute<CustomFieldAttribute>(true)?.Sql;
            var index = property.GetCustomAttribute<IndexAttribute>(true);
            IsIndexed = index != null;
            IsUnique = index != null && index.Unique;
            EnumAsInt = ValueType.IsEnum && ValueType.IsDefined(typeof(EnumAsIntAttribute), false);
            var defaultAttribute = property.GetCustomAttribute<DefaultAttribute>(true);
            if (defaultAttribute != null)
            {
                DefaultValue = defaultAttribute.DefaultType == typeof(string)
                    ? "'" + (defaultAttribute.DefaultValue ?? "").Replace("'", "''") + "'"
                    : defaultAttribute.DefaultValue;
            }
        }

        public string FieldName { get; }

        /// <summary>
        /// The column's DEFAULT as SQL text (a string default comes quoted, e.g. ''); null or empty
        /// when there is none.
        /// </summary>
        public string DefaultValue { get; set; }

        internal PropertyInfo PropertyInfo { get; }

        internal Type FieldType { get; }

        /// <summary>FieldType without Nullable&lt;&gt;.</summary>
        internal Type ValueType { get; }

        internal bool IsPrimaryKey { get; set; }

        internal bool AutoIncrement { get; }

        internal bool IsRequired { get; }

        internal int? FieldLength { get; }

        internal string CustomFieldDefinition { get; }

        internal bool IsIndexed { get; }

        internal bool IsUnique { get; }

        internal bool EnumAsInt { get; }

        internal bool HasDefault => !string.IsNullOrEmpty(DefaultValue);

        internal object GetValue(object instance)
        {
            return PropertyInfo.GetValue(instance, null);
        }

        internal void SetValue(object instance, object value)
        {
            if (PropertyInfo.CanWrite)
            {
                PropertyInfo.SetValue(instance, value, null);
            }
        }

        private static bool IsStorable(Type type)
        {
            return type == typeof(string) || type == typeof(bool) || type == typeof(DateTime) || type == typeof(decimal)
                || type == typeof(double) || type == typeof(float) || type == typeof(int) || type == typeof(long)
                || type == typeof(short) || type == typeof(byte) || type.IsEnum;
        }

        /// <summary>A value from the model as it is written to the database.</summary>
        internal object ToDbValue(object value, OrmLiteDialectProvider dialect)
        {
            if (value == null)
            {
                return null;
            }
            if (ValueType.IsEnum)
            {
                var enumValue = value.GetType() == ValueType ? value : Enum.ToObject(ValueType, value);
                return EnumAsInt ? (object)Convert.ToInt64(enumValue, CultureInfo.InvariantCulture) : enumValue.ToString();
            }
            if (value is bool)
            {
                return (bool)value ? 1 : 0;
            }
            if (value is DateTime)
            {
                return dialect.DateTimeValue((DateTime)value);
            }
            if (value is decimal)
            {
                return dialect.DecimalValue((decimal)value);
            }
            return value;
        }

        /// <summary>A value read from the database as the property's type.</summary>
        internal object FromDbValue(object value)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }
            var type = ValueType;
            if (type.IsEnum)
            {
                var text = value as string;
                return text != null ? Enum.Parse(type, text, true) : Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            if (type == typeof(bool))
            {
                if (value is bool)
                {
                    return value;
                }
                var text = value as string;
                if (text != null)
                {
                    return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
                }
                return Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
            }
            if (type == typeof(DateTime))
            {
                var text = value as string;
                return text != null
                    ? DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
                    : Convert.ToDateTime(value, CultureInfo.InvariantCulture);
            }
            if (type == typeof(string))
            {
                return value as string ?? Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return value.GetType() == type ? value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    public static class ModelDefinitionExtensions
    {
        private static readonly ConcurrentDictionary<Type, ModelDefinition> Definitions = new ConcurrentDictionary<Type, ModelDefinition>();

        /// <summary>The table definition of a model class; one shared instance per class.</summary>
        public static ModelDefinition GetModelDefinition(this Type modelType)
        {
            return Definitions.GetOrAdd(modelType, t => new ModelDefinition(t));
        }
    }
}

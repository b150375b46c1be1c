// Stand-in for CODE.Framework.Core.Utilities.Mapper and MappingOptions: copies same-named public properties into an existing object.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CODE.Framework.Core.Utilities
{
    public class MappingOptions
    {
        /// <summary>Property names that are not copied.</summary>
        public List<string> ExcludedFields { get; set; } = new List<string>();
    }

    public static class Mapper
    {
        /// <summary>
        /// Copies every readable source property to the writable destination property of the same
        /// name. Values are assigned as they are when the types fit, converted between numbers,
        /// enums and their underlying numbers where possible, and skipped otherwise.
        /// </summary>
        public static void Map(object source, object destination, MappingOptions options = null)
        {
            if (source == null || destination == null) return;
            var excluded = new HashSet<string>(options?.ExcludedFields ?? new List<string>(), StringComparer.OrdinalIgnoreCase);
            var destinationProperties = PublicProperties(destination.GetType()).Where(p => p.CanWrite && p.SetMethod.IsPublic).ToDictionary(p => p.Name);

            foreach (var sourceProperty in PublicProperties(source.GetType()).Where(p => p.CanRead && p.GetMethod.IsPublic))
            {
                if (excluded.Contains(sourceProperty.Name)) continue;
                if (!destinationProperties.TryGetValue(sourceProperty.Name, out var destinationProperty)) continue;
                if (TryConvert(sourceProperty.GetValue(source), destinationProperty.PropertyType, out var value))
                    destinationProperty.SetValue(destination, value);
            }
        }

        /// <summary>Public instance non-indexer properties; a property hidden with 'new' counts once, the most derived one.</summary>
        private static IEnumerable<PropertyInfo> PublicProperties(Type type) =>
            type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0)
                .GroupBy(p => p.Name)
                .Select(g => g.OrderByDescending(p => Depth(p.DeclaringType)).First());

        private static int Depth(Type type)
        {
            var depth = 0;
            for (; type != null; type = type.BaseType) depth++;
            return depth;
        }

        private static bool TryConvert(object value, Type targetType, out object result)
        {
            result = null;
            var underlying = Nullable.GetUnderlyingType(targetType) ?? targetType;
            if (value == null)
                return !targetType.IsValueType || underlying != targetType;
            if (targetType.IsInstanceOfType(value) || underlying.IsInstanceOfType(value))
            {
                result = value;
                return true;
            }
            try
            {
                if (underlying.IsEnum)
                {
                    if (value is string text)
                        result = Enum.Parse(underlying, text, true);
                    else
                        result = Enum.ToObject(underlying, Convert.ChangeType(value, Enum.GetUnderlyingType(underlying)));
                    return true;
                }
                // Enums are IConvertible, so this also turns an enum into its number.
                if (value is IConvertible && (underlying.IsPrimitive || underlying == typeof(decimal) || underlying == typeof(string) || underlying == typeof(DateTime)))
                {
                    result = Convert.ChangeType(value, underlying);
                    return true;
                }
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException || ex is ArgumentException)
            {
            }
            return false;
        }
    }
}

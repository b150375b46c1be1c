// Stand-in for the CODE.Framework.Core.Utilities object extensions ToStringSafe, ToDecimalSafe, ToBooleanSafe, ToDateTimeSafe (null and DBNull give defaults).
using System;
using System.Globalization;

namespace CODE.Framework.Core.Utilities
{
    public static class ObjectExtensions
    {
        private static bool IsEmpty(object value) => value == null || value is DBNull;

        public static string ToStringSafe(this object value) => IsEmpty(value) ? string.Empty : value.ToString();

        public static decimal ToDecimalSafe(this object value)
        {
            if (IsEmpty(value)) return 0m;
            try
            {
                return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                return 0m;
            }
        }

        public static bool ToBooleanSafe(this object value)
        {
            if (IsEmpty(value)) return false;
            if (value is bool flag) return flag;
            if (value is string text)
            {
                text = text.Trim();
                if (bool.TryParse(text, out flag)) return flag;
                if (decimal.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out var number)) return number != 0;
                return text.Equals("T", StringComparison.OrdinalIgnoreCase) || text.Equals("Y", StringComparison.OrdinalIgnoreCase) || text.Equals("Yes", StringComparison.OrdinalIgnoreCase);
            }
            try
            {
                return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException)
            {
                return false;
            }
        }

        public static DateTime ToDateTimeSafe(this object value)
        {
            if (IsEmpty(value)) return DateTime.MinValue;
            if (value is DateTime date) return date;
            return DateTime.TryParse(value.ToString(), CultureInfo.CurrentCulture, DateTimeStyles.None, out date) ? date : DateTime.MinValue;
        }
    }
}

namespace CODE.Framework.Core.Utilities.Extensions
{
    // 006 names this namespace in a using directive but calls nothing from it; this keeps the namespace present.
    internal static class NamespaceMarker
    {
    }
}

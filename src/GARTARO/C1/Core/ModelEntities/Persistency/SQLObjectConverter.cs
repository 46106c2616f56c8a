using System;
using System.Globalization;

namespace GARTARO.C1.Core.ModelEntities.Persistency
{
    /// <summary>
    /// Turns values into database values and back; DBNull and null give the default.
    /// </summary>
    public static class SQLObjectConverter
    {
        /// <summary>The Core Data reference date: times are stored as seconds since it.</summary>
        private static readonly DateTime ReferenceDate = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static double Date2Single(DateTime date)
        {
            return (date.ToUniversalTime() - ReferenceDate).TotalSeconds;
        }

        public static DateTime? Single2Date(object value)
        {
            return value is DBNull || value == null ? null : ReferenceDate.AddSeconds(Convert.ToDouble(value, CultureInfo.InvariantCulture)).ToLocalTime();
        }

        public static long GetInt(object value, long defaultValue)
        {
            return value is DBNull || value == null ? defaultValue : Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        public static string GetString(object value)
        {
            return value is DBNull || value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static bool GetBool(object value)
        {
            return !(value is DBNull || value == null) && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }
    }
}

// Stand-in for the Jalrinix.Utility package (general helpers), which no registry serves: only the members this module calls.
using System;
using System.ComponentModel;
using System.Reflection;

namespace Jalrinix.Utility.Enums
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The text of the value's [Description], or its name when it has none.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var name = value.ToString();
            var field = value.GetType().GetField(name);
            var attribute = field?.GetCustomAttribute<DescriptionAttribute>();
            return attribute?.Description ?? name;
        }
    }
}

namespace Jalrinix.Utility.Date
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Midnight at the start of the same day, keeping the Kind.
        /// </summary>
        public static DateTime Begin(this DateTime dateTime)
        {
            return dateTime.Date;
        }
    }
}

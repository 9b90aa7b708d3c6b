using System;
using System.ComponentModel;
using System.Linq;

namespace Assets.Scripts.Utilities
{
    public static class EnumExtension
    {
        /// <summary>The [Description] text of the value, or its name when it has none.</summary>
        public static string GetEnumMemberDescription(this Enum value)
        {
            var description = value.GetType().GetField(value.ToString())
                .GetCustomAttributes(typeof(DescriptionAttribute), false)
                .Cast<DescriptionAttribute>()
                .FirstOrDefault();
            return description != null ? description.Description : value.ToString();
        }
    }
}

/*
 * Returns an enum value's Description attribute text, or its ToString name when there is no
 * attribute or when the value is no single named member, such as a combined flags value or an
 * undefined number.
 */
using System;
using System.ComponentModel;

namespace ElreDor.Classes
{
    public static class EnumHelper
    {
        public static string GetEnumDescription(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute == null ? value.ToString() : attribute.Description;
        }
    }
}

using System;
using System.ComponentModel;
using System.Reflection;

namespace Torritix.Common.Attributes
{
    public static class AttributeUtils
    {
        /// <summary>
        /// The English display text of an enum value: its DescriptionAttribute, else its name.
        /// </summary>
        public static string GetStringEn(Enum enumValue)
        {
            string sName = enumValue.ToString();
            FieldInfo fieldInfo = enumValue.GetType().GetField(sName);
            var descriptionAttribute = fieldInfo == null
                ? null
                : (DescriptionAttribute) Attribute.GetCustomAttribute(fieldInfo, typeof(DescriptionAttribute));

            return descriptionAttribute == null ? sName : descriptionAttribute.Description;
        }
    }
}

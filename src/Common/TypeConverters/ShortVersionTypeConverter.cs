/*
 * Lets configuration text become a Version; strings are parsed here and any other source type goes
 * to the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Torritix.Common.TypeConverters
{
    /// <summary>
    /// Converts "major.minor" text to a Version.
    /// </summary>
    public class ShortVersionTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type typeSource)
        {
            return typeSource == typeof(string) || base.CanConvertFrom(context, typeSource);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object oValue)
        {
            var sValue = oValue as string;

            // Version needs two to four numeric parts: "12" throws, while "12.5" and "12.5.1" both
            // parse.
            return sValue == null ? base.ConvertFrom(context, culture, oValue) : new Version(sValue);
        }
    }
}

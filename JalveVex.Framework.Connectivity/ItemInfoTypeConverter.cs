/*
 * Lets a property grid show an ItemInfo as text and turn typed text back into one. ConvertTo uses
 * the item's ToString. ConvertFrom passes any string other than Empty's text to the one-argument
 * ItemInfo constructor, and other types go to the base TypeConverter.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Globalization;

#endregion

namespace JalveVex.Framework.Connectivity
{
    /// <summary>
    /// Shows an ItemInfo as its ID ("[None]" for Empty) and makes one from an entered ID.
    /// </summary>
    public class ItemInfoTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string s = value as string;
            if (s == null)
            {
                return base.ConvertFrom(context, culture, value);
            }
            // Matching Empty's own text first means the shown text of Empty converts back to
            // Empty, rather than to an item with that text as its ID.
            if (s == ItemInfo.Empty.ToString())
            {
                return ItemInfo.Empty;
            }
            return new ItemInfo(s);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is ItemInfo)
            {
                return value.ToString();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}

using System;
using System.ComponentModel;

namespace JalveVex.Framework.Utilities
{
	public class TypeUtilities
	{
		/// <summary>
		/// The string converted to the type, or null when it does not convert.
		/// </summary>
		public static object CastType(string value, Type type)
		{
			try
			{
				return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}

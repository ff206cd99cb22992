/*
 * Checks that ItemInfo's registered converter is ItemInfoTypeConverter and that it turns an item
 * into its name and back, with ItemInfo.Empty written and read as "[None]".
 */
using System.ComponentModel;
using JalveVex.Framework.Connectivity;
using Xunit;

namespace JalveVex.Tests
{
	public class ConnectivityTests
	{
		[Fact]
		public void ConverterRoundTripsItemInfo()
		{
			TypeConverter converter = TypeDescriptor.GetConverter(typeof(ItemInfo));
			Assert.IsType<ItemInfoTypeConverter>(converter);
			Assert.Equal("Tank.Level", converter.ConvertToString(new ItemInfo("Tank.Level")));
			Assert.Equal(new ItemInfo("Tank.Level"), converter.ConvertFromString("Tank.Level"));
			Assert.Equal("[None]", converter.ConvertToString(ItemInfo.Empty));
			Assert.Equal(ItemInfo.Empty, converter.ConvertFromString("[None]"));
		}
	}
}

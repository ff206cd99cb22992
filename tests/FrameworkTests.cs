/*
 * Checks three framework pieces through their public behaviour: rectangle arithmetic on
 * VectorRectangle, unit conversion on Vector, and the licence provider. The licence must read as a
 * trial both when first validated and after any of the sample registration keys is decoded and
 * checked against it.
 */
using System.ComponentModel;
using JalveVex.Framework.Drawing;
using JalveVex.Framework.Licensing;
using Xunit;

namespace JalveVex.Tests
{
	public class FrameworkTests
	{
		[Fact]
		public void RectangleIntersectionContainmentAndDistance()
		{
			VectorRectangle a = new VectorRectangle(0, 0, 100, 50);
			VectorRectangle b = new VectorRectangle(60, 20, 100, 100);
			// a spans x 0 to 100 and b starts at x 60, so the overlap is x 60 to 100 (width 40)
			// and y 20 to 50 (height 30).
			Assert.Equal(new VectorRectangle(60, 20, 40, 30), a & b);
			Assert.Equal(VectorRectangle.Empty, a & new VectorRectangle(200, 0, 10, 10));
			Assert.True(a.Contains(new Vector(100, 50)));
			Assert.False(a.Contains(new Vector(101, 10)));
			Assert.Equal(0, a.GetDistance(new Vector(50, 25)));
			// The point lies 3 right of and 4 below the corner (100, 50), so the expected distance
			// is the 3-4-5 hypotenuse, 5.
			Assert.Equal(5, a.GetDistance(new Vector(103, 54)), 9);
			Assert.Equal(new VectorRectangle(10, 20, 30, 40), new VectorRectangle(40, 60, -30, -40).GetPositiveRectangle());
			Assert.Equal(new Vector(50, 25), a.Center);
		}

		[Fact]
		public void UnitsConvertByTheirFactors()
		{
			Assert.Equal(new Vector(300, 600), new Vector(96, 192).ConvertUnits(Unit.Pixel, Unit.InternalUnit));
			Vector mm = new Vector(1, 2).ConvertUnits(Unit.Inch, Unit.Millimeter);
			Assert.Equal(25.4, mm.X, 9);
			Assert.Equal(72, new Vector(1, 0).ConvertUnits(Unit.Inch, Unit.Point).X, 9);
		}

		[LicenseProvider(typeof(JalveVexLicenseProvider))]
		class Licensed
		{
		}

		[Fact]
		public void LicenceStaysTrialWhateverKey()
		{
			JalveVexLicense license = (JalveVexLicense)LicenseManager.Validate(typeof(Licensed), new Licensed());
			Assert.True(license.IsTrial);
			foreach (string key in new[] { "{YOUR-REGISTRATION-KEY}", "AAAA-BBBB-CCCC-DDDD", "" })
				Assert.True(LicensingUtilities.CheckRegKey(license, LicensingUtilities.DecodeLicenseKey(key)).IsTrial);
		}
	}
}
